using XiaoaiAgentCLR;

namespace XiaoaiAgent.Services.UI.Interface
{
    interface IBrivaTroService : BrivaTroUICLRWrapper
    {
        void AddMethodID(string method, long query_id, bool is_request);
    }
}
