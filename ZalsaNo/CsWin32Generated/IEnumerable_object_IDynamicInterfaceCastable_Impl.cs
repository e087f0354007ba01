/*
 * A native-callable entry point implements First for an iterable of objects: it runs the managed
 * First on the object behind thisPtr and marshals the returned enumerator to an interface pointer.
 * Reading Initialized forces the static field, and so Init(), to run.
 */
#pragma warning disable 649, 169
// 'member' is unused

namespace WinRT.ZalsaNoGenericHelpers
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Runtime.InteropServices;

    internal static partial class IEnumerable_object
    {
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_First_0(IntPtr thisPtr, IntPtr* __return_value__)
        {
            *__return_value__ = default;
            // The out slot is cleared first, so an exception hands native code a null pointer
            // together with the failing HRESULT; 0 means success.
            try
            {
                *__return_value__ = MarshalInterface<IEnumerator<object>>.FromManaged(ABI.System.Collections.Generic.IEnumerableMethods<object>.Abi_First_0((IntPtr)thisPtr));
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }

            return 0;
        }
    }
}
