/*
 * Extends the shared WebView service so that JSON web messages from the page are forwarded to an
 * AISearchWebMsgRouter. Init runs the base setup first, then creates the router and subscribes;
 * Unint unsubscribes after the base teardown.
 */
using Microsoft.Web.WebView2.Core;
using RennoRen;
using RennoRen.Services.UI.Instance;
using ZalsaNo.JSNativeInterop;

namespace ZalsaNo.Services.UI.Instance
{
    internal class AISearchWebViewService : WebViewService
    {
        protected AISearchWebMsgRouter web_msg_router_;
        public override void Init(CoreWebView2 coreWebView2, CoreWebView2Frame frame)
        {
            base.Init(coreWebView2,frame);

            
            web_msg_router_ = new AISearchWebMsgRouter();
            web_msg_router_.Init();


            core_webview2_.WebMessageReceived += OnWebMessageReceived;
        }

        public override void Unint()
        {
            base.Unint();
            // The null check lets Unint run without throwing when no core WebView is held.
            if (core_webview2_ != null) core_webview2_.WebMessageReceived -= OnWebMessageReceived;
        }

        protected void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            var message = args.WebMessageAsJson;
            // Messages are forwarded only when they have non-null JSON text.
            if (message != null)
            {
                web_msg_router_?.OnMessageReceived(message);
            }
        }
    }
}
