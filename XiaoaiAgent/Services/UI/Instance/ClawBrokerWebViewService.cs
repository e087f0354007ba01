/*
 * Stands in for the web view by routing messages through the MiClaw business wrapper instead of a
 * CoreWebView2. Outgoing JSON given to PostWebMessageAsJson is sent to the claw on the
 * conversation topic. Incoming claw messages on that topic go to a WebMsgRouter on the UI
 * dispatcher. The parameterless Init must run first, to register with the wrapper and create the
 * router. The remaining IWebViewService members are empty or only log.
 */
using AivsInteractionClrWrapper;
using Microsoft.Web.WebView2.Core;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Threading;
using System.Xaml;
using XiaoaiAgent.Helper;
using XiaoaiAgent.JSNativeInterop;
using XiaoaiAgent.Services.UI.Interface;
using XiaoaiAgentCLR;
using RennoRen;

namespace XiaoaiAgent.Services.UI.Instance
{
    internal class ClawBrokerWebViewService : XiaoaiAgent.Services.UI.Interface.IWebViewService, XiaoaiAgent.Services.UI.Interface.IBaseUIService, XiaoaiAgentCLR.MiClawUICLRWrapper
    {
        private XiaoaiAgent.JSNativeInterop.WebMsgRouter web_msg_router_;
        // IBaseUIService
        public void Init()
        {
            // Registers with the wrapper before the router exists; the null-conditional call in
            // OnClawMessageReceived covers a message arriving in that gap.
            MiClawBusinessCLRWrapper.GetInstance().AddMiClawUICLRWrapperPtr(this);
            web_msg_router_ = new XiaoaiAgent.JSNativeInterop.WebMsgRouter();
            web_msg_router_.Init();
        }
        #region MiClawUICLRWrapper

        /// <summary>
        /// Messages on any other topic are dropped. Routing happens on the UI thread via
        /// BeginInvoke.
        /// </summary>
        void XiaoaiAgentCLR.MiClawUICLRWrapper.OnClawMessageReceived(string topic, string msg)
        {
            if (topic == ClawMessageTopic.kXiaoaiConversationTopic)
            {
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    web_msg_router_?.OnMessageReceived(msg);
                });
            }
        }

        #endregion

        #region IWebViewService
        public void Init(CoreWebView2 coreWebView2)
        {
            LogHelper.Info(LogConsts.AppTag, "ClawBrokerWebViewService, Init.");
        }
        public void Unint()
        {
        }

        /// <summary>
        /// Returns true unconditionally; the caller learns nothing about delivery.
        /// </summary>
        public bool PostWebMessageAsJson(string web_message_as_json)
        {
            MiClawBusinessCLRWrapper.GetInstance().NotifyToClaw(ClawMessageTopic.kXiaoaiConversationTopic,
                            web_message_as_json);
            return true;
        }

        public void SetDropState(long msgid, bool is_drop, List<string> fileList)
        {
            
        }

        public void Reload()
        {
            LogHelper.Info(LogConsts.AppTag, "WebViewService Reload.");
          
        }

        public void GoHome()
        {
        }
        #endregion
    }
}
