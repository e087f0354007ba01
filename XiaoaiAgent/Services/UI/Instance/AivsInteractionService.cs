/*
 * Relays events from the native AIVS layer to the web page as JSON replies. The web side registers
 * callback IDs per method name through AddMethodID. Init hands this object to the business wrapper
 * singleton, and native callbacks arrive through the explicit AivsInteractionUICLRWrapper members.
 * Each callback queues work on the WPF dispatcher. Broadcast events look up the IDs registered
 * under a fixed method name with GetIDsForMethod(..., false) and post one reply per ID through
 * IWebViewService. Request-style results (config state, actions state, ddfid query) answer a
 * single given id instead. Registering "register_wakeup" also replays a wakeup requested in the
 * startup arguments.
 */
using System.Windows;
using System.Windows.Threading;

using AivsInteractionClrWrapper;

using XiaoaiAgent.Helper;

using RennoRen;

using XiaoaiAgent.Services.UI.Interface;

namespace XiaoaiAgent.Services.UI.Instance
{
    internal class AivsInteractionService : XiaoaiAgent.Services.UI.Interface.IAivsInteractionService, AivsInteractionClrWrapper.AivsInteractionUICLRWrapper, XiaoaiAgent.Services.UI.Interface.IBaseUIService
    {
        /// <summary>
        /// Records the registration first, so a replayed wakeup posted from OnWakeup finds this ID.
        /// The dispatcher lambda runs later, so the ID is already stored by the time it reads the
        /// manager.
        /// </summary>
        public void AddMethodID(string method, long query_id, bool is_request)
        {
            methodIDManager_.AddMethodID(method, query_id, is_request);

            if (method == "register_wakeup")
            {
                LogHelper.Info(LogConsts.AIVSModule, "AddMethodID kRegisterWakeup," +
                                    $"Wakeup:{MainHelper.GetInstance().Args.Wakeup}," +
                                    $"KeyboardWakeup:{MainHelper.GetInstance().Args.KeyboardWakeup}");

                // Voice wakeup is checked first and takes precedence. Keyboard flags matter only
                // when Wakeup is false. For example, Wakeup=false with
                // KeyboardWakeup=(int)KeyboardOn leads to OnWakeup(KeyboardOn). Any other
                // KeyboardWakeup value triggers nothing.
                if (MainHelper.GetInstance().Args.Wakeup) {
                    OnWakeup(XiaoaiAgent.Helper.WakeupKind.Voice);
                }
                else if (MainHelper.GetInstance().Args.KeyboardWakeup == (int)WakeupKind.KeyboardOn) {
                    OnWakeup(XiaoaiAgent.Helper.WakeupKind.KeyboardOn);
                }
                else if (MainHelper.GetInstance().Args.KeyboardWakeup == (int)WakeupKind.KeyboardOff) {
                    OnWakeup(XiaoaiAgent.Helper.WakeupKind.KeyboardOff);
                }
            }
        }

        /// <summary>
        /// Method-name to callback-ID store shared by AddMethodID (writer) and every dispatcher
        /// lambda below (readers).
        /// </summary>
        private XiaoaiAgent.JSNativeInterop.MethodIDManager methodIDManager_ = new XiaoaiAgent.JSNativeInterop.MethodIDManager();

        /// <summary>
        /// Until this registration runs, the business wrapper has no pointer to this object, so
        /// none of the native callbacks below reach it.
        /// </summary>
        void RennoRen.Services.UI.Interface.IBaseUIService.Init()
        {
            // aivs
            AivsInteractionBusinessCLRWrapper.GetInstance().SetAivsInteractionUICLRWrapperPtr(this);
        }

        /// <summary>
        /// Posts {"wakeup_kind": (int)kind} to every ID registered under "register_wakeup". With no
        /// registered IDs nothing is posted, but the startup flags are still cleared.
        /// </summary>
        public void OnWakeup(WakeupKind kind)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var callback_ids = methodIDManager_.GetIDsForMethod("register_wakeup", false);
                foreach (var cb in callback_ids)
                {
                    LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, query id,{cb}, wakeup kind,{kind}");

                    var data = new System.Text.Json.Nodes.JsonObject();
                    data.Add("wakeup_kind", (int)kind);

                    IocHelper.GetService<IWebViewService>()?
                        .PostWebMessageAsJson(RennoRen.Helper.JsonHelper.GenerateJsResponseJsonText(cb, data));
                }
                // Resetting the startup wakeup flags means a later "register_wakeup" registration
                // does not replay the same wakeup again.
                MainHelper.GetInstance().Args.Wakeup = false;
                MainHelper.GetInstance().Args.KeyboardWakeup = (int)WakeupKind.None;
            });
        }

        #region private method

        /// <summary>
        /// Each private Post* helper follows one pattern. It marshals onto the UI dispatcher, then
        /// sends one reply per ID registered under its own method name. The payload carries a
        /// single string field.
        /// </summary>
        private void PostAivsInstructionInfoToWeb(String instruction)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var callback_ids = methodIDManager_.GetIDsForMethod("register_aivs_instruction_update", false);
                foreach (var cb in callback_ids)
                {
                    LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, query id,{cb}," +
                                $"instruction: {instruction}");

                    var data = new System.Text.Json.Nodes.JsonObject();
                    data.Add("instruction", instruction);

                    IocHelper.GetService<IWebViewService>()?
                        .PostWebMessageAsJson(RennoRen.Helper.JsonHelper.GenerateJsResponseJsonText(cb, data));
                }
            });
        }

        /// <summary>
        /// Payload key is "uri" even though the native callback names the value url.
        /// </summary>
        private void PostAivsTtsDataUrlInfoToWeb(String uri)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var callback_ids = methodIDManager_.GetIDsForMethod("register_aivs_data_update", false);
                foreach (var cb in callback_ids)
                {
                    LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, query id,{cb}, uri,{uri}");

                    var data = new System.Text.Json.Nodes.JsonObject();
                    data.Add("uri", uri);

                    IocHelper.GetService<IWebViewService>()?
                        .PostWebMessageAsJson(RennoRen.Helper.JsonHelper.GenerateJsResponseJsonText(cb, data));
                }
            });
        }

        private void PostAivsErrorInfoToWeb(String error_info)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var callback_ids = methodIDManager_.GetIDsForMethod("register_aivs_error_info", false);
                foreach (var cb in callback_ids)
                {
                    LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, query id,{cb}, error_info,{error_info}");

                    var data = new System.Text.Json.Nodes.JsonObject();
                    data.Add("error_info", error_info);

                    IocHelper.GetService<IWebViewService>()?
                        .PostWebMessageAsJson(RennoRen.Helper.JsonHelper.GenerateJsResponseJsonText(cb, data));
                }
            });
        }

        /// <summary>
        /// Replies to exactly one request id rather than to registered listeners. The status is
        /// encoded as 1 for success and 0 otherwise.
        /// </summary>
        private void PostSetAivsConfigState(bool success, long id)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, success,{success}, id,{id}");

                var data = new System.Text.Json.Nodes.JsonObject();
                data.Add("status", success ? 1 : 0);

                IocHelper.GetService<IWebViewService>()?
                    .PostWebMessageAsJson(RennoRen.Helper.JsonHelper.GenerateJsResponseJsonText(id, data));
            });
        }

        /// <summary>
        /// Copies four fields of ActionResult into the reply. The request id is repeated inside the
        /// payload as target_response_id, besides addressing the reply.
        /// </summary>
        private void PostActionsState(ActionResult actionResult, long id)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, id,{id}");

                var data = new System.Text.Json.Nodes.JsonObject();
                data.Add("target_code", actionResult.target_code);
                data.Add("target_response_id", id);
                data.Add("target_out", actionResult.target_out);
                data.Add("action_code", actionResult.action_code);

                IocHelper.GetService<IWebViewService>()?
                    .PostWebMessageAsJson(RennoRen.Helper.JsonHelper.GenerateJsResponseJsonText(id, data));
            });
        }

        #endregion

        #region AivsInteractionClrWrapper.AivsInteractionUICLRWrapper
        void AivsInteractionClrWrapper.AivsInteractionUICLRWrapper.OnAivsInstruction(String instruction)
        {
            PostAivsInstructionInfoToWeb(instruction);
        }

        void AivsInteractionClrWrapper.AivsInteractionUICLRWrapper.OnAivsTtsDataUrl(String url)
        {
            PostAivsTtsDataUrlInfoToWeb(url);
        }

        void AivsInteractionClrWrapper.AivsInteractionUICLRWrapper.OnAivsErrorInfo(String error_info)
        {
            PostAivsErrorInfoToWeb(error_info);
        }

        /// <summary>
        /// The config-state reply is queued before the screen capture starts. A capture requested
        /// at startup is launched at most once, because the flag is cleared right after launching.
        /// </summary>
        void AivsInteractionClrWrapper.AivsInteractionUICLRWrapper.OnSetAivsConfigState(bool success, long id)
        {
            PostSetAivsConfigState(success, id);
            if (MainHelper.GetInstance().Args.LaunchScreenCapture)
            {
                LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, launch screen capture from command line");
                ScreenCaptureService.GetInstance().LaunchScreenCapture(0, true);
                MainHelper.GetInstance().Args.LaunchScreenCapture = false;
            }
        }

        /// <summary>
        /// Only forwards; the posting and dispatcher hop happen in PostActionsState.
        /// </summary>
        void AivsInteractionClrWrapper.AivsInteractionUICLRWrapper.OnActionsState(ActionResult actionResult, long id)
        {
            PostActionsState(actionResult, id);
        }

        /// <summary>
        /// Replies to a single request id. The ddfids list is read inside the dispatcher lambda, so
        /// its contents are captured when the dispatcher runs, not when the callback arrives.
        /// </summary>
        void AivsInteractionClrWrapper.AivsInteractionUICLRWrapper.OnGetDdfidInfo(List<long> ddfids, long id)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                    LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, id,{id}");

                    var data = new System.Text.Json.Nodes.JsonObject();
                    var ddfids_json = new System.Text.Json.Nodes.JsonArray();
                    foreach (var ddfid in ddfids)
                    {
                        ddfids_json.Add(ddfid);
                    }
                    data.Add("ddfids", ddfids_json);

                    IocHelper.GetService<IWebViewService>()?
                        .PostWebMessageAsJson(RennoRen.Helper.JsonHelper.GenerateJsResponseJsonText(id, data));
            
           });
        }
        /// <summary>
        /// Broadcasts to every ID registered under "register_ddfid_changed". The JSON array is
        /// rebuilt for each listener, so no JsonNode is shared between payloads.
        /// </summary>
        void AivsInteractionClrWrapper.AivsInteractionUICLRWrapper.OnDdfidInfoChanged(List<long> ddfids)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var callback_ids = methodIDManager_.GetIDsForMethod("register_ddfid_changed", false);
                foreach (var cb in callback_ids)
                {
                    LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, query id,{cb}, ddfid size,{ddfids.Count}");
 
                    var data = new System.Text.Json.Nodes.JsonObject();
                    var ddfids_json = new System.Text.Json.Nodes.JsonArray();
                    foreach (var ddfid in ddfids)
                    {
                        ddfids_json.Add(ddfid);
                    }
                    data.Add("ddfids", ddfids_json);

                    IocHelper.GetService<IWebViewService>()?
                        .PostWebMessageAsJson(RennoRen.Helper.JsonHelper.GenerateJsResponseJsonText(cb, data));
                }
            });
        }

        /// <summary>
        /// Same broadcast shape as the ddfid change, but under key "audioBars", and with no
        /// per-listener logging.
        /// </summary>
        void AivsInteractionClrWrapper.AivsInteractionUICLRWrapper.OnAudioBarChanged(List<double> audioBars)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var callback_ids = methodIDManager_.GetIDsForMethod("register_audio_bar_changed", false);
                foreach (var cb in callback_ids)
                {
                    var data = new System.Text.Json.Nodes.JsonObject();
                    var audio_bars_json = new System.Text.Json.Nodes.JsonArray();
                    foreach (var audio_bar in audioBars)
                    {
                        audio_bars_json.Add(audio_bar);
                    }
                    data.Add("audioBars", audio_bars_json);

                    IocHelper.GetService<IWebViewService>()?
                        .PostWebMessageAsJson(RennoRen.Helper.JsonHelper.GenerateJsResponseJsonText(cb, data));
                }
            });
        }
        #endregion
    }
}
