/*
 * Serves the settings page of the web view: the constructor binds each message name to a handler
 * on WebMsgRouter, and every handler reads its parameters from the JsMessage, reads or writes a
 * setting or calls a native wrapper, then usually posts a JSON reply keyed by msg.Id through
 * IWebViewService. The offline model flow is stateful: the page first sends
 * register_download_offline_large_model, whose id is stored and reused for every later download,
 * install and uninstall status push, so registration must come before a start request or those
 * pushes go out under id 0. Search settings are stored through the shared registry helper and then
 * forwarded to the native search wrapper. The shortcut conflict check installs one static callback
 * object and answers asynchronously through it. Update requests only delegate to UpdateService.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Windows.Security.Authorization.AppCapabilityAccess;
using RennoRen;
using SharedLocalSettingsHelper = RennoRen.Helper.LocalSettingsHelper;
using IWebViewService = XiaoaiAgent.Services.UI.Interface.IWebViewService;
using UpdateService = XiaoaiAgent.Services.UI.Instance.UpdateService;

using UltimateDownloader = XiaoaiAgent.Services.Business.Instance.UltimateDownloader;
using WrongNum = XiaoaiAgent.Services.Business.Instance.WrongNum;
using DownloadProgressInfo = XiaoaiAgent.Services.Business.Instance.DownloadProgressInfo;

namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    partial class SettingsMsgHandler
    {
        /// <summary>
        /// Sent to the launched executable as the value of --intent, which gives the argument
        /// string "--intent=38".
        /// </summary>
        private const int kSuperXiaoaiFeedback = 38;
        /// <summary>
        /// Lowest accepted version for the feedback launch; OnFeedback rejects only when
        /// ComparesVersions reports the installed version as lower (-1), so an equal version is
        /// accepted.
        /// </summary>
        private const string kSupportVersion = "4.5.0.1984";
        /// <summary>
        /// One downloader per handler, shared by start, pause, temp deletion, install parameters
        /// and install checks, so a pause request acts on the same instance whose download is in
        /// flight.
        /// </summary>
        private UltimateDownloader ultimateDownloader_ = new UltimateDownloader();
        /// <summary>
        /// Values returned as custom_ai_index_path_status by OnSetAiIndexPathOptionMiclaw: 1 when
        /// the custom path was accepted and saved.
        /// </summary>
        private readonly int kChoose = 1;
        /// <summary>
        /// Returned when the Custom option arrives with an empty custom_ai_index_path.
        /// </summary>
        private readonly int kNoChoose = 0;
        /// <summary>
        /// Returned when JudgeCustomizePathIsValid reports a removable, hidden or forbidden system
        /// folder; the three causes share this one value.
        /// </summary>
        private readonly int kChooseNonFixedDriveOrHiddenOrSystemFolder = 2;
        /// <summary>
        /// Stored as an int under kRegKeyTimeOfCreateIndexOption; free (0) is the default when the
        /// value has never been written.
        /// </summary>
        public enum TimeOfCreateIndexOption
        {
            TimeOfCreateIndexOption_free = 0,
            TimeOfCreateIndexOption_update = 1
        }
        /// <summary>
        /// Value names under SharedLocalSettingsHelper.s_registerPath; the read handlers supply
        /// their own defaults when a value is absent, e.g. 0 for the search switch and 1 for the
        /// bar shortcut switch.
        /// </summary>
        private readonly string kRegKeyAiSearchSwitch = "ai_search_switch";
        private readonly string kRegKeyAiIndexPathOption = "ai_index_path_option";
        private readonly string kRegKeyCustomAiIndexPath = "custom_ai_index_path";
        private readonly string kRegKeyTimeOfCreateIndexOption = "time_of_create_index_option";
        private readonly string kRegKeyShortCutSwitchOfAiSearchBar = "ai_search_bar_short_cut_switch";
        /// <summary>
        /// Status values sent by PostFeedBackResult; VersionNotSupport gets the implicit value 2.
        /// </summary>
        public enum FeedbackRes
        {
            Success = 0,
            NotInstall = 1,
            VersionNotSupport
        }
        /// <summary>
        /// Chooses the path suffix in RequestInterfaceOfPersonalInfo: Reject and Revoke both map to
        /// "delete", ServiceLogout to "logout", and Agree to an empty suffix.
        /// </summary>
        public enum ServiceRequestType
        {
            PrivacyPolicyAgree = 0,
            PrivacyPolicyReject = 1,
            PrivacyPolicyRevoke = 2,
            ServiceLogout = 3
        }
        /// <summary>
        /// Compared with start_or_pause_flag: only 0 pauses, any other integer is treated as a
        /// start request.
        /// </summary>
        public enum StartOrPause
        {
            StartOrPause_pause = 0,
            StartOrPause_start = 1
        }
        /// <summary>
        /// Sent as the "status" field of PostDownLoadOrInstallStatus, numbered 0 through 5 in
        /// declaration order; only DownLoading carries a percent.
        /// </summary>
        public enum DownLoadOrInstallStatus
        {
            DownLoadOrInstall_Start = 0,
            DownLoadOrInstall_DownLoading,
            DownLoadOrInstall_PauseDownLoading,
            DownLoadOrInstall_DownLoadComplete,
            DownLoadOrInstall_Installing,
            DownLoadOrInstall_InstallComplete
        }

        /// <summary>
        /// Stored as an int under kRegKeyAiIndexPathOption; only Custom (2) makes the handlers
        /// read, validate or return a custom folder.
        /// </summary>
        public enum AiIndexPathOption
        {
            AiIndexPathOption_Default = 0,
            AiIndexPathOption_AllDisks,
            AiIndexPathOption_Custom
        }

        /// <summary>
        /// Result of JudgeCustomizePathIsValid; every value except Valid makes
        /// OnSetAiIndexPathOptionMiclaw reject the folder.
        /// </summary>
        private enum AiIndexPathValidStatus
        {
            AiIndexPathValidStatus_Valid = 0,
            AiIndexPathValidStatus_RemoveDisk,
            AiIndexPathValidStatus_Hidden,
            AiIndexPathValidStatus_System
        }

        /// <summary>
        /// Maps the native environment value 0 to 3 onto a server base address;
        /// RequestInterfaceOfPersonalInfo range-checks the raw int before casting, so every cast
        /// value matches one of these four.
        /// </summary>
        public enum AivsConfigEnvOpt
        {
            production = 0,
            preview = 1,
            staging = 2,
            preview4test = 3
        }
        private readonly int kDokanDiskSN = 428019990;

        /// <summary>
        /// Each entry ends with a backslash so IsInForbiddenFolderList matches whole folder names
        /// only; matching is a case-insensitive prefix test against these literal C: paths.
        /// </summary>
        private readonly List<string> kForbiddenListOfAiIndexFolder = new List<string> { @"C:\Windows\", @"C:\Program Files\", @"C:\Program Files (x86)\" };
        /// <summary>
        /// Id of the page's registered status channel; stays 0 until
        /// OnRegisterDownLoadOfflineLargeModel runs, and a later registration replaces it.
        /// </summary>
        private long offline_download_large_model_query_id_ = 0;

        /// <summary>
        /// The strings are the message names the page sends; a handler whose name is not registered
        /// here is never reached.
        /// </summary>
        public SettingsMsgHandler(WebMsgRouter router)
        {
            router.AddMethod("request_settings_app_update", new WebMsgRouter.WebMethodDelegate(OnAppUpdate));
            router.AddMethod("request_get_app_version", new WebMsgRouter.WebMethodDelegate(OnGetAppVersion));
            router.AddMethod("request_set_auto_update_app_wifi_flag", new WebMsgRouter.WebMethodDelegate(OnSetAutoUpdateAppWifiFlag));
            router.AddMethod("request_get_auto_update_app_wifi_flag", new WebMsgRouter.WebMethodDelegate(OnGetAutoUpdateAppWifiFlag));
            router.AddMethod("request_feedback",new WebMsgRouter.WebMethodDelegate(OnFeedback));
            router.AddMethod("request_goto_service_website", new WebMsgRouter.WebMethodDelegate(OnRequestGotoServiceWebsite));
            router.AddMethod("request_set_voice_wakeup", new WebMsgRouter.WebMethodDelegate(OnSetVoiceWakeup));
            router.AddMethod("request_get_voice_wakeup", new WebMsgRouter.WebMethodDelegate(OnGetVoiceWakeup));
            router.AddMethod("request_is_support_wakeup", new WebMsgRouter.WebMethodDelegate(OnIsSupportWakeup));
            router.AddMethod("request_deregister_service", new WebMsgRouter.WebMethodDelegate(OnDeregisterService));
            router.AddMethod("request_get_microphone_status", new WebMsgRouter.WebMethodDelegate(OnGetMicrophoneStatus));
            router.AddMethod("request_open_microphone", new WebMsgRouter.WebMethodDelegate(OnOpenMicrophone));
            router.AddMethod("request_get_agent_activation_status", new WebMsgRouter.WebMethodDelegate(OnGetAgentActivationStatus));
            router.AddMethod("request_open_agent_activation", new WebMsgRouter.WebMethodDelegate(OnOpenAgentActivation));
            router.AddMethod("request_show_agent_activation_setting_window", new WebMsgRouter.WebMethodDelegate(OnShowAgentActivationSettingWindow));
            router.AddMethod("register_download_offline_large_model", new WebMsgRouter.WebMethodDelegate(OnRegisterDownLoadOfflineLargeModel));
            router.AddMethod("request_start_or_pause_download_offline_large_model", new WebMsgRouter.WebMethodDelegate(OnRequestStartOrPauseDownLoadOfflineLargeModel));
            router.AddMethod("request_uninstall_offline_large_model", new WebMsgRouter.WebMethodDelegate(OnUninstallOfflineLargeModel));
            router.AddMethod("request_delete_download_temp_offline_large_model", new WebMsgRouter.WebMethodDelegate(OnDeleteDownloadTempOfflineLargeModel));
            router.AddMethod("request_get_offline_large_model_status", new WebMsgRouter.WebMethodDelegate(OnGetOfflineLargeModel));
            router.AddMethod("request_judge_is_show_knowledge_base", new WebMsgRouter.WebMethodDelegate(OnJudgeIsShowKnowledgeBase));
            router.AddMethod("request_judge_is_show_xiaomi_note", new WebMsgRouter.WebMethodDelegate(OnJudgeIsShowXiaomiNote));
            router.AddMethod("request_judge_is_show_ai_search", new WebMsgRouter.WebMethodDelegate(OnJudgeIsShowAiSearch));
            router.AddMethod("get_ai_search_switch_btn", new WebMsgRouter.WebMethodDelegate(OnGetAiSearchSwitch));
            router.AddMethod("set_ai_search_switch_btn", new WebMsgRouter.WebMethodDelegate(OnSetAiSearchSwitch));
            router.AddMethod("get_ai_index_path_option", new WebMsgRouter.WebMethodDelegate(OnGetAiIndexPathOption));
            router.AddMethod("set_ai_index_path_option", new WebMsgRouter.WebMethodDelegate(OnSetAiIndexPathOption));
            router.AddMethod("set_ai_index_path_option_miclaw", new WebMsgRouter.WebMethodDelegate(OnSetAiIndexPathOptionMiclaw));
            router.AddMethod("get_timing_of_create_index_option", new WebMsgRouter.WebMethodDelegate(OnGetTimingOfCreateIndexOption));
            router.AddMethod("set_timing_of_create_index_option", new WebMsgRouter.WebMethodDelegate(OnSetTimingOfCreateIndexOption));
            router.AddMethod("set_ai_search_note_switch_btn", new WebMsgRouter.WebMethodDelegate(OnSetAiSearchNoteSwitch));
            router.AddMethod("get_ai_search_note_switch_btn", new WebMsgRouter.WebMethodDelegate(OnGetAiSearchNoteSwitch));
            router.AddMethod("check_shortcut_key_conflicts", new WebMsgRouter.WebMethodDelegate(OnCheckShortcutKeyConflicts));
            router.AddMethod("get_ai_search_bar_short_cut_option", new WebMsgRouter.WebMethodDelegate(OnGetAiSearchBarShortCutOption));
            router.AddMethod("set_ai_search_bar_short_cut_option", new WebMsgRouter.WebMethodDelegate(OnSetAiSearchBarShortCutOption));
            router.AddMethod("set_ai_search_bar_short_cut_switch_btn", new WebMsgRouter.WebMethodDelegate(OnSetAiSearchBarShortCutSwitch));
            router.AddMethod("get_ai_search_bar_short_cut_switch_btn", new WebMsgRouter.WebMethodDelegate(OnGetAiSearchBarShortCutSwitch));
            router.AddMethod("register_update_state", new WebMsgRouter.WebMethodDelegate(OnRegisterUpdateState));
            router.AddMethod("request_start_download_update", new WebMsgRouter.WebMethodDelegate(OnStartDownloadUpdate));
            router.AddMethod("request_cancel_download_update", new WebMsgRouter.WebMethodDelegate(OnCancelDownloadUpdate));
            router.AddMethod("request_install_update", new WebMsgRouter.WebMethodDelegate(OnInstallUpdate));
        }

        /// <summary>
        /// Cancels any running update before starting a fresh check, so two checks do not overlap;
        /// no reply is posted for this message.
        /// </summary>
        private void OnAppUpdate(JsMessage msg)
        {
            IocHelper.GetService<UpdateService>()?.CancelUpdate(true);

            LogHelper.Debug(LogConsts.AppTag, $"OnAppUpdate() begin");
            IocHelper.GetService<UpdateService>()?.CheckUpdate(UpdateService.kXiaoaiAgentAppId, false);
        }

        /// <summary>
        /// Replies with {"version": ...} taken from LocalSettingsHelper.XiaoaiAgentVersion.
        /// </summary>
        private void OnGetAppVersion(JsMessage msg)
        {
            string strAppVersionValue = LocalSettingsHelper.XiaoaiAgentVersion;
            JsonObject jsResponseData = new JsonObject
            {
                ["version"] = strAppVersionValue
            };
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, jsResponseData);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// The boolean "open" parameter is stored as 1 or 0, and the reply payload is the plain
        /// number 0.
        /// </summary>
        private void OnSetAutoUpdateAppWifiFlag(JsMessage msg)
        {
            LocalSettingsHelper.AutoUpdateAppWifiFlag = JsonHelper.GetValueByKey<bool>(msg.Request.Params, "open") ? 1 : 0;
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id, 0));
        }

        /// <summary>
        /// Only a stored 1 reads back as true; any other stored integer is reported as false.
        /// </summary>
        private void OnGetAutoUpdateAppWifiFlag(JsMessage msg)
        {
            JsonObject jsResponseData = new JsonObject
            {
                ["open"] = (LocalSettingsHelper.AutoUpdateAppWifiFlag == 1)
            };
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, jsResponseData);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// Resolves the executable from the install path of AppConsts.PCMgrAppID, then checks in
        /// order that the file exists and that its version is at least kSupportVersion, and only
        /// then launches it with the intent argument; each outcome ends in exactly one
        /// PostFeedBackResult call (0, 1 or 2).
        /// </summary>
        private void OnFeedback(JsMessage msg)
        {
            string arguments = "--intent=" + kSuperXiaoaiFeedback.ToString();
            string xiaomiPcManagerDir = NativeApiWrapper.BusinessHelper.GetAppInfo(AppConsts.PCMgrAppID, AISearchCLR.AppInfoParam.kInstallPath);
            // The executable name is appended to the install directory; Path.Exists on the
            // combined path decides whether NotInstall is returned.
            xiaomiPcManagerDir += @"\XiaomiPcManager.exe";
            if (!Path.Exists(xiaomiPcManagerDir))
            {
                LogHelper.Debug(LogConsts.AppTag, $"OnFeedback(),path:{xiaomiPcManagerDir} not exists");
                PostFeedBackResult(msg.Id, (int)FeedbackRes.NotInstall);
                return;
            }
            string xiaomiPcManagerVersion = NativeApiWrapper.BusinessHelper.GetAppInfo(AppConsts.PCMgrAppID, AISearchCLR.AppInfoParam.kVersion);
            LogHelper.Debug(LogConsts.AppTag, $"OnFeedback(),cur_version:{xiaomiPcManagerVersion},target_version:{kSupportVersion}");
            // Only -1 blocks the launch; for example an installed version lower than 4.5.0.1984
            // returns status 2, while 4.5.0.1984 itself proceeds.
            if (NativeApiWrapper.BusinessHelper.ComparesVersions(xiaomiPcManagerVersion, kSupportVersion) == -1)
            {
                LogHelper.Debug(LogConsts.AppTag, $"OnFeedback(),VersionNotSupport");
                PostFeedBackResult(msg.Id, (int)FeedbackRes.VersionNotSupport);
                return;
            }
            LogHelper.Debug(LogConsts.AppTag, $"OnFeedback(),path:{xiaomiPcManagerDir},strArguments:{arguments}");
            // UseShellExecute lets the shell start the file, and the intent argument is passed on
            // the command line.
            var startInfo = new ProcessStartInfo()
            {
                FileName = xiaomiPcManagerDir,
                UseShellExecute = true,
                Arguments = arguments
            };
            Process.Start(startInfo);
            LogHelper.Debug(LogConsts.AppTag, $"OnFeedback(),Success");
            PostFeedBackResult(msg.Id, (int)FeedbackRes.Success);
        }

        /// <summary>
        /// Wraps the FeedbackRes value as {"status": res} under the request id so the page can
        /// match it to its feedback request.
        /// </summary>
        private void PostFeedBackResult(long id, int res)
        {
            var jsResult = JsonHelper.GenerateJsResponseJsonText(id, new JsonObject { ["status"] = res });
            LogHelper.Info(LogConsts.AppTag, $"PostFeedBackResult() res: {res}");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(jsResult);
        }

        /// <summary>
        /// Opens a fixed web address through the shell, which hands it to the default browser;
        /// failures are only logged and no reply is posted in either case.
        /// </summary>
        private void OnRequestGotoServiceWebsite(JsMessage msg)
        {
            string url = "https://www.vendor.example/service/notebook/drivers";

            LogHelper.Info(LogConsts.AppTag, "OnRequestGoToServiceWebsite()");

            try
            {
                var startInfo = new ProcessStartInfo()
                {
                    FileName = url,
                    UseShellExecute = true,
                };
                Process.Start(startInfo);
            }
            catch
            {
                LogHelper.Info(LogConsts.AppTag, "OnRequestGoToServiceWebsite() fail");
            }
        }

        /// <summary>
        /// The setting is saved and the reply sent before any launch work, so the page is answered
        /// at once.
        /// </summary>
        private void OnSetVoiceWakeup(JsMessage msg)
        {
            bool open_flag = JsonHelper.GetValueByKey<bool>(msg.Request.Params, "open_voice_wake_up");
            LocalSettingsHelper.UserEnableVoiceWakeup = open_flag ? 1 : 0;
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id, 0));

            // Only switching wake-up on triggers the launch check, and it runs on the thread pool
            // so this handler does not block on it.
            if (open_flag)
            {
                Task.Run(() =>
                {
                    LocalSettingsHelper.CheckIsLaunchXiaoaiApp();
                });
            }
        }

        private void OnGetVoiceWakeup(JsMessage msg)
        {
            // Only a stored 1 is reported as enabled.
            bool open_flag = LocalSettingsHelper.UserEnableVoiceWakeup == 1;
            JsonObject jsResponseData = new JsonObject
            {
                ["voice_wake_up"] = open_flag
            };
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, jsResponseData);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        private void OnIsSupportWakeup(JsMessage msg)
        {
            // The native wrapper decides support; the handler just forwards its boolean as
            // is_support_wakeup.
            bool isSupportWakeup = InfoCheckerClrWrapper.InfoCheckerBusinessCLRWrapper.GetInstance().HandleCheckWakeup();
            LogHelper.Info(LogConsts.AppTag, $"OnIsSupportWakeup: {isSupportWakeup}");
            JsonObject jsResponseData = new JsonObject
            {
                ["is_support_wakeup"] = isSupportWakeup
            };
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, jsResponseData);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// Turns tracking off first, then starts the server logout without waiting for it, and
        /// finally refuses privacy for the agent app id; the reply carries only the privacy result,
        /// so the page is answered before the network call finishes.
        /// </summary>
        private void OnDeregisterService(JsMessage msg)
        {
            AISearchCLR.TrackerCLRWrapper.EnableTrack(false);
            // Task.Run unwraps the async method's task; nothing awaits it, so its true/false
            // result is discarded.
            Task.Run(() =>
            {
                RequestInterfaceOfPersonalInfo(ServiceRequestType.ServiceLogout);
            });

            bool result = PrivacyClrWrapper.PrivacyController.GetInstance().RefusePrivacy(XiaoaiAgent.Helper.GlobalHelper.XiaomiAIAgentAppId);
            LogHelper.Debug(LogConsts.AppTag, $"OnDeregisterService() res:{result}");
            JsonObject jsResponseData = new JsonObject
            {
                ["status"] = result
            };
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, jsResponseData);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// Sends a request to the account privacy endpoint for the given type. It returns true
        /// whenever no exception occurs, including when it skips the call for a missing
        /// authorization or device id, for an environment value out of range, or when every attempt
        /// fails; false means an exception was caught.
        /// </summary>
        private async Task<bool> RequestInterfaceOfPersonalInfo(ServiceRequestType type)
        {
            try
            {
                string strAuthorization = AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance().getAuthorization();
                string strAuthInfoDeviceID = XiaoaiAgentCLR.AccountBusinessCLRWrapper.GetInstance().GetAuthInfoDeviceID();
                int iAivsConfigEnvValue = AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance().GetAivsConfigEnvValue();
                LogHelper.Debug(LogConsts.AppTag, $"RequestInterfaceOfPersonalInfo(),strAuthorization empty:{string.IsNullOrEmpty(strAuthorization)}");
                LogHelper.Debug(LogConsts.AppTag, $"RequestInterfaceOfPersonalInfo(),strAuthInfoDeviceID={strAuthInfoDeviceID}");
                LogHelper.Debug(LogConsts.AppTag, $"RequestInterfaceOfPersonalInfo(),iAivsConfigEnvValue={iAivsConfigEnvValue}");
                // With no authorization or device id there is nothing to send, and this counts as
                // done (true).
                if ((string.IsNullOrEmpty(strAuthorization)) || (string.IsNullOrEmpty(strAuthInfoDeviceID)))
                {
                    return true;
                }
                // The check runs before the enum cast, e.g. a value of 4 returns true without any
                // request.
                if (iAivsConfigEnvValue < 0 || iAivsConfigEnvValue > 3)
                {
                    return true;
                }
                string strAivsServerUrl = "";
                var value = (AivsConfigEnvOpt)iAivsConfigEnvValue;
                if (value == AivsConfigEnvOpt.production)
                {
                    strAivsServerUrl = "https://i.ai.vendor.example";
                }
                else if (value == AivsConfigEnvOpt.preview)
                {
                    strAivsServerUrl = "https://preview.i.ai.vendor.example";
                }
                else if (value == AivsConfigEnvOpt.staging)
                {
                    strAivsServerUrl = "http://i-staging.ai.vendor.example";
                }
                else if (value == AivsConfigEnvOpt.preview4test)
                {
                    strAivsServerUrl = "https://preview4test.i.ai.vendor.example";  
                }
                // Headers go on the client defaults, so every retry below carries the same
                // authorization, device id and a single request-id generated once per call.
                var filter = new Windows.Web.Http.Filters.HttpBaseProtocolFilter();
                filter.AllowAutoRedirect = true;
                var httpClient = new Windows.Web.Http.HttpClient(filter);

                httpClient.DefaultRequestHeaders.TryAppendWithoutValidation("Authorization", strAuthorization);
                httpClient.DefaultRequestHeaders.TryAppendWithoutValidation("request-id", System.Guid.NewGuid().ToString());
                httpClient.DefaultRequestHeaders.TryAppendWithoutValidation("device-id", strAuthInfoDeviceID);
                // For PrivacyPolicyAgree the suffix stays empty and the path ends in "/oauth/".
                string strMethodType = "";
                switch (type)
                {
                    case ServiceRequestType.PrivacyPolicyReject:
                    case ServiceRequestType.PrivacyPolicyRevoke:
                        strMethodType = "delete";
                        break;
                    case ServiceRequestType.ServiceLogout:
                        strMethodType = "logout";
                        break;
                    case ServiceRequestType.PrivacyPolicyAgree:
                    default:
                        break;
                }
                string strUrlPath = strAivsServerUrl + "/api/user/privacy/information/oauth/" + strMethodType;
                string strFinalRes = "";
                // Up to six attempts. A retry happens only when HTTP answers 200 but the body's
                // status.code is not 200; a non-200 HTTP status stops at once, and a body code of
                // 200 ends the loop. For example a body of {"status":{"code":500}} is retried
                // until the sixth attempt, after which the method still returns true.
                for (int i=0;i<6;i++)
                {
                    // Every request type is sent with the DELETE verb; the type only changes the
                    // path suffix.
                    var response = await httpClient.DeleteAsync(new Uri(strUrlPath));
                    if (response.StatusCode == Windows.Web.Http.HttpStatusCode.Ok)
                    {
                        // HttpStatustoInt reads status.code from the JSON body, and that value is
                        // compared with 200.
                        int httpUploadRes = HttpStatustoInt(await response.Content.ReadAsStringAsync(), out strFinalRes);
                        if (httpUploadRes == (int)Windows.Web.Http.HttpStatusCode.Ok)
                        {
                            LogHelper.Debug(LogConsts.AppTag, $"server of cloud xiaoai have handled the request successfully ");
                            break;
                        }
                        else
                        {
                            LogHelper.Debug(LogConsts.AppTag, $"server of cloud xiaoai have handled the request fail ");
                        }
                    }
                    else
                    {
                        LogHelper.Debug(LogConsts.AppTag, $"please check network and retry again ");
                        break;
                    }
                }
                return true;
            }
            catch (Exception e) 
            {
                LogHelper.Error(LogConsts.AppTag, $"RequestInterfaceOfPersonalInfo(), type:{type}, exception: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns status.code from a JSON body and sets statusStr to the status object's JSON
        /// text. It returns 0 when the root is not an object, when status is missing or not an
        /// object, or when code is missing. Example: {"status":{"code":200}} gives 200.
        /// JsonNode.Parse throws on invalid JSON and GetValue&lt;int&gt; throws on a non-numeric
        /// code; the caller's catch handles both.
        /// </summary>
        private int HttpStatustoInt(string content, out string statusStr)
        {
            statusStr = "";

            JsonNode? root = JsonNode.Parse(content);
            if (root == null || !(root is JsonObject))
            {
                return 0;
            }
            JsonNode statusNode;
            ((JsonObject)root).TryGetPropertyValue("status", out statusNode);
            if (statusNode == null || !(statusNode is JsonObject))
            {
                return 0;
            }
            // statusStr is set only after status proved to be an object, so on the earlier returns
            // it stays the empty string.
            statusStr = statusNode.ToString();
            JsonNode codeNode;
            ((JsonObject)statusNode).TryGetPropertyValue("code", out codeNode);
            if (codeNode == null)
            {
                return 0;
            }
            return codeNode.GetValue<int>();
        }

        private void OnGetMicrophoneStatus(JsMessage msg)
        {
            // Asks the platform whether this app may use the microphone; only Allowed maps to
            // true, and every other access status, including user or system denial, maps to false.
            var capability = AppCapability.Create("microphone");
            var result = capability.CheckAccess();
            bool bResutl = false;
            if (result == AppCapabilityAccessStatus.Allowed)
            {
                bResutl = true;
            }
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["status"] = bResutl });
            LogHelper.Info(LogConsts.AppTag, $"OnGetMicrophoneStatus() micStatusFlag: {bResutl} ");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// Opens the system microphone privacy page; the launch is not awaited and no reply is
        /// posted.
        /// </summary>
        private void OnOpenMicrophone(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AppTag, $"OnOpenMicrophone() ");
            Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings:privacy-microphone"));
        }

        private void OnGetAgentActivationStatus(JsMessage msg)
        {
            bool bResult = false;
            // Active only when both the system flag and the user preference equal 1; either one
            // alone reports false.
            if ((LocalSettingsHelper.SystemEnableVoiceWakeup == 1) && (LocalSettingsHelper.VoiceActivationUserPreference == 1))
            {
                bResult = true;
            }
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["status"] = bResult });
            LogHelper.Info(LogConsts.AppTag, $"OnGetAgentActivationStatus() voiceActivationStatusFlag: {bResult} ");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// Sets both flags that OnGetAgentActivationStatus requires, so a later status query
        /// reports true; no reply is posted.
        /// </summary>
        private void OnOpenAgentActivation(JsMessage msg)
        {
            LocalSettingsHelper.VoiceActivationUserPreference = 1;
            LocalSettingsHelper.SystemEnableVoiceWakeup = 1;
        }

        /// <summary>
        /// Does nothing without Params or a non-null "type". Otherwise it runs the launch check
        /// synchronously first, then opens the microphone page for type 0 or the voice activation
        /// page for type 1; other integers stop after the launch check, and int.Parse throws on a
        /// non-integer type.
        /// </summary>
        private void OnShowAgentActivationSettingWindow(JsMessage msg)
        {
            if (msg.Request?.Params != null)
            {
                if (msg.Request.Params.TryGetPropertyValue("type", out var type) && type != null)
                {
                    LogHelper.Info(LogConsts.AppTag, $"OnShowAgentActivationSettingWindow() type: {type} ");
                    LocalSettingsHelper.CheckIsLaunchXiaoaiApp();
                    if (int.Parse(type.ToString()) == 0)
                    {
                        Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings:privacy-microphone"));
                    }
                    else if (int.Parse(type.ToString()) == 1)
                    {
                        Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings:privacy-voiceactivation"));
                    }
                }
            }
        }

        /// <summary>
        /// Always sends status and error_code, and adds percent only for DownLoading; e.g.
        /// DownLoading at 42 percent with no error gives {"status":1,"error_code":0-valued
        /// None,"percent":42}. All callers pass the registered id, so the page receives every
        /// update on one channel.
        /// </summary>
        private void PostDownLoadOrInstallStatus(long query_id,DownLoadOrInstallStatus eStatus,int iPercent,WrongNum eWrongNum)
        {
            JsonObject jsResponseData = new JsonObject();
            jsResponseData.Add("status", (int)eStatus);
            jsResponseData.Add("error_code", (int)eWrongNum);
            if (eStatus == DownLoadOrInstallStatus.DownLoadOrInstall_DownLoading) 
            {
                jsResponseData.Add("percent", iPercent);
            }
            var strRes = JsonHelper.GenerateJsResponseJsonText(query_id, jsResponseData);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }
        /// <summary>
        /// Keeps the id open for later pushes instead of answering it; a second registration
        /// replaces the first id.
        /// </summary>
        private void OnRegisterDownLoadOfflineLargeModel(JsMessage msg)
        {
            offline_download_large_model_query_id_ = msg.Id;

        }
        /// <summary>
        /// async void, so the page gets no direct reply; it sees progress only through pushes on
        /// the registered id. A start sends Start, then DownLoading updates, then one final status
        /// chosen by the downloader's result: Installing followed by InstallComplete or an error,
        /// PauseDownLoading, or DownLoadComplete with an error code.
        /// </summary>
        private async void OnRequestStartOrPauseDownLoadOfflineLargeModel(JsMessage msg)
        {
            int iStartOrPauseFlag = JsonHelper.GetValueByKey<int>(msg.Request?.Params, "start_or_pause_flag");
            LogHelper.Info(LogConsts.AppTag, $"OnDownLoadOfflineLargeModelSetup(), iStartOrPauseFlag: {iStartOrPauseFlag}");
            // A pause only signals the shared downloader and returns; the start request still
            // awaiting the download handles what follows, and when its result is OperationCanceled
            // it posts PauseDownLoading.
            if (iStartOrPauseFlag == (int)StartOrPause.StartOrPause_pause)
            {
                ultimateDownloader_.PauseDownLoad();
                return;
            }
            PostDownLoadOrInstallStatus(offline_download_large_model_query_id_, DownLoadOrInstallStatus.DownLoadOrInstall_Start, 0, WrongNum.None);
            // Progress<T> posts each report to the synchronization context captured here; the
            // percentage is truncated by the int cast, so 42.9 is sent as 42.
            var progress = new Progress<DownloadProgressInfo>(info => {
                LogHelper.Info(LogConsts.AppTag, $"OnDownLoadOfflineLargeModelSetup(), TotalBytes: {info.TotalBytes}," +
                                                $"BytesDownloaded: {info.BytesDownloaded},percent: {info.ProgressPercentage} ");
                PostDownLoadOrInstallStatus(offline_download_large_model_query_id_, DownLoadOrInstallStatus.DownLoadOrInstall_DownLoading, (int)info.ProgressPercentage, WrongNum.None);
                });
            WrongNum eWrongNumFlag = await ultimateDownloader_.DownloadFileMultiThreadAsync(progress);
            LogHelper.Info(LogConsts.AppTag, $"OnDownLoadOfflineLargeModelSetup(), wrong_num: {eWrongNumFlag}");
            try
            {
                // Path.GetTempPath ends with a separator, so plain concatenation yields a valid
                // folder path for the setup file.
                string tmpDir = Path.GetTempPath() + "MI\\AIModelSpaceTMPX\\";
                string strAiModelSpaceSetUpPath = tmpDir + @"AIModelSpace_Setup.exe";
                if (eWrongNumFlag == WrongNum.None)
                {
                    PostDownLoadOrInstallStatus(offline_download_large_model_query_id_, DownLoadOrInstallStatus.DownLoadOrInstall_Installing, 0, WrongNum.None);
                    // Free space is measured on the drive that holds the temp folder, where the
                    // setup file lives.
                    string strRoot = Path.GetPathRoot(tmpDir);
                    DriveInfo myDrive = new DriveInfo(strRoot);
                    long iAvailableFreeSpace = myDrive.AvailableFreeSpace;
                    LogHelper.Debug(LogConsts.AppTag, $"OnDownLoadOfflineLargeModelSetup(),strRoot:{strRoot} have available_space of {iAvailableFreeSpace} size");
                    // 15 * 1024 * 1024 is 15728640 and still fits in an int; multiplying by 1024L
                    // moves the product to long, giving 16106127360 bytes (15 GiB) without int
                    // overflow.
                    long AvailableSpaceNeedForInstall = 15 * 1024 * 1024 * 1024L;
                    if (iAvailableFreeSpace < AvailableSpaceNeedForInstall)
                    {
                        LogHelper.Debug(LogConsts.AppTag, $"OnDownLoadOfflineLargeModelSetup(),strRoot:{strRoot} have no enough space for install");
                        // Lack of space is reported as DownLoadComplete with NoFreeSpace, and
                        // installation is not attempted.
                        PostDownLoadOrInstallStatus(offline_download_large_model_query_id_, DownLoadOrInstallStatus.DownLoadOrInstall_DownLoadComplete, 0, WrongNum.NoFreeSpace);
                        return;
                    }
                    if (File.Exists(strAiModelSpaceSetUpPath))
                    {
                        string strInstallParam = ultimateDownloader_.GetInstallParamsOfAppId(AppConsts.AiSpaceSetUpAppId);
                        // An empty parameter string from the downloader falls back to "/S /L".
                        if (string.IsNullOrEmpty(strInstallParam))
                        {
                            strInstallParam = "/S /L";
                        }
                        //"/S /L" ,silent or no ui install
                        Task.Run(() => 
                        {
                            FileHelper.RunExeFieAsAdminAndWaitExit(strAiModelSpaceSetUpPath, strInstallParam, true);
                            // On success the models are set up, InstallComplete is posted, and
                            // only then is the setup file deleted; on failure Installing with
                            // InstallFail is posted and the setup file is kept.
                            bool bInstallAllSuccessFlag = ultimateDownloader_.CheckInstallAiModelSuccess();
                            LogHelper.Info(LogConsts.AppTag, $"OnDownLoadOfflineLargeModelSetup(), bInstallAllSuccessFlag: {bInstallAllSuccessFlag}");
                            if (bInstallAllSuccessFlag == true)
                            {
                                GenModelCacheAndInitSearchAndRagModels();
                                File.Delete(strAiModelSpaceSetUpPath);
                            }
                            else
                            {
                                PostDownLoadOrInstallStatus(offline_download_large_model_query_id_, DownLoadOrInstallStatus.DownLoadOrInstall_Installing, 0, WrongNum.InstallFail);
                            }
                        });
                    }
                }
                else if (eWrongNumFlag == WrongNum.NoNeedUpdate)
                {
                    // When the downloader reports no update is needed, the installed models decide
                    // the outcome: all present repeats the model setup, which ends with
                    // InstallComplete, and removes any leftover setup file; otherwise
                    // DownLoadComplete carries the NoNeedUpdate code.
                    bool bInstallAllModelsFlag = RennoRen.Helper.MainHelper.CheckInstallStatusOfAllAiModels();
                    LogHelper.Info(LogConsts.AppTag, $"OnDownLoadOfflineLargeModelSetup(), bInstallAllModels: {bInstallAllModelsFlag}");
                    if (bInstallAllModelsFlag == true)
                    {
                        GenModelCacheAndInitSearchAndRagModels();
                        if (File.Exists(strAiModelSpaceSetUpPath))
                        {
                            File.Delete(strAiModelSpaceSetUpPath);
                        }
                    }
                    else
                    {
                        PostDownLoadOrInstallStatus(offline_download_large_model_query_id_, DownLoadOrInstallStatus.DownLoadOrInstall_DownLoadComplete, 0, eWrongNumFlag);
                    }
                }
                else if (eWrongNumFlag == WrongNum.OperationCanceled)
                {
                    // A cancelled download is reported as a pause with no error, matching the
                    // pause path above.
                    PostDownLoadOrInstallStatus(offline_download_large_model_query_id_, DownLoadOrInstallStatus.DownLoadOrInstall_PauseDownLoading, 0, WrongNum.None);
                    return;
                }
                else
                {
                    // Any other downloader error is reported as DownLoadComplete carrying that
                    // error code.
                    PostDownLoadOrInstallStatus(offline_download_large_model_query_id_, DownLoadOrInstallStatus.DownLoadOrInstall_DownLoadComplete, 0, eWrongNumFlag);
                }
            }
            catch(Exception ex) 
            {
                LogHelper.Error(LogConsts.AppTag, $"OnDownLoadOfflineLargeModelSetup(), catch exception= {ex.Message}");
            }
        }
        /// <summary>
        /// Runs on the calling thread in a fixed order: both cache builds, search model init, RAG
        /// init only when the knowledge base is shown, and InstallComplete last, so the page hears
        /// "complete" only after all of them have returned.
        /// </summary>
        private void GenModelCacheAndInitSearchAndRagModels()
        {
            GenModelCache();
            AISearchCLR.SearchBusinessCLRWrapper.GetInstance().InitAiSearchModel();
            bool bShowKnowledgeBase = RennoRen.Helper.MainHelper.JudgeIsShowKnowledgeBase();
            LogHelper.Info(LogConsts.AppTag, $"GenModelCacheAndInitRagService(), bShowKnowledgeBase: {bShowKnowledgeBase}");
            if (bShowKnowledgeBase)
            {
                AIRagCLR.AIRagCLRWrapper.GetInstance().RagServiceInitModel();
            }
            PostDownLoadOrInstallStatus(offline_download_large_model_query_id_, DownLoadOrInstallStatus.DownLoadOrInstall_InstallComplete, 0, WrongNum.None);
        }

        /// <summary>
        /// Builds the host path from the install folder of AppConsts.AIServiceAppID and runs it
        /// twice, first with --gen_rag_cache and then with --gen_llm_cache; each call waits for the
        /// process to exit before the next begins.
        /// </summary>
        private void GenModelCache()
        {
            string strHostExePath = NativeApiWrapper.BusinessHelper.GetAppInfo(AppConsts.AIServiceAppID, AISearchCLR.AppInfoParam.kInstallPath);
            strHostExePath += @"\" + "MiAIHost.exe";
            //RAG一阶段cache
            FileHelper.RunExeFieAsAdminAndWaitExit(strHostExePath, "--gen_rag_cache", false);
            //LLM一阶段cache
            FileHelper.RunExeFieAsAdminAndWaitExit(strHostExePath, "--gen_llm_cache", false);
        }
        /// <summary>
        /// The uninstaller path comes from the install folder of AiSpaceSetUpAppId, which is parsed
        /// with Int32.Parse and throws if it is not numeric. When uninstall.exe is missing,
        /// InstallComplete with no error is posted and nothing is run.
        /// </summary>
        private void OnUninstallOfflineLargeModel(JsMessage msg)
        {
            string strUninstallExePath = NativeApiWrapper.BusinessHelper.GetAppInfo(Int32.Parse(AppConsts.AiSpaceSetUpAppId), AISearchCLR.AppInfoParam.kInstallPath);
            strUninstallExePath += @"\uninstall.exe";
            LogHelper.Info(LogConsts.AppTag, $"OnUninstallOfflineLargeModel() strUninstallExePath: {strUninstallExePath} ");
            if (!Path.Exists(strUninstallExePath))
            {
                LogHelper.Info(LogConsts.AppTag, $"OnUninstallOfflineLargeModel(),uninstall.exe not exists");
                PostDownLoadOrInstallStatus(offline_download_large_model_query_id_, DownLoadOrInstallStatus.DownLoadOrInstall_InstallComplete, 0, WrongNum.None);
                return;
            }
            // The uninstaller runs with elevation on the thread pool, so the handler returns at
            // once and results arrive later as pushes.
            Task.Run(() =>
            {
                int iResultCode = FileHelper.RunExeFieAsAdminAndWaitExit(strUninstallExePath, "/S /L",true);
                LogHelper.Info(LogConsts.AppTag, $"OnUninstallOfflineLargeModel() iResultCode: {iResultCode} ");
                // Every result code other than UacCancel or OtherExcept counts as success. The
                // thread then blocks for 10 seconds before posting Start, the not-installed state;
                // the two failure codes post InstallComplete with UninstallFail instead.
                if ((iResultCode != (int)ProcessExecuteResult.ProcessExecuteResult_UacCancel) && (iResultCode != (int)ProcessExecuteResult.ProcessExecuteResult_OtherExcept))
                {
                    Task.Delay(10000).Wait();
                    PostDownLoadOrInstallStatus(offline_download_large_model_query_id_, DownLoadOrInstallStatus.DownLoadOrInstall_Start, 0, WrongNum.None);
                }
                else
                {
                    LogHelper.Info(LogConsts.AppTag, $"OnUninstallOfflineLargeModel(),user cancel uac authority");
                    PostDownLoadOrInstallStatus(offline_download_large_model_query_id_, DownLoadOrInstallStatus.DownLoadOrInstall_InstallComplete, 0, WrongNum.UninstallFail);
                }
            });
        }

        /// <summary>
        /// Sends 1 when all models are installed and 0 otherwise, the same check the NoNeedUpdate
        /// branch uses.
        /// </summary>
        private void OnGetOfflineLargeModel(JsMessage msg)
        {
            bool bInstallAllModels = RennoRen.Helper.MainHelper.CheckInstallStatusOfAllAiModels();
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["status"] = bInstallAllModels ? 1 : 0 });
            LogHelper.Info(LogConsts.AppTag, $"OnGetOfflineLargeModel() bInstallAllModels: {bInstallAllModels}");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// The shared helper decides; the flag is sent as 1 or 0 rather than as a boolean.
        /// </summary>
        private void OnJudgeIsShowKnowledgeBase(JsMessage msg)
        {
            bool bShowKnowledgeBase = RennoRen.Helper.MainHelper.JudgeIsShowKnowledgeBase();
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["show_flag"] = bShowKnowledgeBase ? 1 : 0 });
            LogHelper.Info(LogConsts.AppTag, $"OnJudgeIsShowKnowledgeBase(),bShowKnowledgeBase:{bShowKnowledgeBase}");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// Same 1/0 show_flag shape as the knowledge base query, backed by a separate helper check.
        /// </summary>
        private void OnJudgeIsShowXiaomiNote(JsMessage msg)
        {
            bool bShowXiaomiNote = RennoRen.Helper.MainHelper.JudgeIsShowXiaomiNote();
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["show_flag"] = bShowXiaomiNote ? 1 : 0 });
            LogHelper.Info(LogConsts.AppTag, $"OnJudgeIsShowXiaomiNote(),bShowXiaomiNote:{bShowXiaomiNote}");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// Same 1/0 show_flag shape, backed by the search visibility check.
        /// </summary>
        private void OnJudgeIsShowAiSearch(JsMessage msg)
        {
            bool bShowAiSearch = RennoRen.Helper.MainHelper.JudgeIsShowAiSearch();
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["show_flag"] = bShowAiSearch ? 1 : 0 });
            LogHelper.Info(LogConsts.AppTag, $"OnJudgeIsShowAiSearch(),bShowAiSearch:{bShowAiSearch}");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// The deletion result is only logged; Start is posted whatever it was, which returns the
        /// page to its initial download state.
        /// </summary>
        private void OnDeleteDownloadTempOfflineLargeModel(JsMessage msg)
        {
            bool bResult = ultimateDownloader_.DeleteDownloadTempOfAiModels();
            LogHelper.Info(LogConsts.AppTag, $"OnDeleteDownloadTempOfflineLargeModel() bResult: {bResult}");
            PostDownLoadOrInstallStatus(offline_download_large_model_query_id_, DownLoadOrInstallStatus.DownLoadOrInstall_Start, 0, WrongNum.None);
        }

        private void OnGetAiSearchSwitch(JsMessage msg)
        {
            // Defaults to 0 when the value was never written, so search reads as off until it is
            // set.
            int iAiSearchTotalSwitchFlag = SharedLocalSettingsHelper.ReadValueWithDefault(SharedLocalSettingsHelper.s_registerPath, kRegKeyAiSearchSwitch,0);
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["ai_search_switch"] = iAiSearchTotalSwitchFlag});
            LogHelper.Info(LogConsts.AppTag, $"OnGetAiSearchSwitch() iAiSearchTotalOpenFlag: {iAiSearchTotalSwitchFlag} ");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// Persists the value, tells the native search layer, replies, and only then broadcasts the
        /// new status; the value is not range-checked.
        /// </summary>
        private void OnSetAiSearchSwitch(JsMessage msg)
        {
            int iAiSearchTotalSwitchFlag = JsonHelper.GetValueByKey<int>(msg.Request.Params, "ai_search_switch");
            SharedLocalSettingsHelper.WriteValue(SharedLocalSettingsHelper.s_registerPath, kRegKeyAiSearchSwitch, iAiSearchTotalSwitchFlag);
            AISearchCLR.SearchBusinessCLRWrapper.GetInstance().HandleAiSearchSwitchUpdate(iAiSearchTotalSwitchFlag);
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["status"] = true });
            LogHelper.Info(LogConsts.AppTag, $"OnSetAiSearchSwitch() iAiSearchTotalOpenFlag: {iAiSearchTotalSwitchFlag} ");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
            RennoRen.Helper.MainHelper.NotifyAiSearchSwitchStatus();
        }

        private void OnSetAiSearchNoteSwitch(JsMessage msg)
        {
            // The note switch is stored per account under a subkey named after account_id; the id
            // is masked in the log below.
            string strAccountId = JsonHelper.GetStringByKey(msg.Request.Params, "account_id");
            int iAiSearchNoteFlag = JsonHelper.GetValueByKey<int>(msg.Request.Params, "ai_search_note_switch");
            string subKeyPath = SharedLocalSettingsHelper.s_registerPathOfXiaoaiAgent + @"\" + strAccountId;
            SharedLocalSettingsHelper.WriteValue(subKeyPath, SharedLocalSettingsHelper.kRegKeyAiSearchNoteSwitch, iAiSearchNoteFlag);
            AISearchCLR.SearchBusinessCLRWrapper.GetInstance().HandleAiSearchNoteSwitchUpdate(strAccountId, iAiSearchNoteFlag);
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["status"] = true });
            LogHelper.Info(LogConsts.AppTag, $"OnSetAiSearchNoteSwitch(),strAccountId:{StringMasking.Mask(strAccountId)}, iAiSearchNoteFlag: {iAiSearchNoteFlag} ");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        private void OnGetAiSearchNoteSwitch(JsMessage msg)
        {
            string strAccountId = JsonHelper.GetStringByKey(msg.Request.Params, "account_id");
            string subKeyPath = SharedLocalSettingsHelper.s_registerPathOfXiaoaiAgent + @"\" + strAccountId;
            // Defaults to 1, so an account that has never set the switch reads it as on.
            int iAiSearchNoteFlag = LocalSettingsHelper.ReadValueWithDefault(subKeyPath, SharedLocalSettingsHelper.kRegKeyAiSearchNoteSwitch, 1);
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["ai_search_note_switch"] = iAiSearchNoteFlag });
            LogHelper.Info(LogConsts.AppTag, $"OnGetAiSearchNoteSwitch(),strAccountId:{StringMasking.Mask(strAccountId)}, iAiSearchNoteFlag: {iAiSearchNoteFlag} ");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// Same sequence as the main search switch: persist under s_registerPath, notify the native
        /// layer, then reply true.
        /// </summary>
        private void OnSetAiSearchBarShortCutSwitch(JsMessage msg)
        {
            int iAiSearchShortCutSwitchFlag = JsonHelper.GetValueByKey<int>(msg.Request.Params, "ai_search_bar_short_cut_switch");
            SharedLocalSettingsHelper.WriteValue(SharedLocalSettingsHelper.s_registerPath, kRegKeyShortCutSwitchOfAiSearchBar, iAiSearchShortCutSwitchFlag);
            AISearchCLR.SearchBusinessCLRWrapper.GetInstance().HandleAiSearchBarShortCutSwitchUpdate(iAiSearchShortCutSwitchFlag);
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["status"] = true });
            LogHelper.Info(LogConsts.AppTag, $"OnSetAiSearchBarShortCutSwitch() iAiSearchBarShortCutSwitchFlag: {iAiSearchShortCutSwitchFlag} ");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        private void OnGetAiSearchBarShortCutSwitch(JsMessage msg)
        {
            //AiSearchBar shortcut switch default is on
            int iAiSearchShortCutSwitchFlag = SharedLocalSettingsHelper.ReadValueWithDefault(SharedLocalSettingsHelper.s_registerPath, kRegKeyShortCutSwitchOfAiSearchBar, 1);
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["ai_search_bar_short_cut_switch"] = iAiSearchShortCutSwitchFlag });
            LogHelper.Info(LogConsts.AppTag, $"OnGetAiSearchBarShortCutSwitch() iAiSearchBarShortCutSwitchFlag: {iAiSearchShortCutSwitchFlag} ");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// Reads the stored option, defaulting to Default (0). Only for Custom is the saved folder
        /// read and checked; for other options the reply carries an empty path with the exist flag
        /// left at 1. Example: option 2 with the saved folder since deleted gives
        /// custom_ai_index_path_exist 0.
        /// </summary>
        private void OnGetAiIndexPathOption(JsMessage msg)
        {
            AiIndexPathOption eIndexPathOption = AiIndexPathOption.AiIndexPathOption_Default;
            int iAiIndexPathOption = SharedLocalSettingsHelper.ReadValueWithDefault(SharedLocalSettingsHelper.s_registerPath, kRegKeyAiIndexPathOption,(int)eIndexPathOption);
            LogHelper.Info(LogConsts.AppTag, $"OnGetAiIndexPathOption() iAiIndexPathOption: {iAiIndexPathOption} ");
            string strCustomAiIndexPath = "";
            int iCustomAiIndexPathExistFlag = 1;
            if((AiIndexPathOption)iAiIndexPathOption== AiIndexPathOption.AiIndexPathOption_Custom)
            {
                strCustomAiIndexPath = SharedLocalSettingsHelper.ReadValueWithDefault(SharedLocalSettingsHelper.s_registerPath, kRegKeyCustomAiIndexPath, "");
                if (!Directory.Exists(strCustomAiIndexPath))
                {
                    iCustomAiIndexPathExistFlag = 0;
                }
                LogHelper.Info(LogConsts.AppTag, $"OnGetAiIndexPathOption() strCustomAiIndexPath: {strCustomAiIndexPath} iCustomAiIndexPathExistFlag:{iCustomAiIndexPathExistFlag}");
            }
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject 
                                                    { ["ai_index_path_option"] = iAiIndexPathOption ,
                                                      ["custom_ai_index_path"] = strCustomAiIndexPath,
                                                      ["custom_ai_index_path_exist"] = iCustomAiIndexPathExistFlag
                                                    });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// Checks run in priority order and the first match wins: forbidden list, then hidden, then
        /// not on a fixed drive. A hidden folder under C:\Windows therefore reports System, not
        /// Hidden.
        /// </summary>
        private AiIndexPathValidStatus JudgeCustomizePathIsValid(string strFolderPath)
        {
            AiIndexPathValidStatus eResult = AiIndexPathValidStatus.AiIndexPathValidStatus_Valid;
            if (IsInForbiddenFolderList(strFolderPath))
            {
                eResult = AiIndexPathValidStatus.AiIndexPathValidStatus_System;
            }
            else if (IsHiddenOrInHiddenParent(strFolderPath))
            {
                eResult = AiIndexPathValidStatus.AiIndexPathValidStatus_Hidden;
            }
            else if (!IsPathOnFixedDrive(strFolderPath))
            {
                eResult = AiIndexPathValidStatus.AiIndexPathValidStatus_RemoveDisk;
            }
            LogHelper.Info(LogConsts.AppTag, $"JudgeCustomizePathIsValid() end,eResult:{eResult} ");
            return eResult;
        }

        /// <summary>
        /// A trailing backslash is added before the prefix test so that only whole folder names
        /// match: "C:\Windows" becomes "C:\Windows\" and matches, while "C:\WindowsApps\" does not.
        /// Case is ignored, so "c:\program files\x" matches too.
        /// </summary>
        private bool IsInForbiddenFolderList(string dirPath)
        {
            bool bInForbiddenFolderFlag = false;
            if (!dirPath.EndsWith("\\"))
            {
                dirPath += '\\';
            }
            foreach (var forbidDir in kForbiddenListOfAiIndexFolder) 
            {
                if (dirPath.StartsWith(forbidDir, StringComparison.OrdinalIgnoreCase))
                {
                    bInForbiddenFolderFlag = true; 
                    break;
                }
            }

            LogHelper.Info(LogConsts.AppTag, $"IsInForbiddenFolderList() end,bInForbiddenFolderFlag:{bInForbiddenFolderFlag} ");
            return bInForbiddenFolderFlag;
        }

        /// <summary>
        /// Walks up one parent per recursive call and returns true at the first hidden level.
        /// Recursion stops at the root, whose Parent is null, and returns false there, so the
        /// root's own attributes are never checked.
        /// </summary>
        private bool IsHiddenOrInHiddenParent(string dirPath)
        {
            LogHelper.Info(LogConsts.AppTag, $"IsHiddenOrInHiddenParent() begin ,dirPath:{dirPath}");
            DirectoryInfo dirInfo = new DirectoryInfo(dirPath);

            if (dirInfo.Parent==null)
            {
                LogHelper.Info(LogConsts.AppTag, $"IsHiddenOrInHiddenParent(), this function recursion has ended");
                return false;
            }
            if ((dirInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
            {
                LogHelper.Info(LogConsts.AppTag, $"IsHiddenOrInHiddenParent(),dirPath:{dirPath} is hidden directory ");
                return true;
            }
            return IsHiddenOrInHiddenParent(dirInfo.Parent.FullName);
        }
        /// <summary>
        /// For Custom: an empty path fails with 0, an invalid path fails with 2 and the path is
        /// cleared, a valid path saves both values and returns 1. Any other option saves itself and
        /// clears the stored custom path. The native update runs only on success, and the reply
        /// always carries "status", plus the path fields for Custom.
        /// </summary>
        private void OnSetAiIndexPathOptionMiclaw(JsMessage msg)
        {
            JsonObject outParam = new JsonObject();
            int iAiIndexPathOption = JsonHelper.GetValueByKey<int>(msg.Request.Params, "ai_index_path_option");
            LogHelper.Info(LogConsts.AppTag, $"OnSetAiIndexPathOptionMiclaw() iAiIndexPathOption: {iAiIndexPathOption} ");
            string strCustomfolderPath = "";
            bool bAiIndexPathSetStatus = true;
            if ((AiIndexPathOption)iAiIndexPathOption == AiIndexPathOption.AiIndexPathOption_Custom)
            {
                strCustomfolderPath = JsonHelper.GetStringByKey(msg.Request.Params, "custom_ai_index_path");
                LogHelper.Debug(LogConsts.AppTag, $"OnSetAiIndexPathOptionMiclaw() strCustomfolderPath:{strCustomfolderPath}");
                if (!string.IsNullOrEmpty(strCustomfolderPath))
                {
                    // A rejected folder leaves the previously stored option and path untouched,
                    // because only the valid branch writes them.
                    AiIndexPathValidStatus eResult = JudgeCustomizePathIsValid(strCustomfolderPath);
                    LogHelper.Debug(LogConsts.AppTag, $"OnSetAiIndexPathOptionMiclaw() eResult:{eResult}");
                    if ((eResult == AiIndexPathValidStatus.AiIndexPathValidStatus_RemoveDisk) ||
                        (eResult == AiIndexPathValidStatus.AiIndexPathValidStatus_Hidden) ||
                        (eResult == AiIndexPathValidStatus.AiIndexPathValidStatus_System))
                    {
                        //custom path, setting fail
                        strCustomfolderPath = "";
                        outParam["custom_ai_index_path_status"] = kChooseNonFixedDriveOrHiddenOrSystemFolder;
                        bAiIndexPathSetStatus = false;
                    }
                    else
                    {
                        outParam["custom_ai_index_path_status"] = kChoose;
                        SharedLocalSettingsHelper.WriteValue(SharedLocalSettingsHelper.s_registerPath, kRegKeyAiIndexPathOption, iAiIndexPathOption);
                        SharedLocalSettingsHelper.WriteValue(SharedLocalSettingsHelper.s_registerPath, kRegKeyCustomAiIndexPath, strCustomfolderPath);
                    }
                }
                else
                {
                    //no custom path, setting fail
                    outParam["custom_ai_index_path_status"] = kNoChoose;
                    bAiIndexPathSetStatus = false;
                }
                outParam["custom_ai_index_path"] = strCustomfolderPath;
            }
            else
            {
                // Clearing the custom path here means a later switch back to Custom must send a
                // path again.
                SharedLocalSettingsHelper.WriteValue(SharedLocalSettingsHelper.s_registerPath, kRegKeyAiIndexPathOption, iAiIndexPathOption);
                SharedLocalSettingsHelper.WriteValue(SharedLocalSettingsHelper.s_registerPath, kRegKeyCustomAiIndexPath, "");
            }
            if (bAiIndexPathSetStatus)
            {
                AISearchCLR.SearchBusinessCLRWrapper.GetInstance().HandleAiIndexPathUpdate(iAiIndexPathOption, strCustomfolderPath);
            }
            outParam["status"] = bAiIndexPathSetStatus;
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, outParam);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        private void OnGetTimingOfCreateIndexOption(JsMessage msg)
        {
            // Defaults to free (0) when the value was never written.
            int iTimeOfCreateIndexOption = SharedLocalSettingsHelper.ReadValueWithDefault(SharedLocalSettingsHelper.s_registerPath, kRegKeyTimeOfCreateIndexOption, (int)TimeOfCreateIndexOption.TimeOfCreateIndexOption_free);
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["time_of_create_index_option"] = iTimeOfCreateIndexOption });
            LogHelper.Info(LogConsts.AppTag, $"OnGetTimingOfCreateIndexOption() iTimeOfCreateIndexOption: {iTimeOfCreateIndexOption} ");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// Persists, notifies the native layer, then replies true; the integer is stored without
        /// checking it against TimeOfCreateIndexOption.
        /// </summary>
        private void OnSetTimingOfCreateIndexOption(JsMessage msg)
        {
            int iTimeOfCreateIndexOption = JsonHelper.GetValueByKey<int>(msg.Request.Params, "time_of_create_index_option");
            SharedLocalSettingsHelper.WriteValue(SharedLocalSettingsHelper.s_registerPath, kRegKeyTimeOfCreateIndexOption, iTimeOfCreateIndexOption);
            LogHelper.Info(LogConsts.AppTag, $"OnSetTimingOfCreateIndexOption() iTimeOfCreateIndexOption: {iTimeOfCreateIndexOption} ");
            AISearchCLR.SearchBusinessCLRWrapper.GetInstance().HandleTimeOfCreateIndexUpdate(iTimeOfCreateIndexOption);
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject {["status"] = true});
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// Splits the hotkey on "+" into at most three parts, filling missing ones with "", e.g.
        /// "Ctrl+Alt+K" gives "Ctrl", "Alt", "K" and "Ctrl+Ctrl" gives "Ctrl", "Ctrl", "". No reply
        /// is posted here; ShortcutKeyCheckUI answers later using msg.Id as the query id.
        /// </summary>
        private void OnCheckShortcutKeyConflicts(JsMessage msg)
        {
            int hotkeyType = JsonHelper.GetValueByKey<int>(msg.Request.Params, "hot_key_type");
            string strHotKey = JsonHelper.GetStringByKey(msg.Request.Params, "hot_key");
            LogHelper.Info(LogConsts.AppTag, $"OnCheckShortcutKeyConflicts(),query_id={msg.Id} strHotKey: {strHotKey} ");
            string[] keyArray = strHotKey.Split("+");
            // The static flag makes SetCSUI run once per process, even when several handlers
            // exist.
            if (!shortcut_key_check_ui_added_)
            {
                shortcut_key_check_ui_added_ = true;
                AISearchCLR.SearchBusinessCLRWrapper.GetInstance().SetCSUI(new ShortcutKeyCheckUI());
            }
            AISearchCLR.SearchBusinessCLRWrapper.GetInstance().HandleCheckShortcutKeyConflicts(msg.Id, (AISearchCLR.ShortCutKeyType)hotkeyType, keyArray[0], keyArray.Length > 1 ? keyArray[1] : "", keyArray.Length > 2 ? keyArray[2] : "");
        }

        // 快捷键冲突检测的结果经 SearchUICLRWrapper 回调（SearchUIService 发往 ai-search 页），发起检测的是主页面：结果也发回主页面
        private static bool shortcut_key_check_ui_added_ = false;

        /// <summary>
        /// Only the conflict result is forwarded to the page; the other callbacks are left empty,
        /// so this object ignores search events.
        /// </summary>
        private class ShortcutKeyCheckUI : AISearchCLR.SearchUICLRWrapper
        {
            /// <summary>
            /// Posts normal_flag under the query id passed to HandleCheckShortcutKeyConflicts,
            /// which answers the original check request.
            /// </summary>
            public void OnCheckShortCutKeyResult(long query_id, bool bNormalFlag)
            {
                var strRes = JsonHelper.GenerateJsResponseJsonText(query_id, new JsonObject { ["normal_flag"] = bNormalFlag });
                IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
            }

            public void OnSearchResponse(AISearchCLR.SearchRes res)
            {
            }

            public void OnServiceStatus(AISearchCLR.SearchServiceStatus status)
            {
            }

            public void OnAiIndexFilesCount(int count)
            {
            }

            public void OnMatchPointsResult(AISearchCLR.MatchPointsSearchRes res)
            {
            }

            public void OnExtraZipFile(AISearchCLR.ExtraZipFileInfo info)
            {
            }
        }

        /// <summary>
        /// Defaults to "Ctrl+Ctrl" when no shortcut has been stored.
        /// </summary>
        private void OnGetAiSearchBarShortCutOption(JsMessage msg)
        {
            string strAiSearchBarShortCutKey = SharedLocalSettingsHelper.ReadValueWithDefault(SharedLocalSettingsHelper.s_registerPath, SharedLocalSettingsHelper.kRegKeyShortCutOfAiSearchBar, "Ctrl+Ctrl");
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["hot_key"] = strAiSearchBarShortCutKey });
            LogHelper.Info(LogConsts.AppTag, $"OnGetAiSearchBarShortCutOption() strAiSearchBarShortCutKey: {strAiSearchBarShortCutKey} ");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// Splits the hotkey the same way as the conflict check and hands the parts to the native
        /// update; this handler writes no setting itself, and replies true without waiting for any
        /// result.
        /// </summary>
        private void OnSetAiSearchBarShortCutOption(JsMessage msg)
        {
            string strHotKey = JsonHelper.GetStringByKey(msg.Request.Params, "hot_key");
            LogHelper.Info(LogConsts.AppTag, $"OnSetAiSearchBarShortCutOption() strHotKey: {strHotKey} ");
            string[] keyArray = strHotKey.Split("+");
            AISearchCLR.SearchBusinessCLRWrapper.GetInstance().HandleAiSearchBarShortCutUpdate(keyArray[0], keyArray.Length > 1 ? keyArray[1] : "", keyArray.Length > 2 ? keyArray[2] : "");            
            var strRes = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["status"] = true });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(strRes);
        }

        /// <summary>
        /// Hands the id to UpdateService so later update states can be pushed on it; no reply is
        /// posted now.
        /// </summary>
        private void OnRegisterUpdateState(JsMessage msg)
        {
            LogHelper.Debug(LogConsts.AppTag, $"OnRegisterUpdateState() id:{msg.Id}");
            IocHelper.GetService<UpdateService>()?.AddUpdateStateMethodID(msg.Id);
        }

        /// <summary>
        /// The "silent" flag is passed on to RequestPackage; progress arrives through the id
        /// registered by OnRegisterUpdateState.
        /// </summary>
        private void OnStartDownloadUpdate(JsMessage msg)
        {
            LogHelper.Debug(LogConsts.AppTag, $"OnStartDownloadUpdate() begin");
            var silent = JsonHelper.GetValueByKey<bool>(msg.Request?.Params, "silent");
            IocHelper.GetService<UpdateService>()?.RequestPackage(silent);
        }

        private void OnCancelDownloadUpdate(JsMessage msg)
        {
            LogHelper.Debug(LogConsts.AppTag, $"OnCancelDownloadUpdate() begin");
            // Uses the same cancel call as OnAppUpdate.
            IocHelper.GetService<UpdateService>()?.CancelUpdate(true);
        }

        private void OnInstallUpdate(JsMessage msg)
        {
            LogHelper.Debug(LogConsts.AppTag, $"OnInstallUpdate() begin");
            IocHelper.GetService<UpdateService>()?.InstallPackage();
        }
    }
}
