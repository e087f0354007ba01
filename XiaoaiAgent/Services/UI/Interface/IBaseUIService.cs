namespace XiaoaiAgent.Services.UI.Interface
{
    // The same service start as RennoRen's: IocHelper.Init calls it for both.
    interface IBaseUIService : RennoRen.Services.UI.Interface.IBaseUIService
    {
    }
}
