// Stand-in for PCSettingClrWrapper (the maker's native controller of the PC's settings). A device,
// so a plain stand-in: brightness, volume, mute, flight mode and eye protection are kept in memory
// (what is set is read back); the device information is the machine's own; screen projection,
// screenshot, lock screen, back to desktop and the power actions are only logged (and reported done
// where the caller reads a result).
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PCSettingClrWrapper
{
    public struct DeviceInfoStruct
    {
        public string pc_model;
        public string os_name;
        public string os_version;
    }

    public struct VolumeAndMuteStruct
    {
        public int iVolume;
        public bool bMuteFlag;
    }

    public class PCSettingController
    {
        private static readonly PCSettingController instance_ = new();
        private readonly object lock_ = new();
        private int brightness_ = 50;
        private int volume_ = 50;
        private bool mute_;
        private bool flightMode_;
        private bool eyeProtection_;

        public static PCSettingController GetInstance() => instance_;

        public int GetScreenbrightness()
        {
            lock (lock_)
            {
                return brightness_;
            }
        }

        public void SetScreenbrightness(int value)
        {
            lock (lock_)
            {
                brightness_ = Math.Clamp(value, 0, 100);
            }
        }

        public VolumeAndMuteStruct GetVolumeAndMute()
        {
            lock (lock_)
            {
                return new VolumeAndMuteStruct { iVolume = volume_, bMuteFlag = mute_ };
            }
        }

        public void SetVolumeAndMute(int volume, bool mute)
        {
            lock (lock_)
            {
                volume_ = Math.Clamp(volume, 0, 100);
                mute_ = mute;
            }
        }

        public DeviceInfoStruct GetDeviceInfo()
        {
            var version = Environment.OSVersion.Version;
            string osName = RuntimeInformation.OSDescription;
            if (OperatingSystem.IsWindows())
            {
                osName = version.Build >= 22000 ? "Windows 11" : "Windows 10";
            }
            return new DeviceInfoStruct
            {
                pc_model = AISearchCLR.BusinessHelper.GetInstance().GetPcModel(),
                os_name = osName,
                os_version = version.ToString(),
            };
        }

        public void SetFlightMode(bool on)
        {
            lock (lock_)
            {
                flightMode_ = on;
            }
        }

        public bool GetFlightMode()
        {
            lock (lock_)
            {
                return flightMode_;
            }
        }

        public void SetEyeProtection(bool on)
        {
            lock (lock_)
            {
                eyeProtection_ = on;
            }
        }

        public bool GetEyeProtection()
        {
            lock (lock_)
            {
                return eyeProtection_;
            }
        }

        public bool SetScreenProjection()
        {
            return Plain(nameof(SetScreenProjection));
        }

        public bool ScreenShot()
        {
            return Plain(nameof(ScreenShot));
        }

        public void LockScreen()
        {
            Plain(nameof(LockScreen));
        }

        public void BackDesktop()
        {
            Plain(nameof(BackDesktop));
        }

        public void PCSleep()
        {
            Plain(nameof(PCSleep));
        }

        public void PCHibernate()
        {
            Plain(nameof(PCHibernate));
        }

        public void PCReboot()
        {
            Plain(nameof(PCReboot));
        }

        public void PCShutdown()
        {
            Plain(nameof(PCShutdown));
        }

        private static bool Plain(string action)
        {
            Trace.WriteLine($"PCSettingController (plain stand-in): {action}");
            return true;
        }
    }
}
