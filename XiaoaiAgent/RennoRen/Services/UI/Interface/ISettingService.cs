/*
 * Binds a CoreWebView2, posts JSON and reloads; unlike the other WebView service contracts, it
 * does not extend IBaseUIService.
 */
using Microsoft.Web.WebView2.Core;

namespace RennoRen.Services.UI.Interface
{
    public interface ISettingService
    {
        void Init(CoreWebView2 core_web_view2);
        void Unint();
        bool PostWebMessageAsJson(string web_message_as_json);
        void Reload();
    }
}
