/*
 * Handles the web page's subscription to AI service status and its manual repair request.
 * Registration stores the message ID with IServiceStateService, so later status updates can be
 * addressed to it. The first registration on a handler instance starts the service checker; later
 * ones just ask for the current state. Repair is passed straight to the checker singleton.
 */
using System.Reflection;
using XiaoaiAgentCLR.CommonSpace;
using XiaoaiAgent.JSNativeInterop.Defines;
using XiaoaiAgent.Services.UI.Interface;
using XiaoaiAgent.Helper;
using RennoRen;


namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    internal class ServiceStateMsgHandler
    {
        public ServiceStateMsgHandler(WebMsgRouter router)
        {
            router.AddMethod("register_service_state_changed", OnRegisterAIServiceStateChange);

            router.AddMethod("request_repair_service", OnRepairAIService);
        }

        /// <summary>
        /// Per-instance flag; after the first registration has started the checker it stays false
        /// for the rest of this handler's life.
        /// </summary>
        private bool first_register_ = true;
        /// <summary>
        /// 注册生态服务状态变化通知，记录消息ID
        /// 首次注册时开启生态服务检测，否则直接请求当前服务状态
        /// </summary>
        /// <param name="msg"></param>
        void OnRegisterAIServiceStateChange(JsMessage msg)
        {
            // The ID is stored before any check or state request, so the result that follows can
            // already be addressed to the page.
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},msg.ID:{msg.Id}",nameof(OnRegisterAIServiceStateChange));
            //record ID
            IocHelper.GetService<IServiceStateService>()?.SetRegisterServiceStateChangeID(msg.Id);
            //开启AIService检测
            if (first_register_) { 
                //首次打开小爱，强制开启检测生态服务
                first_register_ = false;
                ServiceCheckerCLrWrapper.GetInstance().Init();
            }
            else//非首次打开小爱直接请求AIService状态，不触发检测生态服务
            {
                IocHelper.GetService<IServiceStateService>()?.OnRequestServiceState();
            }
        }

        /// <summary>
        /// 手动修复AIService
        /// </summary>
        /// <param name="msg"></param>
        void OnRepairAIService(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},msg.ID:{msg.Id}",nameof(OnRepairAIService));
            // Sends no reply here; any outcome must come back through the registered status
            // message ID.
            ServiceCheckerCLrWrapper.GetInstance().HandleRepairService();
        }
    }
}
