/*
 * Keeps method-to-callback-ID registrations from the web page and answers them on the UI
 * dispatcher. PostMsgToWeb sends a reply without payload data to every ID of a given method.
 * PostNavigateMsgToWeb sends a page number to every ID registered under "register_navigate_page".
 * Nothing is posted for a method with no registered IDs.
 */
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Xaml;
using XiaoaiAgent.Helper;
using XiaoaiAgent.JSNativeInterop;
using XiaoaiAgent.Services.UI.Interface;
using RennoRen;

namespace XiaoaiAgent.Services.UI.Instance
{
    internal class CommonService : XiaoaiAgent.Services.UI.Interface.ICommonService
    {
        public void AddMethodID(string method, long query_id, bool is_request)
        {
            methodIDManager_.AddMethodID(method, query_id, is_request);
        }

        /// <summary>
        /// Works for any method name. The reply is built without a data object, so the web side
        /// gets only the callback ID.
        /// </summary>
        public void PostMsgToWeb(string method)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var callback_ids = methodIDManager_.GetIDsForMethod(method, false);
                foreach (var cb in callback_ids)
                {
                    LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, query id,{cb}");

                    IocHelper.GetService<IWebViewService>()?
                        .PostWebMessageAsJson(RennoRen.Helper.JsonHelper.GenerateJsResponseJsonText(cb));
                }
            });
        }

        /// <summary>
        /// The page is sent as its numeric enum value. For example, SettingPage gives {"page": 3},
        /// counting None=0, HomePage=1, SearchPage=2.
        /// </summary>
        public void PostNavigateMsgToWeb(CommonService.WebPage page)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var callback_ids = methodIDManager_.GetIDsForMethod("register_navigate_page", false);
                foreach (var cb in callback_ids)
                {
                    LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, query id,{cb}," +
                                $"WebPage:{(int)page}");
                    var rsp_msg = RennoRen.Helper.JsonHelper.GenerateJsResponseJsonText(cb, new System.Text.Json.Nodes.JsonObject()
                    {
                        ["page"] = (long)page
                    });
                    IocHelper.GetService<IWebViewService>()?
                        .PostWebMessageAsJson(rsp_msg);
                }
            });
        }

        /// <summary>
        /// The web side receives these as integers, so reordering or inserting members changes the
        /// numbers it sees.
        /// </summary>
        public enum WebPage
        {
            None,
            HomePage,
            SearchPage,
            SettingPage,
            RagPage,
            MiNotePage, 

        }
        private XiaoaiAgent.JSNativeInterop.MethodIDManager methodIDManager_ = new XiaoaiAgent.JSNativeInterop.MethodIDManager();
    };
}
