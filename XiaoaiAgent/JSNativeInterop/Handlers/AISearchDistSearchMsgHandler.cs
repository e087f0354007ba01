/*
 * Overrides the connect and disconnect handlers of a base distributed-search handler and forwards
 * each request to the native distributed-search wrapper singleton on the WPF UI dispatcher. Each
 * override logs its entry and then queues the work, so it returns before the message is checked.
 * Inside the queued work, a missing request or an empty device id is logged and dropped, and no
 * reply is posted. Otherwise the device id and the JS message id go to the wrapper together.
 */
using System.Reflection;
using RennoRen.JSNativeInterop.Defines;
using RennoRen;

namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    internal class AISearchDistSearchMsgHandler : RennoRen.JSNativeInterop.Handlers.DistSearchMsgHandler
    {
        protected override void OnConnectDevice(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name);

            // BeginInvoke returns at once, so failures found below are visible only in the log and
            // never reach the caller.
            App.Current.Dispatcher.BeginInvoke(() =>
            {
                if (msg.Request == null)
                {
                    LogHelper.Error(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ", msg.Request is null");
                    return;
                }

                string? deviceId = GetDeviceId(msg.Request);
                if (string.IsNullOrEmpty(deviceId))
                {
                    LogHelper.Error(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ", device_id is null");
                    return;
                }

                // msg.Id travels with the device id, so the native call gets the id of the JS
                // request that asked for it.
                MiSmartShareClrWrapper.CommonSpace.DistSearchCLrWrapper.GetInstance().HandleConnectDevice(deviceId, msg.Id);
            });
        }

        protected override void OnDisconnectDevice(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name);

            App.Current.Dispatcher.BeginInvoke(() =>
            {
                if (msg.Request == null)
                {
                    LogHelper.Error(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ", msg.Request is null");
                    return;
                }

                string? deviceId = GetDeviceId(msg.Request);
                if (string.IsNullOrEmpty(deviceId))
                {
                    LogHelper.Error(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ", device_id is null");
                    return;
                }

                // This mirrors the connect path exactly, except that it calls the wrapper's
                // disconnect method.
                MiSmartShareClrWrapper.CommonSpace.DistSearchCLrWrapper.GetInstance().HandleDisconnectDevice(deviceId, msg.Id);
            });
        }
    }
}
