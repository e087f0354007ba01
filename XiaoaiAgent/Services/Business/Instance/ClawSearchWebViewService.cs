/*
 * Subclass of WebViewService for the search page. It sends JSON to MiClawBusinessCLRWrapper under
 * the search topic instead of posting to a WebView. The overridden Init registers this object for
 * callbacks and creates the AISearchWebMsgRouter. Search-topic messages then arrive through
 * OnClawMessageReceived and are passed to that router on the UI thread.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Interop;
using XiaoaiAgent.JSNativeInterop;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XiaoaiAgent.Services.Business.Interface;
using XiaoaiAgent.Services.UI.Interface;
using XiaoaiAgentCLR;
using RennoRen;
using RennoRen.Helper;
using RennoRen.JSNativeInterop;
using RennoRen.Services.Business.Interface;
using NLog;
using RennoRen.Services.UI.Instance;

namespace XiaoaiAgent.Services.Business.Instance
{
    internal class ClawSearchWebViewService : WebViewService, MiClawUICLRWrapper
    {
        protected AISearchWebMsgRouter web_msg_router_ = null;
        public override bool PostWebMessageAsJson(string web_message_as_json)
        {
            MiClawBusinessCLRWrapper.GetInstance().NotifyToClaw(ClawMessageTopic.kXiaoaiSearchTopic, web_message_as_json);
            return true;
        }

        public override void Init()
        {
            MiClawBusinessCLRWrapper.GetInstance().AddMiClawUICLRWrapperPtr(this);
            web_msg_router_ = new AISearchWebMsgRouter();
            web_msg_router_.Init();
        }

        void MiClawUICLRWrapper.OnClawMessageReceived(string topic, string msg)
        {
            // Other topics are ignored, and a message arriving before Init finds no router and is
            // dropped.
            if (topic == ClawMessageTopic.kXiaoaiSearchTopic)
            {
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    web_msg_router_?.OnMessageReceived(msg);
                });
            }
        }
    }
}
