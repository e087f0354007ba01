/*
 * Service-state notifications: the native checker callbacks, the AI service on or off state, and
 * stored web callback ids for state and session notices.
 */
using MiSmartShareClrWrapper.CommonSpace;

namespace RennoRen.Services.UI.Interface
{
    /// <summary>
    /// service状态改变通知
    /// brief 1. AI搜索开启关闭
    /// </summary>

    interface ISeviceStateService : IServiceCheckerWrapperUI, IBaseUIService
    {
        void SetRegisterServiceStateChangeID(Int64 id);
        void SetRegisterRagServiceStateChangeID(Int64 id);
        void OnAIServiceStateChange(bool service_status);

        void SetRegisterSessionNotifyID(Int64 id);
    }
}
