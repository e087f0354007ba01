/*
 * Init takes a CoreWebView2 and an optional frame that is null by default, and it overloads the
 * parameterless Init from IBaseUIService; posting JSON and handling resource requests both return
 * bool.
 */
using Microsoft.Web.WebView2.Core;
using RennoRen.Services.UI.Interface;

namespace RennoRen.Services.UI.Interface
{
    internal interface IRagWebViewService: IBaseUIService
    {
        void Init(CoreWebView2 core_web_view2, CoreWebView2Frame frame = null);
        void Unint();
        bool PostWebMessageAsJson(string web_message_as_json);
        bool ProcessWebResourceRequest(object sender, CoreWebView2WebResourceRequestedEventArgs args);
    }
}
