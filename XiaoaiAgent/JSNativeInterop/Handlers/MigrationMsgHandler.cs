/*
 * Turns four migration request messages into request objects for IMigrationService, copying
 * job_id, item types and target_root from the message Params. Prepare, Start and Query pass msg.Id
 * to the service with the request, while Cancel passes only the request. Prepare, Start and Cancel
 * do nothing when Params is missing, but Query still runs with an empty item list.
 */
using AISearchCLR;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Nodes;
using XiaoaiAgent.Helper;
using XiaoaiAgent.JSNativeInterop.Defines;
using XiaoaiAgent.Services.Business.Interface;
using RennoRen;

namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    internal class MigrationMsgHandler
    {
        public MigrationMsgHandler(WebMsgRouter router)
        {
            router.AddMethod("migration_prepare", OnPrepare);
            router.AddMethod("migration_start", OnStart);
            router.AddMethod("migration_cancel", OnCancel);
            router.AddMethod("migration_query", OnQuery);
        }

        private void OnPrepare(JsMessage msg)
        {
            this.LogInfo($"-->{MethodBase.GetCurrentMethod()?.Name}, id:{msg.Id}");

            var param = msg.Request?.Params;
            if (param == null)
                return;

            var req = new CsMigrationPrepareReq();

            req.job_id = JsonHelper.GetStringByKey(param, "job_id");


            req.items = new List<CsMigrationItemType>();
            // items is optional: a missing or non-array value leaves an empty list. Null entries
            // are skipped, and each other entry is read as an int and cast to CsMigrationItemType,
            // so [1, null, 3] yields two items. An entry that is not a JSON number makes
            // GetValue<int> throw, and the service is then never called.
            var srcArr = param["items"] as JsonArray;
            if (srcArr != null)
            {
                foreach (var node in srcArr)
                {
                    if (node != null)
                    {
                        req.items.Add((CsMigrationItemType)node.GetValue<int>());
                    }
                }
            }

            req.target_root = JsonHelper.GetStringByKey(param, "target_root");

            // If no IMigrationService is registered, the request is dropped, and nothing else
            // happens.
            RennoRen.Helper.IocHelper.GetService<IMigrationService>()?.Prepare(req, msg.Id);
        }

        private void OnStart(JsMessage msg)
        {
            this.LogInfo($"-->{MethodBase.GetCurrentMethod()?.Name}, id:{msg.Id}");

            var param = msg.Request?.Params;
            if (param == null)
                return;

            var req = new CsMigrationStartReq();
            req.job_id = JsonHelper.GetStringByKey(param, "job_id");

            RennoRen.Helper.IocHelper.GetService<IMigrationService>()?.Start(req, msg.Id);
        }

        private void OnCancel(JsMessage msg)
        {
            this.LogInfo($"-->{MethodBase.GetCurrentMethod()?.Name}, id:{msg.Id}");

            var param = msg.Request?.Params;
            if (param == null)
                return;

            var req = new CsMigrationCancelReq();
            req.job_id = JsonHelper.GetStringByKey(param, "job_id");

            // Cancel passes no request id, unlike the other three service calls.
            RennoRen.Helper.IocHelper.GetService<IMigrationService>()?.Cancel(req);
        }

        private void OnQuery(JsMessage msg)
        {
            this.LogInfo($"-->{MethodBase.GetCurrentMethod()?.Name}, id:{msg.Id}");

            // Unlike the other handlers, Query does not return on missing Params; it sends an
            // empty item list instead.
            var param = msg.Request?.Params;

            var req = new CsMigrationQueryReq();
            req.items = new List<CsMigrationItemType>();

            if (param != null)
            {
                var srcArr = param["items"] as JsonArray;
                if (srcArr != null)
                {
                    foreach (var node in srcArr)
                    {
                        if (node != null)
                        {
                            req.items.Add((CsMigrationItemType)node.GetValue<int>());
                        }
                    }
                }
            }

            RennoRen.Helper.IocHelper.GetService<IMigrationService>()?.Query(req, msg.Id);
        }

    }
}
