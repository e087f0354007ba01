/*
 * Adds a thinking-status setter to IRagUICLRWrapper alongside the Init contract.
 */
using AIRagCLR;

namespace RennoRen.Services.UI.Interface
{
    interface IRagUIService : IRagUICLRWrapper, IBaseUIService
    {
        void SetThinkingStatus(bool status);
    }
}
