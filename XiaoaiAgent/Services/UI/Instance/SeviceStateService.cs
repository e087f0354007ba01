/*
 * Forwards service state changes to the web page. Init registers this object with the service
 * checker. Each OnServiceStateChange caches the status and posts the service type with status 1 or
 * 0, under the id from SetRegisterServiceStateChangeID. OnRequestServiceState replays the cached
 * status as the agent service.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using System.Text.Json.Nodes;
using XiaoaiAgent.Helper;
using XiaoaiAgent.Services.UI.Interface;
using XiaoaiAgentCLR.CommonSpace;
using RennoRen;
namespace XiaoaiAgent.Services.UI.Instance
{
    class SeviceStateService : IServiceStateService, IServiceCheckerWrapperUI
    {
        public void SetRegisterServiceStateChangeID(long id)
        {
            register_service_state_change_id_ = id;
        }
        public void Init()
        {
            ServiceCheckerCLrWrapper.GetInstance().AddUI(this);
        }
        public void OnServiceStateChange(ServiceTypeWrapper service_type, bool service_status)
        {
            service_status_ = service_status;
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},service_status:{service_status}");

            var args_json_object = new JsonObject();
            args_json_object.Add("service_type", (int)service_type);
            args_json_object.Add("status", service_status ? 1 : 0);

            IocHelper.Services?.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.
                GenerateJsResponseJsonText(register_service_state_change_id_, args_json_object));
        }

        public void OnRequestServiceState()
        {
            OnServiceStateChange(ServiceTypeWrapper.kAgentService, service_status_);
        }

        /// <summary>
        /// Reads true until the first change arrives.
        /// </summary>
        private bool service_status_ = true;
        /// <summary>
        /// Stays 0 until registered, and messages are still posted with it.
        /// </summary>
        private long register_service_state_change_id_ = 0;
    }
}
