/*
 * Routes JSON requests from the note web page, by their method string, to private handlers that
 * read the params and call IXiaomiNoteService, IXiaomiNoteUiService or per-account local settings.
 * Handlers look up their services through IocHelper each time they run, not at construction.
 * Handlers that answer for themselves build the reply with JsonHelper.GenerateJsResponseJsonText
 * under msg.Id and post it through INoteWebViewService. Register methods only store msg.Id so
 * later notifications can reuse it; the sort-rule one keeps it in an instance field that the
 * sort-rule setter reads. Export turns a Markdown note, possibly inside a zip, into PDF through a
 * printed HTML page or into docx through HtmlToOpenXml, then deletes its temporary files.
 */
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Reflection;
using XiaoaiAgent.Helper;
using RennoRen.Helper;
using RennoRen.JSNativeInterop.Defines;
using Microsoft.Extensions.DependencyInjection;
using XiaoaiAgent.Services.UI.Interface;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using XiaoaiAgent.Services.Business.Interface;
using XiaomiNoteCLR;
using System.Threading.Tasks;
using Markdig;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using DocumentFormat.OpenXml.Packaging;
using System.Collections.Generic;
using System.Linq;
using HtmlToOpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Westwind.WebView.HtmlToPdf;

namespace RennoRen.JSNativeInterop.Handlers
{
    /// <summary>
    /// Handler for note-related web messages. Its only state of its own is the registered sort-rule
    /// notification ID, so a sort-rule change is announced only under an ID that was registered
    /// with this same instance. Construction also starts a background sweep of temp folders whose
    /// names begin with HtmlToPdfHost.kXiaomiNoteUdfPrefix.
    /// </summary>
    internal class XiaomiNoteMsgHandler :WebMsgHandler
    {
        // 设置注册表项的名称  
        private static string RegKeyNameOfCloudSyncEnable = "CloudSyncEnableOfNoteOfAccount";
        /// <summary>
        /// Value name for the integer sort rule. Like RegKeyNameOfCloudSyncEnable above, it lives
        /// under the per-account key built as s_registerPathOfXiaoaiAgent + "\\" + account ID.
        /// Readers fall back to 0 when no value is stored.
        /// </summary>
        private static string RegKeyNameOfSortRuleOfNotes = "SortRuleOfNotes";
        /// <summary>
        /// Value name for the export folder path under the same per-account key. The getter falls
        /// back to the Downloads folder in the user profile when nothing is stored.
        /// </summary>
        private static string RegKeyNameOfExportFolderPathOfNotes = "ExportFolderPathOfNotes";

        private readonly string defaultLocalSavePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "xiaoagent");

        private HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// Request ID saved by the note_register_sort_rule_of_notes_changed handler; -1 means no
        /// page has registered. OnSetSortRuleOfNotesReq sends its extra notification only when this
        /// value is greater than 0. Each new registration overwrites the previous ID, so only the
        /// latest registrant is notified.
        /// </summary>
        private long sort_rule_of_notes_changed_msg_id_ = -1;

        /// <summary>
        /// Starts the temp-folder sweep on the thread pool and discards the task, so construction
        /// never waits on disk I/O. Any failure stays inside the sweep's own catch blocks.
        /// </summary>
        public XiaomiNoteMsgHandler()
        {
            _ = Task.Run(CleanupOldUdfFoldersForExportPdfOfXiaomiNote);
        }
        /// <summary>
        /// Recursively deletes each directory directly under the user temp path whose name begins
        /// with HtmlToPdfHost.kXiaomiNoteUdfPrefix. A folder that cannot be removed, for example
        /// because files in it are still open, is logged and skipped, and the remaining folders are
        /// still tried. An exception from listing the temp path itself is swallowed and leaves
        /// every folder in place.
        /// </summary>
        private static void CleanupOldUdfFoldersForExportPdfOfXiaomiNote()
        {
            try
            {
                string tempDir = Path.GetTempPath();
                // Directory.GetDirectories treats * as any run of characters, so a prefix P
                // matches P, P1 and Pabc alike. Only the top level of the temp directory is
                // searched, not its subfolders.
                string searchPattern = HtmlToPdfHost.kXiaomiNoteUdfPrefix + "*"; 

                var orphanedDirs = Directory.GetDirectories(tempDir, searchPattern);
                foreach (var dir in orphanedDirs)
                {
                    try
                    {
                        // Passing true removes the folder's files and subfolders as well. Without
                        // it, Delete throws on any folder that is not empty.
                        Directory.Delete(dir, true);
                    }
                    catch 
                    {
                        LogHelper.Error(LogConsts.AppTag, "CleanupOldUdfFoldersForExportPdfOfXiaomiNote(),clean webview2 history udf dir= "+ dir+" fail", "CleanupOldUdfFoldersForExportPdfOfXiaomiNote", 199);
                    }
                }
            }
            catch 
            {
                // Ignore background cleanup exceptions
            }
        }

        /// <summary>
        /// Compares msg.Request?.Method with each known method string in turn and calls the
        /// matching handler. Each branch returns, so at most one handler runs per message. A null
        /// Request makes every comparison false, and an unknown method falls off the end with no
        /// reply, leaving that page request unanswered. A new method needs its own branch here; the
        /// order of branches does not matter because all the strings differ.
        /// </summary>
        public void OnMessageReceived(JsMessage msg)
        {
            // 请求->请求创建笔记文件夹，请求内容为
            // { "method": "note_request_create_note_folder", "request_id": 唯一的请求id，int64, "params" : {"subject":"<新建笔记文件夹名称>"} }
            if (msg.Request?.Method == "note_request_create_note_folder")
            {
                OnCreateNoteFolderReq(msg);
                return;
            }

            // 请求->请求创建笔记，请求内容为
            // { "method": "note_request_create_note", "request_id": 唯一的请求id，int64, "params" : {"note_folder_id":"笔记所属的文件夹的ID","note_type" : "笔记类型，目前只支持填写 text", "color_id":"笔记所属文件颜色id，有效值范围 0-4"} }
            if (msg.Request?.Method == "note_request_create_note")
            {
                OnCreateNoteReq(msg);
                return;
            }

            // 请求->请求修改笔记文件夹，请求内容为
            // { "method": "note_request_modify_note_folder", "request_id": 唯一的请求id，int64,
            //  "params" : {"note_folder_id":"笔记所属的文件夹的ID","tag": "文件夹版本后缀，不能为空","modified_subject":"修改后的笔记文件夹名称" ,"stickyTime":"置顶顺序数字"} }
            if (msg.Request?.Method == "note_request_modify_note_folder")
            {
                OnModifyNoteFolderReq(msg);
                return;
            }

            // 请求->请求修改笔记，请求内容为
            // { "method": "note_request_modify_note", "request_id": 唯一的请求id，int64,
            //  "params" : {"note_id":"笔记的ID","tag":"文件夹版本后缀，不能为空","is_update_note_modify_time_flag":"是否更新笔记的修改时间","content":"笔记的内容","extra_info":"笔记的额外信息","note_folder_id":"笔记所属的文件夹的ID", "stickyTime":"置顶顺序数字"} }
            if (msg.Request?.Method == "note_request_modify_note")
            {
                OnModifyNoteReq(msg);
                return;
            }

            // 请求->删除笔记或笔记文件夹，请求内容为
            // { "method": "note_request_delete_note_item", "request_id": 唯一的请求id，int64,
            //  "params" : {"note_or_folder_id":"笔记或笔记文件夹的ID","tag":"笔记或笔记文件夹版本后缀，不能为空","purge":"强制性删除"} }
            if (msg.Request?.Method == "note_request_delete_note_item")
            {
                OnDeleteNoteItemReq(msg);
                return;
            }

            // 请求->关键字搜索笔记(关键字搜索笔记触发-45) {"method":"note_request_search_note", "request_id":唯一的请求id，int64, "params":{"query_string":"搜索关键字", "begin_tag":"开始的版本？", "limit_num":"返回结果上限数"}}
            if (msg.Request?.Method == "note_request_search_note")
            {
                OnSearchNoteReq(msg);
                return;
            }

            // 请求->构造搜索关键字搜索笔记本地索引(关键字全量索引-48) {"method":"note_request_create_note_search_index", "request_id":唯一的请求id，int64}
            if (msg.Request?.Method == "note_request_create_note_search_index")
            {
                OnCreateNoteSearchIndexReq(msg);
                return;
            }

            // 请求-> 查询搜索关键字搜索笔记本地索引生效状态(查询关键字全量索引状态-49) {"method":"note_request_query_note_search_index_status", "request_id":唯一的请求id，int64}
            if (msg.Request?.Method == "note_request_query_note_search_index_status")
            {
                OnQueryNoteSearchIndexStatusReq(msg);
                return;
            }

            // 请求->恢复被删除的笔记文件夹，请求内容为
            // { "method": "note_request_recover_note_folder", "request_id": 唯一的请求id，int64,
            //  "params" : {"note_folder_id":"笔记所属的文件夹的ID","tag":"文件夹版本后缀，不能为空"} }
            if (msg.Request?.Method == "note_request_recover_note_folder")
            {
                OnRecoverNoteFolderReq(msg);
                return;
            }

            // 请求->恢复被删除的笔记，请求内容为
            // { "method": "note_request_recover_note", "request_id": 唯一的请求id，int64,
            //  "params" : {"note_id":"笔记的ID","tag":"笔记版本后缀，不能为空","content":"笔记的内容"} }
            if (msg.Request?.Method == "note_request_recover_note")
            {
                OnRecoverNoteReq(msg);
                return;
            }

            // 请求->按条数分页拉取笔记数据和或笔记文件夹，请求内容为
            // { "method": "note_request_syn_note_datas_by_page", "request_id": 唯一的请求id，int64,
            //  "params" : {"syncTag":"笔记增量同步标签，type=text&folderTag=","limit":"按页拉取笔记条数"} }
            if (msg.Request?.Method == "note_request_syn_note_datas_by_page")
            {
                OnSynNoteDatasByPageReq(msg);
                return;
            }

            // 请求->按条数分页拉取笔记数据和或笔记文件夹，请求内容为
            // { "method": "note_request_get_all_note_datas_by_page", "request_id": 唯一的请求id，int64,
            //  "params" : {"syncTag":"笔记同步标签，type=text&folderTag=&orderKey=1&orderType=DESC&dataWatermarkBase64Str=被编码的base64的水印&folderWatermarkBase64Str=被编码的base64的水印","limit":"按页拉取笔记条数"} }
            if (msg.Request?.Method == "note_request_get_all_note_datas_by_page")
            {
                OnGetAllNoteDatasByPageReq(msg);
                return;
            }

            // 请求->获取全量已删除的笔记数据，请求内容为
            // { "method": "note_request_get_all_deleted_note_data", "request_id": 唯一的请求id，int64,
            //  "params" : {"syncTag":"笔记同步标签","limit":"拉取数据条数"} }
            if (msg.Request?.Method == "note_request_get_all_deleted_note_data")
            {
                OnGetAllDeletedNoteDataReq(msg);
                return;
            }

            // 请求->根据笔记的ID,获取笔记的全部详细信息，请求内容为
            // { "method": "note_request_get_note_by_id", "request_id": 唯一的请求id，int64,
            //  "params" : {"note_id":"笔记ID"} }
            if (msg.Request?.Method == "note_request_get_note_by_id")
            {
                OnGetNoteByIdReq(msg);
                return;
            }

            // 请求->获取笔记的历史记录，请求内容为
            // { "method": "note_request_get_history_versions_of_single_note", "request_id": 唯一的请求id，int64,
            //  "params" : {"note_id":"笔记ID"} }
            if (msg.Request?.Method == "note_request_get_history_versions_of_single_note")
            {
                OnGetHistoryVersionsOfSingleNoteReq(msg);
                return;
            }

            // 请求->获取笔记某个历史版本的详细内容，请求内容为
            // { "method": "note_request_get_content_of_history_version_of_single_note", "request_id": 唯一的请求id，int64, 
            //  "params" : {"note_id":"笔记ID","version":"笔记历史版本号"} }
            if (msg.Request?.Method == "note_request_get_content_of_history_version_of_single_note")
            {
                OnGetContentOfHistoryVersionOfSingleNoteReq(msg);
                return;
            }

            // 请求->回滚到笔记的某个历史版本，请求内容为
            // { "method": "note_request_restore_to_history_version_of_single_note", "request_id": 唯一的请求id，int64,
            //  "params" : {"note_id":"笔记ID","version":"笔记历史版本号"} }
            if (msg.Request?.Method == "note_request_restore_to_history_version_of_single_note")
            {
                OnRestoreToHistoryVersionOfSingleNoteReq(msg);
                return;
            }

            // 请求->获取指定的一个笔记文件夹下的所有笔记信息，请求内容为
            // { "method": "note_request_get_all_notes_info_in_one_folder", "request_id": 唯一的请求id，int64,
            //  "params" : {"note_folder_id":"笔记文件夹ID"} }
            if (msg.Request?.Method == "note_request_get_all_notes_info_in_one_folder")
            {
                OnGetAllNotesInfoInOneFolderReq(msg);
                return;
            }

            // 请求->上传附件文件，并则传成功后通知小米云服务，请求内容为
            // { "method": "note_request_upload_attachment_file_and_complete_notify", "request_id": 唯一的请求id，int64,
            //  "params" : {"attachment_file_type":"附件文件类型","attachment_file_name":"附件文件名","attachment_file_path":"附件文件本地存储路径","file_size":"附件文件大小(字节为单位)","file_sha1":"附件文件的SHA1签名值","mime_type":"附件文件的Mime类型","file_md5":"附件文件的md5值"} }
            if (msg.Request?.Method == "note_request_upload_attachment_file_and_complete_notify")
            {
                OnUploadAttachmentFileAndCompleteNotifyReq(msg);
                return;
            }

            // 请求->通知小米云服务开始下载附件文件，请求内容为
            // { "method": "note_request_download_attachment_file", "request_id": 唯一的请求id，int64,
            //  "params" : {"attachment_file_type":"附件文件类型","attachment_file_id":"附件文件id","mime_type":"附件文件的Mime类型"} }
            if (msg.Request?.Method == "note_request_download_attachment_file")
            { 
                OnDownloadAttachmentFileReq(msg);
                return;
            }

            // 请求->批量删除笔记项目，请求内容为
            // { "method": "note_request_batch_delete_notes", "request_id": 唯一的请求id，int64,
            //  "params" : {"items":[note item array], "purge":"强制删除笔记"} }
            if (msg.Request?.Method == "note_request_batch_delete_notes")
            {
                OnBatchDeleteNotesReq(msg);
                return;
            }

            // 请求->批量删除笔记文件夹项目，请求内容为
            // { "method": "note_request_batch_delete_note_folders", "request_id": 唯一的请求id，int64,
            //  "params" : {"items":[note item array], "purge":"强制删除笔记"} }
            if (msg.Request?.Method == "note_request_batch_delete_note_folders")
            {
                OnBatchDeleteNoteFoldersReq(msg);
                return;
            }

            // 请求->通知小米云服务批量修改笔记项目，请求内容为
            // { "method": "note_request_batch_modify_notes", "request_id": 唯一的请求id，int64,
            //  "params" : {"action_type":"操作类型","action_value":"操作值","items":[note item array]} }
            if (msg.Request?.Method == "note_request_batch_modify_notes")
            {
                OnBatchModifyNotesReq(msg);
                return;
            }

            // 请求->通知小米云服务批量修改笔记文件夹项目，请求内容为
            // { "method": "note_request_batch_modify_note_folders", "request_id": 唯一的请求id，int64,
            //  "params" : {"action_type":"操作类型","action_value":"操作值","items":[note item array]} }
            if (msg.Request?.Method == "note_request_batch_modify_note_folders")
            {
                OnBatchModifyNoteFoldersReq(msg);
                return;
            }

            // 请求->通知小米云服务批量恢复被删除的笔记项目，请求内容为
            // { "method": "note_request_batch_restore_notes", "request_id": 唯一的请求id，int64,
            //  "params" : {"items":[note item array]} }
            if (msg.Request?.Method == "note_request_batch_restore_notes")
            {
                OnBatchRestoreNotesReq(msg);
                return;
            }

            // 请求->获取小米笔记云同步进度状态，请求内容为
            // { "method": "note_request_get_cloud_sync_progress_status", "request_id": 唯一的请求id，int64}
            if (msg.Request?.Method == "note_request_get_cloud_sync_progress_status")
            {
                OnGetCloudSyncProgressStatusReq(msg);
                return;
            }

            // 请求->注册注册小米笔记云服务模块初始化完成的通知消息(云服务模块初始化完成通知-29)，请求内容为
            // { "method": "note_register_init_complete_notify", "request_id": 唯一的请求id，int64}
            if (msg.Request?.Method == "note_register_init_complete_notify")
            {
                // None of the note_register_* methods (init complete, sort rule, E2EE state, entry
                // updates, folder updates) replies right away. Their handlers only remember msg.Id
                // for later notifications.
                OnInitCompleteNotifyReq(msg);
                return;
            }

            // 请求->请求获取小米笔记云服务模块初始化完成状态(获取云服务模块初始化完成状态-30)，请求内容为
            // { "method": "note_request_get_init_complete_status", "request_id": 唯一的请求id，int64}
            if (msg.Request?.Method == "note_request_get_init_complete_status")
            {
                OnGetInitCompleteStatusReq(msg);
                return;
            }

            // 请求->注册小米笔记删除、创建、修改排序规则发生变化消息(笔记删除、创建、修改排序规则发生变化通知-50)，请求内容为
            // { "method": "note_register_sort_rule_of_notes_changed", "request_id": 唯一的请求id，int64}
            if (msg.Request?.Method == "note_register_sort_rule_of_notes_changed")
            {
                OnSortRuleOfNotesChangedReq(msg);
                return;
            }

            // 请求->设置小米密码笔记密码(设置小米小米密码笔记密码-51)，请求内容为
            // { "method": "note_request_set_password_of_private_notes", "request_id": 唯一的请求id，int64,
            //      "params" : {"account_id":"小米账号ID","password":"小米密码笔记密码"} }
            if (msg.Request?.Method == "note_request_set_password_of_private_notes")
            {
                OnSetPasswordOfPrivateNotesReq(msg);
                return;
            }

            // 请求->获取小米密码笔记密码(获取小米密码笔记密码-52)，请求内容为
            // { "method": "note_request_get_password_of_private_notes", "request_id": 唯一的请求id，int64,
            //      "params" : {"account_id":"小米账号ID"} }
            if (msg.Request?.Method == "note_request_get_password_of_private_notes")
            {
                OnGetPasswordOfPrivateNotesReq(msg);
                return;
            }

            // 请求->获取小米笔记排序规则(获取小米笔记排序规则-53)，请求内容为
            // { "method": "note_request_get_sort_rule_of_notes", "request_id": 唯一的请求id，int64, "params" : {"account_id":"小米账号ID"} }
            if (msg.Request?.Method == "note_request_get_sort_rule_of_notes")
            {
                OnGetSortRuleOfNotesReq(msg);
                return;
            }

            // 请求->设置小米笔记排序规则(设置小米笔记排序规则-54)，请求内容为
            // { "method": "note_request_set_sort_rule_of_notes", "request_id": 唯一的请求id，int64,
            //  "params" : {"account_id":"小米账号ID", "sort_rule":"小米笔记排序规则"} }
            if (msg.Request?.Method == "note_request_set_sort_rule_of_notes")
            {
                OnSetSortRuleOfNotesReq(msg);
                return;
            }

            // 请求->获取小米笔记导出目的文件夹路径(获取小米笔记导出目的文件夹路径-58)，请求内容为
            // { "method": "note_request_get_export_folder_path_of_notes", "request_id": 唯一的请求id，int64, "params" : {"account_id":"小米账号ID"} }
            if (msg.Request?.Method == "note_request_get_export_folder_path_of_notes")
            {
                OnGetExportFolderPathOfNotesReq(msg);
                return;
            }

            // 请求->设置小米笔记导出目的文件夹路径(设置小米笔记导出目的文件夹路径-59)，请求内容为
            // { "method": "note_request_set_export_folder_path_of_notes", "request_id": 唯一的请求id，int64,
            //  "params" : {"account_id":"小米账号ID", "export_folder_path":"小米笔记导出目的文件夹路径"} }
            if (msg.Request?.Method == "note_request_set_export_folder_path_of_notes")
            {
                OnSetExportFolderPathOfNotesReq(msg);
                return;
            }

            // 请求->获取小米笔记云同步开关状态(获取小米笔记云同步开关状态-65)，请求内容为
            // { "method": "note_request_get_cloud_sync_enable_flag", "request_id": 唯一的请求id，int64, "params" : {"account_id":"小米账号ID"} }
            if (msg.Request?.Method == "note_request_get_cloud_sync_enable_flag")
            {
                OnGetCloudSyncEnableFlagReq(msg);
                return;
            }

            // 请求->设置小米笔记云同步开关状态(设置小米笔记云同步开关状态-66)，请求内容为
            // { "method": "note_request_set_cloud_sync_enable_flag", "request_id": 唯一的请求id，int64,
            //  "params" : {"account_id":"小米账号ID", "enable_flag":"是否启用云同步开关状态"} }
            if (msg.Request?.Method == "note_request_set_cloud_sync_enable_flag")
            {
                OnSetCloudSyncEnableFlagReq(msg);
                return;
            }

            // 请求->获取小米笔记根目录下附件父目录地址(获取小米笔记根目录下附件父目录地址-60)，请求内容为
            // { "method": "note_request_get_local_attachment_store_path", "request_id": 唯一的请求id，int64 }
            if (msg.Request?.Method == "note_request_get_local_attachment_store_path")
            {
                OnGetLocalAttachmentStorePathReq(msg);
                return;
            }

            // 请求上报小米服务客户端界面显示状态。请求内容为
            // { "method": "request_report_client_visibility", "request_id": 唯一的请求id，int64,
            //  "params" : {"visible":true|false"} }
            if (msg.Request?.Method == "request_report_client_visibility")
            {
                // The three request_report_* methods share this dispatcher with the note methods.
                // Their handlers check params themselves. The business handlers reply through
                // SendBusinessStateResponse on every path, while the visibility handler never
                // replies.
                OnReportClientVisibilityReq(msg);
                return;
            }

            // 请求上报小米服务客户端当前正在构造、访问或交互的业务。请求内容为
            // { "method": "request_report_current_business", "request_id": 唯一的请求id，int64,
            //  "params" : {"business":"xiaoai_home|search|knowledge_base|note|none"} }
            if (msg.Request?.Method == "request_report_current_business")
            {
                OnReportCurrentBusinessReq(msg);
                return;
            }

            // 请求上报当前业务内共享业务状态。请求内容为
            // { "method": "request_report_business_state", "request_id": 唯一的请求id，int64,
            //  "params" : {"business":"note","business_detail":{...}} }
            if (msg.Request?.Method == "request_report_business_state")
            {
                OnReportBusinessStateReq(msg);
                return;
            }

            // 请求创建云记录笔记(创建云记录笔记-80)，请求内容为
            // { "method": "note_request_create_todo_record", "request_id": 唯一的请求id，int64,
            //  "params" : {"local_record_id":"app定义的待办记录id", "content":"待办的内容", "plain_text":"纯文本", "remind_type": 待办提醒类型, "remind_repeat_type": "待办提醒的重复类型", "remind_time": "待办提醒时间(iso8601格式且带时区的日期时间字符串，如 2025-12-25T10:15:20+08:00)"} }
            if (msg.Request?.Method == "note_request_create_todo_record")
            {
                OnCreateTodoRecordReq(msg);
                return;
            }

            // 请求修改云记录笔记(修改云记录笔记-81)，请求内容为
            // { "method": "note_request_modify_todo_record", "request_id": 唯一的请求id，int64,
            //  "params" : {"local_record_id":"app定义的待办记录id", "cloud_record_id":"待办笔记的小米云服务id", "previous_eTag":"待办笔记修改之前的eTag(云端唯一ID)", "eTag":"待办笔记的eTag(云端唯一ID)", "content":"待办的内容", "plain_text":"纯文本", "remind_type": 待办提醒类型, "remind_repeat_type": "待办提醒的重复类型", "remind_time": "待办提醒时间(iso8601格式且带时区的日期时间字符串，如 2025-12-25T10:15:20+08:00)"} }
            if (msg.Request?.Method == "note_request_modify_todo_record")
            {
                OnModifyTodoRecordReq(msg);
                return;
            }

            // 请求新拉取云记录笔记(新拉取云记录笔记-84)，请求内容为
            // { "method": "note_request_get_todo_record", "request_id": 唯一的请求id，int64,
            //  "params" : {"cloud_record_id":"待办笔记的小米云服务id"} }
            if (msg.Request?.Method == "note_request_get_todo_record")
            {
                OnGetTodoRecordReq(msg);
                return;
            }

            // 请求删除云记录笔记(删除云记录笔记-86)，请求内容为
            // { "method": "note_request_delete_todo_record", "request_id": 唯一的请求id，int64,
            //  "params" : {"cloud_record_id":"待办笔记的小米云服务id", "previous_eTag":"待办笔记修改之前的eTag(云端唯一ID)", "extra_info":"额外信息，json对应的字符串内容，由小米笔记服务侧解析和使用"} }
            if (msg.Request?.Method == "note_request_delete_todo_record")
            {
                OnDeleteTodoRecordReq(msg);
                return;
            }

            // 请求全量同步云记录笔记(全量同步云记录笔记-88)，请求内容为
            // { "method": "note_request_sync_full_todo_records", "request_id": 唯一的请求id，int64,
            //  "params" : {"sync_extra_info":"全量同步待办记录的额外信息，采用key-value格式，多个key-value对之间采用&连接", "water_mark":"全量同步的水位标记，其由数字组成", "limit_num":"分页每页记录数"} }
            if (msg.Request?.Method == "note_request_sync_full_todo_records")
            {
                OnSyncFullTodoRecordsReq(msg);
                return;
            }

            // 请求将录音或视频转换为文字(录音或视频转换为文字-82)，请求内容为
            // { "method": "note_request_recording_to_text", "request_id": 唯一的请求id，int64,
            //  "params" : {"input_recording_file_path":"录音 / 视频文件的本地绝对路径", "voice_duration":"录音音频的音频时长(单位毫秒)", "begin_recording_time":"开始录音时间(iso8601格式且带时区的日期时间字符串，如 2025-12-25T10:15:20+08:00)" "end_recording_time":"结束录音时间(iso8601格式且带时区的日期时间字符串，如 2025-12-25T10:15:29+08:00)"} }
            if (msg.Request?.Method == "note_request_recording_to_text")
            {
                OnRecordingToTextReq(msg);
                return;
            }

            // 请求基于录音或视频内容生成本次录音的关键摘要(基于录音或视频内容生成本次录音的关键摘要-83)，请求内容为
            // { "method": "note_request_recording_summary", "request_id": 唯一的请求id，int64,
            //  "params" : {"input_recording_file_path":"录音/视频文件的本地绝对路径","voice_duration":"录音音频的音频时长(单位毫秒)","begin_recording_time":"开始录音时间(iso8601格式且带时区的日期时间字符串，如 2025-12-25T10:15:20+08:00)" "end_recording_time":"结束录音时间(iso8601格式且带时区的日期时间字符串，如 2025-12-25T10:15:29+08:00)"} }
            if (msg.Request?.Method == "note_request_recording_summary")
            {
                OnRecordingSummaryReq(msg);
                return;
            }

            // 请求将小爱文本消息内容插入到小米笔记中(将小爱文本消息内容插入到小米笔记中-85)，请求内容为
            // { "method": "note_request_insert_text_to_note", "request_id": 唯一的请求id，int64,
            //  "params" : {"user_call_content":"用户语音指令的文字表达", "ai_text_content":"小爱文本类消息内容", "note_tag":"小米笔记的tag，必须传输参数且不能为空"} }
            if (msg.Request?.Method == "note_request_insert_text_to_note")
            {
                OnInsertTextToNoteReq(msg);
                return;
            }

            // 请求基于小米笔记原文进行智能修改(基于小米笔记原文进行智能修改-87)，请求内容为
            // { "method": "note_request_modify_note_by_ai", "request_id": 唯一的请求id，int64,
            //  "params" : {"user_call_content":"用户语音指令的文字表达", "ai_text_content":"小爱文本类消息内容", "note_id":"小米笔记的ID必须传输参数且不能为空", "note_tag":"小米笔记的tag，必须传输参数且不能为空"} }
            if (msg.Request?.Method == "note_request_modify_note_by_ai")
            {
                OnModifyNoteByAiReq(msg);
                return;
            }

            // 请求导出小米笔记为pdf或word文档到指定路径(导出小米笔记为pdf或word文档到指定路径-58)，请求内容为
            // { "method": "note_request_export_note", "request_id": 唯一的请求id，int64,
            //  "params" : {"export_type":"导出文件类型 pdf|docx", "input_markdown_file_path":"导出的小米笔记文件(.md或.zip)绝对路径", "output_file_path":"导出生成的pdf|word文档绝对路径"} }
            if (msg.Request?.Method == "note_request_export_note")
            {
                // OnExportNoteReq is async void, so this call is not awaited. For a PDF export it
                // can return at the first await that yields, before the status reply is posted. A
                // docx export runs to completion, including the reply, before the call returns.
                OnExportNoteReq(msg);
                return;
            }

            // 请求发送端到端加密(E2EE)验证码(发送验证码-73)，请求内容为
            // { "method": "note_request_send_mi_e2ee_sdk_captcha", "request_id": 唯一的请求id，int64}
            if (msg.Request?.Method == "note_request_send_mi_e2ee_sdk_captcha")
            {
                OnSendMiE2eesdkCaptcha(msg);
                return;
            }

            // 请求输入端到端加密(E2EE)验证码，以开启或关闭端到端密码保护功能，请求内容为
            // { "method": "note_request_input_mi_e2ee_sdk_captcha", "request_id": 唯一的请求id，int64,
            //  "params" : {"captcha":"英文字母和数字组成的验证码" } }
            if (msg.Request?.Method == "note_request_input_mi_e2ee_sdk_captcha")
            {
                OnInputMiE2eesdkCaptcha(msg);
                return;
            }

            // 请求获取端到端密码保护开关状态(获取端到端密码保护状态-74)，请求内容为
            // { "method": "note_request_get_e2ee_protect_state", "request_id": 唯一的请求id，int64}
            if (msg.Request?.Method == "note_request_get_e2ee_protect_state")
            {
                OnGetE2eeProtectStatReq(msg);
                return;
            }

            // 请求注册端到端密码保护开关状态变化的通知消息(端到端密码保护状态变化的通知-76)，请求内容为
            // { "method": "note_register_e2ee_protect_state_changed", "request_id": 唯一的请求id，int64}
            if (msg.Request?.Method == "note_register_e2ee_protect_state_changed")
            {
                OnE2eeProtectStateChangedReq(msg);
                return;
            }

            // 请求注册更新单条笔记的通知消息(更新单条笔记的通知消息-112)，请求内容为
            // { "method": "note_register_update_entries", "request_id": 唯一的请求id，int64}
            if (msg.Request?.Method == "note_register_update_entries")
            {
                OnRegisterUpdateEntries(msg);
                return;
            }

            // 请求注册更新笔记文件夹的通知消息(更新笔记文件夹的通知消息-114)，请求内容为
            // { "method": "note_register_update_folders", "request_id": 唯一的请求id，int64}
            if (msg.Request?.Method == "note_register_update_folders")
            {
                OnRegisterUpdateFolders(msg);
                return;
            }
        }


        // {"method":"note_request_create_note_folder", "request_id":唯一的请求id，int64, "params":{"subject":"<新建笔记文件夹名称>"}}
        private void OnCreateNoteFolderReq(JsMessage msg)
        {
            // Reads params.subject and forwards it with msg.Id to CreateNoteFolder. This handler
            // posts no reply itself.
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取新建笔记文件夹名
            string strNoteFolderSubject = JsonHelper.GetStringByKey(msg.Request.Params, "subject");

            LogHelper.Debug(LogConsts.AppTag, $"OnCreateNoteFolderReq(),strNoteFolderSubject:{strNoteFolderSubject}");

            // If IXiaomiNoteService is not registered, the request ends here without any reply.
            // The other forwarding handlers behave the same way. Handlers that build their own
            // reply substitute a default value instead.
            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            // The subject is forwarded exactly as read; no empty-name or length check is done
            // here.
            xiaomi_note_service.CreateNoteFolder(msg.Id, strNoteFolderSubject);
        }

        // {"method":"note_request_create_note", "request_id":唯一的请求id，int64, "params":{"note_folder_id":"笔记所属的文件夹的ID","note_type":"笔记类型，目前只支持填写 text", "color_id":"笔记所属文件颜色id，有效值范围 0-4"}}
        private void OnCreateNoteReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取笔记文件夹ID值
            // 从 params 中获取笔记类型值
            // 从 params 中获取笔记文件夹颜色值
            string strNoteFolderId = JsonHelper.GetStringByKey(msg.Request!.Params, "note_folder_id");
            string strNoteType = JsonHelper.GetStringByKey(msg.Request!.Params, "note_type");
            // color_id is read as a JSON number. The 0-4 range given in the request description is
            // not enforced here, so any integer reaches CreateNote unchanged.
            int iColorId = JsonHelper.GetValueByKey<int>(msg.Request!.Params, "color_id");

            LogHelper.Debug(LogConsts.AppTag, $"OnCreateNoteReq(),strNoteFolderId:{strNoteFolderId},strNoteType:{strNoteType},iColorId:{iColorId}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.CreateNote(msg.Id, strNoteFolderId, strNoteType, iColorId);
        }

        // {"method":"note_request_modify_note_folder", "request_id":唯一的请求id，int64, "params":{"note_folder_id":"笔记所属的文件夹的ID","tag":"文件夹版本后缀，不能为空","modified_subject":"修改后的笔记文件夹名称", "stickyTime":"置顶顺序数字"}}
        private void OnModifyNoteFolderReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取笔记文件夹ID值
            // 从 params 中获取笔记文件夹版本后缀
            // 从 params 中获取修改后的笔记文件夹名称
            // 从 params 中获取置顶排序号字符串值
            string strNoteFolderId = JsonHelper.GetStringByKey(msg.Request!.Params, "note_folder_id");
            string strTag = JsonHelper.GetStringByKey(msg.Request!.Params, "tag");
            string strModifiedSubject = JsonHelper.GetStringByKey(msg.Request!.Params, "modified_subject");
            // stickyTime stays a string all the way to ModifyNoteFolder; it is neither parsed nor
            // range-checked here.
            string strStickyTime = JsonHelper.GetStringByKey(msg.Request!.Params, "stickyTime");

            LogHelper.Debug(LogConsts.AppTag, $"OnModifyNoteFolderReq(),strNoteFolderId:{strNoteFolderId},strTag:{strTag},strModifiedSubject:{strModifiedSubject},strStickyTime:{strStickyTime}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.ModifyNoteFolder(msg.Id, strNoteFolderId, strTag, strModifiedSubject, strStickyTime);
        }

        // {"method":"note_request_modify_note", "request_id":唯一的请求id，int64, "params":{"note_id":"笔记的ID","tag":"文件夹版本后缀，不能为空","is_update_note_modify_time_flag":"是否更新笔记的修改时间","content":"笔记的内容","extra_info":"笔记的额外信息","note_folder_id":"笔记所属的文件夹的ID","stickyTime":"置顶顺序数字"}}
        private void OnModifyNoteReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取笔记ID值
            // 从 params 中获取笔记文件夹版本后缀
            // 从 params 中获取笔记的文件颜色值
            // 从 params 中获取笔记的内容
            // 从 params 中获取笔记的文件夹ID值
            // 从 params 中获取笔记的额外信息
            // 从 params 中获取置顶排序号字符串值
            string strNoteId = JsonHelper.GetStringByKey(msg.Request!.Params, "note_id");
            string strTag = JsonHelper.GetStringByKey(msg.Request!.Params, "tag");
            // color_id is read although the request description does not list it. When the page
            // leaves it out, the value passed on is whatever GetValueByKey<int> yields for a
            // missing key.
            int iColorId = JsonHelper.GetValueByKey<int>(msg.Request!.Params, "color_id");
            string strConent = JsonHelper.GetStringByKey(msg.Request!.Params, "content");
            string strNoteFolderId = JsonHelper.GetStringByKey(msg.Request!.Params, "note_folder_id");
            string strExtraInfo = JsonHelper.GetStringByKey(msg.Request!.Params, "extra_info");
            string strStickyTime = JsonHelper.GetStringByKey(msg.Request!.Params, "stickyTime");
            // Defaults to true, so the modify time is updated unless the page sends
            // is_update_note_modify_time_flag explicitly. A key present with JSON null also keeps
            // true. The value must be a JSON boolean for GetValue<bool> to read it.
            bool bIsUpdateNoteModifyTimeFlag = true;
            JsonNode? pNodeModifyTime;
            if (msg.Request.Params.TryGetPropertyValue("is_update_note_modify_time_flag", out pNodeModifyTime) && pNodeModifyTime != null)
            {
                bIsUpdateNoteModifyTimeFlag = pNodeModifyTime.GetValue<bool>();
            }

            // Full note content is logged only when LocalSettingsHelper.NoteDebugDump is exactly
            // "1"; otherwise only its length is logged, which keeps note text out of ordinary
            // logs. Any other setting, including "true", selects the length-only branch.
            if (LocalSettingsHelper.NoteDebugDump == "1")
            {
                LogHelper.Debug(LogConsts.AppTag, $"OnModifyNoteReq(),strNoteId:{strNoteId},strTag:{strTag},strNoteFolderId:{strNoteFolderId},strConent:{strConent},strExtraInfo:{strExtraInfo}," +
                    $"strStickyTime:{strStickyTime},bIsUpdateNoteModifyTimeFlag:{bIsUpdateNoteModifyTimeFlag}");
            }
            else
            {
                LogHelper.Debug(LogConsts.AppTag, $"OnModifyNoteReq(),strNoteId:{strNoteId},strTag:{strTag},strNoteFolderId:{strNoteFolderId},length of strConent:{strConent.Length},strExtraInfo:{strExtraInfo}," +
                    $"strStickyTime:{strStickyTime},bIsUpdateNoteModifyTimeFlag:{bIsUpdateNoteModifyTimeFlag}");
            }  

                IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            // ModifyNote takes nine positional arguments with the modify-time flag last. The
            // argument order here has to follow the service signature whenever either side
            // changes.
            xiaomi_note_service.ModifyNote(msg.Id, strNoteId, strTag, iColorId, strConent, strNoteFolderId, strExtraInfo, strStickyTime, bIsUpdateNoteModifyTimeFlag);
        }

        // {"method":"note_request_delete_note_item", "request_id":唯一的请求id，int64, "params":{"note_or_folder_id":"笔记或笔记文件夹的ID","tag":"笔记或笔记文件夹版本后缀，不能为空","purge":"强制性删除"}}
        private void OnDeleteNoteItemReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取笔记或笔记文件夹ID值
            // 从 params 中获取笔记或笔记文件夹TAG值
            // 从 params 中获取是否采用强制性删除
            string strNoteOrFolderId = JsonHelper.GetStringByKey(msg.Request!.Params, "note_or_folder_id");
            string strTag = JsonHelper.GetStringByKey(msg.Request!.Params, "tag");
            // purge is read as a boolean and applies to this single note or folder. The same
            // handler serves both kinds of item; only the ID tells them apart.
            bool bPurgeFlag = JsonHelper.GetValueByKey<bool>(msg.Request!.Params, "purge"); 

            LogHelper.Debug(LogConsts.AppTag, $"OnDeleteNoteItemReq(),strNoteOrFolderId:{strNoteOrFolderId},strTag:{strTag},bPurgeFlag:{bPurgeFlag}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.DeleteNoteItemReq(msg.Id, strNoteOrFolderId, strTag, bPurgeFlag);
        }

        // {"method":"note_request_search_note", "request_id":唯一的请求id，int64, "params":{"query_string":"搜索关键字", "begin_tag":"开始的版本？", "limit_num":"返回结果上限数"}}
        private void OnSearchNoteReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取搜索文本
            // 从 params 中获取开始的版本号
            // 从 params 中获取结果上限数
            string strKeyString = JsonHelper.GetStringByKey(msg.Request!.Params, "query_string");
            string strBeginTag = JsonHelper.GetStringByKey(msg.Request!.Params, "begin_tag");
            // limit_num is forwarded as read, so 0 or a negative number reaches
            // SearchKeyStringInNotes unchanged.
            int iNoteLimitNum = JsonHelper.GetValueByKey<int>(msg.Request!.Params, "limit_num");

            LogHelper.Debug(LogConsts.AppTag, $"OnSearchNoteReq(),strKeyString:{strKeyString},strBeginTag:{strBeginTag},iNoteLimitNum:{iNoteLimitNum}");

            // Unlike most forwarding handlers, a missing IXiaomiNoteService still gets an answer
            // here: an error reply with code -1 and an empty data object. The page's search
            // request is therefore not left unanswered.
            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
            {
                LogHelper.Error(LogConsts.AppTag, "OnSearchNoteReq(), IXiaomiNoteService is null");
                IocHelper.Services?.GetService<INoteWebViewService>()?.PostWebMessageAsJson(
                    JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject(), -1, "XiaomiNote service is unavailable"));
                return;
            }

            xiaomi_note_service.SearchKeyStringInNotes(msg.Id, strKeyString, strBeginTag, iNoteLimitNum);
        }

        // {"method":"note_request_create_note_search_index", "request_id":唯一的请求id，int64}
        private void OnCreateNoteSearchIndexReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");
        }

        // {"method":"note_request_query_note_search_index_status", "request_id":唯一的请求id，int64}
        private void OnQueryNoteSearchIndexStatusReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

        }

        // {"method":"note_request_recover_note_folder", "request_id":唯一的请求id，int64, "params":{"note_folder_id":"笔记所属的文件夹的ID","tag":"文件夹版本后缀，不能为空"}}
        private void OnRecoverNoteFolderReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");
        }

        // {"method":"note_request_recover_note", "request_id":唯一的请求id，int64, "params":{"note_id":"笔记的ID","tag":"笔记版本后缀，不能为空","content":"笔记的内容"}}
        private void OnRecoverNoteReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取笔记ID值
            string strNoteId = JsonHelper.GetStringByKey(msg.Request!.Params, "note_id");

            LogHelper.Debug(LogConsts.AppTag, $"OnRecoverNoteReq(),strNoteId:{strNoteId}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.RecoverNote(msg.Id, strNoteId);
        }

        // {"method":"note_request_syn_note_datas_by_page", "request_id":唯一的请求id，int64, "params":{"syncTag":"笔记增量同步标签，type=text&folderTag=","limit":"按页拉取笔记条数"}}
        private void OnSynNoteDatasByPageReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取笔记同步标签
            // 从 params 中获取拉取的条数
            string strSyncTag = JsonHelper.GetStringByKey(msg.Request!.Params, "syncTag");
            // syncTag is handed to SynNoteDatasByPage unparsed; this handler never looks inside
            // its key=value pairs. limit is the number of items the page asks for in one pull.
            int iLimit = JsonHelper.GetValueByKey<int>(msg.Request!.Params, "limit");

            LogHelper.Debug(LogConsts.AppTag, $"OnSynNoteDatasByPageReq(),strSyncTag:{strSyncTag},iLimit:{iLimit}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.SynNoteDatasByPage(msg.Id, strSyncTag, iLimit);
        }

        // {"method":"note_request_get_all_note_datas_by_page", "request_id":唯一的请求id，int64, "params":{"syncTag":"笔记同步标签，type=text&folderTag=&orderKey=1&orderType=DESC&dataWatermarkBase64Str=被编码的base64的水印&folderWatermarkBase64Str=被编码的base64的水印","limit":"按页拉取笔记条数"}}
        private void OnGetAllNoteDatasByPageReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取笔记同步标签
            // 从 params 中获取拉取的条数
            string strSyncTag = JsonHelper.GetStringByKey(msg.Request!.Params, "syncTag");
            // For the full pull, syncTag may carry order settings and base64 watermarks. They stay
            // inside the string and are not decoded here.
            int iLimit = JsonHelper.GetValueByKey<int>(msg.Request!.Params, "limit");

            LogHelper.Debug(LogConsts.AppTag, $"OnGetAllNoteDatasByPageReq(),strSyncTag:{strSyncTag},iLimit:{iLimit}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.GetAllNoteDatasByPage(msg.Id, strSyncTag, iLimit);
        }

        // {"method":"note_request_get_all_deleted_note_data", "request_id":唯一的请求id，int64, "params":{"syncTag":"笔记同步标签","limit":"拉取数据条数"}}
        private void OnGetAllDeletedNoteDataReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取笔记同步标签
            // 从 params 中获取拉取的条数
            string strSyncTag = JsonHelper.GetStringByKey(msg.Request!.Params, "syncTag");
            // Uses the same syncTag and limit pair as the paging handlers above, but routes it to
            // the deleted-notes query.
            int iLimit = JsonHelper.GetValueByKey<int>(msg.Request!.Params, "limit");

            LogHelper.Debug(LogConsts.AppTag, $"OnGetAllDeletedNoteDataReq(),strSyncTag:{strSyncTag},iLimit:{iLimit}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.GetAllDeletedNoteData(msg.Id, strSyncTag, iLimit);
        }

        // {"method":"note_request_get_note_by_id", "request_id":唯一的请求id，int64, "params":{"note_id":"笔记ID"}}
        private void OnGetNoteByIdReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取笔记ID值
            string strNoteId = JsonHelper.GetStringByKey(msg.Request!.Params, "note_id");

            LogHelper.Debug(LogConsts.AppTag, $"OnGetNoteByIdReq(),strNoteId:{strNoteId}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            // Only the note ID and msg.Id go to GetNoteInfoById; no reply is built here.
            xiaomi_note_service.GetNoteInfoById(msg.Id, strNoteId);
        }

        // {"method":"note_request_get_history_versions_of_single_note", "request_id":唯一的请求id，int64, "params":{"note_id":"笔记ID"}}
        private void OnGetHistoryVersionsOfSingleNoteReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取笔记ID值
            string strNoteId = JsonHelper.GetStringByKey(msg.Request!.Params, "note_id");

            LogHelper.Debug(LogConsts.AppTag, $"OnGetHistoryVersionsOfSingleNoteReq(),strNoteId:{strNoteId}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.GetHistoryVersionsOfSingleNote(msg.Id, strNoteId);
        }

        // {"method":"note_request_get_content_of_history_version_of_single_note", "request_id":唯一的请求id，int64, 
        //  "params":{"note_id":"笔记ID","version":"笔记历史版本号"}}
        private void OnGetContentOfHistoryVersionOfSingleNoteReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取笔记ID值,笔记历史版本号
            string strNoteId = JsonHelper.GetStringByKey(msg.Request!.Params, "note_id");
            // version stays a string; it is not converted to a number before
            // GetContentOfHistoryVersionOfSingleNote.
            string strVersion = JsonHelper.GetStringByKey(msg.Request!.Params, "version");

            LogHelper.Debug(LogConsts.AppTag, $"OnGetContentOfHistoryVersionOfSingleNoteReq(),strNoteId:{strNoteId},strVersion:{strVersion}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.GetContentOfHistoryVersionOfSingleNote(msg.Id, strNoteId, strVersion);
        }

        // {"method":"note_request_restore_to_history_version_of_single_note", "request_id":唯一的请求id，int64, "params":{"note_id":"笔记ID","version":"笔记历史版本号"}}
        private void OnRestoreToHistoryVersionOfSingleNoteReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取笔记ID值,笔记历史版本号
            string strNoteId = JsonHelper.GetStringByKey(msg.Request!.Params, "note_id");
            string strVersion = JsonHelper.GetStringByKey(msg.Request!.Params, "version");

            LogHelper.Debug(LogConsts.AppTag, $"OnRestoreToHistoryVersionOfSingleNoteReq(),strNoteId:{strNoteId},strVersion:{strVersion}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            // Restore takes the same note_id and version pair as the content lookup above. A page
            // can preview a version with one request and restore it with the other, sending
            // identical params.
            xiaomi_note_service.RestoreToHistoryVersionOfSingleNote(msg.Id, strNoteId, strVersion);
        }

        // {"method":"note_request_get_all_notes_info_in_one_folder", "request_id":唯一的请求id，int64, "params":{"note_folder_id":"笔记文件夹ID"}}
        private void OnGetAllNotesInfoInOneFolderReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取笔记文件夹ID值
            string strNoteFolderId = JsonHelper.GetStringByKey(msg.Request!.Params, "note_folder_id");

            LogHelper.Debug(LogConsts.AppTag, $"OnGetAllNotesInfoInOneFolderReq(),strNoteFolderId:{strNoteFolderId}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.GetAllNotesInfoInOneFolder(msg.Id, strNoteFolderId);
        }

        // {"method":"note_request_upload_attachment_file_and_complete_notify", "request_id":唯一的请求id，int64, 
        //  "params":{"attachment_file_type":"附件文件类型","attachment_file_name":"附件文件名","attachment_file_path":"附件文件本地存储路径","file_size":"附件文件大小(字节为单位)","file_sha1":"附件文件的SHA1签名值","mime_type":"附件文件的Mime类型","file_md5":"附件文件的md5值"}}
        private void OnUploadAttachmentFileAndCompleteNotifyReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取附件文件信息
            string strAttachmentFileType = JsonHelper.GetStringByKey(msg.Request!.Params, "attachment_file_type");
            string strAttachmentFileName = JsonHelper.GetStringByKey(msg.Request!.Params, "attachment_file_name");
            string strAttachmentFilePath = JsonHelper.GetStringByKey(msg.Request!.Params, "attachment_file_path");
            // file_size is read as long, so sizes larger than int.MaxValue bytes (about 2 GiB) are
            // not cut off. The SHA1 and MD5 values are passed on as the page computed them; they
            // are not recomputed from the file here.
            long lFileSize = JsonHelper.GetValueByKey<long>(msg.Request!.Params, "file_size");
            string strFileSha1 = JsonHelper.GetStringByKey(msg.Request!.Params, "file_sha1");
            string strMimeType = JsonHelper.GetStringByKey(msg.Request!.Params, "mime_type");
            string strFileMd5 = JsonHelper.GetStringByKey(msg.Request!.Params, "file_md5");

            LogHelper.Debug(LogConsts.AppTag, $"OnUploadAttachmentFileAndCompleteNotifyReq(),strAttachmentFileType:{strAttachmentFileType},strAttachmentFileName:{strAttachmentFileName},strAttachmentFilePath:{strAttachmentFilePath}");
            LogHelper.Debug(LogConsts.AppTag, $"OnUploadAttachmentFileAndCompleteNotifyReq(),lFileSize:{lFileSize},strFileSha1:{strFileSha1},strMimeType:{strMimeType},strFileMd5:{strFileMd5}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.UploadAttachmentFileAndCompleteNotify(msg.Id, strAttachmentFileType, strAttachmentFileName, strAttachmentFilePath, lFileSize, strFileSha1, strMimeType, strFileMd5);
        }

        // {"method":"note_request_download_attachment_file", "request_id":唯一的请求id，int64,
        //  "params":{"attachment_file_type":"附件文件类型","attachment_file_id":"附件文件id","mime_type":"附件文件的Mime类型"}}
        private void OnDownloadAttachmentFileReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取附件文件信息
            string strAttachmentFileType = JsonHelper.GetStringByKey(msg.Request!.Params, "attachment_file_type");
            string strAttachmentFileId = JsonHelper.GetStringByKey(msg.Request!.Params, "attachment_file_id");
            string strMimeType = JsonHelper.GetStringByKey(msg.Request!.Params, "mime_type");

            LogHelper.Debug(LogConsts.AppTag, $"OnDownloadAttachmentFileReq(),strAttachmentFileType:{strAttachmentFileType},strAttachmentFileId:{strAttachmentFileId},strMimeType:{strMimeType}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            // No destination path is read from params. DownloadAttachmentFile receives only these
            // three values together with msg.Id.
            xiaomi_note_service.DownloadAttachmentFile(msg.Id, strAttachmentFileType, strAttachmentFileId, strMimeType);
        }

        // {"method":"note_request_batch_delete_notes", "request_id":唯一的请求id，int64,
        //  "params" : {"items":[note item array], "purge":"强制删除笔记"} }
        private void OnBatchDeleteNotesReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取强制删除指示符
            bool bPurgeFlag = JsonHelper.GetValueByKey<bool>(msg.Request!.Params, "purge");

            // 从 params 中获取笔记项目数组
            List<CsNoteItem> itemsList = new List<CsNoteItem>();
            JsonNode? itemsNode;
            // Each non-null entry of params.items becomes one CsNoteItem built from its id and tag
            // strings. A missing key leaves that field at CsNoteItem's default, and null entries
            // are skipped. If items is absent, an empty list is still sent to BatchDeleteNotes.
            // Example: [{"id":"a","tag":"t1"}, null, {"id":"b"}] yields two items, and the second
            // has no tag set.
            if (msg.Request!.Params.TryGetPropertyValue("items", out itemsNode))
            {
                foreach (JsonNode? param in itemsNode!.AsArray())
                {
                    if (param != null)
                    {
                        JsonObject paramObj = param.AsObject();
                        CsNoteItem item = new CsNoteItem();

                        JsonNode? node;
                        // GetValue<string> requires a JSON string, so an id sent as a number is
                        // not converted to text.
                        if (paramObj.TryGetPropertyValue("id", out node) && node != null)
                        {
                            item.note_or_folder_id = node.GetValue<string>();
                        }
                        if (paramObj.TryGetPropertyValue("tag", out node) && node != null)
                        {
                            item.tag = node.GetValue<string>();
                        }

                        LogHelper.Debug(LogConsts.AppTag, $"OnBatchDeleteNotesReq(),item.note_or_folder_id:{item.note_or_folder_id},item.tag:{item.tag}");

                        itemsList.Add(item);
                    }
                }
            }

            LogHelper.Debug(LogConsts.AppTag, $"OnBatchDeleteNotesReq(),num of itemsList:{itemsList.Count}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.BatchDeleteNotes(msg.Id, itemsList, bPurgeFlag);
        }

        // {"method":"note_request_batch_delete_note_folders", "request_id":唯一的请求id，int64,
        //  "params" : {"items":[note item array], "purge":"强制删除笔记文件夹"} }
        private void OnBatchDeleteNoteFoldersReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取强制删除指示符
            bool bPurgeFlag = JsonHelper.GetValueByKey<bool>(msg.Request!.Params, "purge");

            // 从 params 中获取笔记项目数组
            List<CsNoteItem> itemsList = new List<CsNoteItem>();
            JsonNode? itemsNode;
            // Builds the item list with the same parsing as the batch note deletion above; only
            // the service method at the end differs.
            if (msg.Request!.Params.TryGetPropertyValue("items", out itemsNode))
            {
                foreach (JsonNode? param in itemsNode!.AsArray())
                {
                    if (param != null)
                    {
                        JsonObject paramObj = param!.AsObject();
                        CsNoteItem item = new CsNoteItem();

                        JsonNode? node;
                        if (paramObj.TryGetPropertyValue("id", out node) && node != null)
                        {
                            item.note_or_folder_id = node.GetValue<string>();
                        }
                        if (paramObj.TryGetPropertyValue("tag", out node) && node != null)
                        {
                            item.tag = node.GetValue<string>();
                        }

                        LogHelper.Debug(LogConsts.AppTag, $"OnBatchDeleteNoteFoldersReq(),item.note_or_folder_id:{item.note_or_folder_id},item.tag:{item.tag}");

                        itemsList.Add(item);
                    }
                }
            }

            LogHelper.Debug(LogConsts.AppTag, $"OnBatchDeleteNoteFoldersReq(),num of itemsList:{itemsList.Count}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.BatchDeleteNoteFolders(msg.Id, itemsList, bPurgeFlag);
        }

        // {"method":"note_request_batch_modify_notes", "request_id":唯一的请求id，int64,
        //  "params" : {"action_type":"置顶操作：sticky_note|unsticky_notes，加粗操作：bold_note|unbold_note，高亮操作：hilight_note|unhilight_note","action_value":"stringf默认为空文本","items":[note item array]} }
        private void OnBatchModifyNotesReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name,$"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取操作类型
            // 从 params 中获取操作值
            string strActionType = JsonHelper.GetStringByKey(msg.Request!.Params, "action_type");
            // action_type names the change and action_value its argument. Both go to
            // BatchModifyNotes as plain strings; neither is checked against the action names in
            // the request description.
            string strActionValue = JsonHelper.GetStringByKey(msg.Request!.Params, "action_value");

            // 从 params 中获取笔记项目数组
            List<CsNoteItem> itemsList = new List<CsNoteItem>();
            JsonNode? itemsNode;
            // Item parsing matches the batch deletes: one CsNoteItem per non-null entry, taking id
            // and tag when present.
            if (msg.Request!.Params.TryGetPropertyValue("items", out itemsNode))
            {
                foreach (JsonNode? param in itemsNode!.AsArray())
                {
                    if (param != null)
                    {
                        JsonObject paramObj = param!.AsObject();
                        CsNoteItem item = new CsNoteItem();

                        JsonNode? node;
                        if (paramObj.TryGetPropertyValue("id", out node) && node != null)
                        {
                            item.note_or_folder_id = node.GetValue<string>();
                        }
                        if (paramObj.TryGetPropertyValue("tag", out node) && node != null)
                        {
                            item.tag = node.GetValue<string>();
                        }

                        LogHelper.Debug(LogConsts.AppTag, $"OnBatchModifyNotesReq(),item.note_or_folder_id:{item.note_or_folder_id},item.tag:{item.tag}");

                        itemsList.Add(item);
                    }
                }
            }

            LogHelper.Debug(LogConsts.AppTag, $"OnBatchModifyNotesReq(),strActionType:{strActionType},strActionValue:{strActionValue},num of itemsList:{itemsList.Count}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.BatchModifyNotes(msg.Id, itemsList, strActionType, strActionValue);
        }

        // {"method":"note_request_batch_modify_note_folders", "request_id":唯一的请求id，int64,
        //  "params" : {"action_type":"置顶操作：sticky_note|unsticky_notes，加粗操作：bold_note|unbold_note，高亮操作：hilight_note|unhilight_note","action_value":"stringf默认为空文本","items":[note item array]} }
        private void OnBatchModifyNoteFoldersReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取操作类型
            // 从 params 中获取操作值
            string strActionType = JsonHelper.GetStringByKey(msg.Request!.Params, "action_type");
            string strActionValue = JsonHelper.GetStringByKey(msg.Request!.Params, "action_value");

            // 从 params 中获取笔记项目数组
            List<CsNoteItem> itemsList = new List<CsNoteItem>();
            JsonNode? itemsNode;
            // Same items parsing as the other batch handlers; the action strings read above go to
            // BatchModifyNoteFolders.
            if (msg.Request!.Params.TryGetPropertyValue("items", out itemsNode))
            {
                foreach (JsonNode? param in itemsNode!.AsArray())
                {
                    if (param != null)
                    {
                        JsonObject paramObj = param!.AsObject();
                        CsNoteItem item = new CsNoteItem();

                        JsonNode? node;
                        if (paramObj.TryGetPropertyValue("id", out node) && node != null)
                        {
                            item.note_or_folder_id = node.GetValue<string>();
                        }
                        if (paramObj.TryGetPropertyValue("tag", out node) && node != null)
                        {
                            item.tag = node.GetValue<string>();
                        }

                        LogHelper.Debug(LogConsts.AppTag, $"OnBatchModifyNoteFoldersReq(),item.note_or_folder_id:{item.note_or_folder_id},item.tag:{item.tag}");

                        itemsList.Add(item);
                    }
                }
            }

            LogHelper.Debug(LogConsts.AppTag, $"OnBatchModifyNoteFoldersReq(),strActionType:{strActionType},strActionValue:{strActionValue},num of itemsList:{itemsList.Count}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.BatchModifyNoteFolders(msg.Id, itemsList, strActionType, strActionValue);
        }

        // {"method":"note_request_batch_restore_notes", "request_id":唯一的请求id，int64, "params":{"items":[note item array]}}
        private void OnBatchRestoreNotesReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取笔记项目数组
            List<CsNoteItem> itemsList = new List<CsNoteItem>();
            JsonNode? itemsNode;
            // Restore reads only items; this method has no purge or action field.
            if (msg.Request!.Params.TryGetPropertyValue("items", out itemsNode))
            {
                foreach (JsonNode? param in itemsNode!.AsArray())
                {
                    if (param != null)
                    {
                        JsonObject paramObj = param!.AsObject();
                        CsNoteItem item = new CsNoteItem();

                        JsonNode? node;
                        if (paramObj.TryGetPropertyValue("id", out node) && node != null)
                        {
                            item.note_or_folder_id = node.GetValue<string>();
                        }
                        if (paramObj.TryGetPropertyValue("tag", out node) && node != null)
                        {
                            item.tag = node.GetValue<string>();
                        }

                        LogHelper.Debug(LogConsts.AppTag, $"OnBatchRestoreNotesReq(),item.note_or_folder_id:{item.note_or_folder_id},item.tag:{item.tag}");

                        itemsList.Add(item);

                    }
                }
            }

            LogHelper.Debug(LogConsts.AppTag, $"OnBatchRestoreNotesReq(),num of itemsList:{itemsList.Count}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.BatchRestoreNotes(msg.Id, itemsList);
        }

        // {"method":"note_request_get_cloud_sync_progress_status", "request_id":唯一的请求id，int64}
        private void OnGetCloudSyncProgressStatusReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            // Only msg.Id is sent to GetCloudSyncProgressStatus. No params are read and no reply
            // is posted here.
            xiaomi_note_service.GetCloudSyncProgressStatus(msg.Id);
        }

        // {"method":"note_register_init_complete_notify", "request_id":唯一的请求id，int64}
        private void OnInitCompleteNotifyReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // Only stores the ID through SetInitCompleteNotifyMsgId and posts nothing now. A
            // missing UI service drops the registration without a trace.
            IocHelper.GetService<RennoRen.Services.UI.Interface.IXiaomiNoteUiService>()?.SetInitCompleteNotifyMsgId(msg.Id);
        }

        // {"method":"note_request_get_init_complete_status", "request_id":唯一的请求id，int64}
        private void OnGetInitCompleteStatusReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();

            // A missing service reads as not initialised (false), so a reply is still built rather
            // than dropped.
            var bInitCompleteFlag = xiaomi_note_service?.GetInitCompleteStatus(msg.Id) ?? false;

            LogHelper.Debug(LogConsts.AppTag, $"OnGetInitCompleteStatusReq(),bInitCompleteFlag:{bInitCompleteFlag}");

            // The reply is keyed by msg.Id and carries only init_complete_flag.
            var strRetText =
                JsonHelper.GenerateJsResponseJsonText(msg.Id,
                    new JsonObject
                    {
                        ["init_complete_flag"] = bInitCompleteFlag,
                    });

            IocHelper.Services?.GetService<INoteWebViewService>()?.PostWebMessageAsJson(strRetText);
        }

        // {"method":"note_register_sort_rule_of_notes_changed", "request_id":唯一的请求id，int64}
        private void OnSortRuleOfNotesChangedReq(JsMessage msg)
        {
            // The ID is stored in sort_rule_of_notes_changed_msg_id_, and a later registration
            // replaces it. OnSetSortRuleOfNotesReq reads it each time a sort rule is set.
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从请求的报文结构中获取msg.ID，存储之，以备事件通知时用
            sort_rule_of_notes_changed_msg_id_ = msg.Id;
       }

        // {"method":"note_request_set_password_of_private_notes", "request_id":唯一的请求id，int64, "params":{"account_id":"小米账号ID","password":"小米密码笔记密码"}}
        private void OnSetPasswordOfPrivateNotesReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取小米账号ID值，小米密码笔记密码
            string strAccountId = JsonHelper.GetStringByKey(msg.Request!.Params, "account_id");
            string strPasswordOfPrivateNotes = JsonHelper.GetStringByKey(msg.Request!.Params, "password");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            // A missing service counts as failure, giving status false. The password itself is
            // never logged; only its length and a masked account ID are.
            bool bRetFlag = xiaomi_note_service?.SetPasswordOfPrivateNotes(msg.Id, strAccountId, strPasswordOfPrivateNotes) ?? false;

            LogHelper.Debug(LogConsts.AppTag, $"OnSetPasswordOfPrivateNotesReq(),strAccountId:{StringMasking.Mask(strAccountId, 3, 2, '*')},size of strPasswordOfPrivateNotes:{strPasswordOfPrivateNotes.Length},bRetFlag:{bRetFlag}");

            string strRetMsgString = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject
            {
                ["status"] = bRetFlag,
            });

            IocHelper.Services?.GetService<INoteWebViewService>()?.PostWebMessageAsJson(strRetMsgString);
        }

        // {"method":"note_request_get_password_of_private_notes", "request_id":唯一的请求id，int64, "params":{"account_id":"小米账号ID"}}
        private void OnGetPasswordOfPrivateNotesReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取小米账号ID值
            string strAccountId = JsonHelper.GetStringByKey(msg.Request!.Params, "account_id");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            // A missing service yields an empty string rather than null, so the length in the log
            // and the password field in the reply both stay well formed.
            string strPassWord = xiaomi_note_service?.GetPasswordOfPrivateNotes(msg.Id, strAccountId) ?? string.Empty;
            LogHelper.Debug(LogConsts.AppTag, $"OnGetPasswordOfPrivateNotesReq(),strAccountId:{StringMasking.Mask(strAccountId,3,2,'*')},size of strPassWord = {strPassWord.Length}");

            string strRetMsgString = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject
            {
                ["password"] = strPassWord
            });

            IocHelper.Services?.GetService<INoteWebViewService>()?.PostWebMessageAsJson(strRetMsgString);
        }

        // {"method":"note_request_get_sort_rule_of_notes", "request_id":唯一的请求id，int64, "params":{"account_id":"小米账号ID"}}
        private void OnGetSortRuleOfNotesReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取小米账号ID值
            string strAccountId = JsonHelper.GetStringByKey(msg.Request!.Params, "account_id");

            // The sort rule is read from local settings only; IXiaomiNoteService is not consulted.
            // It is stored per account under s_registerPathOfXiaoaiAgent + "\\" + account_id, and
            // 0 is returned when nothing is stored. Example: account "42" reads the
            // SortRuleOfNotes value under the key s_registerPathOfXiaoaiAgent followed by \42.
            int iSortRuleOfNotes = LocalSettingsHelper.ReadValueWithDefault(LocalSettingsHelper.s_registerPathOfXiaoaiAgent + "\\" + strAccountId, RegKeyNameOfSortRuleOfNotes, 0);

            LogHelper.Debug(LogConsts.AppTag, $"OnGetSortRuleOfNotesReq(),strAccountId:{StringMasking.Mask(strAccountId, 3, 2, '*')},iSortRuleOfNotes:{iSortRuleOfNotes}");

            string strRetMsgString = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject
            {
                ["sort_rule"] = iSortRuleOfNotes
            });

            IocHelper.Services?.GetService<INoteWebViewService>()?.PostWebMessageAsJson(strRetMsgString);
        }

        // {"method":"note_request_set_sort_rule_of_notes", "request_id":唯一的请求id，int64, "params" : {"account_id":"小米账号ID", "sort_rule":"小米笔记排序规则"} }
        private void OnSetSortRuleOfNotesReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取小米账号ID值
            string strAccountId = JsonHelper.GetStringByKey(msg.Request!.Params, "account_id");
            // 从 params 中获取小米笔记排序规则
            int iSortRuleOfNotes = JsonHelper.GetValueByKey<int>(msg.Request!.Params, "sort_rule");

            LogHelper.Debug(LogConsts.AppTag, $"OnSetSortRuleOfNotesReq(),strAccountId:{StringMasking.Mask(strAccountId, 3, 2, '*')},iSortRuleOfNotes:{iSortRuleOfNotes}");

            // The rule is written before any reply is sent, so a get request issued after the
            // status reply sees the new value. No range check is applied to sort_rule.
            LocalSettingsHelper.WriteValue(LocalSettingsHelper.s_registerPathOfXiaoaiAgent + "\\" + strAccountId, RegKeyNameOfSortRuleOfNotes, iSortRuleOfNotes);

            string strRetMsgString = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject
            {
                ["status"] = true
            });

            IocHelper.Services?.GetService<INoteWebViewService>()?.PostWebMessageAsJson(strRetMsgString);

            // If a page registered for sort-rule changes, a second message carrying the new rule
            // is posted under that registered ID. The requester gets its status reply first, so a
            // page that both registered and set the rule receives two messages.
            if (sort_rule_of_notes_changed_msg_id_ > 0)
            {
                LogHelper.Debug(LogConsts.AppTag, $"OnSetSortRuleOfNotesReq(),sort_rule_of_notes_changed_msg_id_:{sort_rule_of_notes_changed_msg_id_}");
                var strRetText =
                    JsonHelper.GenerateJsResponseJsonText(sort_rule_of_notes_changed_msg_id_,
                        new JsonObject
                        {
                            ["sort_rule"] = iSortRuleOfNotes,
                        });

                IocHelper.Services?.GetService<INoteWebViewService>()?.PostWebMessageAsJson(strRetText);
            }
        }

        // {"method":"note_request_get_export_folder_path_of_notes", "request_id":唯一的请求id，int64, "params":{"account_id":"小米账号ID"}}
        private void OnGetExportFolderPathOfNotesReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            string strDefaultExportFolderPathOfNotes = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

            // 从 params 中获取小米账号ID值
            string strAccountId = JsonHelper.GetStringByKey(msg.Request!.Params, "account_id");

            // The stored path is returned as it is; this handler does not check that the folder
            // exists.
            string strNoteExportFolderPath = LocalSettingsHelper.ReadValueWithDefault(LocalSettingsHelper.s_registerPathOfXiaoaiAgent + "\\" + strAccountId, RegKeyNameOfExportFolderPathOfNotes, strDefaultExportFolderPathOfNotes);

            LogHelper.Debug(LogConsts.AppTag, $"OnGetExportFolderPathOfNotesReq(),strAccountId:{StringMasking.Mask(strAccountId, 3, 2, '*')},strNoteExportFolderPath:{strNoteExportFolderPath}");

            string strRetMsgString = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject
            {
                ["export_folder_path"] = strNoteExportFolderPath
            });

            IocHelper.Services?.GetService<INoteWebViewService>()?.PostWebMessageAsJson(strRetMsgString);
        }

        // {"method":"note_request_set_export_folder_path_of_notes", "request_id":唯一的请求id，int64, "params" : {"account_id":"小米账号ID", "export_folder_path":"小米笔记导出目的文件夹路径"} }
        private void OnSetExportFolderPathOfNotesReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取小米账号ID值
            string strAccountId = JsonHelper.GetStringByKey(msg.Request!.Params, "account_id");
            // 从 params 中获取小米笔记导出目的文件夹路径
            string strExportFolderPath = JsonHelper.GetStringByKey(msg.Request!.Params, "export_folder_path");

            LogHelper.Debug(LogConsts.AppTag, $"OnSetExportFolderPathOfNotesReq(),strAccountId:{StringMasking.Mask(strAccountId, 3, 2, '*')},strExportFolderPath:{strExportFolderPath}");

            // The path is written without checking that it exists, and the reply carries status
            // true regardless. Unlike the cloud-sync setter, no service call is involved.
            LocalSettingsHelper.WriteValue(LocalSettingsHelper.s_registerPathOfXiaoaiAgent + "\\" + strAccountId, RegKeyNameOfExportFolderPathOfNotes, strExportFolderPath);

            string strRetMsgString = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject
            {
                ["status"] = true
            });
            IocHelper.Services?.GetService<INoteWebViewService>()?.PostWebMessageAsJson(strRetMsgString);

        }

        // {"method":"note_request_get_cloud_sync_enable_flag", "request_id":唯一的请求id，int64, "params":{"account_id":"小米账号ID"}}
        private void OnGetCloudSyncEnableFlagReq(JsMessage msg)
        {
            // Reads the per-account cloud-sync switch from local settings only. The value is
            // stored as "1" or "0", and an absent value reads as "1", so sync counts as enabled
            // until the setter stores "0". Any other stored string, such as "true", reads as false
            // because only an exact "1" matches.
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取小米账号ID值
            string strAccountId = JsonHelper.GetStringByKey(msg.Request!.Params, "account_id");

            // 如果注册表中不存，则默认是启用开关
            bool bEnableFlag= LocalSettingsHelper.ReadValueWithDefault(LocalSettingsHelper.s_registerPathOfXiaoaiAgent + "\\" + strAccountId, RegKeyNameOfCloudSyncEnable, "1")=="1";

            LogHelper.Debug(LogConsts.AppTag, $"OnGetCloudSyncEnableFlagReq(),strAccountId:{StringMasking.Mask(strAccountId, 3, 2, '*')},bEnableFlag:{bEnableFlag}");

            string strRetMsgString = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject
            {
                ["enable_flag"] = bEnableFlag,
            });

            IocHelper.Services?.GetService<INoteWebViewService>()?.PostWebMessageAsJson(strRetMsgString);
        }

        // {"method":"note_request_set_cloud_sync_enable_flag", "request_id":唯一的请求id，int64, "params" : {"account_id":"小米账号ID", "enable_flag":"是否启用云同步开关状态"} }
        private void OnSetCloudSyncEnableFlagReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取小米账号ID值
            string strAccountId = JsonHelper.GetStringByKey(msg.Request!.Params, "account_id");
            // 从 params 中获取是否启用云同步开关状态
            bool bEnableFlag = JsonHelper.GetValueByKey<bool>(msg.Request!.Params, "enable_flag");

            LogHelper.Debug(LogConsts.AppTag, $"OnSetCloudSyncEnableFlagReq(),strAccountId:{StringMasking.Mask(strAccountId, 3, 2, '*')},bEnableFlag:{bEnableFlag}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            // The service is told first, and the setting is written only when it returns true. A
            // refused or failed change therefore leaves the stored flag as it was, and a missing
            // service counts as failure. The requester's status mirrors that result.
            bool bRetFlag = xiaomi_note_service?.SetCloudSyncEnableFlag(msg.Id, bEnableFlag) ?? false;
            if(bRetFlag)
            {
                // true is stored as "1" and false as "0", the two values the getter tells apart by
                // comparing with "1".
                LocalSettingsHelper.WriteValue(LocalSettingsHelper.s_registerPathOfXiaoaiAgent + "\\" + strAccountId, RegKeyNameOfCloudSyncEnable, bEnableFlag?"1":"0");
            }

            string strRetMsgString = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject
            {
                ["status"] = bRetFlag
            });

            IocHelper.Services?.GetService<INoteWebViewService>()?.PostWebMessageAsJson(strRetMsgString);
        }

        // {"method":"note_request_get_local_attachment_store_path", "request_id":唯一的请求id，int64 }
        private void OnGetLocalAttachmentStorePathReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            // When the service is missing, the path is null, and the reply's
            // local_attachment_store_path becomes JSON null rather than an empty string.
            var strNoteLocalAttachmentStorePath = xiaomi_note_service?.GetLocalAttachmentStorePath(msg.Id);

            LogHelper.Debug(LogConsts.AppTag, $"OnGetLocalAttachmentStorePathReq(),strNoteLocalAttachmentStorePath:{strNoteLocalAttachmentStorePath}");

            string strRetMsgString = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject
            {
                ["local_attachment_store_path"] = strNoteLocalAttachmentStorePath
            });

            IocHelper.Services?.GetService<INoteWebViewService>()?.PostWebMessageAsJson(strRetMsgString);
        }

        /// <summary>
        /// Sends the reply for the request_report_* business handlers: an empty data object plus
        /// code and message, where the defaults 0 and "" mean success. If INoteWebViewService is
        /// missing, the reply is dropped with a warning and the caller is not told.
        /// </summary>
        private void SendBusinessStateResponse(long msgId, int code = 0, string message = "")
        {
            INoteWebViewService? noteWebViewService = IocHelper.Services?.GetService<INoteWebViewService>();
            if (noteWebViewService == null)
            {
                LogHelper.Warn(LogConsts.AppTag,
                    "SendBusinessStateResponse(), INoteWebViewService is unavailable",
                    nameof(SendBusinessStateResponse), 912);
                return;
            }

            string strRetText = JsonHelper.GenerateJsResponseJsonText(
                msgId,
                new JsonObject(),
                code,
                message);
            noteWebViewService.PostWebMessageAsJson(strRetText);
        }

        private void OnReportCurrentBusinessReq(JsMessage msg)
        {
            // Checks, in order, that params are present, that business is one of xiaoai_home,
            // search, knowledge_base, note or none, and that the service is available. The first
            // failure replies with code -1 and its own message. The comparison is ordinal and
            // case-sensitive, so "Note" is rejected.
            JsonObject? jsonObjData = msg.Request?.Params;
            if (jsonObjData == null)
            {
                LogHelper.Warn(LogConsts.AppTag,
                    "OnReportCurrentBusinessReq(),params is null",
                    nameof(OnReportCurrentBusinessReq), 929);
                SendBusinessStateResponse(msg.Id, -1, "current business params are missing");
                return;
            }

            string business = JsonHelper.GetStringByKey(jsonObjData, "business");
            if (business != "xiaoai_home" && business != "search" &&
                business != "knowledge_base" && business != "note" && business != "none")
            {
                LogHelper.Warn(LogConsts.AppTag,
                    $"OnReportCurrentBusinessReq(),invalid business={business}",
                    nameof(OnReportCurrentBusinessReq), 938);
                SendBusinessStateResponse(msg.Id, -1, "invalid business");
                return;
            }

            // The service is looked up only after parameter validation, so a malformed request
            // gets its validation error even when the service is missing.
            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
            {
                LogHelper.Error(LogConsts.AppTag,
                    "OnReportCurrentBusinessReq(), IXiaomiNoteService is unavailable",
                    nameof(OnReportCurrentBusinessReq), 946);
                SendBusinessStateResponse(msg.Id, -1, "XiaomiNote service is unavailable");
                return;
            }

            // Success is replied only after ReportCurrentBusiness returns without throwing. An
            // exception is logged and turned into a -1 reply, so each request gets at most one
            // answer.
            try
            {
                xiaomi_note_service.ReportCurrentBusiness(msg.Id, business);
                SendBusinessStateResponse(msg.Id);
            }
            catch (Exception exception)
            {
                LogHelper.Error(LogConsts.AppTag,
                    $"OnReportCurrentBusinessReq(), failed to queue current business: {exception}",
                    nameof(OnReportCurrentBusinessReq), 958);
                SendBusinessStateResponse(msg.Id, -1, "failed to queue current business");
            }
        }

        private void OnReportBusinessStateReq(JsMessage msg)
        {
            // Only business "note" carries detail here. Every other value is rejected with -1,
            // including the other names that OnReportCurrentBusinessReq accepts.
            JsonObject? jsonObjData = msg.Request?.Params;
            if (jsonObjData == null)
            {
                LogHelper.Warn(LogConsts.AppTag,
                    "OnReportBusinessStateReq(),params is null",
                    nameof(OnReportBusinessStateReq), 968);
                SendBusinessStateResponse(msg.Id, -1, "business state params are missing");
                return;
            }

            string business = JsonHelper.GetStringByKey(jsonObjData, "business");
            if (business != "note")
            {
                LogHelper.Warn(LogConsts.AppTag,
                    $"OnReportBusinessStateReq(),unsupported business detail={business}",
                    nameof(OnReportBusinessStateReq), 976);
                SendBusinessStateResponse(msg.Id, -1, "unsupported business detail");
                return;
            }

            JsonNode? detailNode;
            JsonObject? businessDetail;
            // business_detail must be a JSON object: a missing key, JSON null, an array or a
            // string all fail the as JsonObject cast and are rejected. businessDetail is assigned
            // inside the condition so that it can be used after the check.
            if (!jsonObjData.TryGetPropertyValue("business_detail", out detailNode) ||
                (businessDetail = detailNode as JsonObject) == null)
            {
                LogHelper.Warn(LogConsts.AppTag,
                    "OnReportBusinessStateReq(),business_detail is not an object",
                    nameof(OnReportBusinessStateReq), 984);
                SendBusinessStateResponse(msg.Id, -1, "business_detail must be an object");
                return;
            }

            if (business == "note")
            {
                // scene must be one of the nine names listed; anything else, such as "notes", gets
                // a -1 reply.
                string scene = JsonHelper.GetStringByKey(businessDetail, "scene");
                if (scene != "normal_notes" && scene != "trash" &&
                    scene != "call_notes" && scene != "private_notes" &&
                    scene != "audio_notes" && scene != "digest_notes" &&
                    scene != "blackboard_notes" && scene != "quick_notes" &&
                    scene != "unknown")
                {
                    LogHelper.Warn(LogConsts.AppTag,
                        $"OnReportBusinessStateReq(),invalid note scene={scene}",
                        nameof(OnReportBusinessStateReq), 998);
                    SendBusinessStateResponse(msg.Id, -1, "invalid note scene");
                    return;
                }
            }

            // As in the current-business handler, the service check follows all validation, so bad
            // input is reported the same way whether or not the service exists.
            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
            {
                LogHelper.Error(LogConsts.AppTag,
                    "OnReportBusinessStateReq(), IXiaomiNoteService is unavailable",
                    nameof(OnReportBusinessStateReq), 1007);
                SendBusinessStateResponse(msg.Id, -1, "XiaomiNote service is unavailable");
                return;
            }

            try
            {
                // The detail object is serialised again with ToJsonString, so the service receives
                // compact JSON text of the validated object, including any keys beyond scene.
                xiaomi_note_service.ReportBusinessState(
                    msg.Id, business, businessDetail.ToJsonString());
                SendBusinessStateResponse(msg.Id);
            }
            catch (Exception exception)
            {
                LogHelper.Error(LogConsts.AppTag,
                    $"OnReportBusinessStateReq(), failed to queue business state: {exception}",
                    nameof(OnReportBusinessStateReq), 1019);
                SendBusinessStateResponse(msg.Id, -1, "failed to queue business state");
            }
        }

        // {"method": "request_report_client_visibility", "request_id": 唯一的请求id，int64,
        //  "params" : {"visible":true|false"} }
        private void OnReportClientVisibilityReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // Missing params only log a warning. This handler posts no reply on any path, whether
            // error or success.
            JsonObject? jsonObjData = msg.Request?.Params;
            if (jsonObjData == null)
            {
                LogHelper.Warn(LogConsts.AppTag, "OnReportClientVisibilityReq(),params is null");
                return;
            }

            // visible is read as a boolean and forwarded with msg.Id to ReportClientVisibility.
            bool bVisibility = JsonHelper.GetValueByKey<bool>(jsonObjData, "visible");
            LogHelper.Info(LogConsts.AppTag, $"OnReportClientVisibilityReq(),visible:{bVisibility}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.ReportClientVisibility(msg.Id, bVisibility);
        }

        // {"method":"note_request_create_todo_record", "request_id":唯一的请求id，int64,
        //  "params":{"local_record_id":"app定义的待办记录id", "content":"待办的内容", "plain_text":"纯文本", "remind_type": 待办提醒类型, "remind_repeat_type": "待办提醒的重复类型", "remind_time": "待办提醒时间(iso8601格式且带时区的日期时间字符串，如 2025-12-25T10:15:20+08:00)"} }
        private void OnCreateTodoRecordReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name,$"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取app定义的本地记录id
            // 从 params 中获取待办的内容
            // 从 params 中获取待办的纯文本
            // 从 params 中获取待办提醒类型
            // 从 params 中获取待办重复提醒类型
            // 从 params 中获取待办提醒时间
            int todoLocalRecordId = JsonHelper.GetValueByKey<int>(msg.Request!.Params, "local_record_id");
            string strContent = JsonHelper.GetStringByKey(msg.Request!.Params, "content");
            string strPlainText = JsonHelper.GetStringByKey(msg.Request!.Params, "plain_text");
            int iRemindType = JsonHelper.GetValueByKey<int>(msg.Request!.Params, "remind_type");
            int iRemindRepeatType = JsonHelper.GetValueByKey<int>(msg.Request!.Params, "remind_repeat_type");
            // remind_time is parsed as an ISO 8601 timestamp with offset and converted to Unix
            // milliseconds, which folds in the offset. An empty or unparsable string becomes 0
            // instead of failing the request. Example: 08:00 at offset +08:00 gives the same value
            // as 00:00Z on that day.
            long lRemindTime = DateTimeOffset.TryParse(JsonHelper.GetStringByKey(msg.Request!.Params, "remind_time"), out DateTimeOffset remindTime) ? remindTime.ToUnixTimeMilliseconds() : 0;

            LogHelper.Debug(LogConsts.AppTag,$"OnCreateTodoRecordReq(),todoLocalRecordId:{todoLocalRecordId},strContent:{strContent},strPlainText:{strPlainText}");
            LogHelper.Debug(LogConsts.AppTag,$"OnCreateTodoRecordReq(),iRemindType:{iRemindType},iRemindRepeatType:{iRemindRepeatType},lRemindTime:{lRemindTime}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.CreateTodoRecord(msg.Id, todoLocalRecordId, strContent, strPlainText, iRemindType, iRemindRepeatType, lRemindTime);
        }

        // {"method":"note_request_modify_todo_record", "request_id":唯一的请求id，int64,
        //  "params":{"local_record_id":"app定义的待办记录id", "cloud_record_id":"待办笔记的小米云服务id", "previous_eTag":"待办笔记修改之前的eTag(云端唯一ID)", "eTag":"待办笔记的eTag(云端唯一ID)", "content":"待办的内容", "plain_text":"纯文本", "remind_type": 待办提醒类型, "remind_repeat_type": "待办提醒的重复类型", "remind_time": "待办提醒时间(iso8601格式且带时区的日期时间字符串，如 2025-12-25T10:15:20+08:00)"} }
        private void OnModifyTodoRecordReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取app定义的本地记录id
            // 从 params 中获取老的id值
            // 从 params 中获取老的标记值
            // 从 params 中获取新的id
            // 从 params 中获取新的标记值
            // 从 params 中获取当前待办的内容
            int todoLocalRecordId = JsonHelper.GetValueByKey<int>(msg.Request!.Params, "local_record_id");
            // cloud_record_id, previous_eTag and eTag are all forwarded as strings without any
            // format check.
            string strTodoCloudRecordId = JsonHelper.GetStringByKey(msg.Request!.Params, "cloud_record_id");
            string strPreviousETag = JsonHelper.GetStringByKey(msg.Request!.Params, "previous_eTag");
            string strEtag = JsonHelper.GetStringByKey(msg.Request!.Params, "eTag");
            string strContent = JsonHelper.GetStringByKey(msg.Request!.Params, "content");
            string strPlainText = JsonHelper.GetStringByKey(msg.Request!.Params, "plain_text");
            int iRemindType = JsonHelper.GetValueByKey<int>(msg.Request!.Params, "remind_type");
            int iRemindRepeatType = JsonHelper.GetValueByKey<int>(msg.Request!.Params, "remind_repeat_type");
            // Same remind_time conversion as record creation, so both handlers give the service
            // milliseconds in the same form.
            long lRemindTime = DateTimeOffset.TryParse(JsonHelper.GetStringByKey(msg.Request!.Params, "remind_time"), out DateTimeOffset remindTime) ? remindTime.ToUnixTimeMilliseconds() : 0;

            LogHelper.Debug(LogConsts.AppTag, $"OnModifyTodoRecordReq(),todoLocalRecordId:{todoLocalRecordId},strTodoCloudRecordId:{strTodoCloudRecordId},strPreviousETag:{strPreviousETag},strEtag:{strEtag}");
            LogHelper.Debug(LogConsts.AppTag, $"OnModifyTodoRecordReq(),strContent:{strContent},strPlainText:{strPlainText},iRemindType:{iRemindType},iRemindRepeatType:{iRemindRepeatType},lRemindTime:{lRemindTime}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;
            xiaomi_note_service.ModifyTodoRecord(msg.Id, todoLocalRecordId, strTodoCloudRecordId, strPreviousETag, strEtag, strContent, strPlainText, iRemindType, iRemindRepeatType, lRemindTime);
        }

        // {"method":"note_request_get_todo_record", "request_id":唯一的请求id，int64,
        //  "params":{"cloud_record_id":"待办笔记的小米云服务id"} }
        private void OnGetTodoRecordReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取待办笔记的小米云服务Id
            string strTodoCloudRecordId = JsonHelper.GetStringByKey(msg.Request!.Params, "cloud_record_id");

            LogHelper.Debug(LogConsts.AppTag, $"OnGetTodoRecordReq(),strTodoCloudRecordId:{strTodoCloudRecordId}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.GetTodoRecord(msg.Id, strTodoCloudRecordId);
        }

        // {"method":"note_request_delete_todo_record", "request_id":唯一的请求id，int64,
        //  "params":{"cloud_record_id":"待办笔记的小米云服务id", "previous_eTag":"待办笔记修改之前的eTag(云端唯一ID)"} }
        private void OnDeleteTodoRecordReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取待办笔记的小米云服务Id
            // 从 params 中获取待办笔记修改之前的eTag(云端唯一ID)
            string strTodoCloudRecordId = JsonHelper.GetStringByKey(msg.Request!.Params, "cloud_record_id");
            // Only cloud_record_id and previous_eTag are read. The extra_info listed in the
            // dispatcher's description is not forwarded.
            string strPreviousETag = JsonHelper.GetStringByKey(msg.Request!.Params, "previous_eTag");

            LogHelper.Debug(LogConsts.AppTag, $"OnDeleteTodoRecordReq(),strTodoCloudRecordId:{strTodoCloudRecordId},strPreviousETag:{strPreviousETag}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.DeleteTodoRecord(msg.Id, strTodoCloudRecordId, strPreviousETag);
        }

        // {"method":"note_request_sync_full_todo_records", "request_id":唯一的请求id，int64,
        //  "params" : {"sync_extra_info":"全量同步待办记录的额外信息，采用key-value格式，多个key-value对之间采用&连接", "water_mark":"全量同步的水位标记，其由数字组成", "limit_num":"分页每页记录数"} }
        private void OnSyncFullTodoRecordsReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取同步的额外信息
            string strSyncExtraInfo = JsonHelper.GetStringByKey(msg.Request!.Params, "sync_extra_info");
            // 从 params 中获取水位标记
            string strWaterMark = JsonHelper.GetStringByKey(msg.Request!.Params, "water_mark");
            // 从 params 中获取每页记录数
            int iLimitNum = JsonHelper.GetValueByKey<int>(msg.Request!.Params, "limit_num");

            // water_mark stays a string although it is described as digits, so no numeric type
            // limits its length here. limit_num is forwarded as read.
            LogHelper.Debug(LogConsts.AppTag, $"OnSyncFullTodoRecordsReq(),strSyncExtraInfo:{strSyncExtraInfo},strWaterMark:{strWaterMark},iLimitNum:{iLimitNum}");

            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.SyncFullTodoRecords(msg.Id, strSyncExtraInfo, strWaterMark, iLimitNum);
        }

        // {"method":"note_request_recording_to_text", "request_id":唯一的请求id，int64,
        //  "params" : {"input_recording_file_path":"录音 / 视频文件的本地绝对路径", "voice_duration":"录音音频的音频时长(单位毫秒)", "begin_recording_time":"开始录音时间(iso8601格式且带时区的日期时间字符串，如 2025-12-25T10:15:20+08:00)" "end_recording_time":"结束录音时间(iso8601格式且带时区的日期时间字符串，如 2025-12-25T10:15:29+08:00)"} }
        private void OnRecordingToTextReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

        }

        // {"method":"note_request_recording_summary", "request_id":唯一的请求id，int64,
        //  "params" : {"input_recording_file_path":"录音/视频文件的本地绝对路径","voice_duration":"录音音频的音频时长(单位毫秒)","begin_recording_time":"开始录音时间(iso8601格式且带时区的日期时间字符串，如 2025-12-25T10:15:20+08:00)" "end_recording_time":"结束录音时间(iso8601格式且带时区的日期时间字符串，如 2025-12-25T10:15:29+08:00)"} }
        private void OnRecordingSummaryReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

        }

        // {"method":"note_request_insert_text_to_note", "request_id":唯一的请求id，int64,
        //  "params" : {"user_call_content":"用户语音指令的文字表达", "ai_text_content":"小爱文本类消息内容", "note_tag":"小米笔记的tag，必须传输参数且不能为空"} }
        private void OnInsertTextToNoteReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

        }

        // {"method":"note_request_modify_note_by_ai", "request_id":唯一的请求id，int64,
        //  "params" : {"user_call_content":"用户语音指令的文字表达", "ai_text_content":"小爱文本类消息内容", "note_id":"小米笔记的ID必须传输参数且不能为空", "note_tag":"小米笔记的tag，必须传输参数且不能为空"} }
        private void OnModifyNoteByAiReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

        }

        private async Task<string> ResolveHtmlImagesToBase64ForPdfAsync(string html, string baseDirectory)
        {
            // Captures the quoted src of each <img> tag, ignoring case. The matches come from the
            // original HTML before any replacement, so edits to processedHtml do not change which
            // tags are visited.
            var imgRegex = new Regex(@"<img\s+[^>]*src=[""'](?<src>[^""']+)[""'][^>]*>", RegexOptions.IgnoreCase);
            var matches = imgRegex.Matches(html);

            string processedHtml = html;

            // src is declared outside the loop so that the catch block can log the source that
            // failed.
            string src = "";
            foreach (Match match in matches)
            {
                try
                {
                    string originalTag = match.Value;
                    // Remote http and https sources are left as they are. Every other src, whether
                    // relative or absolute, is treated as a local file.
                    src = match.Groups["src"].Value;

                    // 跳过在线图片与短链
                    if (src.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                        src.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // 处理本地相对路径图片
                    string base64Data = "";

                    // 解码URL编码字符（例如把 %20 转回空格）
                    string unescapedSrc = Uri.UnescapeDataString(src);

                    // 组合绝对物理路径
                    string absolutePath = Path.GetFullPath(Path.Combine(baseDirectory, unescapedSrc));

                    // The src is URL-decoded and resolved against the Markdown file's folder; an
                    // absolute src passes through Path.Combine unchanged. Example: baseDirectory
                    // D:\n and src img%20a.png resolve to D:\n\img a.png.
                    if (File.Exists(absolutePath))
                    {
                        byte[] imageBytes = await File.ReadAllBytesAsync(absolutePath);
                        // The extension is lowercased and stripped of its dot to match
                        // GetMimeTypeFromExtension's keys. Example: photo.JPG gives jpg and then
                        // image/jpeg.
                        string ext = Path.GetExtension(absolutePath).TrimStart('.').ToLower();
                        string mimeType = GetMimeTypeFromExtension(ext);
                        base64Data = $"data:{mimeType};base64,{Convert.ToBase64String(imageBytes)}";
                    }
                    else
                    {
                        // A missing image is only logged; its tag keeps the original src.
                        LogHelper.Warn(LogConsts.AppTag, $"Local image not found: {absolutePath}");
                    }

                    // 替换配置中的 src 属性为 Base64
                    if (!string.IsNullOrEmpty(base64Data))
                    {
                        // Only the src attribute inside this tag is rewritten. The whole original
                        // tag text is then replaced in the HTML built so far, and string.Replace
                        // swaps every identical copy of that tag at once.
                        string newTag = Regex.Replace(originalTag,
                            @"src=[""'](?<src>[^""']+)[""']",
                            $"src=\"{base64Data}\"",
                            RegexOptions.IgnoreCase);

                        processedHtml = processedHtml.Replace(originalTag, newTag);
                    }
                }
                catch(Exception e)
                { 
                    // A failure on one image is logged and the loop moves on, so one unreadable
                    // file does not stop the export.
                    LogHelper.Error(LogConsts.AppTag, $"ResolveHtmlImagesToBase64Async() Failed to process local image: {src}. Exception: {e.Message}");
                }
            }

            return processedHtml;
        }

        /// <summary>
        /// Maps a lowercase extension without its dot to a MIME type for the data URI. Unknown
        /// extensions fall back to application/octet-stream.
        /// </summary>
        private string GetMimeTypeFromExtension(string ext)
        {
            return ext switch
            {
                "png" => "image/png",
                "jpg" or "jpeg" => "image/jpeg",
                "gif" => "image/gif",
                "svg" => "image/svg+xml",
                "webp" => "image/webp",
                "bmp" => "image/bmp",
                _ => "application/octet-stream"
            };
        }

        /// <summary>
        /// Converts one Markdown file into a PDF at outputPath. Markdig produces HTML, local images
        /// are inlined as base64, and the result is wrapped in a styled page, written to a
        /// temporary HTML file beside the input and printed by HtmlToPdfHost. The method refuses to
        /// overwrite an existing output and returns SrcFileNotExist or DestFileAlreadyExist before
        /// doing any work.
        /// </summary>
        private async Task<NoteExportResult> ExportNoteToPdfFileAsync(string inputFilePath, string outputPath)
        {
            var result = NoteExportResult.NoteExportResult_Success;
            if (!File.Exists(inputFilePath))
            {
                LogHelper.Error(LogConsts.AppTag, $"ExportNoteToPdfFile(),inputFilePath= {inputFilePath} not exist");
                return NoteExportResult.NoteExportResult_SrcFileNotExist;
            }
            if (File.Exists(outputPath))
            {
                LogHelper.Error(LogConsts.AppTag, $"ExportNoteToPdfFile(),outputPath= {outputPath} already exist");
                return NoteExportResult.NoteExportResult_DestFileAlreadyExist;
            }

            // The whole note is read into memory as text before conversion.
            var markdownContent = File.ReadAllText(inputFilePath);

            // UseAdvancedExtensions turns on tables, task lists and the other bundled extensions,
            // whose output the CSS below styles.
            var pipeline = new MarkdownPipelineBuilder()
                .UseAdvancedExtensions() // 关键设置
                .Build();
            // 1. 将 Markdown 转换为 Html
            var fullHtml = Markdig.Markdown.ToHtml(markdownContent,pipeline);

            // 2. 将已经解析好的含有 Tasklist 的干净 HTML 交给图像清洗方法
            // 图像base64编码——只能转为静态图片写入PDF（PDF内的视频图标本质还是图片）
            string processedHtml = await ResolveHtmlImagesToBase64ForPdfAsync(fullHtml, Path.GetDirectoryName(inputFilePath)); // 以输入的目录为基准

            // The CSS keeps content within the page width and stops images, and paragraphs that
            // contain them, from splitting across pages. The braces are doubled because this is an
            // interpolated string, and processedHtml is inserted as raw HTML.
            var htmlDocument = $@"
                <!DOCTYPE html>
                <html>
                <head>
                    <meta charset='utf-8'>
                    <style>
                        /* =================【1. 新增：全局盒模型与防撑宽安全机制】================= */
                        * {{
                            box-sizing: border-box !important; /* 强制所有元素宽度包含边距，防止撑破 PDF 页面 */
                        }}

                        body {{ 
                            font-family: 'Microsoft YaHei', sans-serif; 
                            line-height: 1.6; 
                            padding: 20px; 
                            color: #333; 
                            width: 100% !important;            /* 锁死主体宽度为 100% 页面宽度 */
                            max-width: 100% !important;
                            overflow-x: hidden !important;     /* 物理上禁止水平溢出 */
                            word-wrap: break-word;             /* 强制长文本自动折行 */
                        }}

                        table {{ 
                            border-collapse: collapse; 
                            width: 100% !important;            /* 限制表格最大宽度 */
                            max-width: 100% !important;
                            margin-bottom: 20px; 
                            table-layout: fixed;               /* 强行等宽换行，防止超宽表格撑大画布 */
                            word-break: break-all;
                        }}
                        th, td {{ border: 1px solid #ddd; padding: 8px; }}
                        th {{ background-color: #f5f5f5; }}
                        code {{ background-color: #f4f4f4; padding: 2px 4px; border-radius: 4px; word-break: break-all; }}
        
                        pre {{ 
                            background-color: #f4f4f4; 
                            padding: 15px; 
                            border-radius: 5px; 
                            overflow-x: auto; 
                            white-space: pre-wrap !important;  /* 强制代码块超长时折行，防止撑宽页面 */
                            word-break: break-all;
                        }}
        
                        /* =================【2. 核心优化：防跨页 + 强力宽度自适应】================= */
                        img {{ 
                            /* 宽度锁死：强制限制最大宽度不超过 A4 纸可打印边界，解决右侧被切断的问题 */
                            max-width: 100% !important;
                            width: auto !important;             /* 必须为 auto，配合 max-width 实现自动缩小，防止强行拉伸 */

                            /* 高度锁死：限制单张图片最大高度，解决图片过高导致跨页被切断的问题 */
                            max-height: 800px !important; 
                            height: auto !important;            /* 🚨 极其重要：必须是 !important 的 auto，才能保证宽度缩小后高度等比例缩小，图片不被压扁 */

                            /* 布局与排版 */
                            display: block !important;          /* 强行转为块级元素，使 break-inside 在排版引擎中 100% 生效 */
                            margin: 10px auto !important;       /* 居中对齐，上下留出空白 */
                            page-break-inside: avoid !important;/* 旧版浏览器兼容 */
                            break-inside: avoid !important;     /* 现代标准：避免元素内部被分页线切断 */
                        }} 

                        /* Markdown 转换后，图片默认会被包裹在 <p> 标签中，
                           通过 CSS 伪类 :has，如果段落内含有图片，则整个段落禁止跨页切断 */
                        p:has(img) {{
                            page-break-inside: avoid !important;
                            break-inside: avoid !important;
                        }}
                        /* ======================================================= */
                    </style>
                </head>
                <body>{processedHtml}</body>
                </html>";
            // 生成当前任务的绝对唯一标识符 (例如：时间戳)
            string taskId = DateTime.Now.ToString("yyyyMMddHHmmss");
            // taskId is the local time to the second, so the temporary file name changes with the
            // input name and the second. Example: memo.md in D:\n gives D:\n\temp_memo_ followed
            // by 14 digits and .html.
            string fileName = Path.GetFileNameWithoutExtension(inputFilePath);

            // 2. 获取原始文件的物理存放目录（例如：D:\Notes\Markdown_Cache\）
            string baseDirectory = Path.GetDirectoryName(inputFilePath) ?? string.Empty;

            // 3. 拼接出唯一的临时 HTML 文件绝对路径
            string tempHtmlPath = Path.Combine(baseDirectory, $"temp_{fileName}_{taskId}.html");
            // Filled in from the host inside the using block, so finally can still remove the
            // folder after the host is disposed, including when printing throws.
            string currentUdfPath = ""; // 用于接收公开的环境数据文件夹路径

            try
            {
                // The page is written next to the Markdown file, so any relative reference that
                // was not inlined still resolves from the same folder.
                File.WriteAllText(tempHtmlPath, htmlDocument);
                LogHelper.Debug(LogConsts.AppTag, $"ExportNoteToPdfFileAsync(),tempHtmlPath:{tempHtmlPath}");

                // 注：将Webview2环境数据文件夹路径放在XiaomiNote自己的子目录里，方便清理
                using (var pdfHost = new HtmlToPdfHost())
                {
                    // WebViewEnvironmentPath is read before printing, so the folder path is known
                    // even if PrintToPdfAsync throws.
                    currentUdfPath = pdfHost.WebViewEnvironmentPath;
                    var resultPrint= await pdfHost.PrintToPdfAsync(tempHtmlPath, outputPath);
                    LogHelper.Debug(LogConsts.AppTag, $"ExportNoteToPdfFileAsync(), currentUdfPath=" + currentUdfPath + ",pdfHost.PrintToPdfAsync() completed.");

                    // A print failure is logged with the host's message and becomes
                    // NoteExportResult_Error.
                    if (!resultPrint.IsSuccess)
                    {
                        LogHelper.Error(LogConsts.AppTag, $"ExportNoteToPdfFile(), resultPrint.Message= {resultPrint.Message}");
                        result = NoteExportResult.NoteExportResult_Error;
                    }
                }

                LogHelper.Debug(LogConsts.AppTag, $"ExportNoteToPdfFileAsync() end");
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, $"ExportNoteToPdfFile(),catch exception= {e.Message}");
                result = NoteExportResult.NoteExportResult_Error;
                // Returning from catch still runs finally, so the temporary HTML and the data
                // folder are cleaned up on failure too.
                return result;
            }
            finally
            {
                // 清理 Host 自己刚创建的那份超大的 HTML 临时文件
                if (File.Exists(tempHtmlPath))
                {
                    // Cleanup errors are only logged; they do not change the export result.
                    try
                    {
                        File.Delete(tempHtmlPath);
                        LogHelper.Debug(LogConsts.AppTag, $"ExportNoteToPdfFileAsync(),begin delete {tempHtmlPath}");
                    }
                    catch
                    {
                        LogHelper.Error(LogConsts.AppTag, $"ExportNoteToPdfFile(),delete {tempHtmlPath} fail");
                    }
                }

                // 删除控件状态历史记录文件夹 (大约12.3MB)
                if (!string.IsNullOrEmpty(currentUdfPath))
                {
                    // The data folder is deleted on a background task after a 3000 ms delay, which
                    // gives the WebView2 processes time to release its files. The method returns
                    // without waiting for this, and a failed delete is only logged.
                    _ = Task.Run(async () =>
                    { 
                        try
                        {
                            // 稍作延时确保 WebView2 后台进程彻底释放文件句柄
                            await Task.Delay(3000);

                            if (Directory.Exists(currentUdfPath))
                            {
                                Directory.Delete(currentUdfPath, true);
                                LogHelper.Debug(LogConsts.AppTag, $"Cleaned scoped UDF folder: {currentUdfPath}");
                            }
                        }
                        catch
                        {
                            LogHelper.Error(LogConsts.AppTag, $"ExportNoteToPdfFileAsync(),delete currentUdfPath= {currentUdfPath} fail");
                        }
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// 将 HTML 中所有本地明文物理图片路径解析为标准 file:/// 路径
        /// </summary>
        private static string ResolveHtmlImagePaths(string html, string baseDirectory)
        {
            // 匹配所有的 <img src="...">，无论是双引号还是单引号
            string pattern = @"<img\s[^>]*?src=[""']([^""']+)[""'][^>]*>";

            return Regex.Replace(html, pattern, match =>
            {
                string originalSrc = match.Groups[1].Value;

                // 1. 跳过网络图片和 Data Base64 图片
                if (originalSrc.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                    originalSrc.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
                    originalSrc.StartsWith("data:", StringComparison.OrdinalIgnoreCase) ||
                    originalSrc.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    return match.Value;
                }

                // 2. 处理本地相对路径 (兼容中文和 URL 编码的路径)
                string unescapedSrc = Uri.UnescapeDataString(originalSrc);
                string absolutePath = Path.GetFullPath(Path.Combine(baseDirectory, unescapedSrc));

                // 3. 验证文件存在并转换为严谨的绝对 file:// URI (e.g. file:///D:/Images/logo chart.png)
                if (File.Exists(absolutePath))
                {
                    // Uri 类会自动处理盘符斜杠、空格转义(%20) 和中文路径编码
                    string fileUri = new Uri(absolutePath).AbsoluteUri;

                    // 替换标签中原始的 src 为标准的 file:/// 绝对路径
                    return match.Value.Replace(originalSrc, fileUri);
                }

                return match.Value;
            });
        }

        /// <summary>
        /// Converts one Markdown file to a new .docx at outputPath. Task-list boxes in the Markdown
        /// AST become text symbols, the HTML gets absolute file image paths, and HtmlToOpenXml
        /// elements are appended to an empty body. The existence checks match the PDF path, and any
        /// exception inside becomes NoteExportResult_Error.
        /// </summary>
        private NoteExportResult ExportNoteToDocxFile(string inputFilePath, string outputPath)
        {
            var result = NoteExportResult.NoteExportResult_Success;
            if (!File.Exists(inputFilePath))
            {
                LogHelper.Error(LogConsts.AppTag, $"ExportNoteToDocxFile(),inputFilePath= {inputFilePath} not exist");
                return NoteExportResult.NoteExportResult_SrcFileNotExist;
            }
            if (File.Exists(outputPath))
            {
                LogHelper.Error(LogConsts.AppTag, $"ExportNoteToDocxFile(),outputPath= {outputPath} already exist");
                return NoteExportResult.NoteExportResult_DestFileAlreadyExist;
            }

            try
            {
                // Image paths resolve against the Markdown file's own folder, which for a zip
                // export is the unpacked folder.
                string baseDirectory = Path.GetDirectoryName(inputFilePath);
                var markdown = File.ReadAllText(inputFilePath);


                // 1. 构建支持任务列表等高级特性的 Markdig 管道
                var pipeline = new MarkdownPipelineBuilder()
                    .UseAdvancedExtensions()
                    .UseTaskLists() // 👈 关键：显式加载任务列表扩展
                    .Build();

                // 2. 解析为文档对象模型 (AST)
                var document = Markdig.Markdown.Parse(markdown, pipeline);

                // 3. 遍历 AST，找到所有的 TaskList（任务列表），并替换复选框
                var taskLists = document.Descendants<Markdig.Extensions.TaskLists.TaskList>().ToList();
                // Descendants is copied with ToList first because ReplaceBy changes the tree, and
                // changing it during a live walk would disturb the iteration. Each task-list
                // marker becomes a literal ☑ when Checked is true and ☐ otherwise, so the checkbox
                // reaches Word as plain text.
                foreach (var taskList in taskLists)
                {
                    // 如果 Checked 为 true 则是勾选 (☑)，否则是空框 (☐)
                    string symbol = taskList.Checked ? "☑" : "☐";

                    // 替换为常用的文本符号字符，或者你可以换成你之前的 ZapfDingbats 字体符号
                    taskList.ReplaceBy(new LiteralInline(symbol));
                }

                // 4. 将处理后的 AST 重新转换解析为标准闭合的 HTML 
                string cleanHtml = ResolveHtmlImagePaths(Markdig.Markdown.ToHtml(document, pipeline), baseDirectory);

                // 将 ZapfDingbats 中等宽字体占位空格字符转换为标准 HTML 空格
                cleanHtml =  Regex.Replace(cleanHtml, "\\u2062", "&nbsp;");
                LogHelper.Debug(LogConsts.AppTag, "ExportNoteToDocxFile(),ResolveHtmlImagePaths()");

                // WordprocessingDocument.Create creates the file at outputPath right away. The
                // main part starts with an empty Body, and the converted elements are appended to
                // it in order.
                using (WordprocessingDocument wordDocument = WordprocessingDocument.Create(outputPath, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                {
                    MainDocumentPart mainPart = wordDocument.AddMainDocumentPart();
                    mainPart.Document = new DocumentFormat.OpenXml.Wordprocessing.Document(new DocumentFormat.OpenXml.Wordprocessing.Body());

                    // --- 步骤 2：初始化 HtmlConverter ---
                    var converter = new HtmlConverter(mainPart);

                    // 必须使用 Parse 方法将解析到的元素追加/添加到 Word 主体 Body 中
                    var generatedElements = converter.Parse(cleanHtml);

                    // HtmlConverter.Parse returns the elements without inserting them, so each one
                    // has to be appended to the body here. Without this loop the saved document
                    // would have an empty body.
                    foreach (var element in generatedElements)
                    {
                        // DocumentFormat.OpenXml.Wordprocessing.Body 实现了 OpenXmlElement.Append
                        mainPart.Document.Body.Append(element);
                    }

                    // 必须加上这一行，强制执行文档动作记录并同步到物理文件系统，否则会生成空包
                    mainPart.Document.Save();
                    LogHelper.Debug(LogConsts.AppTag, "ExportNoteToDocxFile(),mainPart.Document.Save()");
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, $"ExportNoteToDocxFile(),catch exception= {e.Message}");
                result = NoteExportResult.NoteExportResult_Error;
            }

            return result;
        }

        // {"method":"note_request_export_note", "request_id":唯一的请求id，int64, "params":{"export_type":"导出文件类型 pdf|docx", "input_markdown_file_path":"导出的小米笔记文件(.md或.zip)绝对路径", "output_file_path":"导出生成的pdf|word文档绝对路径"} }
        private async void OnExportNoteReq(JsMessage msg)
        {
            // async void, so nothing awaits this handler. Every outcome, including a missing
            // input, ends in one status reply before cleanup.
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取导出类型 exportType:pdf|docx
            // 从 params 中获取导出笔记文件(.md或.zip)的绝对路径
            // 从 params 中获取导出生成的pdf|word文档绝对路径
            string strExportType = JsonHelper.GetStringByKey(msg.Request!.Params, "export_type");
            string strInputNotePath = JsonHelper.GetStringByKey(msg.Request!.Params, "input_markdown_file_path");
            string strOutputFilePath = JsonHelper.GetStringByKey(msg.Request!.Params, "output_file_path");

            LogHelper.Debug(LogConsts.AppTag, $"OnExportNoteReq(),strExportType:{strExportType},strInputNotePath:{strInputNotePath},strOutputFilePath:{strOutputFilePath}");

            // 导出结果状态码
            NoteExportResult resultStatus = NoteExportResult.NoteExportResult_Success;

            // 如果导出解压后笔记目录时出错，则删除解压目录，以免对后继处理产生影响
            string strDestUnzipFolderPath = "";

            // 生成相关的操作反馈消息
            string strRetMsgString;

            // A .md path is used directly. A .zip is unpacked into a sibling folder named after
            // the zip plus a 14-digit local timestamp, and must contain note.md at its top level.
            // The extension test is case-sensitive, so Note.MD gives NoteExportResult_InvalidExt.
            // Example: D:\n\memo.zip unpacks to D:\n\memo- plus the timestamp, and note.md inside
            // it is exported.
            if(File.Exists(strInputNotePath))
            {
                string strNoteFile = "";
                string strExt = System.IO.Path.GetExtension(strInputNotePath);
                if (strExt == ".md")
                {
                    strNoteFile = strInputNotePath;
                }
                else if (strExt == ".zip")
                {
                    string strInputZipFileFolder = System.IO.Path.GetDirectoryName(strInputNotePath);
                    string strInputZipFileName = System.IO.Path.GetFileNameWithoutExtension(strInputNotePath);
                    string formattedDateString = DateTime.Now.ToString("yyyyMMddHHmmss");
                    strDestUnzipFolderPath = strInputZipFileFolder + "\\" + strInputZipFileName + "-" + formattedDateString;
                    // The folder path is recorded before unpacking, so cleanup after the reply
                    // removes whatever was created even when UnzipPackage fails.
                    if (MainHelper.UnzipPackage(strInputNotePath, strDestUnzipFolderPath))
                    {
                        strNoteFile = strDestUnzipFolderPath +"\\note.md";
                        if(!System.IO.File.Exists(strNoteFile))
                        {
                            resultStatus = NoteExportResult.NoteExportResult_ZipNotContainKeyFile;
                            
                        }
                    }
                    else
                    { 
                        resultStatus = NoteExportResult.NoteExportResult_UnzipFail;
                    }
                }
                else
                {
                    resultStatus=NoteExportResult.NoteExportResult_InvalidExt;
                }

                // The exporter runs only if the input step succeeded. export_type must be exactly
                // pdf or docx; anything else gives ExportTypeNotSupport.
                if(resultStatus== NoteExportResult.NoteExportResult_Success)
                {
                    if (strExportType == "pdf")
                    {
                        resultStatus = await ExportNoteToPdfFileAsync(strNoteFile, strOutputFilePath);
                    }
                    else if (strExportType == "docx")
                    {
                        resultStatus = ExportNoteToDocxFile(strNoteFile, strOutputFilePath);
                    }
                    else
                    {
                        resultStatus = NoteExportResult.NoteExportResult_ExportTypeNotSupport;
                    }
                }
            }
            else
            {
                LogHelper.Error(LogConsts.AppTag, $"ExportNoteToDocxFile(),inputFilePath= {strInputNotePath} not exist");
                resultStatus = NoteExportResult.NoteExportResult_SrcFileNotExist;
            }

            LogHelper.Debug(LogConsts.AppTag, $"OnExportNoteReq(),resultStatus={resultStatus}");

            // The status is sent as the enum's integer value, so the page must use the same
            // numbering as NoteExportResult.
            strRetMsgString = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject
            {
                ["status"] =(int) resultStatus
            });

            // Cleanup follows the reply, so the page learns the result before the files are
            // removed.
            IocHelper.Services?.GetService<INoteWebViewService>()?.PostWebMessageAsJson(strRetMsgString);

            // 删除解压目录
            if (!String.IsNullOrEmpty(strDestUnzipFolderPath) && Directory.Exists(strDestUnzipFolderPath))
            {
                // The unpacked folder is removed on every path where it exists, after success or
                // failure.
                Directory.Delete(strDestUnzipFolderPath, true);
            }

            // 删除处理完成的笔记压缩包文件
            if (System.IO.File.Exists(strInputNotePath))
            {
                // The input file, .md or .zip, is deleted after every export attempt whatever the
                // status, so a retry needs the page to supply the file again.
                System.IO.File.Delete(strInputNotePath);
            }
        }

        // {"method":"note_request_send_mi_e2ee_sdk_captcha", "request_id":唯一的请求id，int64}
        private void OnSendMiE2eesdkCaptcha(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // Asks the service to send a verification code. No params are read and no reply is
            // posted here.
            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;
            xiaomi_note_service.SendMiE2eesdkCaptcha(msg.Id);
        }

        // {"method":"note_request_input_mi_e2ee_sdk_captcha", "request_id":唯一的请求id，int64,
        //  "params" : {"captcha":"英文字母和数字组成的验证码" } }
        private void OnInputMiE2eesdkCaptcha(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 从 params 中获取验证码
            string strCaptcha = JsonHelper.GetStringByKey(msg.Request!.Params, "captcha");

            // captcha is forwarded as received; its format is not checked here.
            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;
            xiaomi_note_service.InputMiE2eesdkCaptcha(msg.Id, strCaptcha);
        }

        // {"method":"note_request_get_e2ee_protect_state", "request_id":唯一的请求id，int64}
        private void OnGetE2eeProtectStatReq(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 将请求的msg.Id传到IocHelper中记录起来，以备态变化通知的时用
            IocHelper.GetService<RennoRen.Services.UI.Interface.IXiaomiNoteUiService>()?.SetMiE2eesdkStatusMsgId(msg.Id);

            // The request ID is stored through SetMiE2eesdkStatusMsgId before GetE2eeProtectStat
            // is called. The two steps use different services: the ID is still stored even when
            // IXiaomiNoteService is missing and the query is skipped.
            IXiaomiNoteService? xiaomi_note_service = IocHelper.Services?.GetService<IXiaomiNoteService>();
            if (xiaomi_note_service == null)
                return;

            xiaomi_note_service.GetE2eeProtectStat(msg.Id);
        }

        // {"method":"note_register_e2ee_protect_state_changed", "request_id":唯一的请求id，int64}
        private void OnE2eeProtectStateChangedReq(JsMessage msg)
        {
            // Registration only: stores msg.Id through SetE2eeProtectStateChangedMsgId. This ID is
            // kept apart from the one OnGetE2eeProtectStatReq stores for its own query.
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 将请求的msg.Id传到IocHelper中记录起来，以备态变化通知的时用
            IocHelper.GetService<RennoRen.Services.UI.Interface.IXiaomiNoteUiService>()?.SetE2eeProtectStateChangedMsgId(msg.Id);
        }

        // {"method":"note_register_update_entries", "request_id":唯一的请求id，int64}
        private void OnRegisterUpdateEntries(JsMessage msg)
        {
            // Registration only: stores msg.Id through SetUpdateEntriesMsgId. A missing UI service
            // drops the registration without a trace.
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 将请求的msg.Id传到IocHelper中记录起来，以备有笔记更新变化通知的时用
            IocHelper.GetService<RennoRen.Services.UI.Interface.IXiaomiNoteUiService>()?.SetUpdateEntriesMsgId(msg.Id);
        }

        // {"method":"note_register_update_folders", "request_id":唯一的请求id，int64}
        private void OnRegisterUpdateFolders(JsMessage msg)
        {
            // Registration only: stores msg.Id through SetUpdateFoldersMsgId, separate from the
            // entry-update registration. A missing UI service drops it without a trace.
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name},msg.ID:{msg.Id}");

            // 将请求的msg.Id传到IocHelper中记录起来，以备删除、创建、修改笔记文件夹变化通知的时用
            IocHelper.GetService<RennoRen.Services.UI.Interface.IXiaomiNoteUiService>()?.SetUpdateFoldersMsgId(msg.Id);
        }
    }
}
