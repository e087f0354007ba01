using System.Collections.Generic;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using MiSmartShareClrWrapper.CommonSpace;
using RennoRen.Helper;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.Services.UI.Interface;
using static RennoRen.Helper.JsonHelper;
using static System.Reflection.MethodBase;

namespace RennoRen.Services.UI.Instance
{
    /// <summary>
    /// 跨设备搜索：设备列表、连接/断开设备、搜索状态，回传给页面注册的ID
    /// </summary>
    internal class DistSearchService : IDistSearchService
    {
        /// <summary>
        /// Zero means no page has registered for the device list yet.
        /// </summary>
        private long register_devices_list_id_ = 0;
        private long register_search_status_id_ = 0;
        private JsonArray devices_ = [];

        public void Init()
        {
            DistSearchCLrWrapper.GetInstance().AddUI(this);
        }

        /// <summary>
        /// Sends the cached list at once, so a page that registers after devices have already
        /// arrived still gets the current list.
        /// </summary>
        public void SetRegisterDevicesList(long id)
        {
            register_devices_list_id_ = id;
            PostDevicesList();
        }

        public void SetRegisterSearchStatus(long id)
        {
            register_search_status_id_ = id;
        }

        public void OnDevicesListChange(List<DistDeviceInfo> devices)
        {
            LogHelper.Info(GetType().Name, $"-->{GetCurrentMethod().Name},count:{devices.Count}");
            JsonArray list = [];
            foreach (var device in devices)
            {
                list.Add(new JSDeviceInfo
                {
                    DeviceId = device.device_id,
                    DeviceName = device.device_name,
                    DeviceLetter = device.drive_letter,
                    DeviceType = device.device_type,
                    ConnectStatus = device.connect_status,
                });
            }
            // The cache is replaced as a whole, so it always matches the last full list from the
            // native side.
            devices_ = list;
            PostDevicesList();
        }

        public void OnConnectDeviceResult(long msg_id, string device_id, bool success)
        {
            LogHelper.Info(GetType().Name, $"-->{GetCurrentMethod().Name},device_id:{device_id},success:{success}");
            // A status of 0 means success and 1 means failure. The reply goes to the message ID of
            // the request.
            Post(GenerateJsResponseJsonText(msg_id, new JsonObject { ["device_id"] = device_id, ["status"] = success ? 0 : 1 }));
        }

        public void OnDisconnectDeviceResult(long msg_id, string device_id, bool success)
        {
            LogHelper.Info(GetType().Name, $"-->{GetCurrentMethod().Name},device_id:{device_id},success:{success}");
            Post(GenerateJsResponseJsonText(msg_id, new JsonObject { ["device_id"] = device_id, ["status"] = success ? 0 : 1 }));
        }

        public void OnSearchStatusChange(int status)
        {
            LogHelper.Info(GetType().Name, $"-->{GetCurrentMethod().Name},status:{status}");
            Post(GenerateJsResponseJsonText(register_search_status_id_, new JsonObject { ["status"] = status }));
        }

        private void PostDevicesList()
        {
            // Until a page registers, the list is only cached. It is sent when
            // SetRegisterDevicesList sets an ID.
            if (register_devices_list_id_ != 0)
            {
                // DeepClone is required because a JsonNode can have only one parent. Attaching the
                // cached array itself would throw on the second post.
                Post(GenerateJsResponseJsonText(register_devices_list_id_, new JsonObject { ["device_list"] = devices_.DeepClone() }));
            }
        }

        private static void Post(string json)
        {
            IocHelper.Services?.GetService<IWebViewService>()?.PostWebMessageAsJson(json);
        }
    }
}
