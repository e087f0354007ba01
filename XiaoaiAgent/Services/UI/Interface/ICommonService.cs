/*
 * AddMethodID matches the account service's signature; PostNavigateMsgToWeb takes a page from the
 * nested CommonService.WebPage type.
 */
using XiaoaiAgent.Services.UI.Instance;

namespace XiaoaiAgent.Services.UI.Interface
{
    interface ICommonService
    {
        void AddMethodID(string method, long query_id, bool is_request);
        void PostMsgToWeb(string method);
        void PostNavigateMsgToWeb(CommonService.WebPage page);
    }
}
