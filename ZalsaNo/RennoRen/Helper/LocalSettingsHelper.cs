using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace RennoRen.Helper
{
    /// <summary>
    /// These values are stored under WebDebugMark. RemoteDist and LocalDist are aliases, so they
    /// compare equal to On (1) and DevOn (2).
    /// </summary>
    public class DebugSwitchState
    {
        public static readonly int Off = 0;
        public static readonly int On = 1;
        public static readonly int DevOn = 2;
        // XiaoaiAgent 的叫法：远端调试页面 = On，本地页面+开发者工具 = DevOn
        public static readonly int RemoteDist = On;
        public static readonly int LocalDist = DevOn;
    }



    /// <summary>
    /// Entries are lowercase and have no leading dot.
    /// </summary>
    public class AudioVideoSuffix
    {
        public static readonly List<string> videoSuffix = new List<string>
        {
            "mp4",
            "3gp",
            "wmv",
            "avi",
            "webm",
            "mkv",
            "mov",
            "mpg",
            "swf",
            "flv",
            "f4v",
            "rm",
            "rmvb"
        };
        public static readonly List<string> audioSuffix = new List<string>
        {
            "mp3",
            "wav",
            "m4a",
            "wma",
            "ogg",
            "aac",
            "m4r",
            "flac",
            "aiff",
            "gsm"
        };
    }
    public class LocalSettingsHelper
    {
        public static string s_registerPath = @"Software\MI\BratelixAISearch";
        public static string s_registerPathOfXiaoaiAgent = @"Software\MI\XiaoaiAgent";
        /// <summary>
        /// Read as a string, so a DWORD 1 stored there converts to "1". The read can also create
        /// the XiaoaiAgent subkey with "0" when the subkey is absent.
        /// </summary>
        public static string NoteDebugDump => ReadValueWithDefault(s_registerPathOfXiaoaiAgent, "NoteDebugDump", "0");
        public static string kRegKeyShortCutOfAiSearchBar = "open_ai_search_bar";
        public static string kRegKeyAiSearchNoteSwitch = "ai_search_note_switch";
        public static int WebDebugMark
        {
            get => ReadValueWithDefault(s_registerPath, "WebDebugMark", DebugSwitchState.Off);
            set => WriteValue(s_registerPath, "WebDebugMark", value);
        }

        public static int UnitTestMark
        {
            get => ReadValueWithDefault(s_registerPath, "UnitTestMark", DebugSwitchState.Off);
            set => WriteValue(s_registerPath, "UnitTestMark", value);
        }

        public static int ShowAIMark
        {
            // Read-only here. A value of 1 makes the JudgeIsShow checks in MainHelper return true
            // for any PC model.
            get => ReadValueWithDefault(s_registerPath, "ShowAIMark", 0);
        }

        /// <summary>
        /// 往注册表中写入值
        /// </summary>
        /// <param name="registerpath">注册表路径</param>
        /// <param name="key">对应路径下的键</param>
        /// <param name="value">要写入的值</param>
        public static void WriteValue(string registerpath, string key, object value)
        {
            RegistryKey reg = null;
            try
            {
                // Opened writable. A missing path is created rather than reported.
                reg = Registry.CurrentUser.OpenSubKey(registerpath, true);
                if (reg == null)
                    reg = Registry.CurrentUser.CreateSubKey(registerpath, true);

                // An int is stored as REG_DWORD and a string as REG_SZ, so the stored type follows
                // the runtime type of value.
                reg.SetValue(key, value);
            }
            finally
            {
                if (reg != null) reg.Dispose();
            }
        }

        /// <summary>
        /// 从注册表中读取值，如果没有则写入默认值
        /// </summary>
        /// <param name="registerpath">注册表路径</param>
        /// <param name="key">对应路径下的键</param>
        /// <param name="defaultValue">没有键的情况下要写入的默认值</param>
        /// <returns>获取的值，或者写入的默认值</returns>
        public static T ReadValueWithDefault<T>(string registerpath, string key, T defaultValue)
        {
            T ret = defaultValue;
            RegistryKey reg = null;

            try
            {
                reg = Registry.CurrentUser.OpenSubKey(registerpath);

                // The default is written only when the whole subkey is missing. A missing value
                // inside an existing subkey returns the default without writing it.
                if (reg == null)
                    WriteValue(registerpath, key, defaultValue);
                else
                    ret = (T)Convert.ChangeType(reg.GetValue(key, defaultValue), typeof(T));
            }
            finally
            {
                if (reg != null) reg.Dispose();
            }

            return ret;
        }
    }
}
