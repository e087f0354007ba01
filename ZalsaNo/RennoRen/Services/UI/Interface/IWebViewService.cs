/*
 * Contract for the search window's WebView2 bridge, which other code looks up to post JSON replies
 * and to read resource requests.
 */
using Microsoft.Web.WebView2.Core;

namespace RennoRen.Services.UI.Interface
{
    interface IWebViewService : IBaseUIService
    {
        /// <summary>
        /// The frame defaults to null, so a caller can attach to the main view alone.
        /// </summary>
        void Init(CoreWebView2 core_web_view2, CoreWebView2Frame frame = null);
        void Unint();

        bool PostWebMessageAsJson(string web_message_as_json);

        //向核心WebView2对象postMsg
        bool PostWebMessageAsJsonToCoreWebView(string web_message_as_json);

        void Reload();
        bool ProcessWebResourceRequest(Object sender, CoreWebView2WebResourceRequestedEventArgs args);

        /// <summary>
        /// Passes a memory target level straight to the core WebView2.
        /// </summary>
        void SetCoreViewMemoryUsage(CoreWebView2MemoryUsageTargetLevel level);
    }
}
