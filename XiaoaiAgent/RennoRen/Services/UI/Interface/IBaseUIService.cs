/*
 * Base contract holding the single Init call that the UI service interfaces extend.
 */
namespace RennoRen.Services.UI.Interface
{
    internal interface IBaseUIService
    {
        void Init();
    }
}
