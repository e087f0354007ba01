using System.Reflection;
using RennoRen;

namespace XiaoaiAgent.Helper
{
    /// <summary>
    /// 小爱主程序的本地设置（注册表 HKCU\Software\MI\XiaoaiAgent），共用部分见 RennoRen.Helper.LocalSettingsHelper
    /// </summary>
    public class LocalSettingsHelper : RennoRen.Helper.LocalSettingsHelper
    {
        public static string XiaoaiAgentVersion => typeof(LocalSettingsHelper).Assembly.GetName().Version?.ToString() ?? "1.0.0.0";

        public static int AutoUpdateAppWifiFlag
        {
            // Auto-update over Wi-Fi defaults to 1 (on) when the registry value is missing.
            get => ReadValueWithDefault(s_registerPathOfXiaoaiAgent, "auto_update_app_wifi", 1);
            set => WriteValue(s_registerPathOfXiaoaiAgent, "auto_update_app_wifi", value);
        }

        public static int UserEnableVoiceWakeup
        {
            // Defaults to 0 (off) until a value is written.
            get => ReadValueWithDefault(s_registerPathOfXiaoaiAgent, "user_enable_voice_wakeup", 0);
            set => WriteValue(s_registerPathOfXiaoaiAgent, "user_enable_voice_wakeup", value);
        }

        public static int SystemEnableVoiceWakeup
        {
            get => ReadValueWithDefault(s_registerPathOfXiaoaiAgent, "system_enable_voice_wakeup", 0);
            set => WriteValue(s_registerPathOfXiaoaiAgent, "system_enable_voice_wakeup", value);
        }

        public static int VoiceActivationUserPreference
        {
            get => ReadValueWithDefault(s_registerPathOfXiaoaiAgent, "voice_activation_user_preference", 0);
            set => WriteValue(s_registerPathOfXiaoaiAgent, "voice_activation_user_preference", value);
        }

        //OTA 模型下载服务地址与应用签名ID
        public static string OTARequestUrl => ReadValueWithDefault(s_registerPathOfXiaoaiAgent, "ota_request_url", "");

        /// <summary>
        /// Empty when the registry value is absent.
        /// </summary>
        public static string OTAAppID => ReadValueWithDefault(s_registerPathOfXiaoaiAgent, "ota_app_id", "");

        //语音唤醒需用户与系统都开启
        public static bool CheckIsLaunchXiaoaiApp()
        {
            // Only a stored 1 counts as enabled. Any other value, including a missing one that
            // defaults to 0, reads as off.
            bool launch = UserEnableVoiceWakeup == 1 && SystemEnableVoiceWakeup == 1;
            LogHelper.Info(LogConsts.AppTag, $"CheckIsLaunchXiaoaiApp(), launch: {launch}");
            return launch;
        }
    }
}
