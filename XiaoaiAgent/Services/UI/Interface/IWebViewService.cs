/*
 * Declares two IWebViewService interfaces with the same name in different namespaces, each
 * extending the IBaseUIService of its own namespace. The XiaoaiAgent one binds a CoreWebView2 and
 * adds home navigation and a drop-state update carrying a file list. The RennoRen one accepts an
 * optional frame, posts straight to the CoreWebView2, handles resource requests and sets a
 * memory-usage target level.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;

namespace XiaoaiAgent.Services.UI.Interface
{
    internal interface IWebViewService : IBaseUIService
    {
        void Init(CoreWebView2 core_web_view2);
        void Unint();
        bool PostWebMessageAsJson(string web_message_as_json);
        void Reload();
        void GoHome();
        void SetDropState(Int64 msgid, bool is_drop, List<string> fileList);
    }
}

namespace RennoRen.Services.UI.Interface
{
    internal interface IWebViewService : IBaseUIService
    {
        void Init(CoreWebView2 core_web_view2, CoreWebView2Frame frame = null);
        void Unint();
        bool PostWebMessageAsJson(string web_message_as_json);
        bool PostWebMessageAsJsonToCoreWebView(string web_message_as_json);
        void Reload();
        bool ProcessWebResourceRequest(object sender, CoreWebView2WebResourceRequestedEventArgs args);
        void SetCoreViewMemoryUsage(CoreWebView2MemoryUsageTargetLevel level);
    }
}
