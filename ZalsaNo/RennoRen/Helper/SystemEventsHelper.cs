/*
 * Forwards screen lock and unlock events to the web view as a lock_flag message.
 */
using Microsoft.Win32;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.Services.UI.Interface;

namespace RennoRen.Helper;

public class SystemEventsHelper
{
    /// <summary>
    /// Each call adds another handler to the static SessionSwitch event, so calling it twice sends
    /// every notification twice.
    /// </summary>
    public static void Init()
    {
        SystemEvents.SessionSwitch += SystemEventsSessionSwitch;
    }

    /// <summary>
    /// Work is handed to the thread pool so the system event callback returns at once; unlock sends
    /// false, lock sends true, and other reasons send nothing.
    /// </summary>
    public static void SystemEventsSessionSwitch(object sender, SessionSwitchEventArgs e)
    {
        //解锁屏幕
        if (e.Reason == SessionSwitchReason.SessionUnlock)
        {
            Task.Run((() => { OnSessionNotifyChange(false); }));
        }

        //锁定屏幕
        else if (e.Reason == SessionSwitchReason.SessionLock)
        {
            Task.Run((() => { OnSessionNotifyChange(true); }));
        }
    }

    public static void OnSessionNotifyChange(bool bLockFlag)
    {
        LogHelper.Info(LogConsts.AppTag, $"OnSessionNotifyChange(),bLockFlag:{bLockFlag},RegisterSessionNotifyId:{RegisterID.RegisterSessionNotifyId}");
        JsonObject data = new JsonObject();
        data.Add("lock_flag", bLockFlag);

       
        // Nothing is sent until a positive register ID exists, nor when no web view service is
        // available.
        if (RegisterID.RegisterSessionNotifyId > 0)
        {
            var mWebViewService = IocHelper.Services?.GetService<IWebViewService>();
            if (mWebViewService == null)
            {
                return;
            }
            mWebViewService.PostWebMessageAsJsonToCoreWebView(
                JsonHelper.GenerateJsResponseJsonText(RegisterID.RegisterSessionNotifyId, data));
        }
    }
}
