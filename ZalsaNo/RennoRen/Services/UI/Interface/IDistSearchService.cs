/*
 * Device-search UI service: the native wrapper callbacks plus storing the web callback ids.
 */
using MiSmartShareClrWrapper.CommonSpace;

namespace RennoRen.Services.UI.Interface
{
    interface IDistSearchService : IDistSearchWrapperUI, IBaseUIService
    {
        void SetRegisterDevicesList(long id);
        void SetRegisterSearchStatus(long id);
    }
}
