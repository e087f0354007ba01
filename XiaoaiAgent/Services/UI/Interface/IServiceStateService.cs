/*
 * OnServiceStateChange takes a ServiceTypeWrapper with its bool status, while
 * OnRequestServiceState takes no arguments.
 */
using XiaoaiAgentCLR.CommonSpace;

namespace XiaoaiAgent.Services.UI.Interface
{
    interface IServiceStateService: IServiceCheckerWrapperUI, IBaseUIService
    {
        public void SetRegisterServiceStateChangeID(long id);
        public void OnServiceStateChange(ServiceTypeWrapper service_type, bool service_status);
        public void OnRequestServiceState();
    }
}
