/*
 * Extends the base search-web message routing by adding one extra handler,
 * AISearchDistSearchMsgHandler, for four device and search-status message names, registered after
 * the base handlers are set up.
 */
using System.Collections;
using XiaoaiAgent.JSNativeInterop.Handlers;
using RennoRen.JSNativeInterop;
using RennoRen.JSNativeInterop.Handlers;

namespace XiaoaiAgent.JSNativeInterop
{
    internal class AISearchWebMsgRouter : SearchWebMsgRouter
    {
        public override void Init()
        {
            base.Init();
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
