/*
 * Adds to AccountUICLRWrapper an AddMethodID call taking a method name, query id and request flag.
 */
using XiaoaiAgentCLR;

namespace XiaoaiAgent.Services.UI.Interface
{
    interface IAccountService : AccountUICLRWrapper
    {
        void AddMethodID(string method, long query_id, bool is_request);
    }
}
