/*
 * Routes JSON messages from the web page to handler objects by method name. Init must run first:
 * it fills handlers_, which maps each handler instance to the method names it accepts; without it,
 * every request is logged as a failure. OnMessageReceived parses the text into a JsQuery and sends
 * request-mode data to HandleJsRequestMessage. That method finds the handler with GetHandler and
 * calls its OnMessageReceived. Cancel-mode data goes to HandleJsCancelMessage.
 */
using AISearchCLR;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.JSNativeInterop.Handlers;

namespace RennoRen.JSNativeInterop
{
    internal class SearchWebMsgRouter
    {
        /// <summary>
        /// Virtual, so a derived router can register more handlers. Each name must match exactly
        /// the string the handler compares. A name should appear in only one list, since GetHandler
        /// returns the first match in dictionary enumeration order.
        /// </summary>
        public virtual void Init()
        {
            handlers_.Add(new SearchMsgHandler(), new ArrayList
            {
                "search",
                "clear_history",
                "remove_record",
                "get_search_history",
                "search_by_file_type",
                "register_indexing_files_count",
                "get_filecontent_matchpoints"
            });

            handlers_.Add(new FileOperationMsgHandler(), new ArrayList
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
            handlers_.Add(new ServiceStateMsgHandler(false), new ArrayList
            {
                "register_aiservice_state_change",
                "repair_aiservice",
                "register_session_notify"
            });

            handlers_.Add(new CommonMsgHandler(), new ArrayList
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
        /// Linear scan over every handler using case-sensitive ArrayList.Contains. A null or
        /// unknown method returns null.
        /// </summary>
        private WebMsgHandler? GetHandler(string method)
        {
            foreach (var kvp in handlers_)
            {
                if (kvp.Value.Contains(method))
                {
                    return kvp.Key;
                }
            }

            return null;
        }

        public void OnMessageReceived(string query)
        {
            // Property names bind case-insensitively, so "mode" and "Mode" both fill Mode.
            var jsonSerializerOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            JsQuery jsQuery = new JsQuery();
            try
            {
                // If parsing throws JsonException, the freshly constructed JsQuery is kept and the
                // mode checks below run on its default values.
                jsQuery = JsonSerializer.Deserialize<JsQuery>(query, jsonSerializerOptions);
            }
            catch (JsonException e)
            {
                LogHelper.Error(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}," +
                    $"JsonSerializer.Deserialize failed, query: {query}, exception:{e.Message}");
            }

            // Modes other than Request and Cancel are ignored without a log.
            if (jsQuery.Mode == QueryMode.Request)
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
            var handler = GetHandler(msg.Request?.Method);
            // A missing Request and an unregistered method name end in the same error log, and no
            // reply is sent to the page.
            if (msg.Request != null && null != handler)
            {
                handler.OnMessageReceived(msg);
            }
            else
            {
                LogHelper.Error(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}," +
                                                $"HandleJsRequestMessage failed");
            }
        }

        private void HandleJsCancelMessage(JsMessage data)
        {
        }

        /// <summary>
        /// Keys are handler instances compared by reference; values are ArrayLists of method-name
        /// strings.
        /// </summary>
        protected Dictionary<WebMsgHandler, ArrayList> handlers_ = new Dictionary<WebMsgHandler, ArrayList>();
    }
}
