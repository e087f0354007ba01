// Stand-in for the Xiaomi account client behind XiaoaiAgentCLR.AccountBusinessCLRWrapper (the
// account sign-in service is Xiaomi's: plain). Sign-in completes only for the account named in the
// environment setting STUB_ACCOUNT (display name from STUB_ACCOUNT_NAME, else the account
// id), otherwise it fails. The account is signed in at start when the setting names one (as the
// AISearchCLR stand-in reads it) until HandleLogout. Auth tokens are generated locally for the
// signed-in account and never for a signed-out state; the device id is derived from this machine's id.
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace XiaoaiAgentCLR
{
    public enum LoginWayWrapper
    {
        kQrcode,
    }

    public class AuthConfigWrapper
    {
        public string client_id;
        public string client_secret;
        public string service_id;
        public string service_redirect_url;
        public string auth_req_pt;
        public string refresh_token_redirect_url;
        public string xiaomi_note_cloud_server_service_id;
    }

    public interface AccountUICLRWrapper
    {
        void OnLoginSuccess(string account_id, string name, string avatar_path);
        void OnLoginFailed();
        void OnAuthInfoChanged(string access_token, string refresh_token, string scope, string mac_key, string mac_algorithm, string open_id, string device_id, long expires_in);
        void OnLogout();
        void OnAccountToBeConfirmed(string account_id, string name, string avatar_path);
        void OnLoginExpose();
    }

    public class AccountBusinessCLRWrapper
    {
        private const long kTokenExpiresInSeconds = 3600;
        private static readonly AccountBusinessCLRWrapper instance_ = new();
        private readonly object lock_ = new();
        private readonly List<AccountUICLRWrapper> uis_ = new();
        private string account_id_ = StubAccount();
        private AuthConfigWrapper auth_config_ = new();

        public static AccountBusinessCLRWrapper GetInstance() => instance_;

        public void SetAccountUICLRWrapperPtr(AccountUICLRWrapper ui)
        {
            lock (lock_)
            {
                uis_.Add(ui);
            }
        }

        public void HandleGetLoginStatus()
        {
            string account = CurrentAccount();
            Notify(ui =>
            {
                if (account.Length > 0)
                {
                    ui.OnLoginSuccess(account, DisplayName(account), "");
                }
                else
                {
                    ui.OnLoginFailed();
                }
            });
        }

        public void HandleLogin(LoginWayWrapper way)
        {
            string account = StubAccount();
            lock (lock_)
            {
                account_id_ = account;
            }
            Notify(ui =>
            {
                if (account.Length > 0)
                {
                    ui.OnAccountToBeConfirmed(account, DisplayName(account), "");
                    ui.OnLoginSuccess(account, DisplayName(account), "");
                }
                else
                {
                    ui.OnLoginFailed();
                }
            });
        }

        public void HandleLogout()
        {
            lock (lock_)
            {
                account_id_ = "";
            }
            Notify(ui => ui.OnLogout());
        }

        public void HandleRefreshAuthInfo()
        {
            string account = CurrentAccount();
            if (account.Length == 0)
            {
                Notify(ui => ui.OnLoginFailed());
                return;
            }
            string clientId;
            lock (lock_)
            {
                clientId = auth_config_.client_id ?? "";
            }
            string accessToken = Guid.NewGuid().ToString("N");
            string refreshToken = Guid.NewGuid().ToString("N");
            string macKey = Guid.NewGuid().ToString("N");
            string openId = Hash(clientId + ":" + account);
            string deviceId = GetAuthInfoDeviceID();
            Notify(ui => ui.OnAuthInfoChanged(accessToken, refreshToken, "", macKey, "HmacSHA1", openId, deviceId, kTokenExpiresInSeconds));
        }

        public void HandleSetAuthConfig(AuthConfigWrapper cfg)
        {
            lock (lock_)
            {
                auth_config_ = cfg;
            }
        }

        public string GetAuthInfoDeviceID()
        {
            return Hash("device:" + MachineId());
        }

        private string CurrentAccount()
        {
            lock (lock_)
            {
                return account_id_;
            }
        }

        private static string StubAccount()
        {
            return Environment.GetEnvironmentVariable("STUB_ACCOUNT") ?? "";
        }

        private static string DisplayName(string account)
        {
            string name = Environment.GetEnvironmentVariable("STUB_ACCOUNT_NAME");
            return string.IsNullOrEmpty(name) ? account : name;
        }

        private static string MachineId()
        {
            string id = "";
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    id = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", "")?.ToString() ?? "";
                }
                else
                {
                    id = File.ReadAllText("/etc/machine-id").Trim();
                }
            }
            catch (Exception)
            {
            }
            return id.Length > 0 ? id : Environment.MachineName;
        }

        private static string Hash(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)))[..32].ToLowerInvariant();
        }

        private void Notify(Action<AccountUICLRWrapper> call)
        {
            List<AccountUICLRWrapper> uis;
            lock (lock_)
            {
                uis = new List<AccountUICLRWrapper>(uis_);
            }
            Task.Run(() => uis.ForEach(call));
        }
    }
}
