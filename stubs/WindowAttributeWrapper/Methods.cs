// Stand-in for WindowAttributeWrapper (the maker's native window helper): the Win32 calls it wraps,
// made directly through P/Invoke to user32 and kernel32.
using System.Runtime.InteropServices;

namespace WindowAttributeWrapper
{
    public static class Methods
    {
        [DllImport("user32.dll")]
        public static extern uint GetDpiForWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        public static extern uint GetDpiForSystem();

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetSystemPowerStatus(ref ParameterTypes.SYSTEM_POWER_STATUS status);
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

    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEM_POWER_STATUS
    {
        public byte ACLineStatus;
        public byte BatteryFlag;
        public byte BatteryLifePercent;
        public byte SystemStatusFlag;
        public int BatteryLifeTime;
        public int BatteryFullLifeTime;
    }
}
