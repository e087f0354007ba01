/*
 * Reports network availability to the page, both on request and on change. Registering stores the
 * message id in query_id_ and subscribes to NetworkChange. After that, each availability change is
 * posted under that stored id, while a status request posts the current value under its own id.
 * network_online_ is written by all three paths.
 */
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json.Nodes;
using XiaoaiAgent.Helper;
using XiaoaiAgent.JSNativeInterop.Defines;
using XiaoaiAgent.Services.UI.Interface;

namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    internal class NetworkStatusMsgHandler
    {
        /// <summary>
        /// Id of the most recent register message; change notifications are posted under it. It
        /// stays 0 until a registration arrives.
        /// </summary>
        private long query_id_ = 0;

        private bool network_online_ = false;

        public NetworkStatusMsgHandler(WebMsgRouter router)
        {
            router.AddMethod("register_network_change", OnRegisterNetworkStatusChanged);
            router.AddMethod("request_get_network_status", OnGetNetworkStatus);
        }

        private void OnRegisterNetworkStatusChanged(JsMessage message)
        {
            query_id_ = message.Id;
            this.LogInfo($"-->{MethodBase.GetCurrentMethod()?.Name}, query_id_:{query_id_}");

            // Removing the handler before adding it keeps a single subscription even when the page
            // registers more than once. The newer id replaces the older one.
            NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
            // The current state is cached but not posted here. The page learns it only on the next
            // change or through a direct status request.
            network_online_ = NetworkInterface.GetIsNetworkAvailable();
            this.LogInfo($"-->{MethodBase.GetCurrentMethod()?.Name}, GetIsNetworkAvailable:{network_online_}");
        }

        private void OnGetNetworkStatus(JsMessage message)
        {
            network_online_ = NetworkInterface.GetIsNetworkAvailable();
            this.LogInfo($"-->{MethodBase.GetCurrentMethod()?.Name}, id:{message.Id},network_online_:{network_online_}");
            PostNetworkStatus(message.Id, network_online_);
        }
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            network_online_ = e.IsAvailable;
            this.LogInfo($"-->{MethodBase.GetCurrentMethod()?.Name}, network_online_:{network_online_}");
            // On a change to online, the download helper is triggered after the status has been
            // posted.
            PostNetworkStatus(query_id_, network_online_);
            if (network_online_)
            {
                XiaoaiAgent.Helper.NetConnectedDownloadSoftWare.GetInstance().HandelNetConnectedDownloadModel();
            }
        }

        private void PostNetworkStatus(long query_id, bool status)
        {
            var value = new JsonObject();
            // status is sent as 1 when the network is available and 0 otherwise.
            value.Add("status", status ? 1 : 0);
            var response = RennoRen.Helper.JsonHelper.GenerateJsResponseJsonText(query_id, value);
            RennoRen.Helper.IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(response);
        }
    }
}
