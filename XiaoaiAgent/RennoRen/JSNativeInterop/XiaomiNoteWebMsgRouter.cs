using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.JSNativeInterop.Handlers;

namespace RennoRen.JSNativeInterop
{
    internal class XiaomiNoteWebMsgRouter
    {
        /// <summary>
        /// This table and its handler instances belong to this router; its CommonMsgHandler is a
        /// separate object from the one SearchWebMsgRouter creates.
        /// </summary>
        protected Dictionary<WebMsgHandler, ArrayList> handlers_ = new Dictionary<WebMsgHandler, ArrayList>();
        public virtual void Init()
        {

            // None of these names is defined in JsMethodDefine, so this list is their only
            // registration, and a name left out here gets no handler. The three request_report_*
            // entries lack the note_ prefix yet still route to XiaomiNoteMsgHandler, because
            // matching uses the whole string.
            handlers_.Add(new XiaomiNoteMsgHandler(), new ArrayList()
            {
                "note_request_create_note_folder",
                "note_request_create_note",
                "note_request_modify_note_folder",
                "note_request_modify_note",
                "note_request_delete_note_item",
                "note_request_search_note",
                "note_request_create_note_search_index",
                "note_request_query_note_search_index_status",
                "note_request_recover_note_folder",
                "note_request_recover_note",
                "note_request_syn_note_datas_by_page",
                "note_request_get_all_note_datas_by_page",
                "note_request_get_all_deleted_note_data",
                "note_request_get_note_by_id",
                "note_request_get_history_versions_of_single_note",
                "note_request_get_content_of_history_version_of_single_note",
                "note_request_restore_to_history_version_of_single_note",
                "note_request_get_all_notes_info_in_one_folder",
                "note_request_upload_attachment_file_and_complete_notify",
                "note_request_download_attachment_file",
                "note_request_batch_delete_notes",
                "note_request_batch_delete_note_folders",
                "note_request_batch_modify_notes",
                "note_request_batch_modify_note_folders",
                "note_request_batch_restore_notes",
                "note_request_get_cloud_sync_progress_status",
                "note_register_init_complete_notify",
                "note_request_get_init_complete_status",
                "note_request_set_password_of_private_notes",
                "note_request_get_password_of_private_notes",
                "note_request_get_sort_rule_of_notes",
                "note_request_set_sort_rule_of_notes",
                "note_register_sort_rule_of_notes_changed",
                "note_request_get_export_folder_path_of_notes",
                "note_request_set_export_folder_path_of_notes",
                "note_request_get_cloud_sync_enable_flag",
                "note_request_set_cloud_sync_enable_flag",
                "note_request_get_local_attachment_store_path",
                "request_report_client_visibility",
                "request_report_current_business",
                "request_report_business_state",
                "note_request_create_todo_record",
                "note_request_modify_todo_record",
                "note_request_get_todo_record",
                "note_request_delete_todo_record",
                "note_request_sync_full_todo_records",
                "note_request_recording_to_text",
                "note_request_recording_summary",
                "note_request_insert_text_to_note",
                "note_request_modify_note_by_ai",
                "note_request_export_note",
                        "note_request_send_mi_e2ee_sdk_captcha",
                        "note_request_input_mi_e2ee_sdk_captcha",
                        "note_request_get_e2ee_protect_state",
                        "note_register_e2ee_protect_state_changed",
                        "note_register_update_entries",
                        "note_register_update_folders"
                    });

            // track_event, the value of kRequestTrackEvent, is the only name this router sends to
            // CommonMsgHandler. Other common names such as feedback therefore fail here, even
            // though SearchWebMsgRouter accepts them.
            handlers_.Add(new CommonMsgHandler(), new ArrayList()
            {
                "track_event"
            });
        }
        /// <summary>
        /// Because the note handler's list is long, a lookup may compare against many strings
        /// before it matches. Matching is case-sensitive and returns the first handler whose list
        /// holds the name, or null.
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

            JsQuery jsQuery = new JsQuery();
            try
            {
                jsQuery = JsonSerializer.Deserialize<JsQuery>(query, options);
            }
            catch (JsonException ex)
            {
                string logTag = GetType().Name;
                // Logs only the query's length, not its text, unlike SearchWebMsgRouter; the ?.
                // operator prints an empty length when query is null.
                LogHelper.Error(logTag, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}," +
                    $"JsonSerializer.Deserialize failed, query length: {query?.Length}, exception:{ex.Message}");
            }

            // As in the search router, modes other than Request and Cancel fall through with no
            // log entry.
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
            // Both a missing Request and a Method absent from every list lead to the single error
            // log below, which does not name the method.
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
