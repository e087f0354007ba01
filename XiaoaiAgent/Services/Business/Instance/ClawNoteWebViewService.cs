/*
 * Connects the note web page to a message channel instead of a WebView. Outgoing JSON goes to
 * MiClawBusinessCLRWrapper under the note topic. Incoming messages on that topic reach this object
 * through the MiClawUICLRWrapper callback and are handed to a XiaomiNoteWebMsgRouter on the WPF UI
 * thread. The parameterless Init must run first, since it registers this object for callbacks and
 * creates the router. Until then, incoming messages are dropped by the null-conditional call.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XiaoaiAgent.Services.Business.Interface;
using XiaoaiAgentCLR;
using RennoRen;
using RennoRen.Helper;
using RennoRen.JSNativeInterop;
using RennoRen.Services.UI.Interface;
using XiaoaiAgent.Services.UI.Interface;
using NLog;

namespace XiaoaiAgent.Services.Business.Instance
{
    internal class ClawNoteWebViewService : INoteWebViewService, RennoRen.Services.UI.Interface.IBaseUIService, MiClawUICLRWrapper
    {
        protected XiaomiNoteWebMsgRouter web_msg_router_ = null;
        public bool PostWebMessageAsJson(string web_message_as_json)
        {
            // The JSON is handed over unchanged and the method reports true whatever NotifyToClaw
            // does.
            MiClawBusinessCLRWrapper.GetInstance().NotifyToClaw(ClawMessageTopic.kXiaoaiNoteTopic, web_message_as_json);
            return true;
        }
        public void Init(CoreWebView2 core_web_view2, CoreWebView2Frame frame)
        {
            // no-op
        }
        public void Uninit()
        {
            // no-op
        }
        public bool ProcessWebResourceRequest(object sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            return true;
        }
        public void Init()
        {
            MiClawBusinessCLRWrapper.GetInstance().AddMiClawUICLRWrapperPtr(this);
            web_msg_router_ = new XiaomiNoteWebMsgRouter();
            web_msg_router_.Init();
        }

        void MiClawUICLRWrapper.OnClawMessageReceived(string topic, string msg)
        {
            // Messages on any other topic are ignored by this service.
            if (topic == ClawMessageTopic.kXiaoaiNoteTopic)
            {
                // BeginInvoke queues the routing and returns at once, so the router always runs on
                // the UI thread and never blocks the thread that delivered the message.
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    web_msg_router_?.OnMessageReceived(msg);
                });
            }
        }
    }
}
