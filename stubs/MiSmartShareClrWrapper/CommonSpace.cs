// Stand-in for MiSmartShareClrWrapper (the maker's device-sharing service: a service that commands
// other machines, so a plain replacement). The service checker reports the services running;
// device search knows only this PC, so connecting to another device fails.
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

    public interface IDistSearchWrapperUI
    {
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
        private static readonly DistSearchCLrWrapper instance_ = new();

        public static DistSearchCLrWrapper GetInstance() => instance_;

        public void HandleConnectDevice(string deviceId, long msgId)
        {
        }

        public void HandleDisconnectDevice(string deviceId, long msgId)
        {
        }

        public void HandleDropFile(string path)
        {
        }
    }
}
