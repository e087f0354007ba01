// Stand-in for NativeApiWrapper (the native helper DLL of the maker's PC manager).
// App information is read from the registry key HKCU\Software\MI\AppInfo\<appId> (values named
// after AISearchCLR.AppInfoParam, e.g. kInstallPath, kVersion); an app that is not listed there
// has no information (""). The PC model is the machine's real one.
using AISearchCLR;

namespace NativeApiWrapper
{
    public static class BusinessHelper
    {
        public static string GetAppInfo(long appId, AppInfoParam param, bool flag = false)
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    return Microsoft.Win32.Registry.GetValue($@"HKEY_CURRENT_USER\Software\MI\AppInfo\{appId}", param.ToString(), "")?.ToString() ?? "";
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        public static string GetPcDeviceModel()
        {
            return AISearchCLR.BusinessHelper.GetInstance().GetPcModel();
        }
    }
}
