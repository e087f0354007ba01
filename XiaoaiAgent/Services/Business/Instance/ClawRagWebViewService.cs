/*
 * Connects the RAG web page to a message channel. PostWebMessageAsJson sends JSON to
 * MiClawBusinessCLRWrapper under the RAG topic. Init registers this object for callbacks and
 * creates the RagWebMsgRouter. Incoming RAG-topic messages go to that router on the UI thread. A
 * message on the common RAG topic is treated as a load signal, which tells IRagUIService that the
 * web view has loaded. The WebView2 Init, Unint and resource hook do nothing.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XiaoaiAgentCLR;
using RennoRen.Helper;
using RennoRen.JSNativeInterop;
using RennoRen.Services.UI.Interface;
using RennoRen;
using NLog;

namespace XiaoaiAgent.Services.Business.Instance
{
    internal class ClawRagWebViewService : IRagWebViewService, IBaseUIService, MiClawUICLRWrapper
    {
        protected RagWebMsgRouter web_msg_router_ = null;

        public void Init(CoreWebView2 core_web_view2, CoreWebView2Frame frame)
        {
            // no-op
        }

        /// <summary>
        /// Reached from the common-topic message, not from a WebView2 event; it only triggers the
        /// load-status sync.
        /// </summary>
        private void OnNavigationCompleted()
        {            
            SyncServiceState();
        }

        public void Unint()
        {
            // no-op
        }

        public bool PostWebMessageAsJson(string web_message_as_json)
        {
            MiClawBusinessCLRWrapper.GetInstance().NotifyToClaw(ClawMessageTopic.kXiaoaiRagTopic, web_message_as_json);
            return true;            
        }

        public virtual void Init()
        {
            MiClawBusinessCLRWrapper.GetInstance().AddMiClawUICLRWrapperPtr(this);
            web_msg_router_ = new RagWebMsgRouter();
            web_msg_router_.Init();
        }

        void MiClawUICLRWrapper.OnClawMessageReceived(string topic, string msg)
        {
            // Logged before any topic check, so every callback and its full message text reach the
            // debug log.
            LogHelper.Debug(this.GetType().Name, $"---OnClawMessageReceived, topic: {topic}, query: {msg}");
            if (topic == ClawMessageTopic.kXiaoaiRagTopic)
            {
                Application.Current.Dispatcher.BeginInvoke(() =>
                {                    
                    // A message arriving before Init has created the router is dropped by the
                    // null-conditional call.
                    web_msg_router_?.OnMessageReceived(msg);
                });
            }
            else if (topic == ClawMessageTopic.kXiaoaiRagCommonTopic)
            {
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    OnNavigationCompleted();
                });
            }
        }

        private void SyncServiceState()
        {
            // Always reports true; if no IRagUIService is registered, the null-conditional call
            // makes this do nothing.
            IocHelper.GetService<IRagUIService>()?.OnSyncWebViewLoadStatus(true);
        }

        /// <inheritdoc/>
        public bool ProcessWebResourceRequest(object sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            return true;
        }
    }
}
