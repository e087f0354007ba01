using Microsoft.Web.WebView2.Core;
using System;
using System.Windows;
using RennoRen;
using RennoRen.Helper;
using RennoRen.JSNativeInterop;
using XiaoaiAgent.Services.UI.Interface;

namespace XiaoaiAgent.Services.Business.Instance
{
    // 普通模式下的小米笔记页面（"mi-note" 子框架）：框架的网页消息交给 XiaomiNoteWebMsgRouter，回包经框架发回页面
    class NoteWebViewService : INoteWebViewService
    {
        protected XiaomiNoteWebMsgRouter? web_msg_router_ = null;
        private CoreWebView2Frame? frame_;

        /// <summary>
        /// Each call creates a fresh router and subscribes to the frame's WebMessageReceived; pair
        /// every call with Uninit.
        /// </summary>
        public void Init(CoreWebView2 core_web_view2, CoreWebView2Frame frame)
        {
            web_msg_router_ = new XiaomiNoteWebMsgRouter();
            web_msg_router_.Init();
            frame_ = frame;
            frame_.WebMessageReceived += OnWebMessageReceived;
        }

        /// <summary>
        /// Only the frame link is dropped; the router stays, and later posts are skipped.
        /// </summary>
        public void Uninit()
        {
            try
            {
                if (frame_ != null)
                {
                    frame_.WebMessageReceived -= OnWebMessageReceived;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, $"NoteWebViewService.Uninit exception: {ex.Message}");
            }
            finally
            {
                // Cleared even if unsubscribing throws, so later posts never reach a frame that
                // failed to detach.
                frame_ = null;
            }
        }

        virtual public void Init()
        {
        }

        public bool PostWebMessageAsJson(string web_message_as_json)
        {
            try
            {
                // Queued on the UI thread, where the frame is checked. A post after Uninit
                // therefore does nothing.
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        if (frame_ != null)
                        {
                            frame_.PostWebMessageAsJson(web_message_as_json);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(LogConsts.AppTag, $"NoteWebViewService.PostWebMessageAsJson exception: {ex.Message}");
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, $"NoteWebViewService.PostWebMessageAsJson BeginInvoke exception: {ex.Message}");
            }
            // Returns true even when the post is skipped or throws.
            return true;
        }

        protected void OnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            string? jsonMsg = args.WebMessageAsJson;
            // Only non-null messages are routed.
            if (jsonMsg is not null)
            {
                web_msg_router_?.OnMessageReceived(jsonMsg);
            }
        }

        // 笔记页面没有要由本地提供的资源
        public bool ProcessWebResourceRequest(object? sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            return false;
        }
    }
}
