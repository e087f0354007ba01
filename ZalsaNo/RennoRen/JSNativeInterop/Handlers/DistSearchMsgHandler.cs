/*
 * Routes the web page's device-search requests by method name. Two of the methods store the
 * message id through an `IDistSearchService` taken from the service container. The connect and
 * disconnect methods only log, and subclasses can override them. A null request or an unknown
 * method does nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using RennoRen.Helper;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.Services.UI.Interface;

namespace RennoRen.JSNativeInterop.Handlers;

internal class DistSearchMsgHandler : WebMsgHandler
{
    /// <summary>
    /// The checks run in order and the first match returns. A null `Request` makes every comparison
    /// false, so the message is dropped.
    /// </summary>
    public void OnMessageReceived(JsMessage msg)
    {
        if (msg.Request?.Method == "register_devices_list")
        {
            OnRegisterDevicesList(msg);
            return;
        }

        if (msg.Request?.Method == "connect_device")
        {
            OnConnectDevice(msg);
            return;
        }

        if (msg.Request?.Method == "disconnect_device")
        {
            OnDisconnectDevice(msg);
            return;
        }

        if (msg.Request?.Method == "register_search_status")
        {
            OnRegisterSearchStatus(msg);
            return;
        }
    }

    private void OnRegisterDevicesList(JsMessage msg)
    {
        LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name},msg.Id:{msg.Id}");
        // The id is stored so the service can tie later replies to this request. If the container
        // or the service is missing, the null-conditional chain skips the call and nothing reaches
        // the page.
        IocHelper.Services?.GetService<IDistSearchService>()?.SetRegisterDevicesList(msg.Id);
    }

    protected virtual void OnConnectDevice(JsMessage msg)
    {
        LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name);
    }

    protected virtual void OnDisconnectDevice(JsMessage msg)
    {
        LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name);
    }

    private void OnRegisterSearchStatus(JsMessage msg)
    {
        LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name},msg.Id:{msg.Id}");
        IocHelper.Services?.GetService<IDistSearchService>()?.SetRegisterSearchStatus(msg.Id);
    }

    /// <summary>
    /// Yields the `device_id` param's node text. It is null when the request, `Params` or the key
    /// is absent, or when the value is JSON null.
    /// </summary>
    protected static string GetDeviceId(Defines.JsRequest request)
    {
        return request?.Params is not null && request.Params.TryGetPropertyValue("device_id", out var deviceId)
            ? deviceId?.ToString()
            : null;
    }
}
