/*
 * Routes JSON messages from the search web page to native handlers. Init fills handlers_ with four
 * handler instances, each paired with the method names it serves. OnMessageReceived then parses a
 * query and, for Request mode, passes the whole message to the handler whose list holds the
 * request's Method. Init must run first: with an empty table, every request is logged as failed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.JSNativeInterop.Handlers;

namespace RennoRen.JSNativeInterop
{
    internal class SearchWebMsgRouter
    {
        /// <summary>
        /// Maps each handler instance to the method names it accepts. Lookups scan the value lists,
        /// so a name is found by list contents, not by key.
        /// </summary>
        protected Dictionary<WebMsgHandler, ArrayList> handlers_ = new Dictionary<WebMsgHandler, ArrayList>();
        public virtual void Init()
        {
            // These literals equal JsMethodDefine values but do not reference them, so renaming a
            // constant there leaves routing here unchanged.
            handlers_.Add(new SearchMsgHandler(), new ArrayList()
            {
                "search",
                "clear_history",
                "remove_record",
                "get_search_history",
                "search_by_file_type",
                "register_indexing_files_count",
                "get_filecontent_matchpoints"
            });

            handlers_.Add(new FileOperationMsgHandler(), new ArrayList()
            {
                "open_file",
                "open_file_with",
                "run_exe_as_administrator",
                "open_file_folder",
                "copy_to_clipboard",
                "open_file_property",
                "save_as",
                "get_audio_video_duration",
                "copy_file_path_to_clipboard",
                "check_file_exist",
                "start_local_drag",
                "open_doc_highlight_text",
                "open_doc_jump_image",
                "open_zip_highlight",
                "open_zip_file"
            });


            handlers_.Add(new ServiceStateMsgHandler(false), new ArrayList()
            {
                "register_aiservice_state_change",
                "repair_aiservice",
                "register_session_notify"
            });

            handlers_.Add(new CommonMsgHandler(), new ArrayList()
            {
                "feedback",
                "window_jump",
                "open_pcmanager_setting",
                "track_event",
                "request_get_device_info",
                "register_get_offline_large_model_status",
                "register_aisearch_switch_status",
                "request_aisearch_model_status",
                "register_aisearch_note_switch_status"
            });
        }
        /// <summary>
        /// Scans every pair and returns the first handler whose list contains method, or null if
        /// none does. ArrayList.Contains uses string equality, which is case-sensitive, so Search
        /// does not match search. No name occurs in two lists here, so enumeration order does not
        /// change the result.
        /// </summary>
        private WebMsgHandler? GetHandler(string method)
        {
            foreach (var h in handlers_)
            {
                if (h.Value.Contains(method))
                {
                    return h.Key;
                }
            }
            return null;
        }

        public void OnMessageReceived(string query)
        {

            JsonSerializerOptions options = new()
            {
                PropertyNameCaseInsensitive = true
            };

            // Starts from a default JsQuery, so the Mode check below has a value to read after a
            // JsonException is caught. Only JsonException is caught; other exceptions leave this
            // method.
            JsQuery jsQuery = new JsQuery();
            try
            {
                jsQuery = JsonSerializer.Deserialize<JsQuery>(query, options);
            }
            catch (JsonException ex)
            {
                string logTag = GetType().Name;
                LogHelper.Error(logTag, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}," +
                    $"JsonSerializer.Deserialize failed, query: {query}, exception:{ex.Message}");
            }

            // Only Request and Cancel lead anywhere; any other mode ends here without a log entry.
            if (jsQuery.Mode is QueryMode.Request)
            {
                HandleJsRequestMessage(jsQuery.Data);
            }
            else if (QueryMode.Cancel == jsQuery.Mode)
            {
                HandleJsCancelMessage(jsQuery.Data);
            }
        }

        private void HandleJsRequestMessage(JsMessage msg)
        {
            // The lookup runs only when Request exists. A missing Request and an unknown Method
            // both reach the same error log, which does not record the method name.
            WebMsgHandler? handler = msg.Request != null ? GetHandler(msg.Request.Method) : null;
            if (msg.Request != null && handler != null)
            {
                handler.OnMessageReceived(msg);
            }
            else
            {
                string logTag = GetType().Name;
                LogHelper.Error(logTag, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}," +
                    $"HandleJsRequestMessage failed");
            }
        }

        private void HandleJsCancelMessage(JsMessage data)
        {
        }
    }
}
