/*
 * Native-callable entry points implement a read-only vector of objects: GetAt, IndexOf, GetMany
 * and Size. Each one clears its out slots, calls the matching managed method on the object behind
 * thisPtr, and writes the result in ABI form. A bool becomes a byte of 1 or 0, an object becomes
 * an inspectable pointer, and counts and indexes are uint. An exception is recorded with
 * SetErrorInfo and returned as an HRESULT, with the out slots left at their cleared defaults.
 * Reading Initialized forces the static field, and so Init(), to run once.
 */
#pragma warning disable 649, 169
// 'member' is unused

namespace WinRT.ZalsaNoGenericHelpers
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Runtime.InteropServices;

    internal static partial class IReadOnlyList_object
    {
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetAt_0(IntPtr thisPtr, uint index, IntPtr* __return_value__)
        {
            var __retval = default(object);
            *__return_value__ = default;
            try
            {
                // The uint index is passed through unchanged, and the managed method decides how
                // to handle an out-of-range value. If it throws, native code gets the HRESULT and
                // a null pointer.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<object>.Abi_GetAt_0((IntPtr)thisPtr, index);
                *__return_value__ = MarshalInspectable<object>.FromManaged(__retval, true);
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }

            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_IndexOf_2(IntPtr thisPtr, IntPtr value, uint* index, byte* __return_value__)
        {
            // IndexOf has two out slots, and both are cleared up front, so an exception leaves
            // index 0 and found false.
            var __retval = default(bool);
            *index = default;
            *__return_value__ = default;
            // The managed call writes to this local, and the local reaches native memory only
            // after the call returns normally.
            uint __index = default;
            try
            {
                // The native value pointer is converted to a managed object first, and the search
                // then runs on that object.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<object>.Abi_IndexOf_2((IntPtr)thisPtr, MarshalInspectable<object>.FromAbi((IntPtr)value), out __index);
                *index = __index;
                *__return_value__ = (byte)(__retval ? 1 : 0);
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }

            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(IntPtr thisPtr, uint startIndex, int __itemsSize, IntPtr items, uint* __return_value__)
        {
            var __retval = default(uint);
            *__return_value__ = default;
            // The native buffer is wrapped as a managed array, filled from startIndex onward, and
            // copied back to native memory. For example, a view of 5 items with startIndex 2 and a
            // 10-slot buffer yields up to 3 items, and the returned count says how many were
            // written.
            object[] __items = MarshalInspectable<object>.FromAbiArray(((int)__itemsSize, (IntPtr)items));
            try
            {
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<object>.Abi_GetMany_3((IntPtr)thisPtr, startIndex, ref __items);
                Marshaler<object>.CopyManagedArray(__items, (IntPtr)items);
                *__return_value__ = __retval;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }

            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Size_1(IntPtr thisPtr, uint* __return_value__)
        {
            var __retval = default(uint);
            *__return_value__ = default;
            try
            {
                // The size is reported as uint, matching the WinRT vector contract.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<object>.Abi_get_Size_1((IntPtr)thisPtr);
                *__return_value__ = __retval;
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
