/*
 * Runs an external screen-capture program for the web page and reports the result back to it as a
 * JSON message. LaunchScreenCapture checks the lock screen, login and privacy authorization, hides
 * the main window if it is showing, picks the request id, and then starts ScreenCapture.exe from
 * the application's own folder. The program's outcome comes back later through
 * OnScreenCaptureFinished or OnScreenCaptureCancelled, which both go through
 * SendScreenCaptureResponse. Only a success posts a message to the web view. Other outcomes just
 * restore the main window, using the need_show_main_ flag that the launch path sets.
 */
using NativeApiWrapper;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using XiaoaiAgent.Helper;
using XiaoaiAgent.Services.UI.Interface;
using RennoRen;
namespace XiaoaiAgent.Services.UI.Instance
{
    class ScreenCaptureService
    {
        /// <summary>
        /// Lazy builds the single instance on the first GetInstance call, and its default mode
        /// makes that creation thread-safe.
        /// </summary>
        static private Lazy<ScreenCaptureService> instance_ = new(() => { return new ScreenCaptureService(); });
        static public ScreenCaptureService GetInstance()
        {
            return instance_.Value;
        }
        public enum ScreenCaptureStatus
        {
            kScreenCaptureStatusSuccess,  //截图成功
            kScreenCaptureStatusCancel,   //截图取消
            kScreenCaptureStatusFailed,   //截图失败
        }

        /// <summary>
        /// Set by OnRegisterScreenCapture. Used as the response id for captures launched from
        /// outside.
        /// </summary>
        private long registered_callback_id_ = 0;
        private bool launch_by_outside_ = false;
        /// <summary>
        /// True while the main window was hidden, or has to be shown, and has not been brought back
        /// yet. ResetNeedShow clears it.
        /// </summary>
        private bool need_show_main_ = false;
        public Int64 ScreenCaptureReqId { get; set; } = 0;

        public void OnRegisterScreenCapture(Int64 id)
        {
            LogHelper.Info(GetType().Name, $"OnRegisterScreenCapture,id:{id}");
            registered_callback_id_ = id;
            ScreenCaptureReqId = id;
        }
        public void LaunchScreenCapture(Int64 id, bool launch_by_outside)
        {
            // On a locked screen the method returns with no response and no window change.
            if (BusinessHelper.IsScreenLocked())
            {
                LogHelper.Info(GetType().Name, $"LaunchScreenCapture,screen is locked,id:{id},launch_by_outside:{launch_by_outside}");
                return;
            }
            // The work is queued on the UI dispatcher, so the caller returns at once while window
            // access happens on the UI thread.
            App.Current.Dispatcher.BeginInvoke(async () =>
            {
                LogHelper.Info(GetType().Name, $"LaunchScreenCapture,id:{id},launch_by_outside:{launch_by_outside}");
                try
                {
                    if (!AccountService.IsLogin ||
                            !JSNativeInterop.Handlers.PrivacyMsgHandler.IsAuthorizated)
                    {
                        LogHelper.Info($"[]", $"LaunchScreenCapture, IsLogin:{AccountService.IsLogin}," +
                            $"IsAuthorizated:{JSNativeInterop.Handlers.PrivacyMsgHandler.IsAuthorizated}");
                        // When the user is not logged in or not authorized, the main window is
                        // brought forward and no capture response is sent.
                        need_show_main_ = true;
                        ResetNeedShow();
                        (App.Current.MainWindow as MainWindow)?.ResetWindowPos(true);
                        return;
                    }
                    // The window is hidden only when it is visible and not minimized. The 200 ms
                    // pause lets the hide take effect before the capture process starts.
                    if (App.Current.MainWindow.Visibility == Visibility.Visible &&
                        App.Current.MainWindow.WindowState != WindowState.Minimized)
                    {
                        need_show_main_ = true;
                        App.Current.MainWindow.Hide();
                        await Task.Delay(200);
                    }
                    ScreenCaptureReqId = id;
                    launch_by_outside_ = launch_by_outside;
                    // Outside launches answer under the registered callback id instead of the id
                    // passed in.
                    if (launch_by_outside_)
                    {
                        ScreenCaptureReqId = registered_callback_id_;
                    }
                    string? path = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName;
                    // A null module path makes GetParent throw, and the catch below handles it.
                    string captureExePath = Directory.GetParent(path).FullName;
                    captureExePath += "\\ScreenCapture.exe";
                    if (!File.Exists(captureExePath))
                    {
                        LogHelper.Info(GetType().Name, $"OnRequestScreenCapture,query id:{id},LaunchScreenCapture");
                        // A failure status posts nothing. It only restores the main window.
                        SendScreenCaptureResponse(ScreenCaptureStatus.kScreenCaptureStatusFailed, "");
                        ResetNeedShow();
                        (App.Current.MainWindow as MainWindow)?.ResetWindowPos(true);
                        return;
                    }
                    ProcessStartInfo processStartInfo = new ProcessStartInfo()
                    {
                        FileName = captureExePath,
                        UseShellExecute = true,
                        Arguments = "--xiaoai",
                    };
                    // No wait on the process here; its result arrives through
                    // OnScreenCaptureFinished or OnScreenCaptureCancelled.
                    Process.Start(processStartInfo);
                }
                catch (Exception ex)
                {
                    // Exceptions are only logged. No response is sent, and a hidden window stays
                    // hidden.
                    LogHelper.Error(GetType().Name, $"LaunchScreenCapture, exception: {ex}");
                }
            });
        }
        public void OnScreenCaptureFinished(string path)
        {
            LogHelper.Info(GetType().Name, "OnScreenCaptureFinished,path:" + path);
            // Cuts everything after ".png" and then keeps only the file name, so "C:\a\shot.png|x"
            // becomes "shot.png". Without ".png" file_end is -1 and the first three characters are
            // kept.
            int file_end = path.LastIndexOf(".png");
            path = path.Substring(0, file_end + 4);
            int last_backsplash_index = path.LastIndexOf("\\");
            if (last_backsplash_index != -1)
            {
                path = path.Substring(last_backsplash_index + 1);
            }
            SendScreenCaptureResponse(ScreenCaptureStatus.kScreenCaptureStatusSuccess, path);
        }
        public void OnScreenCaptureCancelled()
        {
            LogHelper.Info(GetType().Name, "OnScreenCaptureCancelled");
            SendScreenCaptureResponse(ScreenCaptureStatus.kScreenCaptureStatusCancel, "");
        }
        private void SendScreenCaptureResponse(ScreenCaptureStatus status, string path)
        {
            // Non-success posts nothing. If NeedResetWinodowPos is true the flag is just cleared;
            // otherwise ResetNeedShow may bring the window forward.
            if (status != ScreenCaptureStatus.kScreenCaptureStatusSuccess)
            {
                if ((App.Current.MainWindow as MainWindow)?.NeedResetWinodowPos() ?? false)
                {
                    need_show_main_ = false;
                    return;
                }
                this.ResetNeedShow();
                return;
            }
            LogHelper.Info(GetType().Name, $"SendScreenCaptureResponse,ScreenCaptureStatus:{status},path:{path}");

            // The status is sent as its integer value, which is 0 for success.
            JsonObject result = new JsonObject
            {
                ["status"] = (Int64)status,
                ["path"] = path
            };
            // The request id lets the web side match this response to its request.
            string result_text = JsonHelper.GenerateJsResponseJsonText(ScreenCaptureReqId, result);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(result_text);
            launch_by_outside_ = false;
            // The window is brought forward after every success, and need_show_main_ is left
            // unchanged.
            MainHelper.SetMainForeground();
        }
        private void ResetNeedShow()
        {
            // The window is foregrounded once per set flag; later calls do nothing until the flag
            // is set again.
            if (need_show_main_)
            {
                need_show_main_ = false;
                MainHelper.SetMainForeground();
            }
        }
    }
}
