using InfoCheckerClrWrapper;

namespace XiaoaiAgent.Services.UI.Interface
{
    /// <summary>
    /// Joins the checker UI wrapper with the shared base UI service, adding only OnFail.
    /// </summary>
    interface IInfoCheckerService : MiInfoCheckerUICLRWrapper, IBaseUIService
    {
        void OnFail();
    }
}
