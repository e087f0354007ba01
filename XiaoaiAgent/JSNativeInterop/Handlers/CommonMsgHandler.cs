/*
 * Binds eight general web-page request names to handlers. They forward page logs, track events,
 * start a location lookup, open Windows privacy settings pages, register page methods with
 * ICommonService, and reboot the PC. None of these handlers posts a reply itself. The location
 * request passes msg.Id to a native wrapper, and the two register handlers pass the method name
 * and id to ICommonService.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Windows.Devices.Geolocation;
using XiaoaiAgent.Helper;
using XiaoaiAgent.JSNativeInterop.Defines;
using XiaoaiAgent.Services.UI.Interface;
using static System.Net.Mime.MediaTypeNames;
using AISearchCLR;
using XiaoaiAgentCLR;
using PCSettingClrWrapper;
using NativeApiWrapper;
using RennoRen;

namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    internal class CommonMsgHandler
    {
        public CommonMsgHandler(WebMsgRouter router)
        {
            router.AddMethod("request_track_event", OnRequestTrackEvent);
            router.AddMethod("request_rec_js_log", OnRequestRecJsLog);
            router.AddMethod("request_get_device_location", OnRequestGetDeviceLocation);
            router.AddMethod("request_open_location_privacy_setting", OnOpenLocationSetting);
            router.AddMethod("request_open_mic_privacy_setting", OnOpenMicSetting);
            router.AddMethod("register_app_exit", RegisterAppExit);
            router.AddMethod("register_navigate_page", RegisterNavigatePage);
            router.AddMethod("request_restart_pc", OnRequestRestartPc);
        }

        /// <summary>
        /// 通用日志
        /// </summary>
        /// <param name="msg"></param>
        private void OnRequestRecJsLog(JsMessage msg)
        {
            // Messages without Params are ignored. The log_info text is written at debug level
            // under the JS log tag.
            var param = msg.Request?.Params;
            if (param == null)
                return;
            var log = JsonHelper.GetStringByKey(param, "log_info");
            LogHelper.Debug(LogConsts.JSLog, log);
        }

        private void OnRequestTrackEvent(JsMessage msg)
        {
            var param = msg.Request?.Params;
            if (param == null)
                return;

            var eventName = JsonHelper.GetStringByKey(param, "name");

            // props must be a JSON object. If it is missing or of any other kind, no event is
            // tracked, even when name is present.
            param.TryGetPropertyValue("props", out var node);
            if (node == null || node is not JsonObject json)
                return;

            var property = new TrackEventPropertiesCLRWrapper();

            foreach (var item in json)
            {
                var key = item.Key;
                var value = item.Value;
                // Null values are skipped, and arrays or nested objects fall to the default case
                // and are dropped. Only flat string, number and boolean properties reach the
                // tracker.
                if (value == null)
                    continue;

                switch (value.GetValueKind())
                {
                    case JsonValueKind.String:
                        property.AddProperty(key, value.GetValue<string>());
                        break;

                    case JsonValueKind.Number:
                        // Every number is passed as a double, so 3 and 3.0 are sent alike.
                        property.AddProperty(key, value.GetValue<double>());
                        break;

                    case JsonValueKind.True:
                        property.AddProperty(key, true);
                        break;

                    case JsonValueKind.False:
                        property.AddProperty(key, false);
                        break;

                    default:
                        // 不支持的类型
                        break;
                }

            }

            TrackerCLRWrapper.TrackEvent(eventName, property);
        }

        private void OnRequestGetDeviceLocation(JsMessage msg)
        {
            LogHelper.Info(LogConsts.Common, $"{MethodBase.GetCurrentMethod()?.Name},query_id:{msg.Id}");

            // No reply is posted here; only the request id is handed to the native wrapper.
            MiLocationBusinessCLRWrapper.GetInstance().HandleGetDeviceLocation(msg.Id);
        }
        private void OnOpenLocationSetting(JsMessage msg)
        {
            LogHelper.Info(LogConsts.Common, $"OnOpenLocationSetting,msg.Id:{msg.Id}");
            // Uses the ms-settings URI scheme to open the Windows location privacy page. The
            // microphone handler below does the same for the microphone page.
            NativeApiWrapper.BusinessHelper.ShellOpenMSSetting("ms-settings:privacy-location");
        }
        private void OnOpenMicSetting(JsMessage msg)
        {
            LogHelper.Info(LogConsts.Common, $"OnOpenMicSetting,msg.Id:{msg.Id}");
            NativeApiWrapper.BusinessHelper.ShellOpenMSSetting("ms-settings:privacy-microphone");
        }

        private void RegisterAppExit(JsMessage msg)
        {
            LogHelper.Info(LogConsts.WindowModule, $"WindowMsgHandler RegisterAppExit,id:{msg.Id}");
            // The third argument is the negation of msg.Persistent, which needs a value here or
            // .Value throws. RegisterNavigatePage below passes the same three values.
            IocHelper.GetService<ICommonService>()?.AddMethodID(msg.Request.Method, msg.Id, !msg.Persistent.Value);
        }

        private void RegisterNavigatePage(JsMessage msg)
        {
            LogHelper.Info(LogConsts.WindowModule, $"WindowMsgHandler RegisterNavigatePage,id:{msg.Id}");
            IocHelper.GetService<ICommonService>()?.AddMethodID(msg.Request.Method, msg.Id, !msg.Persistent.Value);
        }
        private void OnRequestRestartPc(JsMessage msg)
        {
            LogHelper.Info(LogConsts.WindowModule, $"OnRequestRestartPc,id:{msg.Id}");
            // The reboot is requested directly, with no confirmation or reply in this handler.
            PCSettingController.GetInstance().PCReboot();
        }
    }
}
