/*
 * Hosts a frame that shows either a cold-boot page or a web container page, and hooks its own
 * Win32 message loop through HwndSource. On load it installs that hook, sets the window style and
 * positions the window on the primary screen. On a cold boot it also turns itself into a tool
 * window that hides half a second later. WM_COPYDATA messages are routed by their wParam id,
 * either to the search service or to code that shows the window, tracks startup or runs a search.
 * A WindowHookManager, created once by InitWindowHookMgr, reports clicks outside the window and
 * focus loss, and either may hide the window. Hooks are installed while the window is visible and
 * removed when it is hidden, and the same visibility change raises or lowers the WebView2 memory
 * target.
 */
using AISearchCLR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using RennoRen;
using RennoRen.Helper;
using RennoRen.Services.Business.Interface;
using RennoRen.Services.UI.Interface;
using WindowAttributeWrapper;
using WindowAttributeWrapper.ParameterTypes;
using ZalsaNo.Helper;
using ZalsaNo.Pages;

namespace ZalsaNo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Native handle captured in OnLoaded. It stays IntPtr.Zero until then, which
        /// IsPointInsideWindow and EnsureWindowOnScreen test before any Win32 call.
        /// </summary>
        private IntPtr hwnd_;
        private HwndSource hwnd_source_;

        private const int WM_SETTINGCHANGE = 0x001A;
        private const int WM_DWMCOMPOSITIONCHANGED = 0x031E;

        private const int WM_THEMECHANGED = 0x031A;
        private const int WM_DISPLAYCHANGE = 0x007E;

        private const int WM_COPYDATA = 0x004A;
        private const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// Compared against the wParam of WM_SYSCOMMAND in WndProc.
        /// </summary>
        private const int SC_CLOSE = 0xF060;
        private const int GWL_EXSTYLE = -20;
        /// <summary>
        /// Added to the extended style on a cold boot; Win32 tool windows are left out of the
        /// taskbar and Alt+Tab.
        /// </summary>
        private const int WS_EX_TOOLWINDOW = 0x00000080;

        /// <summary>
        /// Set through SetColdBoot before Loaded fires. ShowContent consumes it once and clears it,
        /// so the next ShowContent call navigates to the web container instead.
        /// </summary>
        private bool _coldBoot = false;
        /// <summary>
        /// Becomes true once the web container page has been navigated to, so later ShowContent
        /// calls never navigate again.
        /// </summary>
        private bool _businessStart = false;
        private WindowHookManager _hookManager;
        /// <summary>
        /// Id of this process, recorded at the end of OnLoaded. OnWindowFocusLost compares against
        /// it so that focus moving to another window of this process does not hide the window. It
        /// stays 0 before load.
        /// </summary>
        private uint _wpfProcessId; 

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Converts a point in place from logical to physical coordinates for the monitor the
        /// window is on.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "LogicalToPhysicalPointForPerMonitorDPI")]
        private static extern bool LogicalToPhysicalPointForPerMonitorDPI(IntPtr hWnd, ref POINT lpPoint);

        /// <summary>
        /// Four ints in the order left, top, right, bottom, which is the layout GetWindowRect
        /// writes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        } 
        /// <summary>
        /// Has no StructLayout attribute, but C# structs default to sequential layout, so it
        /// marshals as x then y.
        /// </summary>
        public struct POINT
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// WndProc compares the wParam of WM_COPYDATA with these ids to choose a handler. Any other
        /// value is marked handled but ignored.
        /// </summary>
        private int kCopyDataSearchFileFolderMsgID = 1;
        private int kCopyDataSearchFileOpenWindowMsgID = 2;
        private int kCopyDataSearchFileSearchMsgID = 3;
        private int kCopyDataAiSearchSwitchMsgID = 4;
        private int kCopyDataAiIndexPathMsgID = 5;
        private int kCopyDataTimeOfCreateIndexMsgID = 6;


        public MainWindow()
        {
            InitializeComponent();
            // Registers this instance as the application main window even before it is shown.
            // PrintMainWindowPosition, OnWindowIsVisibleChanged and AccountService all reach it
            // through App.Current.MainWindow.
            App.Current.MainWindow = this;
        }

        /// <summary>
        /// Only has an effect if called before Loaded fires, because OnLoaded reads the flag to
        /// pick the tool-window style, the delayed hide and the cold boot page.
        /// </summary>
        public void SetColdBoot(bool coldBoot)
        {
            _coldBoot = coldBoot;
        }

        /// <summary>
        /// Centers the window horizontally and puts its top a quarter of the way down the primary
        /// work area. The work area is in physical pixels, so it is divided by the window's DPI
        /// scale to get WPF units. For example, a 1920x1040 work area at 144 DPI gives a scale of
        /// 1.5. With Width 800, Left = (1280 - 800) / 2 = 240 and Top = 693.3 / 4 ≈ 173.3. It needs
        /// the window handle, so it only works once the handle exists.
        /// </summary>
        private void AdjustWindowPos()
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            var screen_width = (double)System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
            var screen_height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
            var dpi = (double)WindowAttributeWrapper.Methods.GetDpiForWindow(new WindowInteropHelper(this).Handle) / 96;
            Left = (screen_width / dpi - Width) / 2;
            Top = screen_height / dpi / 4;
        }

        /// <summary>
        /// Event handlers are detached before Dispose, so no hook callback reaches a closed window.
        /// A failure here is only logged and does not stop the WebView service teardown below.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            try
            {
                if (_hookManager != null)
                {
                    _hookManager.MouseClickedOutside -= OnMouseClickedOutside;
                    _hookManager.WindowFocusLost -= OnWindowFocusLost;
                    _hookManager.Dispose();
                    _hookManager = null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(LogConsts.AppTag, $"OnWindowClosed, hook dispose exception: {ex}");
            }

            IocHelper.Services?.GetService<IWebViewService>()?.Unint();

        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // ProcessRenderMode is process-wide, so every WPF window in this process renders in
            // software from here on.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

            hwnd_ = new WindowInteropHelper(this).Handle;
            hwnd_source_ = HwndSource.FromHwnd(hwnd_);
            // WndProc sees this window's messages ahead of WPF's own handling; setting handled
            // there stops further processing of that message.
            hwnd_source_.AddHook(new HwndSourceHook(this.WndProc));

            InitWindowStyle(LocalSettingsHelper.UnitTestMark);
            // On a cold boot the window is created and loaded but hides itself shortly after, and
            // as a tool window it stays out of the taskbar.
            if (_coldBoot)
            {
                int extendedStyle = GetWindowLong(hwnd_, GWL_EXSTYLE);
                SetWindowLong(hwnd_, GWL_EXSTYLE, extendedStyle | WS_EX_TOOLWINDOW);
                // Deliberately not awaited: OnLoaded continues at once and the hide is queued
                // later.
                DelayHideWindowAsync();
            }
            AdjustWindowPos();

            // Called after positioning. On a cold boot this shows ColdBootPage and clears
            // _coldBoot.
            ShowContent(LocalSettingsHelper.UnitTestMark);
            _wpfProcessId = (uint)System.Environment.ProcessId;
        }

        /// <summary>
        /// Waits 500 ms, then queues Hide on the UI dispatcher, so the hide runs on the UI thread
        /// whatever thread resumes after the delay.
        /// </summary>
        async private Task DelayHideWindowAsync()
        {
            await Task.Delay(500);
            App.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Hide();
            }));
        }


        /// <summary>
        /// Creates the hook manager only once; later calls do nothing. IsPointInsideWindow is
        /// handed over as the hit test. If InstallAll throws, the manager is kept with its handlers
        /// attached, and the next time the window becomes visible it tries to install again.
        /// </summary>
        public void InitWindowHookMgr()
        {
            if (_hookManager == null)
            {
                _hookManager = new WindowHookManager(IsPointInsideWindow);
                _hookManager.MouseClickedOutside += OnMouseClickedOutside;
                _hookManager.WindowFocusLost += OnWindowFocusLost;

                try
                {
                    _hookManager.InstallAll();
                }
                catch (Exception ex)
                {
                    LogHelper.Info(LogConsts.AppTag, $"InstallAll exception: {ex}");
                }
            }
        }
        /// <summary>
        /// With the debug switch on, the window gets a normal single border. Otherwise the
        /// background is black with alpha 1 of 255, which is nearly invisible.
        /// </summary>
        private void InitWindowStyle(int debugSwitch)
        {
            if (debugSwitch == DebugSwitchState.On)
            {
                this.WindowStyle = WindowStyle.SingleBorderWindow;
            }
            else
            {
                Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(1, 0, 0, 0));
            }
        }

        /// <summary>
        /// Navigation runs as a small state machine, and the flag argument plays no part in it. The
        /// first call on a cold boot shows ColdBootPage. The next call shows WebContainerPage and
        /// sets _businessStart. Every call after that returns without navigating.
        /// </summary>
        public void ShowContent(int flag=0)
        {
            if (_coldBoot)
            {
                ContentFrame.Navigate(new ColdBootPage());
                _coldBoot = false;
                return;
            }
            if (_businessStart)
            {
                return;
            }
            ContentFrame.Navigate(new WebContainerPage());
            _businessStart = true;
        }

        /// <summary>
        /// Logs the main window bounds in WPF units, truncated to int. Right and bottom are
        /// computed from the actual size.
        /// </summary>
        public void PrintMainWindowPosition()
        {
            var main_left = (int)App.Current.MainWindow.Left;
            var main_top = (int)App.Current.MainWindow.Top;
            var window_width = (int)App.Current.MainWindow.ActualWidth;
            var window_height = (int)App.Current.MainWindow.ActualHeight;
            var right_x = main_left+ window_width;
            var btm_y = main_top+window_height;

            LogHelper.Info(LogConsts.WindowModule,$"PrintMainWindowPosition LeftAndTop=[{main_left},{main_top}],rightAndBottom=[{right_x},{btm_y}]");
        }

        /// <summary>
        /// Returns IntPtr.Zero for every message; only the handled flag differs between cases.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // After a resolution or monitor change, EnsureWindowOnScreen runs 150 ms later at
                // background priority and pulls the window back into the nearest monitor's work
                // area.
                case WM_DISPLAYCHANGE:
                    {
                        LogHelper.Info(LogConsts.WindowModule, "Received a message of system screen resolution or multiple monitor switching");
                        base.Dispatcher.BeginInvoke(new Action(async () => {
                            await Task.Delay(150);
                            EnsureWindowOnScreen();
                        }), DispatcherPriority.Background);
                    }
                    break;
                // A system close, such as Alt+F4 or the caption button, shuts the whole
                // application down. Setting handled stops WPF's default close.
                case WM_SYSCOMMAND:
                    {
                        var command_type = wParam.ToInt64();
                        if (command_type == SC_CLOSE)
                        {
                            App.Current.Shutdown();
                            handled = true;
                        }
                        break;
                    }
                // Theme and DWM composition changes are left unhandled and pass on to WPF.
                case WM_THEMECHANGED:
                case WM_DWMCOMPOSITIONCHANGED:
                    break;
                // lParam points to the sender's COPYDATASTRUCT, which is only valid while this
                // message is being processed. Each handler therefore has to read it synchronously.
                case WM_COPYDATA:
                    if (wParam == kCopyDataSearchFileFolderMsgID)
                    {
                        IocHelper.Services?.GetService<ISearchService>()?.OnSearchPathUpdate(lParam);
                    }
                    else if (wParam == kCopyDataAiSearchSwitchMsgID)
                    {
                        IocHelper.Services?.GetService<ISearchService>()?.OnAiSearchSwitchUpdate(lParam);
                    }
                    else if (wParam == kCopyDataAiIndexPathMsgID)
                    {
                        IocHelper.Services?.GetService<ISearchService>()?.OnAiIndexPathUpdate(lParam);
                    }
                    else if (wParam == kCopyDataTimeOfCreateIndexMsgID)
                    {
                        IocHelper.Services?.GetService<ISearchService>()?.OnTimeOfCreateIndexUpdate(lParam);
                    }
                    else if (wParam == kCopyDataSearchFileOpenWindowMsgID)
                    {
                        // Shows the window first, then reads the startup mode out of the same
                        // payload.
                        DisplayMainWindow();
                        JudgeIfTrackEventOfStartup(lParam);
                    }
                    else if (wParam == kCopyDataSearchFileSearchMsgID)
                    {
                        // Shows the window, decodes the query from the payload, stores it in Args
                        // and forces a file search with it.
                        AISearchMainHelper.ShowMainWindow();
                        var search_query = MainHelper.GetMsgFromIntptr(lParam);
                        MainHelper.GetInstance().Args.SearchQuery = search_query;
                        MainHelper.GetInstance().FileSearchForce(search_query);
                    }
                    // Any WM_COPYDATA counts as handled, including ids that match no branch.
                    handled = true;
                    break;
                default:
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The login status query runs on the thread pool and is not awaited, so the message
        /// handler returns without waiting for it.
        /// </summary>
        private void DisplayMainWindow()
        {
            AISearchMainHelper.ShowMainWindow();
            Task.Run(new Action(() =>
            {
                AccountBusinessCLRWrapper.GetInstance().HandleGetLoginStatus();
            }));
        }

        /// <summary>
        /// Treats lpData as a string and tracks a startup event only when cbData is above zero and
        /// the text parses as an int. For example, "2" is tracked as mode 2, while "abc" or an
        /// empty payload tracks nothing.
        /// </summary>
        private void JudgeIfTrackEventOfStartup(IntPtr lParam)
        {
            var copy_data = Marshal.PtrToStructure<COPYDATASTRUCT>(lParam);
            var startupModeText = Marshal.PtrToStringAuto(copy_data.lpData);

            if (copy_data.cbData > 0)
            {
                var iStartupMode = 0;
                if (int.TryParse(startupModeText, out iStartupMode))
                {
                    LogHelper.Info(LogConsts.WindowModule, $"TrackEventOfStartup iStartupMode: {iStartupMode}");
                    MainHelper.TrackEventOfStartupOfAiSearchBar(iStartupMode);
                }
            }
        }

        /// <summary>
        /// Minimizing triggers a working-set shrink.
        /// </summary>
        private void OnWindowStateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                LogHelper.Info(LogConsts.AppTag, "OnWindowStateChanged(),WindowState is Minimized");
                MemoryCracker.ForceShrinkWsSize();
            }
        }

        /// <summary>
        /// When hidden, the WebView2 memory target drops to Low, the working set is shrunk and the
        /// hooks are removed, with any removal error swallowed. When shown, the window is
        /// activated, status notifications go out and the hooks are reinstalled. Both paths end by
        /// applying the chosen memory target. Before InitWindowHookMgr runs, _hookManager is null
        /// and both hook calls do nothing.
        /// </summary>
        private void OnWindowIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var memory_usage_target = CoreWebView2MemoryUsageTargetLevel.Normal;

            if (IsVisible == false)
            {
                memory_usage_target = CoreWebView2MemoryUsageTargetLevel.Low;
                MemoryCracker.ForceShrinkWsSize();
                try
                {
                    _hookManager?.UninstallAll();
                }
                catch { }
            }
            else
            { 
                App.Current.MainWindow.Activate();
                MainHelper.NotifyOfflineLargeModelStatus();

                MainHelper.NotifyAiSearchSwitchStatus();
                MainHelper.NotifyAiSearchNoteSwitchStatus();

                try
                {
                    _hookManager?.InstallAll();
                }
                catch (Exception ex)
                {
                    LogHelper.Info(LogConsts.AppTag, $"InstallAll exception: {ex}");
                }
            }
            IocHelper.Services?.GetService<IWebViewService>()?.SetCoreViewMemoryUsage(memory_usage_target);
        }


        /// <summary>
        /// Converts the window rectangle with the per-monitor DPI call and compares it to the hook
        /// point with inclusive edges. For example, with a rect of (100,100)-(900,700), a point at
        /// (900,700) counts as inside. It returns false when there is no handle, when GetWindowRect
        /// fails or when anything throws.
        /// </summary>
        private bool IsPointInsideWindow(int hookX, int hookY)
        {
            try
            {
                if (hwnd_ != IntPtr.Zero && GetWindowRect(hwnd_, out RECT win_rect))
                {
                    POINT physicalTopLeft = new POINT { x = win_rect.left, y = win_rect.top };
                    POINT physicalBottomRight = new POINT { x = win_rect.right, y = win_rect.bottom };
                    LogicalToPhysicalPointForPerMonitorDPI(hwnd_, ref physicalTopLeft);
                    LogicalToPhysicalPointForPerMonitorDPI(hwnd_, ref physicalBottomRight);
                    return (hookX >= physicalTopLeft.x &&
                            hookX <= physicalBottomRight.x &&
                            hookY >= physicalTopLeft.y &&
                            hookY <= physicalBottomRight.y);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(LogConsts.AppTag, $"IsPointInsideWindow exception: {ex}");
            }
            return false;
        }

        /// <summary>
        /// The work is queued to the dispatcher so IsVisible and Hide run on the UI thread. The
        /// finally block always removes the hooks, even if the window was already hidden. They come
        /// back when the window becomes visible again.
        /// </summary>
        private void OnMouseClickedOutside(int x, int y)
        {
            App.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try 
                {
                    if (this.IsVisible)
                    {
                        LogHelper.Info(LogConsts.AppTag, "Mouse clicked outside window (via WindowHookManager). Hiding window.");
                        this.Hide();
                    }
                }
                finally
                {
                    try 
                    {
                        _hookManager?.UninstallAll();
                    }
                    catch { }
                }
            }));
        }

        /// <summary>
        /// The window is checked in this order. If it is not visible, nothing happens. If there is
        /// no foreground window, it hides. If the foreground belongs to this process, it stays. If
        /// the web container's WebView2 browser process owns the foreground, it stays. If no
        /// WebView2 is available, it stays. Otherwise it hides.
        /// </summary>
        private void OnWindowFocusLost(IntPtr oldFocusedHwnd)
        {
            if (!IsVisible) return; 

            try
            {
                IntPtr currentForeground = DocCtrlHelper.GetForegroundWindow();
                if (currentForeground == IntPtr.Zero)
                {
                    LogHelper.Info(LogConsts.WindowModule, "No foreground window found. Hiding.");
                    App.Current.Dispatcher.BeginInvoke(new Action(() => Hide()));
                    return;
                }

                GetWindowThreadProcessId(currentForeground, out uint newFocusProcessId);

                if (newFocusProcessId == _wpfProcessId)
                {
                    return; 
                }

                // Whenever the frame is not showing a WebContainerPage with a live CoreWebView2,
                // for example during the cold boot page, focus loss never hides the window.
                if (ContentFrame.Content is WebContainerPage page && page.WV2?.CoreWebView2 != null)
                {
                    try
                    {
                        if (newFocusProcessId == page.WV2.CoreWebView2.BrowserProcessId)
                        {
                            return;
                        }
                        // An exception while reading BrowserProcessId is swallowed, so the code
                        // falls through to hiding.
                        LogHelper.Info(LogConsts.WindowModule, "wv2 lost focus");
                    }
                    catch { }
                }
                else
                {
                    LogHelper.Info(LogConsts.WindowModule, "WebView2 not initialized or not available. Cannot check against its process ID.");
                    return;
                }


                LogHelper.Info(LogConsts.WindowModule, "Global focus completely lost. Hiding window.");
                App.Current.Dispatcher.BeginInvoke(new Action(() => Hide()));
            }
            catch (Exception ex)
            {
                LogHelper.Info(LogConsts.WindowModule, $"OnWindowFocusLost exception: {ex}");
            }
        }

        /// <summary>
        /// Returns true at once if this window already has the foreground. Otherwise it attaches
        /// this window's thread input to the foreground thread, so that SetForegroundWindow is
        /// allowed to take focus. It then returns the result of SetForegroundWindow.
        /// </summary>
        public bool ForceActivateMainWindow()
        {
            LogHelper.Info(LogConsts.WindowModule, "ForceActivateMainWindow() begin");
            var foreground_window = DocCtrlHelper.GetForegroundWindow();

            if(foreground_window == hwnd_)
            {
                return true;
            }

            var currentThreadId = DocCtrlHelper.GetWindowThreadProcessId(hwnd_, out _);
            // With no foreground window the thread id is 0, which skips the attach step.
            var foregroundThreadId = foreground_window == IntPtr.Zero ? 0 : DocCtrlHelper.GetWindowThreadProcessId(foreground_window, out _);
           
            LogHelper.Info(LogConsts.WindowModule, $"ForceActivateMainWindow(), foregroundThreadId: {foregroundThreadId}, currentThreadId: {currentThreadId}");
            var attachSuccess = false;
            var activated = false; 
            try
            {
                if (foregroundThreadId != 0 && foregroundThreadId != currentThreadId)
                {
                    
                    attachSuccess = DocCtrlHelper.AttachThreadInput(currentThreadId, foregroundThreadId, true);
                    if (!attachSuccess)
                    {
                        LogHelper.Info(LogConsts.WindowModule, "ForceActivateMainWindow() AttachThreadInput() fail");
                    }
                }
                activated = DocCtrlHelper.SetForegroundWindow(hwnd_);    
                LogHelper.Info(LogConsts.WindowModule, $"ForceActivateMainWindow(), SetForegroundWindow() bFlag: {activated}");
            }
            finally
            {
                // Detaches only when the attach succeeded, so the two input queues are never left
                // joined.
                if (attachSuccess)
                {
                    var detached = DocCtrlHelper.AttachThreadInput(currentThreadId, foregroundThreadId, false);
                    LogHelper.Info(LogConsts.WindowModule, $"ForceActivateMainWindow(), AttachThreadInput(false) bResult: {detached}");

                }
            }
            return activated; 
        }

        /// <summary>
        /// Works in physical screen pixels and moves the window 50 pixels inside whichever
        /// work-area edge it crosses, keeping its size. For example, with a 0..1920 work area and a
        /// 400-wide window at left 1700, the right edge is 2100, so newLeft = 1920 - 400 - 50 =
        /// 1470. For a window wider than the work area both horizontal checks fire, and the
        /// right-edge value wins because it is assigned last.
        /// </summary>
        public void EnsureWindowOnScreen()
        {
            try
            {
                if (hwnd_ == IntPtr.Zero) return;

                var hMonitor = DocCtrlHelper.MonitorFromWindow(hwnd_, DocCtrlHelper.MONITOR_DEFAULTTONEAREST);
                if (hMonitor == IntPtr.Zero) return;

                var mi = new DocCtrlHelper.MONITORINFO();
                // GetMonitorInfo requires cbSize to be set to the struct size before the call.
                mi.cbSize = Marshal.SizeOf(typeof(DocCtrlHelper.MONITORINFO));

                if (DocCtrlHelper.GetMonitorInfo(hMonitor, ref mi))
                {
                    var workArea = mi.rcWork;

                    DocCtrlHelper.RECT windowRect;
                    DocCtrlHelper.GetWindowRect(hwnd_, out windowRect);

                    int w = windowRect.right - windowRect.left;
                    int h = windowRect.bottom - windowRect.top;

                    bool adjust = false;
                    int newLeft = windowRect.left;
                    int newTop = windowRect.top;

                    if (windowRect.left < workArea.left)
                    {
                        newLeft = workArea.left+50;
                        adjust = true;
                    }
                    if (windowRect.right > workArea.right)
                    {
                        newLeft = workArea.right - w-50;
                        adjust = true;
                    }
                    if (windowRect.top < workArea.top)
                    {
                        newTop = workArea.top+50;
                        adjust = true;
                    }
                    if (windowRect.bottom > workArea.bottom)
                    {
                        newTop = workArea.bottom - h-50;
                        adjust = true;
                    }

                    if (adjust)
                    {
                        LogHelper.Info(LogConsts.WindowModule, $"window overflow screen, old TopAndndleft={windowRect.left},{windowRect.top},now adjust position of window, new TopAndndleft={newLeft},{newTop}");
                        // Moves the window without resizing it, changing its z-order or activating
                        // it.
                        DocCtrlHelper.SetWindowPos(hwnd_, IntPtr.Zero, newLeft, newTop, 0, 0,
                            DocCtrlHelper.SWP_NOSIZE | DocCtrlHelper.SWP_NOZORDER | DocCtrlHelper.SWP_NOACTIVATE);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.WindowModule, "EnsureWindowOnScreen catch except: "+ e.Message);
             }
        }
    }
}
