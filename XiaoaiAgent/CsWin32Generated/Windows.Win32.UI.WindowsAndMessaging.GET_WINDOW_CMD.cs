using System.CodeDom.Compiler;

namespace Windows.Win32.UI.WindowsAndMessaging;

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.106+a37a0b4b70")]
internal enum GET_WINDOW_CMD : uint
{
    GW_CHILD = 0x00000005,
    GW_ENABLEDPOPUP = 0x00000006,
    GW_HWNDFIRST = 0x00000000,
    GW_HWNDLAST = 0x00000001,
    GW_HWNDNEXT = 0x00000002,
    GW_HWNDPREV = 0x00000003,
    GW_OWNER = 0x00000004,
}
