/*
 * Extends IServiceCheckerWrapperUI with setters for the ids of service-state, Rag service-state
 * and session-notify messages, plus an AI service-state callback taking a bool.
 */
using MiSmartShareClrWrapper.CommonSpace;

namespace RennoRen.Services.UI.Interface
{
    internal interface ISeviceStateService : IServiceCheckerWrapperUI, IBaseUIService
    {
        public void SetRegisterServiceStateChangeID(long id);
        public void SetRegisterRagServiceStateChangeID(long id);
        public void OnAIServiceStateChange(bool service_status);
        public void SetRegisterSessionNotifyID(long id);
    }
}
