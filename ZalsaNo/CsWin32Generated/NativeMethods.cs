/*
 * Win32 declarations for this program: message constants, P/Invokes for CloseHandle, SendMessage
 * and FindWindow, and PCWSTR, a wrapper for a pointer to a null-terminated UTF-16 string. The
 * string overload of FindWindow pins both managed strings and passes their addresses as PCWSTR
 * through the implicit char* conversion. Each import loads its DLL only from System32 and records
 * the last Win32 error.
 */
namespace Windows.Win32
{
    using Foundation;
    using global::System;
    using global::System.Runtime.InteropServices;

    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.106+a37a0b4b70")]
    internal static class PInvoke
    {
        /// <summary>
        /// Sending WM_SYSCOMMAND with wParam SC_CLOSE asks a window to close as if its close button
        /// were pressed. WM_COPYDATA passes a data block to another window.
        /// </summary>
        internal const uint WM_COPYDATA = 74;
        internal const uint WM_SYSCOMMAND = 274;
        internal const uint SC_CLOSE = 61536;

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a FALSE result happened.
        /// </summary>
        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.BOOL CloseHandle(global::Windows.Win32.Foundation.HANDLE hObject);

        /// <summary>
        /// ExactSpelling with the W entry point binds straight to the UTF-16 export, with no A or W
        /// suffix probing.
        /// </summary>
        [DllImport("USER32.dll", EntryPoint = "SendMessageW", ExactSpelling = true, SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.LRESULT SendMessage(global::Windows.Win32.Foundation.HWND hWnd, uint Msg, global::Windows.Win32.Foundation.WPARAM wParam, global::Windows.Win32.Foundation.LPARAM lParam);

        [DllImport("USER32.dll", EntryPoint = "FindWindowW", ExactSpelling = true, SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.HWND FindWindow(global::Windows.Win32.Foundation.PCWSTR lpClassName, global::Windows.Win32.Foundation.PCWSTR lpWindowName);

        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        internal static unsafe global::Windows.Win32.Foundation.HWND FindWindow(string lpClassName, string lpWindowName)
        {
            // Pinning a null string gives a null pointer, so passing null for either name sends
            // NULL, which FindWindow treats as "match any". The pointers stay valid only inside
            // this block.
            fixed (char* lpWindowName_ = lpWindowName)
            fixed (char* lpClassName_ = lpClassName)
            {
                return FindWindow(lpClassName_, lpWindowName_);
            }
        }
    }
}

namespace Windows.Win32.Foundation
{
    /// <summary>Represents a pointer to a constant, null-terminated string of 16-bit Unicode characters. For more information, see Character Sets Used By Fonts.</summary>
    [global::System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
    internal readonly unsafe struct PCWSTR : global::System.IEquatable<PCWSTR>
    {
        /// <summary>
        /// The struct only points at memory it does not own. The string must stay alive, or stay
        /// pinned, for as long as the pointer is used.
        /// </summary>
        internal readonly char* Value;

        internal PCWSTR(char* value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Getting the raw pointer out needs an explicit cast, while a char* converts to PCWSTR
        /// implicitly, which is what the FindWindow overload relies on.
        /// </summary>
        public static explicit operator char*(PCWSTR value) => value.Value;

        public static implicit operator PCWSTR(char* value) => new PCWSTR(value);

        /// <inheritdoc/>
        public bool Equals(PCWSTR other) => (nint)this.Value == (nint)other.Value;

        /// <inheritdoc/>
        public override bool Equals(object? obj) => obj is PCWSTR other && this.Equals(other);

        /// <inheritdoc/>
        public override int GetHashCode() => unchecked((int)this.Value);

        /// <summary>Gets the length of this string.</summary>
        internal int Length
        {
            // Walks to the terminating zero and returns the distance; for a pointer to "abc\0" the
            // walk stops 3 chars in, giving 3. A null pointer gives 0, and a count above
            // int.MaxValue throws OverflowException because of the checked cast.
            get
            {
                char* pChar = this.Value;

                if (pChar is not null)
                    while (*pChar != 0)
                        pChar++;
                else
                    return 0;

                return checked((int)(pChar - this.Value));
            }
        }

        /// <inheritdoc/>
        public override string? ToString() => this.Value is null ? null : new global::System.String(this.Value);

        /// <summary>
        /// The span covers the memory without copying it, so it is valid only while that memory
        /// lives. A null pointer gives an empty span.
        /// </summary>
        internal global::System.ReadOnlySpan<char> AsSpan() => this.Value is not null ? new global::System.ReadOnlySpan<char>(this.Value, this.Length) : default;

        /// <summary>
        /// The debugger shows the text the pointer refers to, computed by ToString.
        /// </summary>
        private string DebuggerDisplay => this.ToString()!;
    }
}
