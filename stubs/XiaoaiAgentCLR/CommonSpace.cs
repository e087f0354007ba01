// Stand-in for the service checker of XiaoaiAgentCLR.CommonSpace (it watches the maker's agent
// service, which is not part of this repository: plain). It reports the agent service running.
using System.Collections.Generic;

namespace XiaoaiAgentCLR.CommonSpace
{
    public enum ServiceTypeWrapper
    {
        kAgentService,
    }

    public interface IServiceCheckerWrapperUI
    {
        void OnServiceStateChange(ServiceTypeWrapper service_type, bool service_status);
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
            Task.Run(() => uis.ForEach(ui => ui.OnServiceStateChange(ServiceTypeWrapper.kAgentService, true)));
        }
    }
}
