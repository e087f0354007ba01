// Stand-in for MiSmartShareClrWrapper (the maker's device-sharing service: a service that commands
// other machines, so a plain replacement). The service checker reports the services running;
// device search knows only this PC: its device list holds this PC, connecting to it succeeds and
// to any other device fails.
using System.Collections.Generic;

namespace MiSmartShareClrWrapper.CommonSpace
{
    public enum ServiceTypeWrapper
    {
        kAgentService,
        kAIService,
    }

    public interface IServiceCheckerWrapperUI
    {
        void OnServiceStateChange(ServiceTypeWrapper service_type, bool service_status);
        void OnAIServiceStateChange(bool service_status);
    }

    public struct DistDeviceInfo
    {
        public string device_id;
        public string device_name;
        public string drive_letter;
        public int device_type;
        public int connect_status;
    }

    public interface IDistSearchWrapperUI
    {
        void OnDevicesListChange(List<DistDeviceInfo> devices);
        void OnConnectDeviceResult(long msg_id, string device_id, bool success);
        void OnDisconnectDeviceResult(long msg_id, string device_id, bool success);
        void OnSearchStatusChange(int status);
    }

    public class ServiceCheckerCLrWrapper
    {
        private static readonly ServiceCheckerCLrWrapper instance_ = new();
        private readonly List<IServiceCheckerWrapperUI> uis_ = new();

        public static ServiceCheckerCLrWrapper GetInstance() => instance_;

        public void AddUI(IServiceCheckerWrapperUI ui)
        {
            lock (uis_)
            {
                uis_.Add(ui);
            }
        }

        public void Init()
        {
            ReportRunning();
        }

        public void HandleRepairService()
        {
            ReportRunning();
        }

        private void ReportRunning()
        {
            List<IServiceCheckerWrapperUI> uis;
            lock (uis_)
            {
                uis = new List<IServiceCheckerWrapperUI>(uis_);
            }
            Task.Run(() =>
            {
                foreach (var ui in uis)
                {
                    ui.OnServiceStateChange(ServiceTypeWrapper.kAgentService, true);
                    ui.OnAIServiceStateChange(true);
                }
            });
        }
    }

    public class DistSearchCLrWrapper
    {
        public const string kLocalDeviceId = "local_pc";
        private static readonly DistSearchCLrWrapper instance_ = new();
        private readonly List<IDistSearchWrapperUI> uis_ = new();

        public static DistSearchCLrWrapper GetInstance() => instance_;

        public void AddUI(IDistSearchWrapperUI ui)
        {
            lock (uis_)
            {
                uis_.Add(ui);
            }
            var devices = new List<DistDeviceInfo>
            {
                new DistDeviceInfo
                {
                    device_id = kLocalDeviceId,
                    device_name = Environment.MachineName,
                    drive_letter = Path.GetPathRoot(Environment.SystemDirectory) ?? "",
                    device_type = 1,
                    connect_status = 1,
                },
            };
            Task.Run(() => ui.OnDevicesListChange(devices));
        }

        public void HandleConnectDevice(string deviceId, long msgId)
        {
            Notify(ui =>
            {
                ui.OnConnectDeviceResult(msgId, deviceId, deviceId == kLocalDeviceId);
                ui.OnSearchStatusChange(0);
            });
        }

        public void HandleDisconnectDevice(string deviceId, long msgId)
        {
            Notify(ui =>
            {
                ui.OnDisconnectDeviceResult(msgId, deviceId, false);
                ui.OnSearchStatusChange(0);
            });
        }

        // Starts the shell drag of a found file (native OLE drag and drop): plain here.
        public void HandleDropFile(string path)
        {
        }

        private void Notify(Action<IDistSearchWrapperUI> call)
        {
            List<IDistSearchWrapperUI> uis;
            lock (uis_)
            {
                uis = new List<IDistSearchWrapperUI>(uis_);
            }
            Task.Run(() => uis.ForEach(call));
        }
    }
}
