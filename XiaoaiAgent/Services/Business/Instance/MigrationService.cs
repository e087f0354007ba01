/*
 * Relays migration requests from the web page to MigrationCLRWrapper and turns its callbacks into
 * JSON replies posted through IWebViewService. Prepare, Start and Query each store the caller's
 * request id. The matching callback reads that id to tag its reply and stays silent while the id
 * is negative. Replies are posted on the UI dispatcher captured at construction. Query ids clear
 * after one reply; start and prepare ids clear on the final result, while progress reuses the
 * start id for every update.
 */
using AISearchCLR;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Threading;
using RennoRen.Helper;
using XiaoaiAgent.Services.Business.Interface;
using XiaoaiAgent.Services.UI.Interface;

namespace XiaoaiAgent.Services.Business.Instance
{
    internal class MigrationService : IMigrationService, IMigrationUICLRWrapper
    {
        /// <summary>
        /// Taken from Application.Current in the constructor, so the service must be created after
        /// the WPF application exists.
        /// </summary>
        private readonly Dispatcher ui_dispatcher_;
        /// <summary>
        /// A value of -1 means no pending request of that kind.
        /// </summary>
        private long prepare_request_id_ = -1;
        private long start_request_id_ = -1;
        private long query_request_id_ = -1;

        public MigrationService()
        {
            ui_dispatcher_ = Application.Current.Dispatcher;
            // Registers this instance as the receiver of the wrapper's migration callbacks.
            MigrationCLRWrapper.GetInstance().SetCSUI(this);
        }

        public void Prepare(CsMigrationPrepareReq req, long requestId)
        {
            // Stored before the native call so a result reported during PrepareMigration is still
            // tagged; a new Prepare overwrites any earlier pending id.
            prepare_request_id_ = requestId;
            MigrationCLRWrapper.GetInstance().PrepareMigration(req);
        }

        public void Start(CsMigrationStartReq req, long requestId)
        {
            start_request_id_ = requestId;
            MigrationCLRWrapper.GetInstance().StartMigration(req);
        }

        public void Cancel(CsMigrationCancelReq req)
        {
            // No id is stored for cancel; its outcome comes through OnMigrationResult, tagged with
            // the pending start id, or the prepare id if none.
            MigrationCLRWrapper.GetInstance().CancelMigration(req);
        }

        public void Query(CsMigrationQueryReq req, long requestId)
        {
            query_request_id_ = requestId;
            MigrationCLRWrapper.GetInstance().QueryMigration(req);
        }

        public void OnMigrationPrepareResult(CsMigrationPrepareRes res)
        {
            // The prepare id is not cleared here, so later prepare results reuse it until
            // OnMigrationResult clears it.
            if (prepare_request_id_ < 0 || res == null) return;

            var items_array = new JsonArray();
            if (res.items != null)
            {
                foreach (var item in res.items)
                {
                    items_array.Add(new JsonObject
                    {
                        ["type"] = (int)item.type,
                        ["source_path"] = item.source_path,
                        ["target_path"] = item.target_path,
                        ["size_bytes"] = item.size_bytes,
                        ["selected"] = item.selected
                    });
                }
            }

            var result = new JsonObject
            {
                ["job_id"] = res.job_id,
                ["status"] = res.status,
                ["items"] = items_array,
                ["target_free_bytes"] = res.target_free_bytes,
                ["can_retry"] = res.can_retry,
                ["error_code"] = res.error_code,
                ["error_message"] = res.error_message
            };

            // Copied into a local so the queued lambda posts with the id as it was at callback
            // time, even if the field changes before the dispatcher runs.
            long request_id = prepare_request_id_;
            ui_dispatcher_.BeginInvoke(() =>
            {
                IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(request_id, result));
            });
        }

        public void OnMigrationQueryResult(CsMigrationQueryRes res)
        {
            if (query_request_id_ < 0 || res == null) return;

            var items_array = new JsonArray();
            if (res.items != null)
            {
                foreach (var item in res.items)
                {
                    items_array.Add(new JsonObject
                    {
                        ["type"] = (int)item.type,
                        ["source_path"] = item.source_path,
                        ["target_path"] = item.target_path,
                        ["size_bytes"] = item.size_bytes,
                        ["selected"] = item.selected
                    });
                }
            }

            var result = new JsonObject
            {
                ["status"] = res.status,
                ["items"] = items_array,
                ["error_code"] = res.error_code,
                ["error_message"] = res.error_message
            };

            long request_id = query_request_id_;
            // Cleared so each Query gets one reply; a further query result with no new Query call
            // is dropped by the check above.
            query_request_id_ = -1;
            string json = JsonHelper.GenerateJsResponseJsonText(request_id, result);
            ui_dispatcher_.BeginInvoke(() =>
            {
                IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(json);
            });
        }

        public void OnMigrationProgress(CsMigrationProgressRes res)
        {
            // Read once so the check and the reply use the same id; progress leaves it set, so
            // every update for one start shares the id.
            long req_id = start_request_id_;
            if (req_id < 0 || res == null) return;

            var result = new JsonObject
            {
                ["job_id"] = res.job_id,
                ["item_type"] = (int)res.item_type,
                ["stage"] = (int)res.stage,
                ["copied_bytes"] = res.copied_bytes,
                ["total_bytes"] = res.total_bytes,
                ["current_file"] = res.current_file,
                ["progress"] = res.progress,
                ["current_item_index"] = res.current_item_index,
                ["total_items"] = res.total_items
            };

            ui_dispatcher_.BeginInvoke(() =>
            {
                IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(req_id, result));
            });
        }

        public void OnMigrationResult(CsMigrationResultRes res)
        {
            // Start takes priority over prepare. For example, start 7 and prepare 3 gives 7; start
            // -1 and prepare 3 gives 3; both -1 drops the result.
            long req_id = start_request_id_ >= 0 ? start_request_id_ : prepare_request_id_;
            if (req_id < 0 || res == null) return;

            // Clear both — this is the terminal callback for start or cancel
            start_request_id_ = -1;
            prepare_request_id_ = -1;

            var result = new JsonObject
            {
                ["job_id"] = res.job_id,
                ["status"] = res.status,
                ["success"] = res.success,
                ["final_stage"] = (int)res.final_stage,
                ["error_code"] = res.error_code,
                ["error_message"] = res.error_message,
                ["cleanup_warning"] = res.cleanup_warning,
                ["rollback_success"] = res.rollback_success,
                ["rollback_message"] = res.rollback_message,
                ["can_retry"] = res.can_retry
            };

            ui_dispatcher_.BeginInvoke(() =>
            {
                IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(req_id, result));
            });
        }
    }
}
