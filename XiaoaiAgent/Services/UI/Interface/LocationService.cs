/*
 * Registers itself with the location wrapper singleton as its UI callback, and forwards each
 * location result to the web view as a JSON reply tagged with the query id it answers.
 */
using XiaoaiAgentCLR;
using XiaoaiAgent.Helper;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Text.Json;

namespace XiaoaiAgent.Services.UI.Interface;

internal class LocationService : ILocationService, MiLocationUICLRWrapper, IBaseUIService
{
    public void Init()
    {
        MiLocationBusinessCLRWrapper.GetInstance().SetMiLocationUICLRWrapperPtr(this);
    }

    public void OnLocationRes(long query_id, long res, double latitude, double longtitude)
    {
        var root = new JsonObject();
        root.Add("status", res);
        root.Add("latitude", latitude);
        root.Add("longtitude", longtitude);
        // Nothing is posted when no IWebViewService is registered.
        IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(query_id, root, 0));
    }
}
