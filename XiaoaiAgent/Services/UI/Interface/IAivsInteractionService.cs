/*
 * Has the same AddMethodID shape as the account and common services, plus OnWakeup, which takes a
 * WakeupKind.
 */
using AivsInteractionClrWrapper;
using XiaoaiAgent.Helper;

namespace XiaoaiAgent.Services.UI.Interface
{
    interface IAivsInteractionService : AivsInteractionUICLRWrapper
    {
        void AddMethodID(string method, long query_id, bool is_request);
        void OnWakeup(WakeupKind kind);
    }
}
