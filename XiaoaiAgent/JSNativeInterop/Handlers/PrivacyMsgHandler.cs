/*
 * Answers the web page's privacy-consent requests. Each handler calls the PrivacyController
 * singleton for the agent app ID, stores the outcome in the static IsAuthorizated flag and posts a
 * JSON reply keyed by the request's message ID. A failed agreement, a cancel or a successful
 * withdrawal ends the application. A successful agreement turns on tracking and starts
 * auto-update.
 */
using PrivacyClrWrapper;
using System.Diagnostics;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using XiaoaiAgent.Helper;
using XiaoaiAgent.JSNativeInterop.Defines;
using XiaoaiAgent.Services.UI.Interface;
using RennoRen;

using static PrivacyClrWrapper.PrivacyController;

namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    internal class PrivacyMsgHandler
    {
        /// <summary>
        /// Shared across the process; every handler below overwrites it: with the controller's
        /// answer on check and agree, and with false on cancel and withdraw.
        /// </summary>
        public static bool IsAuthorizated = false;
        /// <summary>
        /// Registers the four request names with the router; the handlers only run when the router
        /// dispatches a matching message.
        /// </summary>
        public PrivacyMsgHandler(WebMsgRouter router)
        {
            router.AddMethod("request_is_client_agree_privacy", OnRequestIsClientAgreePrivacy);

            router.AddMethod("request_agree_privacy", OnRequsetAgreePrivacy);

            router.AddMethod("request_cancel_privacy", OnRequsetCancelPrivacy);

            router.AddMethod("request_withdraw_privacy", OnRequestWithdrawPrivacy);
        }

        /// <summary>
        /// Reports whether consent is already recorded for the version the page sends, replying
        /// with is_client_agree_privacy.
        /// </summary>
        void OnRequestIsClientAgreePrivacy(JsMessage message)
        {
            var version = GetPrivacyVersion(message.Request.Params);
            bool authorResult = PrivacyController.GetInstance().IsAuthorizated(GlobalHelper.XiaomiAIAgentAppId, version);
            IsAuthorizated = authorResult;

            LogHelper.Debug(LogConsts.AppTag, $"[Privacy] IsAuthorizated res:{authorResult}",nameof(OnRequestIsClientAgreePrivacy));
            JsonObject jsonObject = new JsonObject();
            jsonObject.Add("is_client_agree_privacy", authorResult);
            string jsonRes = JsonHelper.GenerateJsResponseJsonText(message.Id, jsonObject);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(jsonRes);
        }

        /// <summary>
        /// Records consent for the requested version and replies with agree_res before acting on
        /// the result, so the page receives the answer even when the app then shuts down.
        /// </summary>
        void OnRequsetAgreePrivacy(JsMessage message)
        {
            var version = GetPrivacyVersion(message.Request.Params);
            bool authorResult = PrivacyController.GetInstance().AcceptPrivacy(GlobalHelper.XiaomiAIAgentAppId, version);
            IsAuthorizated = authorResult;
            LogHelper.Debug(LogConsts.AppTag, $"[Privacy] AcceptPrivacy operation res:{authorResult}", nameof(OnRequsetAgreePrivacy));
            JsonObject jsonObject = new JsonObject();
            jsonObject.Add("agree_res", authorResult);
            string jsonRes = JsonHelper.GenerateJsResponseJsonText(message.Id, jsonObject);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(jsonRes);

            // A false result from AcceptPrivacy leaves the app unauthorized, so it shuts down
            // instead of continuing.
            if(!authorResult)
            {
                LogHelper.Debug(LogConsts.AppTag, $"[Privacy] OnRequsetAgreePrivacy, AcceptPrivacy failed,App.Current.Shutdown()", nameof(OnRequsetAgreePrivacy));

                App.Current.Shutdown();
            }
            else
            {
                //接受隐私协议成功后，打开AISearch统计开关
                AISearchCLR.TrackerCLRWrapper.EnableTrack(true);

                //启动客户端自动升级
                IocHelper.GetService<XiaoaiAgent.Services.UI.Instance.UpdateService>()?.AutoUpdateStart();
            }
                
        }

        /// <summary>
        /// Sends no reply; the page's request simply ends with the application.
        /// </summary>
        void OnRequsetCancelPrivacy(JsMessage message)
        {
            LogHelper.Debug(LogConsts.AppTag, $"[Privacy] OnRequsetCancelPrivacy,App.Current.Shutdown()", nameof(OnRequsetCancelPrivacy));
            IsAuthorizated = false;
            App.Current.Shutdown();
        }

        /// <summary>
        /// Revokes consent without a version and replies with withdraw_res; the flag is cleared
        /// even if RefusePrivacy returns false.
        /// </summary>
        void OnRequestWithdrawPrivacy(JsMessage message)
        {
            bool res = PrivacyController.GetInstance().RefusePrivacy(GlobalHelper.XiaomiAIAgentAppId);
            IsAuthorizated = false;
            LogHelper.Debug(LogConsts.AppTag, $"[Privacy] RefusePrivacy operation res:{res}", nameof(OnRequestWithdrawPrivacy));
            JsonObject jsonObject = new JsonObject();
            jsonObject.Add("withdraw_res", res);
            string jsonRes = JsonHelper.GenerateJsResponseJsonText(message.Id, jsonObject);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(jsonRes);

            if (res)
            {
                // Hides the window at once; shutdown follows two seconds later.
                App.Current.MainWindow?.Hide();
                Task.Delay(2000).ContinueWith(t =>
                {
                    Debug.WriteLine(DateTime.Now);
                    LogHelper.Debug(LogConsts.AppTag, $"[Privacy] OnRequestWithdrawPrivacy,App.Current.Shutdown()", nameof(OnRequestWithdrawPrivacy));
                    // The continuation can run off the UI thread, so Shutdown is marshalled
                    // through the application's Dispatcher.
                    App.Current.Dispatcher.Invoke(() => App.Current.Shutdown());
                });
            }
        }

        /// <summary>
        /// Reads the "version" string from the request parameters through JsonHelper.
        /// </summary>
        static string GetPrivacyVersion(JsonObject param)
        {
            string version = JsonHelper.GetStringByKey(param, "version");
            return version;
        }


    }

}
