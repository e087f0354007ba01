namespace XiaoaiAgent.Services.UI.Interface
{
    interface IBaseUIService
    {
        void Init();
    }
}
