/*
 * Same shape as the Rag WebView contract, except that teardown is spelled Uninit; it extends
 * RennoRen's IBaseUIService directly, so its parameterless Init comes from there.
 */
using Microsoft.Web.WebView2.Core;

namespace XiaoaiAgent.Services.UI.Interface
{
    internal interface INoteWebViewService : RennoRen.Services.UI.Interface.IBaseUIService
    {
        void Init(CoreWebView2 core_web_view2, CoreWebView2Frame frame = null);
        void Uninit();
        bool PostWebMessageAsJson(string web_message_as_json);
        bool ProcessWebResourceRequest(object sender, CoreWebView2WebResourceRequestedEventArgs args);
    }
}
