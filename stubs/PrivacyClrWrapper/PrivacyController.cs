// Stand-in for PrivacyClrWrapper (the maker's store of privacy consent). Consent is stored per app
// id, with the accepted version, in %LOCALAPPDATA%\MI\XiaoaiAgent\privacy.json. An app counts as
// consented only for the version that was accepted (an empty version asks for any accepted one);
// refusing removes the app's consent.
// MiService (app id 2) is the maker's device service, whose consent its own setup asks for on the
// maker's PCs; here its update client is the XiaoaiAgentCLR stand-in inside this program, so its
// consent is the one given to this program (app id 40).
using System.Collections.Generic;
using System.Text.Json;

namespace PrivacyClrWrapper
{
    public class PrivacyController
    {
        private const long kMiServiceAppId = 2;
        private const long kXiaoaiAgentAppId = 40;
        private static readonly PrivacyController instance_ = new();
        private readonly object lock_ = new();
        private readonly string path_ = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MI", "XiaoaiAgent", "privacy.json");

        public static PrivacyController GetInstance() => instance_;

        public bool IsAuthorizated(long appId, string version)
        {
            if (appId == kMiServiceAppId)
            {
                appId = kXiaoaiAgentAppId;
            }
            lock (lock_)
            {
                if (!Load().TryGetValue(appId.ToString(), out var accepted))
                {
                    return false;
                }
                return string.IsNullOrEmpty(version) || accepted == version;
            }
        }

        public bool AcceptPrivacy(long appId, string version)
        {
            lock (lock_)
            {
                var consents = Load();
                consents[appId.ToString()] = version ?? "";
                return Save(consents);
            }
        }

        public bool RefusePrivacy(long appId)
        {
            lock (lock_)
            {
                var consents = Load();
                consents.Remove(appId.ToString());
                return Save(consents);
            }
        }

        private Dictionary<string, string> Load()
        {
            try
            {
                if (File.Exists(path_))
                {
                    return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path_)) ?? new();
                }
            }
            catch (Exception)
            {
            }
            return new Dictionary<string, string>();
        }

        private bool Save(Dictionary<string, string> consents)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path_));
                File.WriteAllText(path_, JsonSerializer.Serialize(consents));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
