/*
 * Registers itself with the business wrapper singleton as its UI callback, and on failure logs and
 * clears MainHelper's IsLegal flag.
 */
using InfoCheckerClrWrapper;
using static InfoCheckerClrWrapper.InfoCheckerBusinessCLRWrapper;
using XiaoaiAgent.Helper;

namespace XiaoaiAgent.Services.UI.Interface;

//完整性接口
internal class InfoCheckerService : IInfoCheckerService, MiInfoCheckerUICLRWrapper, IBaseUIService
{
    public void Init()
    {
        InfoCheckerBusinessCLRWrapper.GetInstance().SetMiInfoCheckerUICLRWrapperPtr(this);
    }

    public void OnFail()
    {
        RennoRen.LogHelper.Info(RennoRen.LogConsts.AppTag, $"{nameof(InfoCheckerService)},{nameof(OnFail)}", nameof(OnFail));
        // Only ever set to false here; nothing in this class sets it back to true.
        MainHelper.GetInstance().IsLegal = false;
    }
}
