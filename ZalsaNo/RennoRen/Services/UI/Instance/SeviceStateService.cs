/*
 * Relays AI search service state changes to two web views. Init registers the instance with the
 * service checker singleton. OnAIServiceStateChange then posts a status of 1 or 0 to the main view
 * under one stored id, and to the RAG view under the other. Both ids stay 0 until their setters
 * are called.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json.Nodes;
using RennoRen.Helper;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.Services.UI.Interface;
using static RennoRen.Helper.JsonHelper;
using MiSmartShareClrWrapper.CommonSpace;
using static System.Reflection.MethodBase;

namespace RennoRen.Services.UI.Instance
{
    class SeviceStateService : ISeviceStateService, IServiceCheckerWrapperUI, IBaseUIService
    {
        private long register_service_state_change_id_ = 0;  // 注册AI搜索服务状态回调ID


        private long register_rag_service_state_change_id_ = 0;  // 注册RAG模型服务回调ID

        public void SetRegisterServiceStateChangeID(long id)
        {
            register_service_state_change_id_ = id;
        }

        public void SetRegisterRagServiceStateChangeID(long id)
        {
            register_rag_service_state_change_id_ = id;
        }

        public void SetRegisterSessionNotifyID(long id)
        {
            // This id is kept in the shared RegisterID holder rather than in a field of this
            // instance.
            RegisterID.RegisterSessionNotifyId = id;
        }


        public void Init() {
            ServiceCheckerCLrWrapper.GetInstance().AddUI(this);
        }

        public void OnAIServiceStateChange(bool service_status)
        {
            LogHelper.Info(GetType().Name, $"-->{GetCurrentMethod().Name}," +
                              $"service_status:{service_status}");

            // The same payload goes to both views; only the registration id differs.
            JsonObject data = new()
            {
                { "status", service_status ? 1 : 0 },
            };
            var webService = IocHelper.Services?.GetService<IWebViewService>();
            webService?.PostWebMessageAsJson(GenerateJsResponseJsonText(register_service_state_change_id_, data));
            var ragWebService = IocHelper.Services?.GetService<IRagWebViewService>();
            ragWebService?.PostWebMessageAsJson(GenerateJsResponseJsonText(register_rag_service_state_change_id_, data));

        }

        public void OnServiceStateChange(ServiceTypeWrapper st, bool service_status)
        {
        }
    }
}
