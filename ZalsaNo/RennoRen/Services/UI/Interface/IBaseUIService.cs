/*
 * Base contract for UI services, which all expose Init.
 */
namespace RennoRen.Services.UI.Interface
{
    interface IBaseUIService
    {
        void Init();
    }
}
