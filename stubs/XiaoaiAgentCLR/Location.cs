// Stand-in for the device-location service behind XiaoaiAgentCLR.MiLocationBusinessCLRWrapper (a
// device service: plain). Every request is answered, with the caller's id, by the result code
// kLocationNotAvailable and no coordinates; LocationService passes the code to the page as "status".
using System.Collections.Generic;

namespace XiaoaiAgentCLR
{
    public interface MiLocationUICLRWrapper
    {
        void OnLocationRes(long query_id, long res, double latitude, double longtitude);
    }

    public class MiLocationBusinessCLRWrapper
    {
        public const long kLocationNotAvailable = -1;
        private static readonly MiLocationBusinessCLRWrapper instance_ = new();
        private readonly List<MiLocationUICLRWrapper> uis_ = new();

        public static MiLocationBusinessCLRWrapper GetInstance() => instance_;

        public void SetMiLocationUICLRWrapperPtr(MiLocationUICLRWrapper ui)
        {
            lock (uis_)
            {
                uis_.Add(ui);
            }
        }

        public void HandleGetDeviceLocation(long msgId)
        {
            List<MiLocationUICLRWrapper> uis;
            lock (uis_)
            {
                uis = new List<MiLocationUICLRWrapper>(uis_);
            }
            Task.Run(() => uis.ForEach(ui => ui.OnLocationRes(msgId, kLocationNotAvailable, 0, 0)));
        }
    }
}
