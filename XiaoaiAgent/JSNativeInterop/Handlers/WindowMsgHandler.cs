/*
 * Maps window-related requests from the web page, routed by method name through WebMsgRouter, onto
 * the WPF main window and application. Most handlers act once on the current main window. The size
 * and state registration handlers instead save the request's id, so later window events can be
 * posted back to the page as JSON responses tagged with that id. Each post fetches an
 * IWebViewService from IocHelper and is skipped when none resolves. The visibility and session
 * registrations only store the id in shared static RegisterID fields.
 */
using System;
using System.Text.Json;
using System.Windows;
using System.Web;
using XiaoaiAgent.Helper;
using XiaoaiAgent.Services.UI.Interface;
using XiaoaiAgent.JSNativeInterop.Defines;
using RennoRen;
using System.Text.Json.Nodes;

namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    class WindowMsgHandler
    {
        /// <summary>
        /// Id of the register_window_size_changed request. It stays 0 until that request arrives,
        /// and each later registration overwrites it.
        /// </summary>
        private long WindowsSizeChangedID_ = 0;
        /// <summary>
        /// Id of the register_window_state_changed request, used to tag minimize notifications.
        /// </summary>
        private long WindowsStateChangedID_ = 0;
        /// <summary>
        /// Each string key is the method name the page sends; the router calls the paired handler
        /// with the parsed JsMessage.
        /// </summary>
        public WindowMsgHandler(WebMsgRouter router)
        {
            router.AddMethod("request_minimize_window", OnMinimize);
            router.AddMethod("request_max_window", OnMax);
            router.AddMethod("request_restore_window", OnRestore);
            router.AddMethod("request_close_window", OnClose);
            router.AddMethod("request_show_main_window", OnShowMainWindow);
            router.AddMethod("register_window_size_changed", RegisterWindowSizeChanged);
            router.AddMethod("request_set_window_topmost", OnSetTopmost);
            router.AddMethod("request_exit_app", OnRequestExit);
            router.AddMethod("register_window_close", RegisterWindowClose);
            router.AddMethod("request_hide_splash", OnRequestHideSplash);
            router.AddMethod("register_window_state_changed", RegisterWindowStateChanged);
            router.AddMethod("register_window_visible_changed", RegisterWindowVisibleChanged);
            router.AddMethod("register_session_notify", OnRegisterSessionNotify);
            router.AddMethod("request_get_window_topmost", OnRequestGetWindowTopmost);
        }


        private void OnMinimize(JsMessage msg)
        {
            LogHelper.Info(LogConsts.WindowModule, "WindowMsgHandler OnMinimize");
            App.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        private void OnMax(JsMessage msg)
        {
            LogHelper.Info(LogConsts.WindowModule, "WindowMsgHandler OnMax");
            App.Current.MainWindow.WindowState = WindowState.Maximized;
        }

        private void OnRestore(JsMessage msg)
        {
            LogHelper.Info(LogConsts.WindowModule, "WindowMsgHandler OnRestore");
            App.Current.MainWindow.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Closing only hides the main window, so the app keeps running; request_exit_app is the
        /// path that shuts it down.
        /// </summary>
        private void OnClose(JsMessage msg)
        {
            LogHelper.Info(LogConsts.WindowModule, "WindowMsgHandler OnClose,Hide");
            App.Current.MainWindow.Hide();
        }
        private void OnShowMainWindow(JsMessage msg)
        {
            LogHelper.Info(LogConsts.WindowModule, "WindowMsgHandler OnShowMainWindows");
            MainHelper.ShowMainWindow();
        }

        /// <summary>
        /// Each call overwrites the stored id and adds another SizeChanged subscription. After two
        /// registrations, each resize posts two messages, both with the latest id.
        /// </summary>
        private void RegisterWindowSizeChanged(JsMessage msg)
        {
            WindowsSizeChangedID_ = msg.Id;
            LogHelper.Info(LogConsts.WindowModule, $"WindowMsgHandler RegisterWindowSizeChanged,id:{WindowsSizeChangedID_}");
            App.Current.MainWindow.SizeChanged += MainWindow_SizeChanged;
        }

        /// <summary>
        /// Sends the new width and height as doubles under the registered id, e.g.
        /// {"width":800,"height":600}. If no web view service resolves, the update is dropped.
        /// </summary>
        private void MainWindow_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            LogHelper.Info(LogConsts.WindowModule, $"WindowMsgHandler MainWindow_SizeChanged ,new width:{e.NewSize.Width}," +
                $"new height:{e.NewSize.Height}");
            JsonObject sizeInfo = new JsonObject() { { "width", e.NewSize.Width }, { "height", e.NewSize.Height } };
            var webViewService = IocHelper.GetService<IWebViewService>();
            if (webViewService != null)
            {
                webViewService.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(WindowsSizeChangedID_,
                    sizeInfo, 0));
            }   
        }

        /// <summary>
        /// Reads the topmost flag from the request params and applies it directly; no response is
        /// posted back.
        /// </summary>
        private void OnSetTopmost(JsMessage msg)
        {
            bool topmost = JsonHelper.GetValueByKey<bool>(msg.Request.Params, "topmost");
            Application.Current.MainWindow.Topmost = topmost;
            LogHelper.Info(LogConsts.WindowModule, $"WindowMsgHandler OnSetTopmost,query id:{msg.Id},topmost:{topmost}");
        }

        //关闭软件
        private void OnRequestExit(JsMessage msg)
        {
            LogHelper.Info(LogConsts.WindowModule, $"WindowMsgHandler OnRequestExit,query id:{msg.Id}");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Subscribes to nothing here. It passes the method name, the request id and the negation
        /// of Persistent to ICommonService.AddMethodID, and does nothing if that service does not
        /// resolve.
        /// </summary>
        private void RegisterWindowClose(JsMessage msg)
        {
            LogHelper.Info(LogConsts.WindowModule, $"WindowMsgHandler RegisterWindowClose,id:{msg.Id}");
            var CommonService = IocHelper.GetService<ICommonService>();
            if (CommonService != null)
            {
                CommonService.AddMethodID(msg.Request.Method, msg.Id, !(bool)msg.Persistent);
            }
        }

        //隐藏启动画面
        private void OnRequestHideSplash(JsMessage msg)
        {
            LogHelper.Info(LogConsts.WindowModule, $"WindowMsgHandler OnRequestHideSplash");
            // Only a window of the MainWindow type has a splash to end; any other main window
            // makes this a no-op.
            if (Application.Current.MainWindow is MainWindow mainwindow)
            {
                mainwindow.EndSplash();
            }
        }

        /// <summary>
        /// As with the size registration, repeating this adds another StateChanged subscription and
        /// overwrites the id.
        /// </summary>
        private void RegisterWindowStateChanged(JsMessage msg)
        {
            LogHelper.Info(LogConsts.WindowModule, $"WindowMsgHandler RegisterWindowStateChanged,id:{msg.Id}");
            WindowsStateChangedID_ = msg.Id;
            App.Current.MainWindow.StateChanged += OnMainWindowStateChanged;
        }
        private void RegisterWindowVisibleChanged(JsMessage msg)
        {
            LogHelper.Info(LogConsts.WindowModule, $"WindowMsgHandler RegisterWindowVisibleChanged,id:{msg.Id}");
            // Only records the id in a shared static field; no event is subscribed here.
            RennoRen.JSNativeInterop.Defines.RegisterID.RegisterWindowsVisibleNotifyId = msg.Id;
        }

        private void OnMainWindowStateChanged(object sender, EventArgs e)
        {
            if (sender is Window window)
            {
                // Only minimizing is reported; restoring or maximizing posts nothing. The status
                // sent is WindowState cast to int, which is 1 for Minimized.
                if(window.WindowState == WindowState.Minimized)
                {
                    LogHelper.Info(LogConsts.WindowModule, $"WindowMsgHandler OnWindowStateChanged,state:{window.WindowState}");
                    var data= new JsonObject() { { "status",(int)window.WindowState} };
                    var webViewService = IocHelper.GetService<IWebViewService>();
                    if (webViewService !=null )
                    {
                        webViewService.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(WindowsStateChangedID_,
                            data,0));
                    }
                }
            }

        }
        private void OnRegisterSessionNotify(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AppTag, $"WindowMsgHandler OnRegisterSessionNotify(),id:{msg.Id} ");
            // Stores the id in a shared static field; this class never posts with it.
            RennoRen.JSNativeInterop.Defines.RegisterID.RegisterSessionNotifyId = msg.Id;
        }

        /// <summary>
        /// Unlike the registrations, this answers the request itself, replying once under the
        /// request's own id with {"topmost":true} or {"topmost":false}.
        /// </summary>
        private void OnRequestGetWindowTopmost(JsMessage msg)
        {
            LogHelper.Info(LogConsts.WindowModule, $"WindowMsgHandler OnRequestGetWindowTopmost");
            JsonObject responseobj = new JsonObject();
            responseobj.Add("topmost",Application.Current.MainWindow.Topmost);
            var webViewService = IocHelper.GetService<IWebViewService>();
            if (webViewService != null)
            {
                webViewService.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(
                    msg.Id, responseobj, 0));
            }
        }
    }
}
