// Missing half of the CsWinRT (WinRT.SourceGenerator) AOT generic helper output for IEnumerable_object, written by hand in the generator's form.
#pragma warning disable 649, 169
// 'member' is unused

namespace WinRT.ZalsaNoGenericHelpers
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Runtime.InteropServices;

    internal static partial class IEnumerable_object
    {
        /// <summary>
        /// Hands Do_Abi_First_0 to InitCcw; the pointer list must follow the order of the ABI
        /// interface's methods.
        /// </summary>
        private static unsafe bool Init()
        {
            return global::ABI.System.Collections.Generic.IEnumerableMethods<object, IntPtr>.InitCcw(
                &Do_Abi_First_0
            );
        }
    }
}
