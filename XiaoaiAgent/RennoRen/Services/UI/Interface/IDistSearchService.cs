/*
 * Joins IDistSearchWrapperUI with IBaseUIService and adds two setters taking long ids, one for the
 * registered devices list and one for search status.
 */
using MiSmartShareClrWrapper.CommonSpace;
using RennoRen.JSNativeInterop.Defines;

namespace RennoRen.Services.UI.Interface
{
    interface IDistSearchService: IDistSearchWrapperUI, IBaseUIService
    {
        public void SetRegisterDevicesList(long id);
        public void SetRegisterSearchStatus(long id);
    }
}
