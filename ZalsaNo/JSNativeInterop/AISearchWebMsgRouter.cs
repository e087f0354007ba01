/*
 * Builds the search window's JS message routing. It keeps the base router's handlers and adds two
 * more, each registered in handlers_ with the list of request method names that should reach it.
 */
using System.Collections;
using ZalsaNo.JSNativeInterop.Handlers;
using RennoRen.JSNativeInterop;

namespace ZalsaNo.JSNativeInterop
{
    internal class AISearchWebMsgRouter : SearchWebMsgRouter
    {
        public override void Init()
        {
            // The base handlers are registered first, so these entries are added to the same
            // table.
            base.Init();
            //exclude webmessageID
            handlers_.Add(new WindowMsgHandler(), new ArrayList
            {
                "window_minimize",
                "window_close",
                "window_resize",
                "set_window_active",
                "register_intent",
                "register_session_notify",
            });
            // The device-list and search-status methods are listed with connect and disconnect,
            // which this subclass overrides.
            handlers_.Add(new AISearchDistSearchMsgHandler(), new ArrayList
            {
                "register_devices_list",
                "connect_device",
                "disconnect_device",
                "register_search_status"
            });
        }
    }
}
