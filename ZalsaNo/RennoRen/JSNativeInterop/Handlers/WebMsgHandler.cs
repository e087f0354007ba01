/*
 * Common contract for JS message handlers, each receiving the whole message with its id and
 * request.
 */
using RennoRen.JSNativeInterop.Defines;

namespace RennoRen.JSNativeInterop.Handlers
{
    public interface WebMsgHandler
    {
        public void OnMessageReceived(JsMessage msg);
    }

    public enum WebMsgType
    {
        WindowsStatus,
        Search,
        FileOperation,
        AppSetting
    }
}
