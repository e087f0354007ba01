/*
 * Carries note results between a native wrapper and a web page: each On* callback receives a JSON
 * string, writes it to the log, and posts a reply built by JsonHelper.GenerateJsResponseJsonText
 * through the INoteWebViewService resolved from IocHelper.Services. Replies to requests reuse the
 * Id taken from the deserialized JsNoteResponse. Push messages (init complete, entry and folder
 * updates, protection-state changes) instead use ids stored earlier by the Set*MsgId methods, and
 * they are dropped until a positive id has been set; to-do pushes always carry id -1. Before
 * logging, many handlers pass the text through MaskSafeJsonData, which replaces content, snippet
 * and plainText values with their length unless a debug-dump setting is "1". When neither a
 * service provider nor a web view service is available, replies are discarded without error.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using XiaomiNoteCLR;
using RennoRen.JSNativeInterop.Defines;
using XiaoaiAgent.JSNativeInterop.Defines;
using XiaoaiAgent.Services.UI.Interface;
using RennoRen;
using RennoRen.Helper;
using RennoRen.Services.UI.Interface;

namespace XiaoaiAgent.Services.UI.Instance
{
    /// <summary>
    /// The only state is the push ids at the bottom of the class. Every outgoing path ends in
    /// INoteWebViewService.PostWebMessageAsJson. That service is looked up from IocHelper.Services
    /// at the moment of each reply, not cached in a field.
    /// </summary>
    public class XiaomiNoteUiService : IXiaomiNoteUiService, IXiaomiNoteUICLRWrapper, RennoRen.Services.UI.Interface.IBaseUIService
    {
        /// <summary>
        /// Returns a copy of a JSON string that can go into a log. It parses the text, masks
        /// sensitive values in place through MaskJsonNode, and serializes the tree again on one
        /// line. Example: {"id":7,"response":{"data":{"content":"hello"}}} comes back with content
        /// replaced by a short sentence ending in 5, and every other value unchanged. Only the
        /// returned string changes; callers still deserialize their original text.
        /// </summary>
        private string MaskSafeJsonData(string jsonStr)
        {
            try
            {
                // Null and empty strings are returned before parsing. JsonNode.Parse would throw
                // for them, so this keeps them off the exception path and they are logged as they
                // are.
                if (string.IsNullOrEmpty(jsonStr))
                {
                    return jsonStr;
                }
                // A top-level JSON null gives a null node. MaskJsonNode ignores it, and Serialize
                // then writes the text null.
                JsonNode? node = JsonNode.Parse(jsonStr);
                MaskJsonNode(node);

                JsonSerializerOptions options = new()
                {
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                    WriteIndented = false
                };
                return JsonSerializer.Serialize(node, options);
            }
            catch (Exception ex)
            {
#pragma warning disable CA1416
                // Any failure lands here, for example malformed JSON or text that is not JSON at
                // all. The exception message and the input are logged, and the input is returned
                // unchanged; that is what the caller then logs.
                LogHelper.Info(nameof(XiaomiNoteUiService), "MaskSafeJsonData(),exception= " + ex.Message + ",rawstr=" + jsonStr);
#pragma warning restore CA1416
                return jsonStr;
            }
        }

        /// <summary>
        /// Walks the tree depth first and rewrites it in place. In an object, matching keys are
        /// replaced first, and then every property whose value is an object or array is visited. In
        /// an array, each object or array element is visited. Scalars and null nodes are left
        /// alone, and the recursion goes as deep as the nesting of the input.
        /// </summary>
        private void MaskJsonNode(JsonNode? node)
        {
            if (node is JsonObject jsonObject)
            {
                // 1：获取所有含有important key的节点标注为<JsonNode,HintText>，等待后续修改
                // 先保存需要处理的 Key 列表，避免在迭代时修改集合导致异常
                List<string> keysToMask = [];
                // When the debug-dump setting equals "1", the list stays empty: nothing is masked,
                // but the walk below still runs through the whole tree. Any other setting value
                // turns masking on.
                if (LocalSettingsHelper.NoteDebugDump != "1")
                {
                    // Keys are compared ignoring case, so Content, SNIPPET and plaintext all
                    // match. The collection expression copies the matching names into a list
                    // before anything is written. Assigning jsonObject[key] while enumerating
                    // jsonObject itself would invalidate the enumerator.
                    keysToMask = [.. jsonObject.Select(p => p.Key).Where(k => k.Equals("content", StringComparison.OrdinalIgnoreCase) ||
                        k.Equals("snippet", StringComparison.OrdinalIgnoreCase) ||
                        k.Equals("plainText", StringComparison.OrdinalIgnoreCase))];
                }

                foreach (string key in keysToMask)
                {
                    // A JSON null value comes back as a null node and is skipped. A null field
                    // therefore stays null in the log instead of being replaced by a size note.
                    JsonNode? valueNode = jsonObject[key];
                    if (valueNode != null)
                    {
                        string content = "";
                        // 如果已经是 JsonValue
                        if (valueNode is JsonValue valueObj)
                        {
                            // For a string value, ToString gives the text without quotes, so
                            // "hello" counts 5. A number such as 42 counts 2, and true counts 4.
                            content = valueObj.ToString();
                        }
                        else
                        {
                            // 如果是对象或数组，计算其序列化后的大小
                            content = valueNode.ToJsonString();
                        }

                        // The value is replaced by a plain string that carries only the length.
                        // Objects and arrays are measured by their compact JSON text: {"a":1}
                        // counts 7 and [1,2] counts 5. The new value is a JsonValue, so the loop
                        // below does not descend into the subtree that was masked.
                        jsonObject[key] = $"the size of this filed is {content.Length}";
                    }
                }

                // 遍历其他属性，继续递归
                foreach (KeyValuePair<string, JsonNode?> property in jsonObject)
                {
                    // Only objects and arrays need a visit. By this point the masked keys hold
                    // strings, so their former subtrees are no longer reachable. The recursive
                    // call changes only child nodes, not this object's own property list, so it
                    // does not disturb this enumeration.
                    if (property.Value is JsonObject || property.Value is JsonArray)
                    {
                        MaskJsonNode(property.Value);
                    }
                }
            }
            else if (node is JsonArray jsonArray)
            {
                // Arrays have no keys, so masking happens only inside object elements.
                // [{"snippet":"ab"}] becomes an array whose object holds the size note with 2. A
                // bare array of strings at any level is left as it is.
                foreach (JsonNode? item in jsonArray)
                {
                    if (item is JsonObject || item is JsonArray)
                    {
                        MaskJsonNode(item);
                    }
                }
            }
        }
        /// <summary>
        /// Sends a reply built from an explicit id and data object, using the two-argument
        /// GenerateJsResponseJsonText overload with no code or message. The full text is logged at
        /// debug level without masking and then posted. If the provider or the web view service is
        /// missing, the message is dropped silently.
        /// </summary>
        public void SendWebMessage(long msgid, JsonObject data)
        {
            string response = RennoRen.Helper.JsonHelper.GenerateJsResponseJsonText(msgid, data);

            // GetCurrentMethod().Name gives this method's own name, so the log line has the form
            // -->SendWebMessage : text.
            LogHelper.Debug(nameof(XiaomiNoteUiService), $"-->{MethodBase.GetCurrentMethod().Name } : {response}");

            IServiceProvider services = IocHelper.Services;
            // With no provider nothing can receive the message, so the method returns without
            // raising an error.
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            // GetService returns null when no INoteWebViewService is registered, and the
            // null-conditional call then skips posting.
            noteService?.PostWebMessageAsJson(response);
        }

        /// <summary>
        /// Hands this instance to the singleton returned by GetInstance() through SetCSUI, so the
        /// wrapper holds a reference back to this object.
        /// </summary>
        public void Init()
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}");
            XiaomiNoteCLRWrapper.GetInstance().SetCSUI(this);
        }

        public void SetMiE2eesdkStatusMsgId(long id)
        {
            mi_e2eesdk_status_msg_id_ = id;
        }

        /// <summary>
        /// Stores the id that OnE2eeProtectStateChangedRes puts on its push. Until a positive id is
        /// stored, those pushes are skipped with a warning.
        /// </summary>
        public void SetE2eeProtectStateChangedMsgId(long id)
        {
            mi_e2ee_protect_state_changed_msg_id_ = id;
        }

        public void SetCloudSyncProgressChangedMsgId(long id)
        {
            cloud_sync_progress_changed_msg_id_ = id;
        }

        /// <summary>
        /// Sets the id used for OnInitComplete pushes. With the default -1, an init notification is
        /// logged and then dropped by PostNotePushMessage.
        /// </summary>
        public void SetInitCompleteNotifyMsgId(long id)
        {
            init_complete_notify_msg_id_ = id;
        }

        /// <summary>
        /// Sets the id used for OnUpdateEntries pushes. Storing 0 or a negative number has the same
        /// effect as never registering, because PostNotePushMessage rejects ids at or below 0.
        /// </summary>
        public void SetUpdateEntriesMsgId(long id)
        {
            update_entries_msg_id_ = id;
        }

        /// <summary>
        /// Sets the id used for OnUpdateFolders pushes. A later call overwrites the earlier value,
        /// so only the most recently registered id goes out with the pushes.
        /// </summary>
        public void SetUpdateFoldersMsgId(long id)
        {
            update_folders_msg_id_ = id;
        }

        /// <summary>
        /// Reply path that most handlers below follow with small changes. It logs a masked copy,
        /// deserializes the original text into JsNoteResponse, reads code, msg and data from its
        /// Response object, and posts one reply carrying the request Id. The Id lets the page match
        /// the reply to its call.
        /// </summary>
        public void OnCreateNote(string response)
        {
            // Masking works on a separate string. The response itself stays intact, because the
            // reply to the page carries the real content.
            string safeResponse = MaskSafeJsonData(response);
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, safeResponse:{safeResponse}");

            // Deserialize throws JsonException on malformed text and ArgumentNullException on
            // null. Nothing in this method catches them, so they propagate to whoever invoked the
            // callback. A response that is the JSON literal null gives a null object, and reading
            // Id on the next line then throws NullReferenceException.
            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            // This Id is echoed back unchanged as the reply's id.
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            // data is passed on only when it is a JSON object. An array, string or number under
            // data becomes null through the as cast, and a missing key or a null Response also
            // leaves it null. Example: a data value of [1,2] is sent to the page as null.
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            // The provider is resolved after parsing. A missing provider therefore still costs the
            // parse, but nothing is sent.
            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            // The four-argument overload wraps id, data, code and msg into the text the page
            // receives.
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }
        /// <summary>
        /// Same reply path as OnCreateNote, except that the response is written to the log
        /// unmasked, exactly as received.
        /// </summary>
        public void OnCreateNoteFolder(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }
        /// <summary>
        /// Masked log followed by the standard reply. A delete result placed under data reaches the
        /// page only when it is a JSON object.
        /// </summary>
        public void OnDeleteOneNoteOrFolder(string response)
        {
            string safeResponse = MaskSafeJsonData(response);
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, safeResponse:{safeResponse}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }
        /// <summary>
        /// MaskJsonNode reaches snippet and content keys at any depth, so in the log every note in
        /// the listing shows only lengths, while the page receives the full text. If the listing
        /// arrived as a bare array under data, the as cast would send null instead.
        /// </summary>
        public void OnGetAllNotesInfoInOneFolder(string response)
        {
            string safeResponse = MaskSafeJsonData(response);
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, safeResponse:{safeResponse}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }
        /// <summary>
        /// Same masked-log and reply path as the listing handler above. Deleted items are masked
        /// the same way as live ones, and the page gets them unaltered inside data.
        /// </summary>
        public void OnGetBriefInfoOfAllDeletedNotesAndFolders(string response)
        {
            string safeResponse = MaskSafeJsonData(response);
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, safeResponse:{safeResponse}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }
        /// <summary>
        /// Brief listing of live notes and folders. The log copy is masked and the reply goes
        /// through the standard path with the request Id.
        /// </summary>
        public void OnGetBriefInfoOfAllNotesAndFolders(string response)
        {
            string safeResponse = MaskSafeJsonData(response);
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, safeResponse:{safeResponse}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }
        /// <summary>
        /// Content of a stored version is masked in the log just like a live note, and the reply
        /// keeps the original text.
        /// </summary>
        public void OnGetContentOfOneHistoryVersionOfSingleNote(string response)
        {
            string safeResponse = MaskSafeJsonData(response);
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, safeResponse:{safeResponse}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }
        /// <summary>
        /// The list of versions is logged unmasked. Parsing and posting follow the standard reply
        /// path.
        /// </summary>
        public void OnGetHistoryVersionsOfSingleNote(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }
        /// <summary>
        /// Unlike the request replies, the id comes from init_complete_notify_msg_id_, which
        /// SetInitCompleteNotifyMsgId must have set to a positive value. The response is logged
        /// unmasked before it is forwarded.
        /// </summary>
        public void OnInitComplete(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            // The event name only labels the warning and error lines written inside
            // PostNotePushMessage.
            PostNotePushMessage(response, "OnInitComplete", init_complete_notify_msg_id_);
        }

        /// <summary>
        /// Folder changes are logged unmasked, and the reply is built the standard way from Id,
        /// code, msg and data.
        /// </summary>
        public void OnModifyNoteFolderInfo(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }
        /// <summary>
        /// Logged through the masking step, so content, snippet or plainText keys in the result
        /// show only their lengths. The page receives them in full.
        /// </summary>
        public void OnModifyNoteInfo(string response)
        {
            string safeResponse = MaskSafeJsonData(response);
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, safeResponse:{safeResponse}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }
        /// <summary>
        /// Masked log, then the standard reply for a single restored note.
        /// </summary>
        public void OnRestoreOneNote(string response)
        {
            string safeResponse = MaskSafeJsonData(response);
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, safeResponse:{safeResponse}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }
        /// <summary>
        /// Standard reply path with a masked log. The message text is read from a different key, as
        /// noted below.
        /// </summary>
        public void OnRestoreToHistoryVersionOfSingleNote(string response)
        {
            string safeResponse = MaskSafeJsonData(response);
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, safeResponse:{safeResponse}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            // This handler reads the message key instead of msg, so text placed under a msg key is
            // not used here.
            string msg = jsNoteResponse.Response.GetStringByKey("message");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }
        /// <summary>
        /// The only request handler that guards parsing. Malformed JSON is caught and logged as an
        /// error, nothing is posted, and the page gets no reply for that request. Exception types
        /// other than JsonException still propagate.
        /// </summary>
        public void OnSearchKeyStringInNotes(string response)
        {
            string safeResponse = MaskSafeJsonData(response);
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, safeResponse:{safeResponse }");
            try
            {
                JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
                long id = jsNoteResponse.Id;
                int code = jsNoteResponse.Response.GetValueByKey<int>("code");
                string msg = jsNoteResponse.Response.GetStringByKey("msg");

                // Falls back to the message key when msg is null or empty, so text under either
                // key reaches the page.
                if (string.IsNullOrEmpty(msg))
                {
                    msg = jsNoteResponse.Response.GetStringByKey("message");
                }

                JsonObject data = null;
                if (jsNoteResponse.Response != null &&
                    jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
                {
                    data = dataNode as JsonObject;
                }

                // The null-conditional on Services treats a missing provider and an unregistered
                // service as one case. That case is logged as an error instead of being passed
                // over silently.
                INoteWebViewService noteService = IocHelper.Services?.GetService<INoteWebViewService>();
                if (noteService == null)
                {
                    LogHelper.Error(nameof(XiaomiNoteUiService), "OnSearchKeyStringInNotes(), INoteWebViewService is null");
                    return;
                }
                noteService.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
            }
            catch (JsonException ex)
            {
                LogHelper.Error(nameof(XiaomiNoteUiService), "OnSearchKeyStringInNotes() parse response failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Information about a single note. The log copy is masked, because its content keys would
        /// otherwise be written out in full; the reply keeps them.
        /// </summary>
        public void OnSingleNoteInfoRes(string response)
        {
            string safeResponse = MaskSafeJsonData(response);
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, safeResponse:{safeResponse}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }

        /// <summary>
        /// Shared by pushes that have no request id. It parses the text as a bare object with
        /// top-level code, message or msg, and data, not wrapped in JsNoteResponse. The result is
        /// posted under the registered msgId. Any exception from parsing through posting is caught
        /// and logged, so a bad push does not reach the caller.
        /// </summary>
        private void PostNotePushMessage(string response, string eventType, long msgId)
        {
            // Ids start at -1, and a registered id is expected to be positive. For -1 or 0 the
            // push is discarded with a warning before any parsing happens.
            if (msgId <= 0)
            {
                LogHelper.Warn(nameof(XiaomiNoteUiService), $"Skip {eventType} push because register id is not ready");
                return;
            }

            try
            {
                // Parse returns null only for the JSON literal null. Empty or malformed text makes
                // Parse throw, and AsObject throws when the root is an array or a scalar; all of
                // these land in the catch below.
                JsonObject root = JsonNode.Parse(response)?.AsObject();
                if (root == null)
                {
                    LogHelper.Warn(nameof(XiaomiNoteUiService), $"Skip {eventType} push because response is empty");
                    return;
                }

                int code = root.GetValueByKey<int>("code");
                // Here message is preferred and msg is the fallback, which is the reverse of
                // OnSearchKeyStringInNotes. When both keys are present, message wins.
                string msg = root.GetStringByKey("message");
                if (string.IsNullOrEmpty(msg))
                {
                    msg = root.GetStringByKey("msg");
                }

                JsonObject data = null;
                // Same rule for data as in the request handlers: only a JSON object is forwarded,
                // and anything else is sent as null.
                if (root.TryGetPropertyValue("data", out JsonNode? dataNode))
                {
                    data = dataNode as JsonObject;
                }

                IServiceProvider services = IocHelper.Services;
                if (services == null)
                {
                    return;
                }

                INoteWebViewService noteService = services.GetService<INoteWebViewService>();
                // msgId takes the place of any id inside the payload, so every push of one kind
                // goes out under the same registered id.
                noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msgId, data, code, msg));
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(XiaomiNoteUiService), $"Post {eventType} push failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Same parsing as PostNotePushMessage but with no registration check. To-do pushes are
        /// sent even when no id was ever set.
        /// </summary>
        private void PostNoteTodoPushMessage(string response, string eventType)
        {
            try
            {
                JsonObject root = JsonNode.Parse(response)?.AsObject();
                if (root == null)
                {
                    LogHelper.Warn(nameof(XiaomiNoteUiService), $"Skip {eventType} push because response is empty");
                    return;
                }

                int code = root.GetValueByKey<int>("code");
                string msg = root.GetStringByKey("message");
                if (string.IsNullOrEmpty(msg))
                {
                    msg = root.GetStringByKey("msg");
                }

                // The indexer returns null for a missing data key, and the as cast turns
                // non-objects into null. The result therefore matches the TryGetPropertyValue form
                // used elsewhere.
                JsonObject data = root["data"] as JsonObject;
                IServiceProvider services = IocHelper.Services;
                if (services == null)
                {
                    return;
                }

                INoteWebViewService noteService = services.GetService<INoteWebViewService>();
                // -1 is written as the id of every to-do push.
                noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(-1, data, code, msg));
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(XiaomiNoteUiService), $"Post {eventType} push failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Masked before logging, since entries can carry content, snippet or plainText keys. The
        /// original text goes into the push.
        /// </summary>
        public void OnUpdateEntries(string response)
        {
            string safeResponse = MaskSafeJsonData(response);
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, safeResponse:{safeResponse}");

            PostNotePushMessage(response, "OnUpdateEntries", update_entries_msg_id_);
        }

        /// <summary>
        /// Folder updates are logged unmasked and forwarded under update_folders_msg_id_, and only
        /// once that id is positive.
        /// </summary>
        public void OnUpdateFolders(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            PostNotePushMessage(response, "OnUpdateFolders", update_folders_msg_id_);
        }
        /// <summary>
        /// Upload result, logged unmasked and answered through the standard reply path.
        /// </summary>
        public void OnUploadAttachmentFile(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }
        /// <summary>
        /// Download result, handled exactly like the upload result: raw log, then a reply carrying
        /// Id, code, msg and data.
        /// </summary>
        public void OnDownloadAttachmentFile(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }

        /// <summary>
        /// Batch delete result. The raw text is logged, and data reaches the page only when it is
        /// an object.
        /// </summary>
        public void OnBatchDeleteNotes(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }

        /// <summary>
        /// Batch restore result, answered through the same unmasked-log reply path as the batch
        /// delete.
        /// </summary>
        public void OnBatchRestoreNotes(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }

        /// <summary>
        /// Batch modify result for notes. The log is not masked here, even though the standard
        /// reply still forwards data as an object.
        /// </summary>
        public void OnBatchModifyNotes(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }

        /// <summary>
        /// Batch delete result for folders, logged raw and answered with the request Id.
        /// </summary>
        public void OnBatchDeleteFolders(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }

        /// <summary>
        /// Batch modify result for folders. Parsing exceptions are not caught here and propagate to
        /// the caller.
        /// </summary>
        public void OnBatchModifyFolders(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }

        /// <summary>
        /// Answer to a progress-status request. It is sent as a normal reply with the request Id,
        /// not through the push path or a stored id.
        /// </summary>
        public void OnGetCloudSyncProgressStatus(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }

        public void OnCloudSyncProgressChangedRes(string response)
        {

            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");
        }
        /// <summary>
        /// Masked log, then a push with the fixed id -1 through PostNoteTodoPushMessage, which
        /// needs no prior registration.
        /// </summary>
        public void OnTodoRecordsUpdated(string response)
        {
            string safeResponse = MaskSafeJsonData(response);
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, safeResponse:{safeResponse}");

            PostNoteTodoPushMessage(response, "OnTodoRecordsUpdated");
        }
        /// <summary>
        /// Reply for a single to-do record, masked in the log and posted with the request Id.
        /// </summary>
        public void OnTodoRecordRes(string response)
        {
            string safeResponse = MaskSafeJsonData(response);
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, safeResponse:{safeResponse}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }
        /// <summary>
        /// Reply for all to-do records. The log copy is masked throughout, and the full records go
        /// to the page.
        /// </summary>
        public void OnAllTodoRecordsRes(string response)
        {
            string safeResponse = MaskSafeJsonData(response);
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, safeResponse:{safeResponse}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }

        /// <summary>
        /// Reply to a protection-state query, logged unmasked and answered with the request Id.
        /// </summary>
        public void OnGetE2eeProtectStateRes(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }

        /// <summary>
        /// The event name passed has no Res suffix, so any warning or error from
        /// PostNotePushMessage is logged under OnE2eeProtectStateChanged.
        /// </summary>
        public void OnE2eeProtectStateChangedRes(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            PostNotePushMessage(response, "OnE2eeProtectStateChanged", mi_e2ee_protect_state_changed_msg_id_);
        }
        /// <summary>
        /// Forwards the response text unchanged as the web message. It is neither parsed nor
        /// wrapped by GenerateJsResponseJsonText, so the page receives exactly the shape the caller
        /// sent, including any id inside it.
        /// </summary>
        public void OnVerificationRequired(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(response);
        }
        /// <summary>
        /// Captcha verification result, logged unmasked and answered through the standard reply
        /// path with the request Id.
        /// </summary>
        public void OnVerifyCaptchaRes(string response)
        {
            LogHelper.Info(nameof(XiaomiNoteUiService), $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, response:{response}");

            JsNoteResponse jsNoteResponse = JsonSerializer.Deserialize<JsNoteResponse>(response);
            long id = jsNoteResponse.Id;
            int code = jsNoteResponse.Response.GetValueByKey<int>("code");
            string msg = jsNoteResponse.Response.GetStringByKey("msg");

            JsonObject data = null;
            if (jsNoteResponse.Response != null &&
                jsNoteResponse.Response.TryGetPropertyValue("data", out JsonNode? dataNode))
            {
                data = dataNode as JsonObject;
            }

            IServiceProvider services = IocHelper.Services;
            if (services == null)
            {
                return;
            }

            INoteWebViewService noteService = services.GetService<INoteWebViewService>();
            noteService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data, code, msg));
        }

        /// <summary>
        /// Push ids all start at -1, meaning not registered. PostNotePushMessage treats any value
        /// at or below 0 the same way and skips the push.
        /// </summary>
        private long mi_e2eesdk_status_msg_id_ = -1;
        private long mi_e2ee_protect_state_changed_msg_id_ = -1;
        private long update_entries_msg_id_ = -1;
        private long update_folders_msg_id_ = -1;
        private long cloud_sync_progress_changed_msg_id_ = -1;
        private long init_complete_notify_msg_id_ = -1;
    }
}
