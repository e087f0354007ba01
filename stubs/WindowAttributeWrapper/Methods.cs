// Stand-in for WindowAttributeWrapper (the maker's native window helper): the Win32 calls it wraps,
// made directly through P/Invoke to user32.
using System.Runtime.InteropServices;

namespace WindowAttributeWrapper
{
    public static class Methods
    {
        [DllImport("user32.dll")]
        public static extern uint GetDpiForWindow(IntPtr hwnd);
    }
}

namespace WindowAttributeWrapper.ParameterTypes
{
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }
}
