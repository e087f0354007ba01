/*
 * Routes named requests from the web page to handlers that read or change local system state and
 * reply to each request. The state covered is screen brightness, volume and mute, Bluetooth and
 * Wi-Fi radios, battery, device and locale data, theme, flight mode, eye protection, screen
 * projection, power actions and media playback. Each handler reads its arguments from
 * msg.Request.Params, calls a singleton controller, the Windows Radio API, a native power-status
 * wrapper, the registry or PlayerManager, and posts a JSON reply tagged with msg.Id through the
 * web view service. If that service cannot be resolved, the reply is silently skipped. Radio and
 * playback handlers start an async task and return at once, so their reply is posted only after
 * the awaited calls finish. Delayed power actions share two fields between the request handler and
 * the timer tick: the stored intent and the timer itself.
 */
using System.Reflection;
using System.Text.Json.Nodes;
using Windows.Devices.Radios;
using Microsoft.Win32;
using PCSettingClrWrapper;
using WindowAttributeWrapper;
using XiaoaiAgent.Helper;
using XiaoaiAgent.JSNativeInterop.Defines;
using XiaoaiAgent.Services.UI.Interface;
using RennoRen;

using XiaoaiAgent.Player;

namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    /// <summary>
    /// 系统设置消息处理器
    /// </summary>
    class PCSettingsMsgHandler
    {

        // AppsUseLightTheme 0:dark  1:light
        private static int AppsUseLightTheme => ReadValueWithDefault<int>("AppsUseLightTheme", 0);

        // SystemUsesLightTheme 0:dark  1:light
        private static int SystemUsesLightTheme => ReadValueWithDefault<int>("SystemUsesLightTheme", 0);

        // iThemeMode 0:light , 1:dark , -1 mix
        private enum ThemeMode
        {
            // 浅色主题
            ThemeMode_Light = 0,
            // 深色主题
            ThemeMode_Dark = 1,
            // 混合模式
            ThemeMode_Mix = -1,
        }

        // Registry
        private static string s_regThemePath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        /// <summary>
        /// 从注册表中读取任意类型的指定key的value值，如果源数据为null，则返回defaultValue
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        private static T ReadValueWithDefault<T>(string key, T defaultValue)
        {
            // Starts as the caller's default and is replaced only after a value has been read and
            // converted, so the early return below and the normal path agree.
            T result = defaultValue;
            // Declared outside the try so the finally block can dispose it on every exit path,
            // including a throw from the conversion.
            RegistryKey? registryKey = null;

            try
            {
                // Opens the personalization key under the current user read-only; the result is
                // null when the key does not exist, and then the default is returned unchanged.
                registryKey = Registry.CurrentUser.OpenSubKey(s_regThemePath);
                if (registryKey == null)
                {
                    return defaultValue;
                }

                // GetValue returns the supplied default when the value name is absent, so a
                // missing AppsUseLightTheme or SystemUsesLightTheme yields 0 here.
                object value = registryKey.GetValue(key, defaultValue)!;

                // Converts the stored object to T; a DWORD comes back boxed as Int32. An exception
                // from the conversion is not caught here and reaches the caller after the key is
                // disposed.
                result = (T)Convert.ChangeType(value, typeof(T));
            }
            finally
            {
                // Runs on the early return and on exceptions too, so the key handle is released on
                // every path.
                registryKey?.Dispose();
            }

            // Each property access goes through this method again, so every theme read opens and
            // closes the key anew and sees the current setting.
            return result;
        }

        /// <summary>
        /// 返回消息处理器
        /// </summary>
        /// <param name="router">路由器</param>
        public PCSettingsMsgHandler(WebMsgRouter router)
        {
            // Each AddMethod binds a request name string to a handler; the page must send exactly
            // these names, so renaming one here means changing the page too.
            router.AddMethod("request_get_brightness", OnGetBrightness);
            router.AddMethod("request_set_brightness", OnSetBrightness);
            router.AddMethod("request_ins_adjust_brightness", OnAdjustBrightness);

            router.AddMethod("request_get_volume_and_mute", OnGetVolumeAndMute);
            router.AddMethod("request_set_volume_and_mute", OnSetVolumeAndMute);
            router.AddMethod("request_ins_set_mute", OnSetMute);

            router.AddMethod("request_ins_adjust_volume", OnSetAdjustVolume);

            router.AddMethod("request_get_battery", OnGetBattery);
            router.AddMethod("request_get_device_info", OnGetDeviceInfo);

            router.AddMethod("request_get_locale", OnGetLocale);
            router.AddMethod("request_get_theme_mode", OnGetThemeMode);

            router.AddMethod("request_set_flight_mode", OnSetFlightMode);
            router.AddMethod("request_get_flight_mode", OnGetFlightMode);
            router.AddMethod("request_lock_screen", OnLockScreen);
            router.AddMethod("request_back_desktop", OnBackDesktop);
            router.AddMethod("request_screen_shot", OnScreenShot);
            router.AddMethod("request_set_eye_protection", OnSetEyeProtection);
            router.AddMethod("request_get_eye_protection", OnGetEyeProtection);

            router.AddMethod("request_set_screen_projection", OnSetScreenProjection);

            router.AddMethod("request_ins_execute_sys_skill", OnExecuteSysSkill);

            router.AddMethod("request_ins_bluetooth_operater", OnOperateBlueTooth);
            router.AddMethod("request_get_bt_state", OnGetBlueToothState);

            router.AddMethod("request_ins_network_operater", OnOperateNetWork);
            router.AddMethod("request_ins_get_wifi_state", OnGetWifiState);

            // 音乐播放控制
            router.AddMethod("request_ins_playback_controller_operater", OnPlayBackControllerOperater);

            // 电源操作
            router.AddMethod("request_ins_power", OnRequestInsPower);
        }

        /// <summary>
        /// 获取亮度
        /// </summary>
        /// <param name="msg"></param>
        private void OnGetBrightness(JsMessage msg)
        {
            // The controller's current brightness is returned unchanged under "value".
            int brateness = PCSettingController.GetInstance().GetScreenbrightness();
            string responseJson = JsonHelper.GenerateJsResponseJsonText(
                msg.Id, new JsonObject { ["value"] = brateness });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 设置亮度
        /// </summary>
        /// <param name="msg"></param>
        private void OnSetBrightness(JsMessage msg)
        {
            // The requested brightness is passed straight to the controller without the 0..100
            // clamp that OnAdjustBrightness applies.
            int iBrightness = JsonHelper.GetValueByKey<int>(msg.Request.Params, "value");
            PCSettingController.GetInstance().SetScreenbrightness(iBrightness);

            IocHelper.GetService<IWebViewService>()?.
                PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id));
        }

        /// <summary>
        /// 调整亮度
        /// </summary>
        /// <param name="msg"></param>
        private void OnAdjustBrightness(JsMessage msg)
        {
            // The delta may be negative to dim the screen; it is added to the brightness read just
            // below.
            int iBrightnessDelta = JsonHelper.GetValueByKey<int>(msg.Request.Params, "brightness_delta");
            // 实际就直接设置亮度就行，在上层做了判断
            int iOriginalBrightness = PCSettingController.GetInstance().GetScreenbrightness();
            LogHelper.Info(GetType().Name,
               $"-->{MethodBase.GetCurrentMethod()?.Name},cur iOriginalBrightness:{iOriginalBrightness} , iBrightnessDelta:{iBrightnessDelta}");

            // Clamped to 0..100. Example: current 90 with delta 20 gives 110, which becomes 100;
            // current 10 with delta -30 gives -20, which becomes 0.
            int finalBrightness = iOriginalBrightness + iBrightnessDelta;
            if (finalBrightness <= 0)
            {
                finalBrightness = 0;
            }
            else if (finalBrightness >= 100)
            {
                finalBrightness = 100;
            }
            // Sets the absolute result; the reply carries no payload, only the id.
            PCSettingController.GetInstance().SetScreenbrightness(finalBrightness);
            IocHelper.GetService<IWebViewService>()?.
                PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id));

        }
        /// <summary>
        /// 获取音量
        /// </summary>
        /// <param name="msg"></param>
        private void OnGetVolumeAndMute(JsMessage msg)
        {
             // One controller call supplies both the volume level and the mute flag, sent as
             // "value" and "mute".
             VolumeAndMuteStruct resultVolumeAndMute = PCSettingController.GetInstance().GetVolumeAndMute();
            string responseJson = JsonHelper.GenerateJsResponseJsonText(
                msg.Id, new JsonObject { ["value"] = resultVolumeAndMute.iVolume, ["mute"] = resultVolumeAndMute.bMuteFlag });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 设置音量
        /// </summary>
        /// <param name="msg"></param>
        private void OnSetVolumeAndMute(JsMessage msg)
        {
            // Both "volume" and "mute" are required together, because the controller setter takes
            // the pair at once.
            int iVolume = JsonHelper.GetValueByKey<int>(msg.Request.Params, "volume");
            bool bMute = JsonHelper.GetValueByKey<bool>(msg.Request.Params, "mute");

            PCSettingController.GetInstance().SetVolumeAndMute(iVolume, bMute);
            IocHelper.GetService<IWebViewService>()?.
                PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id));
        }

        /// <summary>
        /// 设置静音
        /// </summary>
        /// <param name="msg"></param>
        private void OnSetMute(JsMessage msg)
        {
            bool bMute = JsonHelper.GetValueByKey<bool>(msg.Request.Params, "mute");
            // Reads the current volume so that writing the pair back changes only the mute flag;
            // the read and the write are two separate controller calls.
            int iVolume =PCSettingController.GetInstance().GetVolumeAndMute().iVolume;

            PCSettingController.GetInstance().SetVolumeAndMute(iVolume, bMute);
            IocHelper.GetService<IWebViewService>()?.
                PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id));
        }

        /// <summary>
        /// 调节音量
        /// </summary>
        /// <param name="msg"></param>
        private void OnSetAdjustVolume(JsMessage msg)
        {
            int iVolumeDelta = JsonHelper.GetValueByKey<int>(msg.Request.Params, "volume_delta");
            // 实际就直接设置音量就行，在上层做了判断
            int iOriginalVolume = PCSettingController.GetInstance().GetVolumeAndMute().iVolume;
            // Fixed to false, so any volume adjustment also unmutes.
            bool bMute = false;

            LogHelper.Info(GetType().Name,
               $"-->{MethodBase.GetCurrentMethod()?.Name}, cur VolumeDelta:{iVolumeDelta}, iOriginalVolume:{iOriginalVolume}");

            // Clamped like brightness. Example: 95 with delta 10 gives 105, which becomes 100; 5
            // with delta -8 gives -3, which becomes 0.
            int finalVolume = iOriginalVolume + iVolumeDelta;
            if (finalVolume <= 0)
            {
                finalVolume = 0;
            }
            else if (finalVolume >= 100)
            {
                finalVolume = 100;
            }

            PCSettingController.GetInstance().SetVolumeAndMute(finalVolume, bMute);
            IocHelper.GetService<IWebViewService>()?.
                PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id));
        }

        /// <summary>
        /// 控制蓝牙
        /// </summary>
        /// <param name="msg"></param>
        private void OnOperateBlueTooth(JsMessage msg)
        {
            // Discards the task so the router call returns at once; the reply is posted from the
            // async method when its awaits complete, and its exceptions are not observed here.
            _ = OnOperateBlueToothAsync(msg);
        }

        /// <summary>
        /// 控制蓝牙
        /// </summary>
        /// <param name="msg"></param>
        private async Task OnOperateBlueToothAsync(JsMessage msg)
        {
            // 1 turns Bluetooth on; any other value turns it off.
            int iValue = JsonHelper.GetValueByKey<int>(msg.Request.Params, "value");

            IReadOnlyList<Radio> radios = await Radio.GetRadiosAsync();
            // Stays Unspecified when no Bluetooth radio is present, and that value is then
            // reported as the status.
            RadioAccessStatus radioAccessStatus = RadioAccessStatus.Unspecified;

            // Every radio of Bluetooth kind is switched, and the status from the last one switched
            // is the one reported.
            foreach (var radio in radios)
            {
                if (radio.Kind == RadioKind.Bluetooth)
                {
                    if (iValue == 1)
                    {
                        radioAccessStatus = await radio.SetStateAsync(RadioState.On);
                    }
                    else
                    {
                        radioAccessStatus = await radio.SetStateAsync(RadioState.Off);
                    }
                }
            }

            // The RadioAccessStatus enum is sent to the page as its integer value.
            int iRadioAccessStatus = (int)radioAccessStatus;
            LogHelper.Info(GetType().Name,
              $"-->{MethodBase.GetCurrentMethod()?.Name}, iRadioAccessStatus:{iRadioAccessStatus}");
            string responseJson = JsonHelper.GenerateJsResponseJsonText(
                msg.Id, new JsonObject { ["status"] = iRadioAccessStatus });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 获取蓝牙
        /// </summary>
        /// <param name="msg"></param>
        private void OnGetBlueToothState(JsMessage msg)
        {
            _ = OnGetBlueToothStateAsync(msg);
        }
        /// <summary>
        /// 获取蓝牙
        /// </summary>
        /// <param name="msg"></param>
        private async Task OnGetBlueToothStateAsync(JsMessage msg)
        {
            _ = JsonHelper.GetValueByKey<int>(msg.Request.Params, "value");

            IReadOnlyList<Radio> radios = await Radio.GetRadiosAsync();
            // Defaults to Off, so a machine without a Bluetooth radio reports open_flag false.
            RadioState radioState = RadioState.Off;

            foreach (var radio in radios)
            {
                if (radio.Kind == RadioKind.Bluetooth)
                {
                    // If several Bluetooth radios exist, the state of the last one in the list
                    // wins.
                    radioState = radio.State;
                }
            }

            int iResultBlueToothState = (int)radioState;
            // Only RadioState.On counts as open; Off, Disabled and Unknown all give false.
            bool bOpenFlag = radioState == RadioState.On ? true : false;
            LogHelper.Info(GetType().Name,
              $"-->{MethodBase.GetCurrentMethod()?.Name}, iResultBlueToothState:{iResultBlueToothState}");
            string responseJson = JsonHelper.GenerateJsResponseJsonText(
                msg.Id, new JsonObject { ["open_flag"] = bOpenFlag });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 网络状态操作
        /// </summary>
        /// <param name="msg"></param>
        private void OnOperateNetWork(JsMessage msg)
        {
            _ = OnOperateNetWorkAsync(msg);
        }
        /// <summary>
        /// 网络状态操作
        /// </summary>
        /// <param name="msg"></param>
        private async Task OnOperateNetWorkAsync(JsMessage msg)
        {
            // Only the target "wifi" is acted on; any other target falls to the else branch and
            // changes nothing.
            string strNetWorkType = JsonHelper.GetStringByKey(msg.Request.Params, "target");
            int iValue = JsonHelper.GetValueByKey<int>(msg.Request.Params, "value");
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}," +
               $"strNetWorkType:{strNetWorkType}");

            // Reported unchanged when the target is not "wifi" or no Wi-Fi radio is found.
            int iradioRadioAccessStatus = (int)RadioAccessStatus.Unspecified;
            if ("wifi" == strNetWorkType)
            {
                IReadOnlyList<Radio> radios = await Radio.GetRadiosAsync();

                foreach (var radio in radios)
                {
                    if (radio.Kind == RadioKind.WiFi)
                    {
                        // Same convention as Bluetooth: 1 means on, and anything else means off,
                        // for each Wi-Fi radio in turn.
                        if (iValue == 1)
                        {
                            iradioRadioAccessStatus = (int)await radio.SetStateAsync(RadioState.On);
                        }
                        else
                        {
                            iradioRadioAccessStatus = (int)await radio.SetStateAsync(RadioState.Off);
                        }
                    }
                }
            }
            else
            {
                LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, this strNetWorkType:{strNetWorkType} not support!!!");
            }

            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, iradioRadioAccessStatus:{iradioRadioAccessStatus}");
            string responseJson = JsonHelper.GenerateJsResponseJsonText(
                msg.Id, new JsonObject { ["status"] = iradioRadioAccessStatus });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 获取网络连接状态
        /// </summary>
        /// <param name="msg"></param>
        private void OnGetWifiState(JsMessage msg)
        {
            _ = OnGetWifiStateAsync(msg);
        }

        /// <summary>
        /// 获取网络连接状态
        /// </summary>
        /// <param name="msg"></param>
        private async Task OnGetWifiStateAsync(JsMessage msg)
        {
            // Reports only whether the Wi-Fi radio is switched on, not whether a network is
            // connected.
            IReadOnlyList<Radio> radios = await Radio.GetRadiosAsync();
            // Defaults to Off so a machine without Wi-Fi replies open_flag false; with several
            // Wi-Fi radios the last one's state wins.
            RadioState radioState = RadioState.Off;

            foreach (var radio in radios)
            {
                if (radio.Kind == RadioKind.WiFi)
                {
                    radioState = radio.State;
                }
            }

            int iResultWifiState = (int)radioState;
            bool bOpenFlag = radioState == RadioState.On ? true : false;
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, iResultWifiState:{iResultWifiState}");
            string responseJson = JsonHelper.GenerateJsResponseJsonText(
                msg.Id, new JsonObject { ["open_flag"] = bOpenFlag });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 获取电池
        /// </summary>
        /// <param name="msg"></param>
        private void OnGetBattery(JsMessage msg)
        {
            // Filled in place by the native call through the ref parameter.
            var sPS = new WindowAttributeWrapper.ParameterTypes.SYSTEM_POWER_STATUS();
            // Status 1 means the power query succeeded and 0 means it failed; on failure, level
            // stays 0 and charging stays false.
            int iStatus = 1;
            int iLevel = 0;
            bool bCharging = false;

            if (WindowAttributeWrapper.Methods.GetSystemPowerStatus(ref sPS))
            {
                // The percentage is passed through exactly as the system reports it.
                iLevel = sPS.BatteryLifePercent;
                // Charging is derived from the AC line flag equal to 1, meaning the machine is on
                // mains power, not from the battery's own charging state.
                bCharging = sPS.ACLineStatus == 1;
            }
            else
            {
                LogHelper.Debug(LogConsts.AppTag, $"[] GetSystemPowerStatus fail ");
                iStatus = 0;
            }
            string responseJson = JsonHelper.GenerateJsResponseJsonText(
                msg.Id, new JsonObject { ["status"] = iStatus, ["level"] = iLevel, ["charging"] = bCharging });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 获取设备信息
        /// </summary>
        /// <param name="msg"></param>
        private void OnGetDeviceInfo(JsMessage msg)
        {
            // Language comes from the formatting culture, while the region below is derived from
            // the UI culture; the two can differ.
            var locale = System.Globalization.CultureInfo.CurrentCulture.Name;
            // The controller result is cast to DeviceInfoStruct to read the model and OS fields.
            DeviceInfoStruct stDeviceInfo = (DeviceInfoStruct)PCSettingController.GetInstance().GetDeviceInfo();
            string pcModel = stDeviceInfo.pc_model;
            string osVersionName = stDeviceInfo.os_name;
            string osVersionCode = stDeviceInfo.os_version;
            // RegionInfo built from an LCID has a two-letter region name, for example "US" for
            // en-US.
            string strRegion = new System.Globalization.RegionInfo(System.Globalization.CultureInfo.CurrentUICulture.LCID).Name;

            // WPF reports the primary screen size in device-independent units of 1/96 inch, so it
            // is scaled to physical pixels below.
            int iHeight = (int)System.Windows.SystemParameters.PrimaryScreenHeight;
            int iWidth = (int)System.Windows.SystemParameters.PrimaryScreenWidth;
            float scaleFactor = 1.0f;
            var mainWindow = System.Windows.Application.Current.MainWindow;
            if (mainWindow != null)
            {
                // DPI of the monitor hosting the main window divided by 96 gives the scale; for
                // example, 144 DPI gives 1.5.
                scaleFactor = Methods.GetDpiForWindow(new System.Windows.Interop.WindowInteropHelper(mainWindow).Handle) / 96.0f;
            }
            else
            {
                // Without a main window, the system-wide DPI is used instead.
                scaleFactor = Methods.GetDpiForSystem() / 96.0f;
            }

            // Example: 1280 by 720 units at scale 1.5 gives 1920 by 1080 pixels; the cast
            // truncates any fraction.
            int iHeightPixels = (int)(iHeight * scaleFactor);
            int iWidthPixels = (int)(iWidth * scaleFactor);

            string responseJson = JsonHelper.GenerateJsResponseJsonText(
                msg.Id,
                new JsonObject
                {
                    ["model"] = pcModel,
                    ["os_version_name"] = osVersionName,
                    ["os_version_code"] = osVersionCode,
                    ["language"] = locale,
                    ["region"] = strRegion,
                    ["screenWidth"] = iWidthPixels,
                    ["screenHeight"] = iHeightPixels
                });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 获取语言
        /// </summary>
        /// <param name="msg"></param>
        private void OnGetLocale(JsMessage msg)
        {
            // Uses the same culture source as the language field of the device info reply.
            var locale = System.Globalization.CultureInfo.CurrentCulture.Name;
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, locale:{locale}");

            string responseJson = JsonHelper.GenerateJsResponseJsonText(
                msg.Id, new JsonObject { ["value"] = locale });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 获取背景色主题
        /// </summary>
        /// <param name="msg"></param>
        private void OnGetThemeMode(JsMessage msg)
        {
            // This initial value is always overwritten by one of the branches below.
            int iThemeMode = (int)ThemeMode.ThemeMode_Light;

            // Light only when apps and system are both light; system dark gives dark whatever the
            // apps setting is; system light with apps dark gives mixed. Missing registry values
            // read as 0, so they come out as dark.
            if (AppsUseLightTheme == 1 && SystemUsesLightTheme == 1)
            {
                iThemeMode = (int)ThemeMode.ThemeMode_Light;
            }
            else if (SystemUsesLightTheme == 0)
            {
                iThemeMode = (int)ThemeMode.ThemeMode_Dark;
            }
            else
            {
                iThemeMode = (int)ThemeMode.ThemeMode_Mix;
            }

            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, iThemeMode:{iThemeMode}");

            string responseJson = JsonHelper.GenerateJsResponseJsonText(
                msg.Id, new JsonObject { ["value"] = iThemeMode });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 设置飞行模式
        /// </summary>
        /// <param name="msg"></param>
        private void OnSetFlightMode(JsMessage msg)
        {
            // The boolean "flight_mode" is passed to the controller, and the reply is posted after
            // the call returns.
            bool bFlightMode = JsonHelper.GetValueByKey<bool>(msg.Request.Params, "flight_mode");
            PCSettingController.GetInstance().SetFlightMode(bFlightMode);
            string responseJson = JsonHelper.GenerateJsResponseJsonText(msg.Id);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 获取飞行模式
        /// </summary>
        /// <param name="msg"></param>
        private void OnGetFlightMode(JsMessage msg)
        {
            // The controller's flag is reported as open_flag.
            bool bOpenFlag = PCSettingController.GetInstance().GetFlightMode();
            string responseJson = JsonHelper.GenerateJsResponseJsonText(
                msg.Id, new JsonObject { ["open_flag"] = bOpenFlag });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 锁屏
        /// </summary>
        /// <param name="msg"></param>
        private void OnLockScreen(JsMessage msg)
        {
            // The reply is posted only after the lock call returns.
            PCSettingController.GetInstance().LockScreen();
            string responseJson = JsonHelper.GenerateJsResponseJsonText(msg.Id);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 返回桌面
        /// </summary>
        /// <param name="msg"></param>
        private void OnBackDesktop(JsMessage msg)
        {
            // Same pattern as locking: act first, then reply with no payload.
            PCSettingController.GetInstance().BackDesktop();
            string responseJson = JsonHelper.GenerateJsResponseJsonText(msg.Id);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 截屏
        /// </summary>
        /// <param name="msg"></param>
        private void OnScreenShot(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, begin to OnScreenShot");
            // The controller's success flag is reported as "value".
            bool bScreenShot = PCSettingController.GetInstance().ScreenShot();
            string responseJson = JsonHelper.GenerateJsResponseJsonText(
                 msg.Id, new JsonObject { ["value"] = bScreenShot}
                 );
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);

        }

        /// <summary>
        /// 设置护眼
        /// </summary>
        /// <param name="msg"></param>
        private void OnSetEyeProtection(JsMessage msg)
        {
            // Reads the boolean "eye_protection" and applies it through the controller; the reply
            // carries no payload.
            bool bEyeProtection = JsonHelper.GetValueByKey<bool>(msg.Request.Params, "eye_protection");
            PCSettingController.GetInstance().SetEyeProtection(bEyeProtection);
            string responseJson = JsonHelper.GenerateJsResponseJsonText(msg.Id);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 获取护眼开关状态
        /// </summary>
        /// <param name="msg"></param>
        private void OnGetEyeProtection(JsMessage msg)
        {
            // The current eye protection switch is reported as open_flag.
            bool bOpenFlag = PCSettingController.GetInstance().GetEyeProtection();
            string responseJson = JsonHelper.GenerateJsResponseJsonText(
                msg.Id, new JsonObject { ["open_flag"] = bOpenFlag });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 设置投屏
        /// </summary>
        /// <param name="msg"></param>
        private void OnSetScreenProjection(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, begin to OnSetScreenProjection");
            // No request parameters are read; the controller's boolean result is returned as
            // "value".
            bool bScreenProjectionFlag = PCSettingController.GetInstance().SetScreenProjection();
            string responseJson = JsonHelper.GenerateJsResponseJsonText(
                 msg.Id, new JsonObject { ["value"] = bScreenProjectionFlag }
                 );
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 电源操作
        /// </summary>
        /// <param name="msg"></param>
        private void OnRequestInsPower(JsMessage msg)
        {
            // Kept in a field because the tick handler runs later and reads it there; a second
            // request before the tick replaces the first intent.
            _strPowerIntent = JsonHelper.GetStringByKey(msg.Request.Params, "intent");
            // The delay is in whole seconds; for example, 30 becomes a 30-second TimeSpan.
            int iDelay = JsonHelper.GetValueByKey<int>(msg.Request.Params, "delay");

            // The timer is created on first use and reused afterwards; Tick is attached only at
            // creation, so the handler is subscribed once.
            if (_dispatchertimer == null)
            {
                // A DispatcherTimer created this way runs its Tick on the dispatcher of the thread
                // that creates it.
                _dispatchertimer = new System.Windows.Threading.DispatcherTimer();
                _dispatchertimer.Interval = new TimeSpan(0, 0, iDelay);
                _dispatchertimer.Start();
                _dispatchertimer.Tick += OnInsPowerTick;
            }
            else
            {
                // Later requests reuse the same timer with the new delay, so only one pending
                // power action exists at a time.
                _dispatchertimer.Interval = new TimeSpan(0, 0, iDelay);
                _dispatchertimer.Start();
            }

            // Acknowledged immediately, before the delayed power action runs.
            string responseJson = JsonHelper.GenerateJsResponseJsonText(msg.Id);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
        }

        /// <summary>
        /// 延时到达后执行电源操作
        /// </summary>
        private void OnInsPowerTick(object? sender, object s)
        {
            // Stopped first, because a DispatcherTimer otherwise fires repeatedly; this makes each
            // request act once.
            _dispatchertimer.Stop();

            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, _strPowerIntent:{_strPowerIntent}");

            // The stored intent is compared with the four power constants; an intent that matches
            // none of them does nothing.
            if (_strPowerIntent == SysActionConsts.SysActionPCSleep)
            {
                PCSettingController.GetInstance().PCSleep();
            }
            else if (_strPowerIntent == SysActionConsts.SysActionPCHibernate)
            {
                PCSettingController.GetInstance().PCHibernate();
            }
            else if (_strPowerIntent == SysActionConsts.SysActionPCReboot)
            {
                PCSettingController.GetInstance().PCReboot();
            }
            else if (_strPowerIntent == SysActionConsts.SysActionPCShutdown)
            {
                PCSettingController.GetInstance().PCShutdown();
            }
        }

        /// <summary>
        /// Null until the first delayed power request; it is shared between OnRequestInsPower and
        /// OnInsPowerTick.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer? _dispatchertimer = null;

        /// <summary>
        /// Written by OnRequestInsPower and read when the timer fires; empty until the first
        /// request.
        /// </summary>
        private string _strPowerIntent = "";
        /// <summary>
        /// 执行系统技能
        /// </summary>
        /// <param name="msg"></param>
        private void OnExecuteSysSkill(JsMessage msg)
        {
            // Acts at once with no delay, unlike OnRequestInsPower; an unmatched intent is ignored
            // but still gets a reply.
            string strIntent = JsonHelper.GetStringByKey(msg.Request.Params, "intent");

            // Uses the same four power constants as the delayed path, each mapped to the same
            // controller method.
            if (strIntent == RennoRen.SysActionConsts.SysActionPCSleep)
            {
                PCSettingController.GetInstance().PCSleep();
            }
            else if (strIntent == RennoRen.SysActionConsts.SysActionPCHibernate)
            {
                PCSettingController.GetInstance().PCHibernate();
            }
            else if (strIntent == RennoRen.SysActionConsts.SysActionPCReboot)
            {
                PCSettingController.GetInstance().PCReboot();
            }
            else if (strIntent == RennoRen.SysActionConsts.SysActionPCShutdown)
            {
                PCSettingController.GetInstance().PCShutdown();
            }

            // The reply is posted only after the chosen power call returns.
            IocHelper.GetService<IWebViewService>()?.
                PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id));

        }

        /// <summary>
        /// 控制音乐播放
        /// </summary>
        /// <param name="msg"></param>
        private void OnPlayBackControllerOperater(JsMessage msg)
        {
            // Fire-and-forget like the radio handlers; the reply is posted from the async method.
            _ = OnPlayBackControllerOperaterAsync(msg);
        }

        /// <summary>
        /// 控制音乐播放
        /// </summary>
        /// <param name="msg"></param>
        private async Task OnPlayBackControllerOperaterAsync(JsMessage msg)
        {
            // The "intent" parameter selects one playback action; any unrecognized intent leaves
            // the player untouched.
            string strIntent = JsonHelper.GetStringByKey(msg.Request.Params, "intent");

            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}," +
               $"strIntent:{strIntent}");


            // Play and continue-playing are treated the same, both resuming through Play(null,
            // false).
            if (strIntent == PlayBackControllerActionConsts.PlayBackControllerActionPlay
                   || strIntent == PlayBackControllerActionConsts.PlayBackControllerActionContinuePlaying)
            {
                PlayerManager.Instance.Play(null, false);
            }
            else if (strIntent == PlayBackControllerActionConsts.PlayBackControllerActionStop
                  || strIntent == PlayBackControllerActionConsts.PlayBackControllerActionPause)
            {
                // Stop and pause are handled alike: the player is paused and the current item is
                // then marked as stopped.
                PlayerManager.Instance.Pause();
                PlayerManager.Instance.SetItemStop();
            }
            else if (strIntent == PlayBackControllerActionConsts.PlayBackControllerActionPrev)
            {
                PlayerManager.Instance.PlayPrevious();
            }
            else if (strIntent == PlayBackControllerActionConsts.PlayBackControllerActionNext)
            {
                PlayerManager.Instance.PlayNext();
            }
            else if (strIntent == PlayBackControllerActionConsts.PlayBackControllerActionAddItem)
            {
                // "item_path" is read only for the add-item intent; other intents ignore it.
                string strPlayItemPath = JsonHelper.GetStringByKey(msg.Request.Params, "item_path");
                LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},this playitempath:[ {strPlayItemPath}  ]");
                PlayerManager.Instance.AddPlaybackItem(strPlayItemPath, null, false, -1);

            }

            // Status is always 0, whether or not the intent matched an action.
            string strResposeJson = JsonHelper.GenerateJsResponseJsonText(
                msg.Id, new JsonObject { ["status"] = 0 });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strResposeJson);

        }
    }
}
