// Missing half of the CsWinRT (WinRT.SourceGenerator) AOT generic helper output for IEnumerator_object, written by hand in the generator's form.
#pragma warning disable 649, 169
// 'member' is unused

namespace WinRT.ZalsaNoGenericHelpers
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Runtime.InteropServices;

    internal static partial class IEnumerator_object
    {
        /// <summary>
        /// Pointers go to InitCcw in slot order Current, HasCurrent, MoveNext, GetMany; the suffix
        /// number gives each slot.
        /// </summary>
        private static unsafe bool Init()
        {
            return global::ABI.System.Collections.Generic.IEnumeratorMethods<object, IntPtr>.InitCcw(
                &Do_Abi_get_Current_0,
                &Do_Abi_get_HasCurrent_1,
                &Do_Abi_MoveNext_2,
                &Do_Abi_GetMany_3
            );
        }
    }
}
