/*
 * Routes JSON messages from the web page to named handler delegates. Init constructs each handler
 * with this router, and each constructor registers its method names through AddMethod. The handler
 * objects are discarded, and an instance-method delegate held in the dictionary keeps its handler
 * reachable. OnMessageReceived deserializes the query case-insensitively, looks up the request's
 * method and posts the call to the current synchronization context, while cancel messages take a
 * separate path. Init has to run before messages arrive; until then every lookup fails.
 */
using System.Reflection;
using System.Text.Json;
using XiaoaiAgent.JSNativeInterop.Defines;
using XiaoaiAgent.JSNativeInterop.Handlers;
using RennoRen;


namespace XiaoaiAgent.JSNativeInterop
{
    internal class WebMsgRouter
    {
        private readonly Dictionary<String, WebMethodDelegate> methodDict_ = new();

        public delegate void WebMethodDelegate(JsMessage msg);

        public void AddMethod(String name, WebMethodDelegate method)
        {
            // Indexer assignment means a duplicate name silently replaces the earlier delegate
            // instead of throwing.
            methodDict_[name] = method;
        }

        public void Init()
        {
            _ = new WindowMsgHandler(router: this);
            _ = new NetworkStatusMsgHandler(router: this);
            _ = new PrivacyMsgHandler(router: this);
            _ = new SettingsMsgHandler(router: this);
            _ = new PCSettingsMsgHandler(router: this);
            _ = new AppControlMsgHandler(router: this);
            _ = new AccountMsgHandler(router: this);
            _ = new ServiceStateMsgHandler(router: this);
            _ = new AIVSMsgHandler(router: this);
            _ = new SearchMsgHandler(router: this);
            _ = new CommonMsgHandler(router: this);
            _ = new FileMsgHandler(router: this);
            _ = new ScreenCaptureMsgHandler(router: this);
            _ = new MigrationMsgHandler(router: this);
        }

        public void OnMessageReceived(String query)
        {
            JsonSerializerOptions options = new()
            {
                PropertyNameCaseInsensitive = true
            };

            JsQuery json_query = new();
            try
            {
                // Only JsonException is caught, so malformed input is logged and dropped; the full
                // query text goes into the log.
                json_query = JsonSerializer.Deserialize<JsQuery>(query, options);
            }
            catch (JsonException e)
            {
                var logHeader = this.GetType().Name;
                var logMsg = $"-->{MethodBase.GetCurrentMethod()?.Name}," +
                    $"JsonSerializer.Deserialize failed, query: {query}, exception:{e.Message}";
                LogHelper.Error(logHeader, logMsg);
                return;
            }

            // Modes other than request and cancel, and requests with no Request body, fall through
            // and are ignored without logging.
            if (json_query.Mode == QueryMode.Request && json_query.Data.Request != null)
            {
                if (methodDict_.ContainsKey(json_query.Data.Request.Method))
                {
                    // The handler runs later on the receiving thread's context; if that thread has
                    // no synchronization context, the handler is not invoked and nothing is
                    // logged.
                    SynchronizationContext.Current?.Post(_ =>
                    {
                        // The method name is looked up again when the posted callback runs.
                        methodDict_[json_query.Data.Request.Method].Invoke(json_query.Data);
                    }, null);
                }
                else
                {
                    var logHeader = this.GetType().Name;
                    LogHelper.Error(logHeader, "-->" + MethodBase.GetCurrentMethod()?.Name + ", cant find method");
                }
            }
            else if (QueryMode.Cancel == json_query.Mode)
            {
                HandleJsCancelMessage(json_query.Data);
            }
        }

        private void HandleJsCancelMessage(JsMessage data)
        {

        }
    }
}
