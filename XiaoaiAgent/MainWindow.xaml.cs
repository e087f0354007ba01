using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Extensions.DependencyInjection;
using RennoRen;
using RennoRen.Helper;
using XiaoaiAgent.Helper;
using XiaoaiAgent.Pages;
using XiaoaiAgent.Services.UI.Instance;
using XiaoaiAgent.Services.UI.Interface;
using COPYDATASTRUCT = WindowAttributeWrapper.ParameterTypes.COPYDATASTRUCT;
using IWebViewService = XiaoaiAgent.Services.UI.Interface.IWebViewService;

namespace XiaoaiAgent
{
    /// <summary>
    /// 主窗口：承载 MainPage（WebView2），处理窗口消息
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Win32 message and command ids used by WndProc.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;
        private const int WM_COPYDATA = 0x004A;
        private const int WM_DISPLAYCHANGE = 0x007E;
        //ScreenCapture.exe 的结果
        private const int kCopyDataScreenCaptureFinishedMsgID = 5;
        private const int kCopyDataScreenCaptureCancelledMsgID = 6;

        private IntPtr hwnd_ = IntPtr.Zero;
        private bool need_reset_pos_ = false;

        public MainWindow()
        {
            InitializeComponent();
            Title = MainHelper.kMainWindowTitle;
            App.Current.MainWindow = this;
            ContentFrame.Navigate(new MainPage());
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The window handle exists only once the window has a source, so the hook is attached
            // on Loaded.
            hwnd_ = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(hwnd_)?.AddHook(WndProc);
            ResetWindowPos(true);
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            IocHelper.Services?.GetService<IWebViewService>()?.Unint();
        }

        private void OnWindowIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var id = RennoRen.JSNativeInterop.Defines.RegisterID.RegisterWindowsVisibleNotifyId;
            if (id > 0)
            {
                IocHelper.Services?.GetService<IWebViewService>()?.PostWebMessageAsJson(
                    JsonHelper.GenerateJsResponseJsonText(id, new JsonObject { ["visible"] = IsVisible }));
            }
        }

        //启动画面结束：窗口可以交给页面
        public void EndSplash()
        {
            LogHelper.Info(LogConsts.WindowModule, "EndSplash");
            SplashLayer.Visibility = Visibility.Collapsed;
        }

        //窗口回到屏幕工作区中央；show 时显示并置前
        public void ResetWindowPos(bool show)
        {
            var area = SystemParameters.WorkArea;
            // Recenters when any edge lies outside the work area or Left was never set (NaN).
            // Example: work area width 1920 and Width 800 give Left = 560.
            if (Left < area.Left || Top < area.Top || Left + Width > area.Right || Top + Height > area.Bottom || double.IsNaN(Left))
            {
                Left = area.Left + (area.Width - Width) / 2;
                Top = area.Top + (area.Height - Height) / 2;
            }
            // Remembers that a hidden window was repositioned without being shown, so
            // NeedResetWinodowPos shows it later.
            need_reset_pos_ = !show && !IsVisible;
            if (show)
            {
                Show();
                // Set after Show so a minimized window comes back restored.
                WindowState = WindowState.Normal;
                ForceActivate();
            }
        }

        //截图时主窗口被隐藏，截图结束后需要重新显示
        public bool NeedResetWinodowPos()
        {
            if (!need_reset_pos_)
            {
                return false;
            }
            ResetWindowPos(true);
            return true;
        }

        /// <summary>
        /// Windows may refuse SetForegroundWindow from a background thread. Briefly attaching input
        /// to the foreground thread lets the call go through. The input is detached in finally, and
        /// only if the attach succeeded.
        /// </summary>
        public bool ForceActivate()
        {
            Activate();
            var foreground = DocCtrlHelper.GetForegroundWindow();
            if (foreground == hwnd_)
            {
                return true;
            }
            var currentThreadId = DocCtrlHelper.GetWindowThreadProcessId(hwnd_, out _);
            var foregroundThreadId = foreground == IntPtr.Zero ? 0 : DocCtrlHelper.GetWindowThreadProcessId(foreground, out _);
            bool attached = foregroundThreadId != 0 && foregroundThreadId != currentThreadId
                && DocCtrlHelper.AttachThreadInput(currentThreadId, foregroundThreadId, true);
            try
            {
                return DocCtrlHelper.SetForegroundWindow(hwnd_);
            }
            finally
            {
                if (attached)
                {
                    DocCtrlHelper.AttachThreadInput(currentThreadId, foregroundThreadId, false);
                }
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_SYSCOMMAND:
                    // The system uses the low four bits of wParam internally, so they are masked
                    // before comparing with SC_CLOSE.
                    if ((wParam.ToInt64() & 0xFFF0) == SC_CLOSE)
                    {
                        // The page is notified before hiding. handled = true stops the default
                        // close, so the window is hidden instead of destroyed.
                        IocHelper.GetService<ICommonService>()?.PostMsgToWeb("register_window_close");
                        Hide();
                        handled = true;
                    }
                    break;
                case WM_DISPLAYCHANGE:
                    // After a display change the window is recentered without being shown.
                    ResetWindowPos(false);
                    break;
                case WM_COPYDATA:
                    var text = Marshal.PtrToStringAuto(Marshal.PtrToStructure<COPYDATASTRUCT>(lParam).lpData) ?? "";
                    OnCopyData(wParam.ToInt32(), text);
                    handled = true;
                    break;
            }
            return IntPtr.Zero;
        }

        private void OnCopyData(int id, string text)
        {
            LogHelper.Info(LogConsts.WindowModule, $"OnCopyData, id:{id}, text:{text}");
            if (id == kCopyDataScreenCaptureFinishedMsgID)
            {
                ScreenCaptureService.GetInstance().OnScreenCaptureFinished(text);
            }
            else if (id == kCopyDataScreenCaptureCancelledMsgID)
            {
                ScreenCaptureService.GetInstance().OnScreenCaptureCancelled();
            }
            else if (id == MainHelper.kCopyDataNavigatePageMsgID)
            {
                NavigatePage(text);
            }
            else if (id == MainHelper.kCopyDataSecondStartMsgID)
            {
                var helper = MainHelper.GetInstance();
                // A fresh Args object keeps flags from an earlier start from carrying over.
                helper.Args = new XiaoaiCommandArgs();
                // Arguments are split on spaces only, and empty pieces are dropped.
                helper.ProcessCommandLine(text.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                if (helper.Args.LaunchScreenCapture)
                {
                    ScreenCaptureService.GetInstance().LaunchScreenCapture(0, true);
                    helper.Args.LaunchScreenCapture = false;
                    // A second start that asks for screen capture does not show the main window.
                    return;
                }
                ResetWindowPos(true);
                if (helper.Args.Wakeup || helper.Args.KeyboardWakeup != (int)WakeupKind.None)
                {
                    // Voice wakeup takes precedence over a keyboard wakeup kind.
                    var kind = helper.Args.Wakeup ? WakeupKind.Voice : (WakeupKind)helper.Args.KeyboardWakeup;
                    IocHelper.GetService<IAivsInteractionService>()?.OnWakeup(kind);
                }
                if (helper.Args.NavigatePage != -1)
                {
                    NavigatePage(helper.Args.NavigatePage.ToString());
                }
            }
        }

        private void NavigatePage(string page)
        {
            // Text that is not an integer page id is ignored, and the window stays as it is.
            if (int.TryParse(page, out var pageId))
            {
                ResetWindowPos(true);
                IocHelper.GetService<ICommonService>()?.PostNavigateMsgToWeb((CommonService.WebPage)pageId);
                //命令行给的页面只跳转一次
                MainHelper.GetInstance().Args.NavigatePage = -1;
            }
        }
    }
}
