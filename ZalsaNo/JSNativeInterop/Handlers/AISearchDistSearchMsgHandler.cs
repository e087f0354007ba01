/*
 * Overrides the connect and disconnect handling of the shared device-search handler. Each override
 * logs the call, then queues its work on the UI dispatcher. There it checks that the request
 * exists and yields a non-empty device id, and passes that id with the message id to the singleton
 * DistSearchCLrWrapper. A failed check logs an error and drops the message without a reply.
 */
using MiSmartShareClrWrapper.CommonSpace;
using System.Reflection;
using RennoRen;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.JSNativeInterop.Handlers;

namespace ZalsaNo.JSNativeInterop.Handlers
{
    internal class AISearchDistSearchMsgHandler : DistSearchMsgHandler
    {
        protected override void OnConnectDevice(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name, "OnConnectDevice");
            // BeginInvoke queues the work and returns at once, so the checks and the wrapper call
            // run later on the UI thread, not on the caller's thread.
            App.Current.Dispatcher.BeginInvoke(() =>
            {
                if (msg.Request == null)
                {
                    LogHelper.Error(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ", msg.Request is null", "OnConnectDevice");
                    return;
                }

                // The id is read through the base class's static GetDeviceId from the request
                // body; both null and empty count as missing.
                string device_id = DistSearchMsgHandler.GetDeviceId(msg.Request);
                if (string.IsNullOrEmpty(device_id))
                {
                    LogHelper.Error(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ", device_id is null", "OnConnectDevice");
                    return;
                }

                // The JS message id travels with the device id into the wrapper call.
                DistSearchCLrWrapper.GetInstance().HandleConnectDevice(device_id, msg.Id);
            });
        }

        protected override void OnDisconnectDevice(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name, "OnDisconnectDevice");

            // Same queued flow as OnConnectDevice, ending in HandleDisconnectDevice.
            App.Current.Dispatcher.BeginInvoke(() =>
            {
                if (msg.Request == null)
                {
                    LogHelper.Error(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ", msg.Request is null", "OnDisconnectDevice");
                    return;
                }

                string device_id = DistSearchMsgHandler.GetDeviceId(msg.Request);
                if (string.IsNullOrEmpty(device_id))
                {
                    LogHelper.Error(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ", device_id is null", "OnDisconnectDevice");
                    return;
                }

                DistSearchCLrWrapper.GetInstance().HandleDisconnectDevice(device_id, msg.Id);
            });

        }
    }
}
