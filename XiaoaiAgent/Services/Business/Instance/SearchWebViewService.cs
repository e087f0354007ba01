/*
 * Connects a WebView2 frame to a search message router on top of WebViewService. Init stores the
 * core view in the inherited field, keeps the frame, creates and initialises the router, and
 * subscribes to the frame's web messages only. JSON from the page is passed to the router, and
 * outgoing JSON is queued onto the WPF dispatcher and posted to the frame. Unint removes the
 * handler and clears both references.
 */
using RennoRen.Services.UI.Instance;
using Microsoft.Web.WebView2.Core;
using System.Windows;
using System;
using AISearchCLR;
using LogHelper = RennoRen.LogHelper;
using XiaoaiAgent.JSNativeInterop;
namespace XiaoaiAgent.Services.Business.Instance
{
    internal class SearchWebViewService : WebViewService
    {
        protected AISearchWebMsgRouter? web_msg_router_ = null;
        /// <summary>
        /// Set only by this Init and read by PostWebMessageAsJson and Unint.
        /// </summary>
        private CoreWebView2Frame? frame_;

        public override void Init(CoreWebView2 coreWebView2, CoreWebView2Frame frame)
        {
            // core_webview2_ is inherited from WebViewService, so Unint clears the base's
            // reference as well.
            core_webview2_ = coreWebView2;
            web_msg_router_ = new AISearchWebMsgRouter();
            web_msg_router_.Init();
            frame_ = frame;
            frame_.WebMessageReceived += OnWebMessageReceived;
        }


        public override void Unint()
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
                LogHelper.Error("Search ", $"SearchWebViewService.Unint exception: {ex.Message}");
            }
            finally
            {
                frame_ = null;
                core_webview2_ = null;
            }
        }

        /// <summary>
        /// Queued on the dispatcher because WebView2 objects belong to the UI thread. The frame is
        /// checked when the callback runs, and the return value is always true.
        /// </summary>
        public override bool PostWebMessageAsJson(string web_message_as_json)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        if (frame_ != null)
                        {
                            frame_.PostWebMessageAsJson(web_message_as_json);
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        LogHelper.Error("Search ", $"SearchWebViewService.PostWebMessageAsJson InvalidOperation: {ex.Message}");
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("Search ", $"SearchWebViewService.PostWebMessageAsJson exception: {ex.Message}");
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.Error("Search ", $"SearchWebViewService.PostWebMessageAsJson BeginInvoke exception: {ex.Message}");
            }
            return true;
        }

        /// <summary>
        /// The router is null until Init runs, so earlier messages are dropped.
        /// </summary>
        protected void OnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            string? jsonMsg = args.WebMessageAsJson;
            if (jsonMsg is not null)
            {
                web_msg_router_?.OnMessageReceived(jsonMsg);
            }
        }
    }
}
