/*
 * Watches the whole desktop for two signals and raises events for them. A low-level mouse hook
 * reports left-button presses whose point fails the caller's inside-my-window check. A WinEvent
 * hook tracks which window holds focus and reports the window that just lost it. InstallAll and
 * UninstallAll share the hook handles and the callback delegates, and both can be called
 * repeatedly because each checks or resets the handles. Both hook types deliver callbacks through
 * the message loop of the installing thread, so InstallAll must run on a thread that pumps
 * messages, such as the UI thread.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ZalsaNo.Helper
{
    /// <summary>
    /// 同时监听：
    /// 1. 全局鼠标左键按下（包括桌面点击、标题栏）
    /// 2. 全局窗口焦点切换 (EVENT_OBJECT_FOCUS)
    ///
    /// 当检测到：
    /// - 用户从一个窗口切到另一个窗口
    /// - 用户点到了桌面或其他窗口
    /// 就触发 "失焦" 通知。
    /// </summary>
    public class WindowHookManager : IDisposable
    {
        // -------- WinAPI 常量和结构 --------
        private const int WH_MOUSE_LL = 14;
        /// <summary>
        /// Passed as both the minimum and the maximum of SetWinEventHook, so this is the only event
        /// type received.
        /// </summary>
        private const uint EVENT_OBJECT_FOCUS = 0x8005;   // 当某窗口获得焦点
        /// <summary>
        /// Out-of-context delivery runs the callback in this process, queued through the installing
        /// thread's message loop rather than inside the target process.
        /// </summary>
        private const uint WINEVENT_OUTOFCONTEXT = 0;

        private const int WM_LBUTTONDOWN = 0x0201;        // 鼠标左键按下

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT { public int x; public int y; }

        /// <summary>
        /// Sequential layout makes the managed struct match the native struct, so
        /// Marshal.PtrToStructure can read the hook's lParam directly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MSLLHOOKSTRUCT
        {
            public POINT pt;
            public uint mouseData;
            public uint flags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        // -------- WinAPI 委托定义 --------
        private delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

        private delegate void WinEventProc(IntPtr hWinEventHook, uint eventType, IntPtr hwnd,
            int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

        // -------- WinAPI 导入 --------
        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelMouseProc lpfn,
            IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax,
            IntPtr hmodWinEventProc, WinEventProc lpfnWinEventProc,
            uint idProcess, uint idThread, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern bool UnhookWinEvent(IntPtr hWinEventHook);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        // -------- 事件定义 --------
        public event Action<int, int>? MouseClickedOutside;            // 总鼠标挂钩
        /// <summary>
        /// Raised with the handle of the window that had focus before the new focus event,
        /// whichever process owns it.
        /// </summary>
        public event Action<IntPtr>? WindowFocusLost;                  // 失焦事件（总焦点挂钩）

        // -------- 内部变量 --------
        private IntPtr _mouseHook = IntPtr.Zero;
        private IntPtr _winEventHookFocus = IntPtr.Zero;
        /// <summary>
        /// Zero until the first focus event is seen, so the first event after install only records
        /// a window and raises nothing.
        /// </summary>
        private IntPtr _lastFocused = IntPtr.Zero;

        /// <summary>
        /// user32 keeps only a native function pointer to the marshaled delegate. If the delegate
        /// were collected while the hook is installed, the next callback would call freed code.
        /// </summary>
        private LowLevelMouseProc? _mouseProc;                // 保持引用防GC
        private WinEventProc? _winEventProc;                  // 同上

        /// <summary>
        /// Receives the screen point from the mouse hook and returns true when it lies inside the
        /// owner's window; it runs on every left press anywhere.
        /// </summary>
        private readonly Func<int, int, bool> _isInsideCheck; // 判断是否在自己窗口内

        public WindowHookManager(Func<int, int, bool> isInsideCheck)
        {
            _isInsideCheck = isInsideCheck;
        }

        // -------- 安装所有钩子 --------
        public void InstallAll()
        {
            // 安装全局鼠标钩子
            if (_mouseHook == IntPtr.Zero)
            {
                _mouseProc = MouseHookCallback;
                using (Process curProcess = Process.GetCurrentProcess())
                using (ProcessModule curModule = curProcess.MainModule!)
                {
                    // Thread id 0 makes the hook global to the desktop, and low-level hooks need a
                    // module handle, here the current main module.
                    _mouseHook = SetWindowsHookEx(WH_MOUSE_LL, _mouseProc,
                        GetModuleHandle(curModule.ModuleName), 0);
                }
            }

            // 安装全局焦点钩子
            if (_winEventHookFocus == IntPtr.Zero)
            {
                _winEventProc = WinEventCallback;
                // Process id 0 and thread id 0 subscribe to focus changes in every process and
                // thread.
                _winEventHookFocus = SetWinEventHook(
                    EVENT_OBJECT_FOCUS, EVENT_OBJECT_FOCUS,
                    IntPtr.Zero, _winEventProc,
                    0, 0, WINEVENT_OUTOFCONTEXT);
            }
        }

        // -------- 卸载所有钩子 --------
        public void UninstallAll()
        {
            // Each handle is zeroed after unhooking, so a second call does nothing and a later
            // InstallAll installs fresh hooks.
            if (_mouseHook != IntPtr.Zero)
            {
                UnhookWindowsHookEx(_mouseHook);
                _mouseHook = IntPtr.Zero;
            }

            if (_winEventHookFocus != IntPtr.Zero)
            {
                UnhookWinEvent(_winEventHookFocus);
                _winEventHookFocus = IntPtr.Zero;
            }

            // 清理委托引用，防止GC后被意外回收
            _mouseProc = null;
            // The delegates are released only after both hooks are removed, when native code can
            // no longer call them.
            _winEventProc = null;
        }

        // -------- 鼠标钩子回调 --------
        private IntPtr MouseHookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // A negative nCode means the hook must not process the message. Every mouse message
            // other than a left-button press passes straight through.
            if (nCode >= 0 && wParam.ToInt32() == WM_LBUTTONDOWN)
            {
                // For WH_MOUSE_LL, lParam points to the MSLLHOOKSTRUCT holding the cursor point in
                // screen coordinates.
                var hookStruct = Marshal.PtrToStructure<MSLLHOOKSTRUCT>(lParam);

                // 检查是否在自己窗口内
                if (!_isInsideCheck(hookStruct.pt.x, hookStruct.pt.y))
                {
                    // 鼠标点在外部（桌面、其他窗口、标题栏等）
                    MouseClickedOutside?.Invoke(hookStruct.pt.x, hookStruct.pt.y);
                }
            }
            // Every message is forwarded, handled or not, so other hooks in the chain still see it
            // and the click is never swallowed.
            return CallNextHookEx(_mouseHook, nCode, wParam, lParam);
        }

        // -------- 焦点变化回调 --------
        private void WinEventCallback(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild,
            uint dwEventThread, uint dwmsEventTime)
        {
            try
            {
                if (eventType == EVENT_OBJECT_FOCUS)
                {
                    // Example: focus goes to A and then to B. The first event only stores A; the
                    // second raises WindowFocusLost(A) and stores B. A repeated event for the same
                    // window raises nothing.
                    if (_lastFocused != IntPtr.Zero && _lastFocused != hwnd)
                    {
                        // 当从旧窗口转移到新窗口时触发失焦
                        // 注意：桌面本身也会作为一个窗口被报，所以桌面上点击也会产生失焦信号。
                        try { WindowFocusLost?.Invoke(_lastFocused); } catch { }
                    }
                    _lastFocused = hwnd;
                }
            }
            catch
            {
                // 忽略回调异常防止崩溃
            }
        }

        // -------- IDisposable接口实现 --------
        public void Dispose()
        {
            // There is no finalizer, so the hooks stay installed until Dispose or UninstallAll is
            // called.
            UninstallAll();
        }
    }
}
