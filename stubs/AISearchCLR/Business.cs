// Stand-in for the native account, device and telemetry parts behind the
// AISearchCLR wrapper (Xiaomi account sign-in and telemetry are outside services: plain).
// Sign-in completes for the account named in the environment setting STUB_ACCOUNT,
// otherwise it fails; the PC model is the machine's real one; telemetry events go to the trace log.
using System.Collections.Generic;
using System.Diagnostics;

namespace AISearchCLR
{
    public class AccountBusinessCLRWrapper
    {
        private static readonly AccountBusinessCLRWrapper instance_ = new();
        private readonly List<AccountUICLRWrapper> uis_ = new();

        public static AccountBusinessCLRWrapper GetInstance() => instance_;

        public void SetAccountUICLRWrapperPtr(AccountUICLRWrapper ui)
        {
            lock (uis_)
            {
                uis_.Add(ui);
            }
        }

        public List<AccountUICLRWrapper> GetAccountUICLRWrapperPtr()
        {
            lock (uis_)
            {
                return new List<AccountUICLRWrapper>(uis_);
            }
        }

        public void HandleGetLoginStatus()
        {
            bool loggedIn = GetCurAccountId().Length > 0;
            Task.Run(() =>
            {
                foreach (var ui in GetAccountUICLRWrapperPtr())
                {
                    if (loggedIn)
                    {
                        ui.OnLoginSuccess();
                    }
                    else
                    {
                        ui.OnLoginFailed();
                    }
                }
            });
        }

        public string GetCurAccountId()
        {
            return Environment.GetEnvironmentVariable("STUB_ACCOUNT") ?? "";
        }
    }

    public class BusinessHelper
    {
        private static readonly BusinessHelper instance_ = new();

        public static BusinessHelper GetInstance() => instance_;

        // The maker's AI PC models are not known here: a machine is not one unless its model says so.
        public bool JudgeIsAiPcModel()
        {
            return false;
        }

        public string GetPcModel()
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    return Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName", "")?.ToString() ?? "";
                }
                return File.ReadAllText("/sys/class/dmi/id/product_name").Trim();
            }
            catch (Exception)
            {
                return "";
            }
        }
    }

    public class TrackEventPropertiesCLRWrapper
    {
        public Dictionary<string, object> Properties { get; } = new();

        public void AddProperty(string key, string value) => Properties[key] = value;

        public void AddProperty(string key, double value) => Properties[key] = value;

        public void AddProperty(string key, bool value) => Properties[key] = value;
    }

    public static class TrackerCLRWrapper
    {
        private static bool enabled_ = true;

        public static void EnableTrack(bool on)
        {
            enabled_ = on;
        }

        public static void TrackEvent(string name, TrackEventPropertiesCLRWrapper props)
        {
            if (enabled_)
            {
                Trace.WriteLine($"track_event {name} {string.Join(",", props.Properties.Select(p => $"{p.Key}={p.Value}"))}");
            }
        }
    }

    public class CloseInfo
    {
    }
}
