/*
 * Handles the general requests that the web page sends to the native side, picking a branch by the
 * request's method string. Some branches start external processes: an agent executable with
 * navigation arguments, or a sibling executable with an --intent argument. One branch passes
 * analytics properties to the tracker wrapper. The rest either reply at once through
 * IWebViewService, or store the message id in RegisterID and then call a MainHelper notifier.
 * Replies built here use JsonHelper.GenerateJsResponseJsonText with code 0 and the incoming
 * message id.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Security.Policy;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Interop;
using RennoRen.Helper;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.Services.UI.Interface;
using static System.Net.Mime.MediaTypeNames;
using AISearchCLR;

namespace RennoRen.JSNativeInterop.Handlers
{
    internal class CommonMsgHandler : WebMsgHandler
    {
        /// <summary>
        /// Values passed to TriggerPcManagerRun and written into the launched executable's --intent
        /// argument.
        /// </summary>
        private enum PCMgrIntent : int
        {
            kFeedback = 13,
            kPathSetting = 15
        };

        /// <summary>
        /// Each method name is compared exactly and case-sensitively. A null Request or an
        /// unmatched name does nothing and sends no reply. The router only forwards the names
        /// listed for this handler in SearchWebMsgRouter.Init, so a new branch here also needs its
        /// name added there.
        /// </summary>
        public void OnMessageReceived(JsMessage msg)
        {
            if (msg.Request?.Method == "feedback")
            {
                OnFeedback();
            }
            else if (msg.Request?.Method == "window_jump")
            {
                OnWindowJump(msg.Request);
            }
            else if (msg.Request?.Method == "open_pcmanager_setting")
            {
                OnOpenPcmanagerSetting();
            }
            else if (msg.Request?.Method == "track_event")
            {
                OnRequestTrackEvent(msg);
            }
            else if (msg.Request?.Method == "request_get_device_info")
            {
                OnGetDeviceInfo(msg);
            }  
            else if (msg.Request?.Method == "register_get_offline_large_model_status")
            { 
                OnGetOfflineLargeModelStatus(msg);
            }
            else if(msg.Request?.Method == "register_aisearch_switch_status")
            {//ai 业务开关
                OnRegisterAiSearchSwitchStatus(msg);
            }    
            else if (msg.Request?.Method == "request_aisearch_model_status")
            {
                OnRequestAiSearchModelStatus(msg);
            }
            else if (msg.Request?.Method == "register_aisearch_note_switch_status")
            {
                OnRegisterAiSearchNoteSwitchStatus(msg);
            }
        }

        private void OnWindowJump(JsRequest request)
        {
            // The agent path is the app's install path from GetAppInfo, then the app subfolder,
            // then the executable name; nothing checks that the file exists before it is launched.
            string strAgentPath = NativeApiWrapper.BusinessHelper.GetAppInfo(AppConsts.AppID, AISearchCLR.AppInfoParam.kInstallPath, false);
            strAgentPath += "\\app\\" + AppConsts.ExeFileNameOfXiaoaiAgent;
            int iTargetFlag = 0;
            string strTargetNoteId = "";
            var requestParams = request?.Params;
            if (requestParams != null)
            {
                // Convert.ToInt32 turns a JSON number or numeric string into an int, and a null
                // node into 0; non-numeric text throws FormatException out of this method.
                if (requestParams.TryGetPropertyValue("target", out var targetNode))
                    iTargetFlag = Convert.ToInt32(targetNode?.ToString());

                if (requestParams.TryGetPropertyValue("uid", out var uidNode))
                    strTargetNoteId = uidNode?.ToString();
            }

            LogHelper.Info(LogConsts.AppTag, $"OnWindowJump() target=:{iTargetFlag}");
            // A target of 0, which is also the value when the parameter is absent, means nothing
            // is launched.
            if (iTargetFlag != 0)
            {
                // For example, target 3 and uid n1 give the arguments --nav="3"
                // --nav-note-id="n1".
                string strArguments = string.Format("--nav=\"{0}\"", iTargetFlag);
                if (strTargetNoteId != "")
                {
                    // Backslashes and double quotes are removed so the id cannot close or escape
                    // the quotes around it; uid a"b\c becomes abc. The null coalescing covers a
                    // uid given as JSON null, which reaches here as null because null differs from
                    // "".
                    string strSafeNoteId = (strTargetNoteId ?? "").Replace("\\", "").Replace("\"", "");
                    strArguments += string.Format(" --nav-note-id=\"{0}\"", strSafeNoteId);
                }
                // UseShellExecute lets the shell resolve and start the executable; a launch
                // failure comes out as an exception from Process.Start.
                Process.Start(new ProcessStartInfo
                {
                    FileName = strAgentPath,
                    UseShellExecute = true,
                    Arguments = strArguments
                });
            }
        }

        /// <summary>
        /// Replies with {"ai_pc_flag": true or false}. If no IWebViewService is registered, the
        /// reply is dropped without a log.
        /// </summary>
        private void OnGetDeviceInfo(JsMessage msg)
        {
            bool bIsAiPcFlag = AISearchCLR.BusinessHelper.GetInstance().JudgeIsAiPcModel();
            LogHelper.Debug(LogConsts.AppTag, $"OnGetDeviceInfo(),bIsAiPcFlag:{bIsAiPcFlag}");
            //注册端回见正常信息
            JsonObject data = new JsonObject
            {
                ["ai_pc_flag"] = bIsAiPcFlag
            };
            string sendMessageJSON = JsonHelper.GenerateJsResponseJsonText(msg.Id, data, 0);
            IWebViewService? webViewService = IocHelper.Services?.GetService<IWebViewService>();
            if (webViewService != null)
            {
                webViewService.PostWebMessageAsJson(sendMessageJSON);
            }
        }

        /// <summary>
        /// The executable is found relative to the running process: the folder of its main module,
        /// then one level up. With intent 13 the arguments are --intent=13.
        /// </summary>
        private void TriggerPcManagerRun(int intent)
        {
            string strArguments = "--intent=" + intent;
            string strPCMgrPath = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName;
            strPCMgrPath = System.IO.Directory.GetParent(strPCMgrPath).FullName + "\\..\\XiaomiPcManager.exe";
            LogHelper.Debug(LogConsts.AppTag, "TriggerPcManagerRun(),path:" + strPCMgrPath + ",strArguments:" + strArguments);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
            {
                FileName = strPCMgrPath,
                UseShellExecute = true,
                Arguments = strArguments
            });
        }

        private void OnFeedback()
        {
            TriggerPcManagerRun((int)PCMgrIntent.kFeedback);
        }

        private void OnOpenPcmanagerSetting()
        {
            TriggerPcManagerRun((int)PCMgrIntent.kPathSetting);
        }

        /// <summary>
        /// Forwards a page analytics event. Nothing is tracked when params are missing, or when
        /// props is absent or not a JSON object, even if a name is present.
        /// </summary>
        private void OnRequestTrackEvent(JsMessage msg)
        {
            var requestParams = msg.Request?.Params;
            if (requestParams == null) return;
            // 直接获取参数值，不使用Param类
            string eventName = JsonHelper.GetStringByKey(requestParams, "name");
            LogHelper.Info(LogConsts.AppTag, "OnRequestTrackEvent() event_name=:" + eventName);

            requestParams.TryGetPropertyValue("props", out var props);
            if (props is not JsonObject propsObj)
                return;

            // 用JsonObject路线枚举
            var properties = new TrackEventPropertiesCLRWrapper();
            foreach (var kv in propsObj)
            {
                string key = kv.Key;
                var valNode = kv.Value; // System.Text.Json.Nodes.JsonNode

                if (valNode is null)
                    continue;

                // Strings and booleans keep their type. Every JSON number is passed as a double,
                // so 3 becomes 3.0. Null, array and object values are left out of the event.
                switch (valNode.GetValueKind())
                {
                    case JsonValueKind.String:
                        properties.AddProperty(key, valNode.GetValue<string>());
                        break;
                    case JsonValueKind.Number:
                        properties.AddProperty(key, valNode.GetValue<double>());
                        break;
                    case JsonValueKind.True:
                        properties.AddProperty(key, true);
                        break;
                    case JsonValueKind.False:
                        properties.AddProperty(key, false);
                        break;
                    default:
                        // null/array/object 忽略
                        break;
                }
            }
            AISearchCLR.TrackerCLRWrapper.TrackEvent(eventName, properties);
        }

        /// <summary>
        /// The message id is saved in RegisterID before the notifier runs, so the registration
        /// stays tied to this request id. A later registration of the same kind overwrites the
        /// earlier id.
        /// </summary>
        private void OnGetOfflineLargeModelStatus(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AppTag, $"OnGetOfflineLargeModelStatus() msg.id=:{msg.Id}");
            RegisterID.RegisterGetOfflineLargeModelStatusId = msg.Id;

            MainHelper.NotifyOfflineLargeModelStatus();
        }

        /// <summary>
        /// Same register-then-notify order as above, for the AI search switch id.
        /// </summary>
        private void OnRegisterAiSearchSwitchStatus(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AppTag, $"OnRegisterAiSearchSwitchStatus() msg.id=:{msg.Id}");
            RegisterID.RegisterAiSearchSwitchStatusId = msg.Id;

            MainHelper.NotifyAiSearchSwitchStatus();
        }

        /// <summary>
        /// Same pattern again, with its own RegisterID slot for the note switch.
        /// </summary>
        private void OnRegisterAiSearchNoteSwitchStatus(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AppTag, $"OnRegisterAiSearchNoteSwitchStatus() msg.id=:{msg.Id}");
            RegisterID.RegisterAiSearchNoteSwitchStatusId = msg.Id;

            MainHelper.NotifyAiSearchNoteSwitchStatus();
        }

        /// <summary>
        /// Answers at once with {"status": n}, where n is the integer value of
        /// MainHelper.SearchModelStatus at the time of the request; no id is stored here.
        /// </summary>
        private void OnRequestAiSearchModelStatus(JsMessage msg)
        {
            //模型状态
            SearchServiceStatus searchModelStatus = MainHelper.SearchModelStatus;
            LogHelper.Info(LogConsts.AppTag, $"OnRequestAiSearchModelStatus() msg.id=:{msg.Id},searchModelStatus={searchModelStatus}");
            //注册端回见正常信息
            JsonObject data = new JsonObject
            {
                ["status"] = (int)searchModelStatus
            };
            string sendMessageJSON = JsonHelper.GenerateJsResponseJsonText(msg.Id, data, 0);
            IWebViewService? webViewService = IocHelper.Services?.GetService<IWebViewService>();
            if (webViewService != null)
            {
                webViewService.PostWebMessageAsJson(sendMessageJSON);
            }
        }
    }
}
