/*
 * Connects named requests from the embedded web page to the voice-interaction wrapper singleton
 * and sends replies back through the web view service. Each call to the constructor adds one
 * handler per request name to the router it is given, so messages only reach these methods after
 * it runs. Register handlers store the caller's method name and message id with the interaction
 * service. Request handlers read their arguments from msg.Request.Params and call the wrapper.
 * Most then reply to msg.Id with a JSON "status" of 1 or 0, taken from the wrapper's boolean
 * result. A few pass msg.Id to the wrapper and post no reply themselves.
 */
using System.Text.Json.Nodes;
using XiaoaiAgent.Helper;
using XiaoaiAgent.JSNativeInterop.Defines;
using XiaoaiAgent.Services.UI.Interface;
using RennoRen;

namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    class AIVSMsgHandler
    {
        /// <summary>
        /// Every string here must match what the page sends exactly, because the router dispatches
        /// by name. Renaming a handler means changing its string on the page as well.
        /// </summary>
        public AIVSMsgHandler(WebMsgRouter router)
        {
            router.AddMethod("register_wakeup", RegisterWakeup);

            router.AddMethod("request_start_record", StartRecord);
            router.AddMethod("request_stop_record", StopRecord);
            router.AddMethod("register_aivs_instruction_update", RegAivsInstructionUpdate);
            router.AddMethod("unregister_aivs_instruction_update", UnRegAivsInstructionUpdate);

            router.AddMethod("register_aivs_data_update", RegAivsDataUpdate);
            router.AddMethod("unregister_aivs_data_update", UnRegAivsDataUpdate);

            router.AddMethod("request_post_aivs_request_nlp", PostAivsRequestNlp);
            router.AddMethod("request_post_aivs_request_nlp_tts", PostAivsRequestNlpTts);
            router.AddMethod("request_post_aivs_request_tts", PostAivsRequestTts);
            router.AddMethod("request_set_aivs_config", SetAivsconfig);
            router.AddMethod("request_post_aivs_request_begin_asr", PostAivsRequestBeginAsr);
            router.AddMethod("request_post_aivs_request_event", PostAivsRequestEvent);
            router.AddMethod("register_aivs_error_info", RegAivsErrorInfo);
            router.AddMethod("request_post_aivs_request_interrupt", PostAivsRequestInterrupt);
            router.AddMethod("request_post_aivs_request_interrupt_event", PostAivsRequestInterruptEvent);
            router.AddMethod("request_post_aivs_request_asr_data", PostAivsRequestAsrData);
            router.AddMethod("request_get_aivs_env", RequestGetAivsEnv);
            router.AddMethod("request_execute_actions", PostRequestExecuteActions);
            router.AddMethod("request_ddfid_info", GetDdfidInfo);

            router.AddMethod("register_ddfid_changed", RegisterDdfidChanged);
            router.AddMethod("register_audio_bar_changed", RegisterAudioBarChanged);

            router.AddMethod("request_get_authorization", GetAuthorization);
        }

        /// <summary>
        /// msg.Persistent is read through .Value, so a message without that flag throws
        /// InvalidOperationException. The negated flag is forwarded together with the method name
        /// and id. If no IAivsInteractionService is registered, the null-conditional call quietly
        /// skips the registration.
        /// </summary>
        private void RegisterWakeup(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler RegisterWakeup");
            IocHelper.GetService<IAivsInteractionService>()?.AddMethodID(msg.Request.Method, msg.Id, !msg.Persistent.Value);
        }
        /// <summary>
        /// The wrapper call runs synchronously on the caller's thread. Its boolean becomes
        /// {"status":1} for true or {"status":0} for false, sent in a reply keyed by msg.Id. No
        /// reply goes out if no web view service is registered.
        /// </summary>
        private void StartRecord(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler StartRecord");
            var resultStart = AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance().HandStartRecordWorker();
            var data = new JsonObject
            {
                { "status", resultStart ? 1 : 0 }
            };
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id, data));
        }
        /// <summary>
        /// Same reply shape as StartRecord, built from the stop call's result.
        /// </summary>
        private void StopRecord(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler StopRecord");
            var resultStop = AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance().HandStopRecordWorker();
            var data = new JsonObject
            {
                { "status", resultStop ? 1 : 0 }
            };
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id, data));
        }
        /// <summary>
        /// Keeps the method name and id so that later updates can be delivered under this message
        /// id; the same precondition on Persistent applies.
        /// </summary>
        private void RegAivsInstructionUpdate(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler RegAivsInstructionUpdate");
            IocHelper.GetService<IAivsInteractionService>()?.AddMethodID(msg.Request.Method, msg.Id, !msg.Persistent.Value);
        }
        private void UnRegAivsInstructionUpdate(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler UnRegAivsInstructionUpdate");
        }

        /// <summary>
        /// Registers the caller the same way RegAivsInstructionUpdate does, keyed by this request's
        /// own method name.
        /// </summary>
        private void RegAivsDataUpdate(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler RegAivsDataUpdate");
            IocHelper.GetService<IAivsInteractionService>()?.AddMethodID(msg.Request.Method, msg.Id, !msg.Persistent.Value);
        }
        private void UnRegAivsDataUpdate(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler UnRegAivsDataUpdate");
        }

        /// <summary>
        /// Registers the caller the same way as the other register handlers; Persistent must carry
        /// a value here too.
        /// </summary>
        private void RegAivsErrorInfo(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler RegAivsErrorInfo");
            IocHelper.GetService<IAivsInteractionService>()?.AddMethodID(msg.Request.Method, msg.Id, !msg.Persistent.Value);
        }

        /// <summary>
        /// Needs a non-null "query" property, and the node's text form is what goes to the wrapper.
        /// If Params is missing, the key is absent, or its value is JSON null, the method posts
        /// nothing, so the page gets no reply for that id.
        /// </summary>
        private void PostAivsRequestNlp(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler PostAivsRequestNlp");

            if (msg.Request?.Params != null && msg.Request.Params.TryGetPropertyValue("query", out var queryJsonElement) && queryJsonElement != null)
            {
                var result = AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance().HandPostAivsRequestNlp(queryJsonElement.ToString());
                var data = new JsonObject
                {
                    { "status", result ? 1 : 0 }
                };
                IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id, data));
            }
        }

        /// <summary>
        /// Follows the same guard and reply pattern as PostAivsRequestNlp, but calls the wrapper's
        /// NLP-plus-TTS entry point.
        /// </summary>
        private void PostAivsRequestNlpTts(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler PostAivsRequestNlpTts");

            if (msg.Request?.Params != null && msg.Request.Params.TryGetPropertyValue("query", out var queryJsonElement) && queryJsonElement != null)
            {
                var result = AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance().HandPostAivsRequestNlpTts(queryJsonElement.ToString());
                var data = new JsonObject
                {
                    { "status", result ? 1 : 0 }
                };
                IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id, data));
            }
        }

        /// <summary>
        /// Follows the same guard and reply pattern as PostAivsRequestNlp, but calls the wrapper's
        /// TTS entry point.
        /// </summary>
        private void PostAivsRequestTts(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler PostAivsRequestTts");

            if (msg.Request?.Params != null && msg.Request.Params.TryGetPropertyValue("query", out var queryJsonElement) && queryJsonElement != null)
            {
                var result = AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance().HandPostAivsRequestTts(queryJsonElement.ToString());
                var data = new JsonObject
                {
                    { "status", result ? 1 : 0 }
                };
                IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id, data));
            }
        }

        /// <summary>
        /// Passes the "config" node's text and msg.Id on to the wrapper. The handler posts no
        /// reply, so any answer for this id has to come from the wrapper side.
        /// </summary>
        private void SetAivsconfig(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler Setconfig");

            if (msg.Request?.Params != null && msg.Request.Params.TryGetPropertyValue("config", out var configJsonElement) && configJsonElement != null)
            {
                AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance()
                                                                           .HandSetAivsConfig(
                                                                               configJsonElement.ToString(),
                                                                               msg.Id);
            }
        }

        /// <summary>
        /// All four keys must be present and non-null; if any fails, nothing is called and nothing
        /// is posted.
        /// </summary>
        private void PostAivsRequestBeginAsr(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler PostAivsRequestBeginAsr");

            if (
                msg.Request?.Params != null
             && msg.Request.Params.TryGetPropertyValue("type", out var typeJsonElement)
             && msg.Request.Params.TryGetPropertyValue("autoVad", out var autoVadJsonElement)
             && msg.Request.Params.TryGetPropertyValue("mode", out var modeJsonElement)
             && msg.Request.Params.TryGetPropertyValue("deviceMode", out var deviceModeJsonElement)
             && typeJsonElement != null && autoVadJsonElement != null && modeJsonElement != null && deviceModeJsonElement != null
               )
            {
                // With {"type":1,"autoVad":true,...}, int.Parse("1") yields (RequestType)1 and
                // bool.Parse("true") yields true. The enum cast does no range check, so any
                // integer gets through. Input such as "1.5" or "yes" throws FormatException, which
                // this method does not catch.
                var result = AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance()
                                                      .HandPostAivsRequestBeginAsr(
                                                          (AivsInteractionClrWrapper.RequestType)int.Parse(typeJsonElement.ToString()),
                                                          bool.Parse(autoVadJsonElement.ToString()),
                                                          modeJsonElement.ToString(),
                                                          deviceModeJsonElement.ToString()
                                                      );
                var data = new JsonObject
                {
                    { "status", result ? 1 : 0 }
                };
                IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id, data));
            }
        }
        /// <summary>
        /// Unlike the other handlers, this one catches exceptions, so the page still receives a
        /// reply for msg.Id when the wrapper throws. That holds only while a web view service is
        /// registered.
        /// </summary>
        private void PostAivsRequestAsrData(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler PostAivsRequestAsrData");
            try
            {
                AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance().HandlPostAivsRequestAsrData();
                // On success the reply carries no data object, not a status field.
                IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id));
            }
            catch (System.Exception ex)
            {
                LogHelper.Error(LogConsts.AIVSModule, $"AIVSMsgHandler PostAivsRequestAsrData failed, exception: {ex.Message}");
                // 构建错误返回
                var errorData = new JsonObject
                {
                    { "status", 0 }
                };
                // On failure the reply carries status 0, along with -1 and the exception message
                // as further arguments to the response builder.
                IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id, errorData, -1, ex.Message));
            }
        }
        /// <summary>
        /// Follows the same guard and reply pattern as PostAivsRequestNlp, reading the "event"
        /// property.
        /// </summary>
        private void PostAivsRequestEvent(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler PostAivsRequestEvent");

            if (msg.Request?.Params != null && msg.Request.Params.TryGetPropertyValue("event", out var eventJsonElement) && eventJsonElement != null)
            {
                var result = AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance().HandPostAivsRequestEvent(eventJsonElement.ToString());
                var data = new JsonObject
                {
                    { "status", result ? 1 : 0 }
                };
                IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id, data));
            }
        }

        /// <summary>
        /// Reads no parameters and posts no reply; the wrapper call is all this handler does.
        /// </summary>
        private void PostAivsRequestInterrupt(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler PostAivsRequestInterrupt");

            AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance().HandPostAivsRequestInterrupt();
        }


        /// <summary>
        /// The "eventId" node goes to the wrapper in text form, and nothing is posted back. It is
        /// logged first, and the string interpolation calls the node's ToString.
        /// </summary>
        private void PostAivsRequestInterruptEvent(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler PostAivsRequestInterruptEvent");

            if (msg.Request?.Params != null && msg.Request.Params.TryGetPropertyValue("eventId", out var eventIdJsonElement) && eventIdJsonElement != null)
            {
                LogHelper.Info(LogConsts.AIVSModule, $"AIVSMsgHandler PostAivsRequestInterruptEvent eventId = {eventIdJsonElement}");
                AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance().HandPostAivsRequestInterruptEvent(eventIdJsonElement.ToString());
            }
        }

        /// <summary>
        /// The integer from the wrapper is sent back unchanged as "env", so a value of 2 arrives on
        /// the page as {"env":2}.
        /// </summary>
        private void RequestGetAivsEnv(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler RequestGetAivsEnv");

            int env = AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance().GetAivsConfigEnvValue();
            LogHelper.Info(LogConsts.AIVSModule, $"AIVSMsgHandler RequestGetAivsEnv env = {env}");
            var data = new JsonObject
            {
                { "env", env }
            };
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id, data));
        }

        /// <summary>
        /// Hands the "actions" node's text and msg.Id to the wrapper without replying. When
        /// "actions" is missing or null, nothing happens at all.
        /// </summary>
        private void PostRequestExecuteActions(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler PostRequestActions");

            if (
                msg.Request?.Params != null
             && msg.Request.Params.TryGetPropertyValue("actions", out var actionsJsonElement)
             && actionsJsonElement != null
               )
            {
                AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance().HandActions(actionsJsonElement.ToString(), msg.Id);
            }
        }

        /// <summary>
        /// Takes no parameters and gives the wrapper only msg.Id; no reply is posted here.
        /// </summary>
        private void GetDdfidInfo(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler GetDdfidInfo");
            AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance().HandGetDdfidInfo(msg.Id);
        }

        /// <summary>
        /// When the wrapper returns null, the string converts to a null JsonNode, and the page
        /// receives "authorization": null.
        /// </summary>
        private void GetAuthorization(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler GetAuthorization");
            string authorization = AivsInteractionClrWrapper.AivsInteractionBusinessCLRWrapper.GetInstance().getAuthorization();
            var data = new JsonObject
            {
                { "authorization", authorization }
            };
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id, data));
        }
        /// <summary>
        /// Registers the caller in the same way as RegisterWakeup, under this request's method
        /// name.
        /// </summary>
        private void RegisterDdfidChanged(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler RegisterDdfidChanged");
            IocHelper.GetService<IAivsInteractionService>()?.AddMethodID(msg.Request.Method, msg.Id, !msg.Persistent.Value);
        }
        /// <summary>
        /// Registers the caller in the same way as RegisterWakeup; Persistent must carry a value,
        /// or .Value throws.
        /// </summary>
        private void RegisterAudioBarChanged(JsMessage msg)
        {
            LogHelper.Info(LogConsts.AIVSModule, "AIVSMsgHandler RegisterAudioBarChanged");
            IocHelper.GetService<IAivsInteractionService>()?.AddMethodID(msg.Request.Method, msg.Id, !msg.Persistent.Value);
        }
    }
}
