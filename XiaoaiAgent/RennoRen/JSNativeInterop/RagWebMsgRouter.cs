/*
 * Routes JSON messages from the web page to native message handlers. A message is parsed into a
 * query, and its mode picks the request path or the cancel path. A request's method string is
 * looked up in a table that maps each handler object to the method names it accepts, and the
 * matching handler gets the whole message. Init fills that table, so it must run before any
 * message arrives; otherwise every request is logged as failed.
 */
using System.Collections;
using System.Reflection;
using System.Windows;
using RennoRen.Helper;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.JSNativeInterop.Handlers;
using RennoRen.Services.UI.Interface;

namespace RennoRen.JSNativeInterop
{
    internal class RagWebMsgRouter
    {
        /// <summary>
        /// Each key is a handler instance and each value lists the method names it serves; lookup
        /// scans the values, so the key is only used to dispatch.
        /// </summary>
        protected Dictionary<WebMsgHandler, ArrayList> handlers_ = new Dictionary<WebMsgHandler, ArrayList>();

        /// <summary>
        /// A method name placed in more than one list is served by whichever entry GetHandler
        /// reaches first.
        /// </summary>
        public virtual void Init()
        {
            handlers_.Add(new RagMsgHandler(), new ArrayList {"rag_create_knowledgebase", "rag_delete_knowledgebase",
                "rag_rename_knowledgebase", "rag_get_knowledgebase_list", "rag_select_file", "rag_add_file_to_knowledgebase",
                "rag_add_url_to_knowledgebase", "rag_pause_file_paser", "rag_start_file_paser", "rag_file_duplicate_name_knowledgebase",
                "rag_delete_file_from_knowledgebase", "rag_copy_file_to_other_knowledgebase", "rag_move_file_to_other_knowledgebase",
                "rag_rename_file_from_knowledgebase", "rag_get_file_list", "rag_submit_ai_question", "rag_copy_respond",
                "rag_delete_session", "rag_get_session_context", "rag_create_new_session", "rag_stop_session", "rag_delete_all_session",
                "rag_open_file", "rag_get_kbdata_count", "rag_retry_startservice", "rag_ques_input_notify"});

            handlers_.Add(new CommonMsgHandler(), new ArrayList { "track_event" });

            handlers_.Add(new ServiceStateMsgHandler(true), new ArrayList { "register_aiservice_state_change", "repair_aiservice" });
        }

        /// <summary>
        /// Does a linear scan and returns the first handler whose list contains the exact method
        /// string, or null. ArrayList.Contains compares with Equals, so matching is case-sensitive.
        /// </summary>
        private WebMsgHandler GetHandler(string method)
        {
            foreach (KeyValuePair<WebMsgHandler, ArrayList> pair in handlers_)
            {
                if (pair.Value.Contains(method))
                {
                    return pair.Key;
                }
            }

            return null;
        }

        public void OnMessageReceived(string query)
        {
            // Case-insensitive names let lowercase JSON keys such as "mode" and "data" bind to the
            // query's properties.
            var options = new System.Text.Json.JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            JsQuery resolved_query = default(JsQuery);
            try
            {
                resolved_query = System.Text.Json.JsonSerializer.Deserialize<JsQuery>(query, options);
            }
            catch (System.Text.Json.JsonException ex)
            {
                var logTag = GetType().Name;

                LogHelper.Error(logTag, $"-->{MethodBase.GetCurrentMethod()?.Name}," +
                   $"JsonSerializer.Deserialize failed, query: {query}, exception:{ex.Message}");
            }

            // Any mode other than Request or Cancel is dropped without a log entry.
            if (QueryMode.Request == resolved_query.Mode)
            {
                HandleJsRequestMessage(resolved_query.Data);
            }
            else if (QueryMode.Cancel == resolved_query.Mode)
            {
                HandleJsCancelMessage(resolved_query.Data);
            }
        }

        private void HandleJsRequestMessage(JsMessage msg)
        {
            // This one method is answered here and never reaches the handler table. It tells the
            // RAG UI service, if one is registered, that the web view has loaded.
            if (msg.Request?.Method == "xiaoai.rag.common")
            {
                var ragUIService = IocHelper.GetService<IRagUIService>();
                ragUIService?.OnSyncWebViewLoadStatus(true);
                return;
            }

            // A null Request gives a null method, which no list matches, so it falls through to
            // the error log together with unknown methods.
            var handler = GetHandler(msg.Request?.Method);
            if (msg.Request != null && handler != null)
            {
                handler.OnMessageReceived(msg);
            }
            else
            {
                var logTag = GetType().Name;
                LogHelper.Error(logTag, $"-->{MethodBase.GetCurrentMethod()?.Name},HandleJsRequestMessage failed");
            }
        }

        private void HandleJsCancelMessage(JsMessage data)
        {

        }
    }
}
