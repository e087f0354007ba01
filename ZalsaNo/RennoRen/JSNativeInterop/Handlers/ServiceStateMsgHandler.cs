/*
 * Handles service-state web messages. The two registration messages store their id with
 * ISeviceStateService and then start either the native service checker or the system-event helper,
 * and a repair message goes straight to the native checker.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.Helper;
using RennoRen.Services.Business.Interface;
using RennoRen.Services.UI.Interface;


namespace RennoRen.JSNativeInterop.Handlers
{
    class ServiceStateMsgHandler : WebMsgHandler
    {
        /// <summary>
        /// Fixed at construction; it chooses which id slot the state-change registration writes to.
        /// </summary>
        private readonly bool is_rag_;
        public ServiceStateMsgHandler(bool isRag = false)
        {
            is_rag_ = isRag;
        }

        public void OnMessageReceived(JsMessage msg)
        {
            if (msg.Request?.Method == JsMethodDefine.kRegisterAIServiceStateChange)
                OnRegisterAIServiceStateChange(msg);
            else if (msg.Request?.Method == JsMethodDefine.kRepairAIService)
                OnRepairAIService(msg);
            else if (msg.Request?.Method == JsMethodDefine.kRegisterSessionNotify)
                OnRegisterSessionNotify(msg);
        }

        /// <summary>
        /// ServiceCheckerCLrWrapper.Init runs on every registration, even when the state service
        /// cannot be resolved, so registering twice calls it twice.
        /// </summary>
        public void OnRegisterAIServiceStateChange(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name},msg.Id:{msg.Id}");

            var stateService = IocHelper.Services?.GetService<ISeviceStateService>();
            if (is_rag_)
                stateService?.SetRegisterRagServiceStateChangeID(msg.Id);
            else
                stateService?.SetRegisterServiceStateChangeID(msg.Id);

            MiSmartShareClrWrapper.CommonSpace.ServiceCheckerCLrWrapper.GetInstance().Init();
        }
        public void OnRepairAIService(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name},msg.Id:{msg.Id}");
            // No id is stored for a repair; the message is logged and forwarded.
            MiSmartShareClrWrapper.CommonSpace.ServiceCheckerCLrWrapper.GetInstance().HandleRepairService();
        }

        /// <summary>
        /// The id is stored before SystemEventsHelper.Init is called, and Init runs even when the
        /// state service is missing.
        /// </summary>
        public void OnRegisterSessionNotify(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name},msg.Id:{msg.Id}");
            ISeviceStateService? stateService = IocHelper.Services?.GetService<ISeviceStateService>();
            stateService?.SetRegisterSessionNotifyID(msg.Id);
            SystemEventsHelper.Init();
        }
    }
}
