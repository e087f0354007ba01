/*
 * Handles window-level requests from the web page. OnMessageReceived picks a method by the
 * request's Method string. Those methods close, minimize, show or resize the main window, record
 * callback ids for later notifications, or start the separate agent executable. A null request or
 * an unknown method name does nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using NativeApiWrapper;
using System.Text.Json.Nodes;
using System.Windows;
using ZalsaNo.Helper;
using RennoRen;
using RennoRen.Helper;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.JSNativeInterop.Handlers;
using RennoRen.Services.UI.Interface;
using static NativeApiWrapper.BusinessHelper;

namespace ZalsaNo.JSNativeInterop.Handlers
{
    internal class WindowMsgHandler : WebMsgHandler
    {
        /// <summary>
        /// The null-conditional reads leave a null Request equal to no name, so the message falls
        /// through every branch without error.
        /// </summary>
        public void OnMessageReceived(JsMessage msg)
        {
            if (msg.Request?.Method == "window_minimize")
                this.OnMinimize(msg.Request);
            else if (msg.Request?.Method == "window_close")
                this.OnClose(msg.Request);
            else if (msg.Request?.Method == "set_window_active")
                this.OnActive(msg.Request);
            else if (msg.Request?.Method == "register_intent")
                this.OnRegisterIntent(msg.Id);
            else if (msg.Request?.Method == "register_session_notify")
                this.OnRegisterSessionNotify(msg.Id);
            else if (msg.Request?.Method == "window_resize")
                this.OnWindowResize(msg.Request);
            else if (msg.Request?.Method == "window_jump")
                this.OnWindowJump(msg);
        }

        public void OnClose(JsRequest request)
        {
            LogHelper.Info(LogConsts.AppTag, "WindowMsgHandler OnClose");
            // Closes the main window; the request's contents are not read.
            App.Current.MainWindow.Close();
        }

        public void OnMinimize(JsRequest request)
        {
            LogHelper.Info(LogConsts.AppTag, "WindowMsgHandler OnMinimize");

            App.Current.MainWindow.WindowState = System.Windows.WindowState.Minimized;
        }

        public void OnActive(JsRequest request)
        {
            LogHelper.Info(LogConsts.AppTag, "WindowMsgHandler OnActive");
            // Shares the show, restore and activate sequence used elsewhere, which runs
            // synchronously on the UI thread.
            ZalsaNo.Helper.AISearchMainHelper.ShowMainWindow();
        }

        /// <summary>
        /// Stores the id for later intent messages. If the launch arguments held a search query, it
        /// runs that query once and clears it, so a second registration does not repeat the search.
        /// </summary>
        public void OnRegisterIntent(long id)
        {
            LogHelper.Info(LogConsts.AppTag, "WindowMsgHandler OnRegisterIntent");
            RegisterID.RegisterIntentId = id;

            MainHelper main_helper = MainHelper.GetInstance();
            if (!string.IsNullOrEmpty(main_helper.Args.SearchQuery))
            {
                main_helper.FileSearchForce(main_helper.Args.SearchQuery);
                //force cmd
                main_helper.Args.SearchQuery = string.Empty;
            }
        }

        public void OnRegisterSessionNotify(long id)
        {
            LogHelper.Info(LogConsts.AppTag, $"WindowMsgHandler OnRegisterSessionNotify(),id:{id} ");
            // Only stores the id; nothing is sent back here.
            RegisterID.RegisterSessionNotifyId = id;
        }

        public void OnWindowResize(JsRequest request)
        {
            // Zero means missing: a size stays 0 when its key is absent or its node is null, and
            // then no resize happens.
            int width = 0, height = 0;

            LogHelper.Info(LogConsts.AppTag, "WindowMsgHandler OnWindowResize()");
            if (request?.Params != null)
            {
                JsonNode jsonNode;
                if (request.Params.TryGetPropertyValue("width", out jsonNode))
                    width = Convert.ToInt32(jsonNode?.ToString());
                if (request.Params.TryGetPropertyValue("height", out jsonNode))
                    height = Convert.ToInt32(jsonNode?.ToString());
            }

            if (width != 0 && height != 0)
            {
                Rect workArea = ScreenHelper.GetCurrentScreenWorkingArea(App.Current.MainWindow);
                // Moves the window up so the new height ends at the working area's bottom.
                // Example: Top 600, height 500, Bottom 1040; 1100 is past 1040, so Top becomes
                // 540.
                if ((App.Current.MainWindow.Top + height) > workArea.Bottom)
                    App.Current.MainWindow.Top = workArea.Bottom - height;

                // The width is applied without a matching check against the working area's right
                // edge.
                App.Current.MainWindow.Width = width;
                App.Current.MainWindow.Height = height;                
            }
        }

        /// <summary>
        /// 打开Agent主程序，并跳转到对应界面
        /// </summary>
        public void OnWindowJump(JsMessage msg)
        {
            var request = msg.Request;

            // Agent主程序 EXE 文件路径
            string agentExePath = GetAppInfo(AppConsts.AppID, AISearchCLR.AppInfoParam.kInstallPath);
            // Joins the install directory and the executable name with a single backslash.
            agentExePath += "\\" + AppConsts.ExeFileNameOfXiaoaiAgent;

            int nav_target = 0;
            JsonNode? targetNode;
            if (request?.Params != null && request.Params.TryGetPropertyValue("target", out targetNode))
            {
                nav_target = Convert.ToInt32(targetNode?.ToString());
            }

            // A missing, null or zero target starts nothing and sends no reply to the page.
            if (nav_target != 0)
            {
                // Example: target 3 gives the argument --nav="3".
                var args = string.Format("--nav=\"{0}\"", nav_target);

                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo procInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = agentExePath,
                    UseShellExecute = true,
                    Arguments = args,
                };

                proc.StartInfo = procInfo;
                // With UseShellExecute the shell starts the executable. If Start throws, the reply
                // below is never sent.
                proc.Start();

                var send_msg = new JsonObject();
                send_msg["status"] = 0;//success
                // Replies status 0 under the request's id once the process has started, through
                // the IWebViewService found in the container, if one is there.
                IocHelper.Services?.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id, send_msg));
            }
        }
    }
}
