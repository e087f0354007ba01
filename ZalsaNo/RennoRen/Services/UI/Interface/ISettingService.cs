/*
 * Settings window bridge: attaching to a core WebView2, detaching, posting JSON and reloading.
 */
using Microsoft.Web.WebView2.Core;

namespace RennoRen.Services.UI.Interface
{
    //『IWebViewService』为跟搜索窗口交互的具体实现，『ISettingService』为跟设置窗口交互的具体实现
    public interface ISettingService
    {
        void Init(CoreWebView2 core_web_view2);
        void Unint();

        bool PostWebMessageAsJson(string web_message_as_json);
        void Reload();
    }
}
