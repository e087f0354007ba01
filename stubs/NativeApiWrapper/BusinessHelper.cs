// Stand-in for NativeApiWrapper (the native helper DLL of the maker's PC manager).
// App information is read from the registry key HKCU\Software\MI\AppInfo\<appId> (values named
// after AISearchCLR.AppInfoParam, e.g. kInstallPath, kVersion); an app that is not listed there
// has no information (""). The PC model is the machine's real one. Versions compare as
// System.Version; the screen lock state is a device's (plain: never locked). UrlDownLoadHelper gives
// the machine's serial number, the Windows build and the base64 of a request body for the OTA query.
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using AISearchCLR;

namespace NativeApiWrapper
{
    public static class BusinessHelper
    {
        public static string GetAppInfo(long appId, AppInfoParam param, bool flag = false)
        {
            try
            {
                return Microsoft.Win32.Registry.GetValue($@"HKEY_CURRENT_USER\Software\MI\AppInfo\{appId}", param.ToString(), "")?.ToString() ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string GetPcDeviceModel()
        {
            return AISearchCLR.BusinessHelper.GetInstance().GetPcModel();
        }

        // -1, 0 or 1 as a is older than, the same as or newer than b; a version that does not parse
        // counts as 0.0.0.0.
        public static int ComparesVersions(string a, string b)
        {
            return Math.Sign(ParseVersion(a).CompareTo(ParseVersion(b)));
        }

        public static bool IsExistApp(long appId)
        {
            string installPath = GetAppInfo(appId, AppInfoParam.kInstallPath);
            return !string.IsNullOrEmpty(installPath) && Directory.Exists(installPath);
        }

        public static bool IsScreenLocked()
        {
            return false;
        }

        public static void ShellOpenMSSetting(string uri)
        {
            Process.Start(new ProcessStartInfo { FileName = uri, UseShellExecute = true });
        }

        // Missing parts count as 0, so 2.0 and 2.0.0 are the same version.
        private static Version ParseVersion(string version)
        {
            if (!Version.TryParse(version?.Trim(), out var parsed))
            {
                return new Version(0, 0, 0, 0);
            }
            return new Version(parsed.Major, parsed.Minor, Math.Max(0, parsed.Build), Math.Max(0, parsed.Revision));
        }
    }

    public static class UrlDownLoadHelper
    {
        private const uint kRsmbProvider = 0x52534D42; // 'RSMB': the raw SMBIOS tables

        [DllImport("kernel32.dll")]
        private static extern uint GetSystemFirmwareTable(uint provider, uint tableId, byte[] buffer, uint size);

        // The machine's serial number as its firmware gives it (SMBIOS system information), "" when
        // it is not known.
        public static string GetSN()
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    uint size = GetSystemFirmwareTable(kRsmbProvider, 0, null, 0);
                    var raw = new byte[size];
                    if (size == 0 || GetSystemFirmwareTable(kRsmbProvider, 0, raw, size) != size)
                    {
                        return "";
                    }
                    return SmbiosSystemSerial(raw, 8);
                }
                const string serialFile = "/sys/class/dmi/id/product_serial";
                return File.Exists(serialFile) ? File.ReadAllText(serialFile).Trim() : "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        // Walks the SMBIOS structures (type, length, handle, formatted part, then strings ending in
        // two zero bytes) to the system information (type 1), whose byte 7 numbers its serial string.
        private static string SmbiosSystemSerial(byte[] raw, int pos)
        {
            while (pos + 4 <= raw.Length)
            {
                int type = raw[pos];
                int length = raw[pos + 1];
                int strings = pos + length;
                if (type == 1 && length > 7)
                {
                    int index = raw[pos + 7];
                    for (int i = 1, start = strings; start < raw.Length && raw[start] != 0; i++)
                    {
                        int end = Array.IndexOf(raw, (byte)0, start);
                        if (i == index)
                        {
                            return Encoding.ASCII.GetString(raw, start, end - start).Trim();
                        }
                        start = end + 1;
                    }
                    return "";
                }
                int next = strings;
                while (next + 1 < raw.Length && (raw[next] != 0 || raw[next + 1] != 0))
                {
                    next++;
                }
                pos = next + 2;
            }
            return "";
        }

        public static string GetWindowsBuildNumber()
        {
            return Environment.OSVersion.Version.Build.ToString();
        }

        public static string BodyBase64(string data)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(data ?? ""));
        }
    }
}

namespace NativeApiWrapper.Native
{
    // The maker's native declarations: imported by AppControlMsgHandler, nothing in it is used.
    internal static class NamespaceMarker
    {
    }
}
