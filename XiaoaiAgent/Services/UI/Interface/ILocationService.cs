/*
 * Location UI contract; OnLocationRes passes a query id, a result code, and latitude and
 * longitude.
 */
using XiaoaiAgentCLR;

namespace XiaoaiAgent.Services.UI.Interface
{
    interface ILocationService:MiLocationUICLRWrapper, IBaseUIService
    {
        void OnLocationRes(long query_id, long res, double latitude, double longtitude);
    }
}
