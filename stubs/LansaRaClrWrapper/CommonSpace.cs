// Stand-in for LansaRaClrWrapper (XiaoaiAgent's name for the device-search wrapper): the same
// service as MiSmartShareClrWrapper.CommonSpace.DistSearchCLrWrapper, so each call is handed on to
// that one.
namespace LansaRaClrWrapper.CommonSpace
{
    public class DistSearchCLrWrapper
    {
        private static readonly DistSearchCLrWrapper instance_ = new();

        public static DistSearchCLrWrapper GetInstance() => instance_;

        public void HandleConnectDevice(string deviceId, long msgId)
        {
            MiSmartShareClrWrapper.CommonSpace.DistSearchCLrWrapper.GetInstance().HandleConnectDevice(deviceId, msgId);
        }

        public void HandleDisconnectDevice(string deviceId, long msgId)
        {
            MiSmartShareClrWrapper.CommonSpace.DistSearchCLrWrapper.GetInstance().HandleDisconnectDevice(deviceId, msgId);
        }
    }
}
