/*
 * Routes JSON requests from the RAG web view to native actions and to the AIRag service.
 * OnMessageReceived matches the request method name and calls one handler. That handler reads
 * parameters from Params with the GetSubNode helpers, builds an AIRagCLR request tagged with the
 * message id, and passes it to SendMsgToService, which picks the IRagService method by the
 * request's static type name. File selection instead opens a dialog on the UI dispatcher and posts
 * the chosen files back to the web view, and opening a file launches it through the shell.
 * Services are looked up in the IocHelper container on each call, so no state is kept between
 * requests apart from the static lists.
 */
using AIRagCLR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Threading;
using XiaoaiAgent.Helper;
using XiaoaiAgent.Services.Business.Interface;
using XiaoaiAgent.Services.UI.Interface;
using RennoRen.Helper;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.Services.UI.Interface;

namespace RennoRen.JSNativeInterop.Handlers
{
    /// <summary>
    /// Rag消息处理器
    /// </summary>
    internal class RagMsgHandler : WebMsgHandler
    {

        /// <summary>
        /// Caption shown on the multi-select file dialog opened by OpenFileDialog.
        /// </summary>
        private static readonly string title_ = "选择要添加的文件";

        // 支持的文件类型列表
        private static readonly List<string> supportImageFormat =
        [
            "bmp",
            "dib",
            "jpeg",
            "jpg",
            "jpe",
            "jp2",
            "png",
            "webp",
            "avif",
            "pbm",
            "pgm",
            "ppm",
            "pxm",
            "pnm",
            "pfm",
            "sr",
            "ras",
            "tiff",
            "tif",
            "exr",
            "hdr",
            "pic"
        ];
        /// <summary>
        /// Extensions are stored without a leading dot and in lower case; GetFileFilter adds the
        /// "*." prefix itself. The image list above follows the same form.
        /// </summary>
        private static readonly List<string> supportAudioFormat =
        [
            "mp3",
            "wav",
            "m4a",
            "wma",
            "ogg",
            "aac",
            "m4r",
            "flac",
            "aiff",
            "gsm",
            "alac"
        ];
        /// <summary>
        /// The document list becomes the first filter pair in GetFileFilter, so it is the filter
        /// the dialog shows first.
        /// </summary>
        private static readonly List<string> supportDocFormat =
        [
            "xlsx",
            "xls",
            "csv",
            "doc",
            "docx",
            "pdf",
            "ppt",
            "pptx",
            "txt",
            "ini",
            "html",
            "xml",
            "json",
            "log",
            "bat",
            "cmd",
            "md",
            "markdown"
        ];

        // 拼接字符串
        private static string GetFileFilter()
        {
            // strTemp is reused for all three groups, so it must be reset to empty before each
            // loop, or one group's patterns would leak into the next.
            string strTemp = "";
            string imageFilter = "";
            foreach (string format in supportImageFormat)
            {
                // Each format gets a trailing separator, e.g. "mp3" and "wav" give "*.mp3;*.wav;".
                strTemp += "*." + format + ";";
            }
            // Dropping the last ';' turns "*.mp3;*.wav;" into "*.mp3;*.wav", so the pattern list
            // has no empty entry.
            strTemp = strTemp.TrimEnd(';');
            // A dialog filter pair is "label|patterns"; the patterns appear once inside the label
            // for display and once after the bar for matching.
            imageFilter = "图片文件 (" + strTemp + ")|" + strTemp;

            string audioFilter = "";
            strTemp = "";
            foreach (string format in supportAudioFormat)
            {
                strTemp += "*." + format + ";";
            }
            strTemp = strTemp.TrimEnd(';');
            audioFilter = "音频文件 (" + strTemp + ")|" + strTemp;

            string docFilter = "";
            strTemp = "";
            foreach (string format in supportDocFormat)
            {
                strTemp += "*." + format + ";";
            }
            strTemp = strTemp.TrimEnd(';');
            docFilter = "文档文件 (" + strTemp + ")|" + strTemp;

            // Pairs are joined with '|' in the order documents, images, audio, then a catch-all
            // "*.*". Changing the order changes which filter is selected by default.
            return docFilter + "|" + imageFilter + "|" + audioFilter + "|所有文件 (*.*)|*.*";
        }

        /// <summary>
        /// Runs the WPF open-file dialog modally and, when the user confirms, posts the chosen
        /// files to the web view under the same msgid. If the user cancels, nothing is posted. Any
        /// exception is logged and not rethrown. It has to run on the UI thread, which is why
        /// OnSelectFile calls it through the dispatcher.
        /// </summary>
        private void OpenFileDialog(long msgid)
        {
            try
            {


                // 创建打开文件对话框
                OpenFileDialog openFileDialog = new()
                {
                    Title = title_,
                    Multiselect = true,
                    Filter = GetFileFilter(),
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                };


                // 判断用户是否点击了确定按钮
                if (openFileDialog.ShowDialog() == true)                    
                {

                    // 获取选择的文件列表
                    string[] selectedFilePaths = openFileDialog.FileNames;

                    // Guard for an empty selection; in that case no response is posted either.
                    if (selectedFilePaths == null || selectedFilePaths.Length == 0)
                        return;

                    // Only paths that still exist on disk are kept. If every path is filtered out,
                    // an empty itemList is still sent.
                    List<SelectFileInfo> filePathList = [];

                    foreach( string path in selectedFilePaths)
                    {
                        // 获取选中的文件路径
                        if (path != null && File.Exists(path))
                        {
                            // The extension loses its dot, e.g. "C:\docs\a.pdf" gives name "a" and
                            // format "pdf". A file with no extension gets an empty format.
                            SelectFileInfo fileInfo = new()
                            {
                                fileallpath_ = path,
                                filename_ = Path.GetFileNameWithoutExtension(path),
                                fileextension_ = Path.GetExtension(path).Replace(".", ""),
                                filepath_ = path
                            };
                            // SendFilePathsToWebView reads filename_, fileextension_ and filepath_
                            // from each entry.
                            filePathList.Add(fileInfo);
                        }
                    }
                    // 调用方法处理文件路径
                    SendFilePathsToWebView(filePathList, msgid);
                }
            }
            catch (Exception ex)
            {
                // The exception message is logged and swallowed, so the web side receives no reply
                // for this msgid.
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", opent dialog failed, " + ex.Message, "OpenFileDialog", 131);
            }
        }

        /// <summary>
        /// Entry point for messages from the web view. The method string must match one of these
        /// literals exactly, including spelling and case. A null Request or an unknown method falls
        /// through every branch and the message is ignored without a log entry.
        /// </summary>
        public void OnMessageReceived(JsMessage msg)
        {
            // Knowledge base management: create, delete, rename and list.
            if (msg.Request?.Method == "rag_create_knowledgebase")
            {
                OnCreateKnowledgebase(msg);
            }
            else if (msg.Request?.Method == "rag_delete_knowledgebase")
            {
                OnDeleteKnowledgebase(msg);
            }
            else if (msg.Request?.Method == "rag_rename_knowledgebase")
            {
                OnRenameKnowledgebase(msg);
            }
            else if (msg.Request?.Method == "rag_get_knowledgebase_list")
            {
                OnGetKnowledgebaseList(msg);
            }
            else if (msg.Request?.Method == "rag_select_file")
            {
                // File operations inside a knowledge base follow, from selection and adding
                // through to listing.
                OnSelectFile(msg);
            }
            else if (msg.Request?.Method == "rag_add_file_to_knowledgebase")
            {
                OnAddFileToKnowledgebase(msg);
            }
            else if (msg.Request?.Method == "rag_add_url_to_knowledgebase")
            {
                OnAddUrlToKnowledgebase(msg);
            }
            else if (msg.Request?.Method == "rag_pause_file_paser")
            {
                OnPauseFileParsing(msg);
            }
            else if (msg.Request?.Method == "rag_start_file_paser")
            {
                OnStartFileParsing(msg);
            }
            else if (msg.Request?.Method == "rag_file_duplicate_name_knowledgebase")
            {
                OnFileDuplicateNameKnowledgebase(msg);
            }
            else if (msg.Request?.Method == "rag_delete_file_from_knowledgebase")
            {
                OnDeleteFileFromKnowledgebase(msg);
            }
            else if (msg.Request?.Method == "rag_copy_file_to_other_knowledgebase")
            {
                OnCopyFileToOtherKnowledgebase(msg);
            }
            else if (msg.Request?.Method == "rag_move_file_to_other_knowledgebase")
            {
                OnMoveFileToOtherKnowledgebase(msg);
            }
            else if (msg.Request?.Method == "rag_rename_file_from_knowledgebase")
            {
                OnRenameFileFromKnowledgebase(msg);
            }
            else if (msg.Request?.Method == "rag_get_file_list")
            {
                OnGetFileList(msg);
            }
            else if (msg.Request?.Method == "rag_submit_ai_question")
            {
                // Question and answer handling.
                OnSubmitQuestion(msg);
            }
            else if (msg.Request?.Method == "rag_copy_respond")
            {
                OnCopyRespond(msg);
            }
            else if (msg.Request?.Method == "rag_delete_session")
            {
                // Session management requests.
                OnDeleteSession(msg);
            }
                else if (msg.Request?.Method == "rag_get_session_context")
            {
                OnGetSessionContext(msg);
            }
            else if (msg.Request?.Method == "rag_create_new_session")
            {
                OnCreateNewSession(msg);
            }
            else if(msg.Request?.Method == "rag_stop_session")
            {
                OnStopSession(msg);
            }
            else if (msg.Request?.Method == "rag_delete_all_session")
            {
                OnDeleteAllSession(msg);
            }
            else if(msg.Request?.Method == "rag_open_file")
            {
                // Local actions that either stay in this process or go to a different service
                // entry.
                OnOpenFile(msg);
            }else if(msg.Request?.Method == "rag_get_kbdata_count")
            {
                OnGetKbDataSize(msg);
            }
            else if(msg.Request?.Method=="rag_retry_startservice")
            {
                OnRetryStartService(msg);
            }
            else if (msg.Request?.Method == "rag_ques_input_notify")
            {
                OnQuesInputNotify(msg);
            }
        }

        // 发送路径数据到 WebView2
        private void SendFilePathsToWebView(List<SelectFileInfo> filePaths, long msgid)
        {
            // Each file becomes an object with name, format, path and size; the size comes from
            // MainHelper.GetFileSize on the stored path.
            JsonArray jsonArray = [];
            foreach (var filePath in filePaths)
            {
                // 将路径添加到 JSON 数组
                jsonArray.Add(new JsonObject
                {
                    ["name"] = filePath.filename_,
                    ["format"] = filePath.fileextension_,
                    ["path"] = filePath.filepath_,
                    ["size"] = MainHelper.GetFileSize(filePath.filepath_),
                });
            }

            // 创建 JSON 对象
            JsonObject res = new()
            {
                ["code"] = 0,
                ["message"] = "success",
                ["itemList"] = jsonArray
            };

            // 序列化为 JSON 字符串
            var strJson = JsonHelper.GenerateJsResponseJsonText(msgid, res, 0);
            LogHelper.Trace(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod().Name + " : " + strJson, "SendFilePathsToWebView", 265);

            // If the container or the web view service cannot be resolved, the ?. chain skips the
            // post and the web side gets no reply.
            RennoRen.Helper.IocHelper.Services?.GetService<IRagWebViewService>()?.PostWebMessageAsJson(strJson);
        }

        #region static methods

        /// <summary>
        /// Returns the named parameter as text, or null when the request, its Params, or the key is
        /// absent, or when the value is blank. A JSON string value comes back as its plain text. An
        /// array or object comes back as JSON text, which is how handlers receive "itemList" and
        /// later reparse it. A blank key throws ArgumentNullException instead of returning null.
        /// </summary>
        public static string? GetSubNodeAsString(JsRequest? request, string subNode)
        {
            // 检查参数合法性
            if (string.IsNullOrWhiteSpace(subNode))
                throw new ArgumentNullException(nameof(subNode), "子节点键名不可为空");

            // 第一步：尝试查找Params中是否存在指定的子节点
            // 如果不存在或Params为null，直接返回null
            JsonNode? value = null;
            // The comparison with true folds both a null chain and a missing key into the same
            // early return.
            if (request?.Params?.TryGetPropertyValue(subNode, out value) != true)
            {
                return null;
            }

            // 第二步：将查找到的节点值转换为字符串返回
            // 使用ToString()方法确保返回的是字符串格式
            string? result = value?.ToString();

            // 空白字符串视为null
            return !string.IsNullOrWhiteSpace(result) ? result : null;
        }

        /// <summary>
        /// Parses the parameter as a whole number after trimming. For example " 42 " gives 42,
        /// while "4.5", "abc" or a missing key give null. Values outside the int range also fail
        /// TryParse and give null.
        /// </summary>
        public static int? GetSubNodeAsInt(JsRequest? request, string subNode)
        {
            // 第一步：调用GetSubNodeAsString获取原始字符串值
            string? stringValue = GetSubNodeAsString(request, subNode);

            // 第二步：尝试将字符串转换为int类型
            // 使用TryParse避免因转换失败抛出异常，更安全的做法
            if (stringValue != null && int.TryParse(stringValue.Trim(), out int intValue))
            {
                // Only values that TryParse accepts get here; every other case falls through to
                // null.
                return intValue;
            }

            // 第三步：若转换失败或原始字符串为null，返回null
            return null;
        }

        /// <summary>
        /// Reads the parameter as a three-state flag: true or false when it can be interpreted,
        /// null otherwise. Callers such as OnSubmitQuestion treat null as false.
        /// </summary>
        public static bool? GetSubNodeAsBool(JsRequest? request, string subNode)
        {
            // 第一步：调用GetSubNodeAsString获取原始字符串值
            string? stringValue = GetSubNodeAsString(request, subNode);

            // A missing or blank parameter stays null rather than defaulting to false.
            if (stringValue == null)
                return null;

            // 去除首尾空格，统一格式
            string trimmedValue = stringValue.Trim();

            // 尝试直接转换为bool类型
            // 对于"True"/"False"、"true"/"false"等字符串，TryParse可处理大小写
            if (bool.TryParse(trimmedValue, out bool result))
            {
                // "true", "TRUE" and "False" are all accepted here, because bool.TryParse ignores
                // case.
                return result;
            }

            // 若直接转换失败，数字1视为true，其他数字视为false
            if (int.TryParse(trimmedValue, out int intValue))
            {
                // Numeric fallback: "1" gives true, while "0", "2" or "-1" all give false. Text
                // that is neither a bool nor an int, such as "yes", goes on to return null.
                return intValue == 1;
            }

            // 第三步：若所有转换尝试均失败，返回null
            return null;
        }

        #endregion

        /// <summary>
        /// 重新初始化服务
        /// </summary>
        /// <param name="msg"></param>
        private void OnRetryStartService(JsMessage msg)
        {
            // Logged at error level so that retries stand out in the log. The request content is
            // not read.
            LogHelper.Error(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name + ", retry start service", "OnRetryStartService", 318);
            // Goes straight to the AIRagCLRWrapper singleton instead of through IRagService and
            // SendMsgToService, so the service lookup and exception logging in SendMsgToService do
            // not apply here.
            AIRagCLRWrapper.GetInstance().RagServiceInitModel();
        }

        /// <summary>
        /// 发送输入提问框已输入消息
        /// </summary>
        /// <param name="msg"></param>
        private void OnQuesInputNotify(JsMessage msg)
        {
            // Sends a warm-up submission when the user types in the question box. Only msgid
            // carries data; every text field is empty and isThinking is false.
            LogHelper.Trace(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnQuesInputNotify", 325);
            // 构建并发送输入通知请求
            CSSubmitAiQuestionReq req = new()
            {
                msgid = msg.Id,
                id = "",
                isThinking = false,
                queryWord = "",
                sessionId = "",
                queId = "",
                ansId = "",
                submit_type = CSSubmitType.ST_WARMUP
            };
            // Sent as a CSSubmitAiQuestionReq, so it reaches IRagService.SubmitAiQuestion with
            // submit_type ST_WARMUP.
            SendMsgToService(req);
        }
        #region kownledge base management

        /// <summary>
        /// Single gateway to IRagService. The method is chosen from typeof(T).Name, which is the
        /// compile-time type argument, not the runtime type. A request passed as a variable of type
        /// object would therefore hit the default branch. Every failure path logs and returns, and
        /// exceptions from the service are caught here, so handlers never see them.
        /// </summary>
        private void SendMsgToService<T>(T req)
        {
            // For value-type arguments this test is always false; for reference types it stops a
            // null from reaching the cast.
            if (req == null)
            {
                LogHelper.Error(GetType().Name, "-->" + MethodInfo.GetCurrentMethod()?.Name + ", req is null", "SendMsgToService", 344);
                return;
            }
            // The service is resolved anew on every call; a missing container or registration only
            // logs.
            IRagService? service = RennoRen.Helper.IocHelper.Services?.GetService<IRagService>();
            if (service == null)
            {
                LogHelper.Error(GetType().Name, "-->" + MethodInfo.GetCurrentMethod()?.Name + ", service is null", "SendMsgToService", 351);
                return;
            }
            try
            {

                var reqType = typeof(T);
                // Matching is by simple type name only. A new request type needs its own case here
                // and a matching IRagService method, or it will be logged and dropped by the
                // default branch.
                switch (reqType.Name)
                {
                    case "CSRagOperationReq":
                        // Casting through object is needed because a generic T cannot be cast
                        // directly to a concrete class.
                        service.RagOperation((CSRagOperationReq)(object)req);
                        break;
                    case "CSPauseKnowledgebaseReq":
                        service.PauseKnowledgebase((CSPauseKnowledgebaseReq)(object)req);
                        break;
                    case "CSSubmitAiQuestionReq":
                        service.SubmitAiQuestion((CSSubmitAiQuestionReq)(object)req);
                        break;
                    case "CSRagSessionOperatorReq":
                        service.SessionOperator((CSRagSessionOperatorReq)(object)req);
                        break;
                    case "CSStopSessionReq":
                        service.StopSession((CSStopSessionReq)(object)req);
                        break;
                    case "CSCopyRespondReq":
                        service.CopyRespond((CSCopyRespondReq)(object)req);
                        break;
                    case "CSGetKbDataSizeReq":
                        service.GetKbDataSize((CSGetKbDataSizeReq)(object)req);
                        break;
                    default:
                        // Reached for any request type not listed above; the request is dropped
                        // after logging.
                        LogHelper.Error(GetType().Name, "-->" + MethodInfo.GetCurrentMethod()?.Name + ", reqType is null", "SendMsgToService", 382);
                        break;
                }
            }catch(Exception ex)
            {
                // Only the exception message is logged; the stack trace is lost, and the caller
                // continues as if the call had succeeded.
                LogHelper.Error(GetType().Name, "-->" + MethodInfo.GetCurrentMethod()?.Name + ", 调用服务方法失败：" + ex.Message, "SendMsgToService", 388);
            }
        }

        /// <summary>
        /// 创建知识库
        /// </summary>
        /// <param name="msg"></param>
        private void OnCreateKnowledgebase(JsMessage msg)
        {
            LogHelper.Trace(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnCreateKnowledgebase", 393);

            // Every handler starts with this check, because GetSubNodeAsString would otherwise
            // return null for every key.
            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnCreateKnowledgebase", 396);
                return;
            }
            // 读取请求参数
            string? kbid = GetSubNodeAsString(msg.Request, "id");
            string? kbname = GetSubNodeAsString(msg.Request, "name");
            LogHelper.Trace(GetType().Name,
                $"-->{MethodInfo.GetCurrentMethod().Name} :ID: {kbid}, name: {kbname}", "OnCreateKnowledgebase", 403);

            // Both values must be present and non-blank, since GetSubNodeAsString maps blank text
            // to null. The id comes from the web side; it is not generated here.
            if (kbid != null && kbname != null)
            {
                // 构建并发送创建知识库请求
                CSRagOperationReq req = new()
                {
                    msgid = msg.Id,
                    srckbid = "",
                    opttype = OperationType.OT_ADD,
                    kbinfo = [new KBInfo { id = kbid, name = kbname ,
                        filetype = FileType.FT_BASE,createtime = DateTimeOffset.UtcNow.ToUnixTimeSeconds()} ]
                };
                // createtime above is seconds since the Unix epoch in UTC, and filetype FT_BASE
                // marks the entry as a knowledge base rather than a file.
                SendMsgToService(req);
            }
            else
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", id or name is null", "OnCreateKnowledgebase", 422);

            }

        }

        /// <summary>
        /// 删除知识库
        /// </summary>
        /// <param name="msg"></param>
        private void OnDeleteKnowledgebase(JsMessage msg)
        {
            // itemList is expected to be a JSON array of knowledge base ids, e.g. ["kb1","kb2"],
            // which produces one OT_DELETE entry per id.
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnDeleteKnowledgebase", 428);

            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnDeleteKnowledgebase", 431);
                return;
            }
            // 从请求中获取知识库ID列表
            string? itemList = GetSubNodeAsString(msg.Request, "itemList");
            JsonArray jsonArray = [];
            // A missing or blank itemList stops here without sending anything.
            if (string.IsNullOrWhiteSpace(itemList))
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", ids is null", "OnDeleteKnowledgebase", 439);
                return;
            }
            // Invalid JSON makes JsonNode.Parse throw, and nothing in this handler catches it.
            // Valid JSON that is not an array leaves jsonArray empty, so a delete request with no
            // entries is still sent.
            if (JsonNode.Parse(itemList) is JsonArray jsonArray1)
                jsonArray = jsonArray1;
            List<string> deletedIds = [];
            if (jsonArray != null)

            {
                // This pass only collects and logs the non-null ids into deletedIds; the request
                // is built in the second pass below.
                foreach (JsonNode? id in jsonArray)
                {
                    if (id != null)
                    {
                        deletedIds?.Add(id.ToString());
                        LogHelper.Trace(GetType().Name,
                            "-->" + MethodInfo.GetCurrentMethod().Name + " :ID: " + id, "OnDeleteKnowledgebase", 455);
                    }
                }
            }

            // srckbid stays empty for a plain delete. The knowledge bases to remove are carried in
            // kbinfo.
            CSRagOperationReq req = new()
            {
                msgid = msg.Id,
                srckbid = "",
                opttype = OperationType.OT_DELETE,
                kbinfo = new List<KBInfo>()
            };
            // Unlike the logging pass, null elements are not skipped here; they produce an entry
            // whose id is null. Number elements turn into their digit text, e.g. 5 gives "5".
            if (jsonArray != null)
                foreach (var id in jsonArray)
                {
                    KBInfo kb = new()
                    {
                        id = id?.ToString(),
                        filetype = FileType.FT_BASE
                    };
                    req.kbinfo.Add(kb);

                }
            // 构建并发送删除知识库请求
            SendMsgToService(req);
        }

        /// <summary>
        /// 重命名知识库
        /// </summary>
        /// <param name="msg"></param>
        private void OnRenameKnowledgebase(JsMessage msg)
        {
            // Renames a knowledge base, taking the new title from the "newName" parameter, not
            // from "name".
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnRenameKnowledgebase", 476);

            // 确保请求和参数完整性
            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnRenameKnowledgebase", 479);

                return;
            }


            // 读取请求参数
            string? id = GetSubNodeAsString(msg.Request, "id");
            string? name = GetSubNodeAsString(msg.Request, "newName");
            LogHelper.Trace(GetType().Name,
                $"-->{MethodInfo.GetCurrentMethod().Name} :ID: {id}, name: {name}", "OnRenameKnowledgebase", 485);
            // Both id and newName must be non-blank, or the rename is only logged and nothing is
            // sent.
            if (id != null && name != null)
            {
                // 构建并发送重命名知识库请求
                CSRagOperationReq req = new()
                {
                    msgid = msg.Id,
                    srckbid = "",
                    opttype = OperationType.OT_RENAME,
                    kbinfo = [new KBInfo { id = id, name = name, createtime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), filetype = FileType.FT_BASE } ]
                };
                SendMsgToService(req);
            }
            else
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", id or name is null", "OnRenameKnowledgebase", 504);
            }
        }

        /// <summary>
        /// Asks the service for data sizes of the knowledge bases listed in the itemList JSON
        /// array. It parses the same way as OnDeleteKnowledgebase.
        /// </summary>
        private void OnGetKbDataSize(JsMessage msg)
        {
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnGetKbDataSize", 511);

            // 确保请求和参数完整性
            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnGetKbDataSize", 514);

                return;
            }

            // A blank or missing itemList returns without a request; invalid JSON throws from the
            // parse below and is not caught.
            string? itemList = GetSubNodeAsString(msg.Request, "itemList");
            JsonArray jsonArray = [];
            if (string.IsNullOrWhiteSpace(itemList))
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", ids is null", "OnGetKbDataSize", 522);
                return;
            }
            // Non-array JSON leaves the list empty, and the request is then sent with no ids.
            if (JsonNode.Parse(itemList) is JsonArray jsonArray1)
                jsonArray = jsonArray1;
            List<string> kbids = [];
            if (jsonArray != null)

            {
                foreach (JsonNode? id in jsonArray)
                {
                    if (id != null)
                    {
                        kbids?.Add(id.ToString());
                        LogHelper.Trace(GetType().Name,
                            "-->" + MethodInfo.GetCurrentMethod().Name + " :ID: " + id, "OnGetKbDataSize", 538);
                    }
                }
            }



            // Null array elements were skipped above, so kbids holds only non-null ids in their
            // original order.
            CSGetKbDataSizeReq req = new()
            {
                msgid = msg.Id,
                kbids = kbids
            };
            SendMsgToService(req);
        }

        /// <summary>
        /// 获取所有知识库列表
        /// </summary>
        /// <param name="msg"></param>
        private void OnGetKnowledgebaseList(JsMessage msg)
        {
            // Lists knowledge bases. Apart from the msgid, the request is fixed and no parameters
            // are read from the page.
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnGetKnowledgebaseList", 549);

            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnGetKnowledgebaseList", 552);

                return;
            }
            // A single query page of up to 1000 entries starting at index 0. The lone KBInfo
            // carries only filetype FT_BASE, which marks the query as one for knowledge bases
            // rather than files.
            CSRagOperationReq req = new()
            {
                msgid = msg.Id,
                srckbid = "",
                opttype = OperationType.OT_QUERY,
                pageindex = 0,
                pagesize = 1000,
                kbinfo = [new KBInfo() { filetype = FileType.FT_BASE, } ]
            };
            LogHelper.Info(GetType().Name,
                $"-->{MethodInfo.GetCurrentMethod()?.Name} :MsgId: {msg.Id},OptType: {req.opttype},InfoType:{FileType.FT_BASE}", "OnGetKnowledgebaseList", 567);

            SendMsgToService(req);
        }

        #endregion
       
        #region files management

        /// <summary>
        /// 选择文件
        /// </summary>
        /// <param name="msg"></param>
        private void OnSelectFile(JsMessage msg)
        {
            // optType "0" opens the native file dialog. optType "1" hands dropped paths to the
            // drop state. Any other value, or none, does nothing.
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnSelectFile", 572);

            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnSelectFile", 575);

                return;
            }
            string? type = GetSubNodeAsString(msg.Request, "optType");
            // The comparison is on exact text, so "0" must come as a string or a number that
            // prints as 0.
            if (type == "0" )
            {
                // BeginInvoke queues the dialog on the UI thread and returns at once. The file
                // list is posted later by OpenFileDialog, tagged with this msg.Id.
                Application.Current.Dispatcher.BeginInvoke(() => 
                {
                    OpenFileDialog(msg.Id);
                });
            }else if (type == "1") {
                // itemList here is a JSON array of path strings, e.g. ["C:\\a.txt"]; null elements
                // are skipped.
                string? strjson = GetSubNodeAsString(msg.Request, "itemList");
                if (strjson!=null)
                { 
                    JsonArray jsonArray = [];
                    if (JsonNode.Parse(strjson) is JsonArray jsonArray1)
                        jsonArray = jsonArray1;
                    List<string> pathList = [];
                    if (jsonArray != null)
                    {
                        foreach (JsonNode? path in jsonArray)
                        {
                            if (path != null)
                            {
                                pathList.Add(path.ToString());
                            }
                        }
                    }
                    // Uses IWebViewService from the XiaoaiAgent namespace, not the RAG web view.
                    // The paths are passed without checking that the files exist.
                    RennoRen.Helper.IocHelper.GetService<XiaoaiAgent.Services.UI.Interface.IWebViewService>()?.SetDropState(msg.Id, true,pathList);
                }
            }
        }
        
        /// <summary>
        /// 移除URL的扩展名（.html或.htm）
        /// </summary>
        /// <param name="name">原始文件名或URL字符串</param>
        /// <returns>移除扩展名后的文本；<para>空/NULL：输入为空时返回原值</para></returns>
        /// <remarks>
        /// 核心规则：
        /// 1. 输入为NULL或空字符串时，直接返回原值；
        /// 2. 仅处理有效扩展名：.html/.htm（大小写不敏感）；
        /// 3. 无扩展名的字符串保留原参数输出。
        /// </remarks>    
        private string RemoveUrlExtention(string name)
        {
            // 处理空/NULL输入：原样返回
            if (string.IsNullOrEmpty(name))
            {
                // Null or empty input is returned as is, so null passes through.
                return name;
            }

            // 提取最终文件名
            string fileName = name;

            // 移除.html后缀（大小写不敏感）
            if (name.Length >= 5 && name.EndsWith(".html", StringComparison.OrdinalIgnoreCase))
            {
                // Matching ignores case: "Page.HTML" gives "Page", while "index.php" or
                // "a.html.bak" are returned unchanged.
                fileName = name.Substring(0, name.Length - 5);
            }
            // 移除.htm后缀
            else if (name.Length >= 4 && name.EndsWith(".htm", StringComparison.OrdinalIgnoreCase))
            {
                // Checked only when ".html" did not match, so "a.htm" gives "a".
                fileName = name.Substring(0, name.Length - 4);
            }


            return fileName;
        }

        /// <summary>
        /// Parses strFileList as a JSON array of FileInfo and appends one KBInfo per file to
        /// fileList, tagging each with knowledgebaseId, fileType and status. Entries are appended,
        /// not replaced, so repeated calls for several destinations build up one list. Bad JSON is
        /// logged and adds nothing, while the caller still goes on to send its request. With isCopy
        /// each entry gets a fresh GUID in place of its file id.
        /// </summary>
        private void ConvertFileInfoToKbInfo(string strFileList, List<KBInfo> fileList, string knowledgebaseId, FileType fileType, ParseStatus status,bool isCopy)
        {
            if (!string.IsNullOrWhiteSpace(strFileList))
            {
                List<FileInfo> files = [];
                try
                {
                    // 反序列化JSON
                    JsonSerializerOptions options = new()
                    {
                        IgnoreReadOnlyProperties = true,
                        PropertyNameCaseInsensitive = true, // 类属性和Json属性 不区分大小写
                        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
                    };

                    // Property names match without regard to case. A JSON null gives an empty
                    // list, and an item missing a required id, name or format makes the
                    // deserializer throw JsonException, which is caught below.
                    files = JsonSerializer.Deserialize<List<FileInfo>>(strFileList, options) ?? [];

                }

                catch (JsonException)
                {
                    // 处理JSON格式错误（无效JSON等）
                    LogHelper.Error(
                        GetType().Name,
                        "-->" + MethodInfo.GetCurrentMethod()?.Name + ", 反序列化失败",
                        "ConvertFileInfoToKbInfo", 648);
                }
                catch (Exception ex)
                {
                    // 处理上述之外的其他异常
                    LogHelper.Error(
                        GetType().Name,
                        "-->" + MethodInfo.GetCurrentMethod()?.Name + ", 处理itemList时发生未知错误：" + ex.Message,
                        "ConvertFileInfoToKbInfo", 652);
                }

                // If deserialization failed, files is still the empty list created above and the
                // loop adds nothing.
                foreach (var file in files)
                {
                    KBInfo kbInfo = new()
                    {
                        id = file.Id
                    };
                    if (isCopy)
                    {
                        // Copies need an id distinct from the source file, so a new GUID in "D"
                        // form (hyphenated, no braces) replaces the file id.
                        Guid newGuid = Guid.NewGuid();
                        // 转换为带连字符的字符串（格式D）
                        kbInfo.id = newGuid.ToString("D");
                    }
                    kbInfo.name = file.Name;
                    // 网页类型：名称作为路径，并移除扩展名
                    if (fileType == FileType.FT_URL)
                    {
                        // For URLs the Name field holds the address. It goes into path unchanged,
                        // and the display name drops a trailing .html or .htm, e.g.
                        // "docs/page.html" gives path "docs/page.html" and name "docs/page".
                        kbInfo.path = file.Name;
                        kbInfo.name = RemoveUrlExtention(file.Name);
                       
                    }
                    else
                    {
                        // Ordinary files keep the path sent by the page, which may be null because
                        // FileInfo.Path is optional.
                        kbInfo.path = file.Path;
                    }
                    kbInfo.format = file.Format;
                    // Status is forced by the caller, not read from the JSON: PS_PARSING for new
                    // additions, PS_SUCCESS for deletes, copies and moves.
                    kbInfo.status = status;
                    kbInfo.createtime = file.CreateTime;
                    kbInfo.filetype = fileType;
                    kbInfo.kbid = knowledgebaseId;
                    fileList.Add(kbInfo);
                }
            }
        }

        /// <summary>
        /// 添加文件
        /// </summary>
        /// <param name="msg"></param>
        private void OnAddFileToKnowledgebase(JsMessage msg)
        {
            // Adds local files to one knowledge base. Each file is sent as an OT_ADD entry in the
            // parsing state.
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnAddFileToKnowledgebase", 691);

            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnAddFileToKnowledgebase", 694);
                return;
            }
            // 从请求中获取知识库ID和文件列表
            string? kbid = GetSubNodeAsString(msg.Request, "id");
            LogHelper.Trace(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod().Name + " :ID: " + kbid, "OnAddFileToKnowledgebase", 699);
            string? sItems = GetSubNodeAsString(msg.Request, "itemList");

            CSRagOperationReq req = new()
            {
                msgid = msg.Id,
                srckbid = "",
                opttype = OperationType.OT_ADD,
                kbinfo = []
            };
            // Both the knowledge base id and the item list must be present; otherwise only an
            // error is logged.
            if (sItems!=null && kbid != null)
            {
                // Once both parameters are present, the request is sent even if itemList failed to
                // parse and no entries were added.
                ConvertFileInfoToKbInfo(sItems, req.kbinfo, kbid, FileType.FT_FILE,ParseStatus.PS_PARSING,false);
                // 构建并发送添加文件请求
                SendMsgToService(req);
            }
            else
            {
                LogHelper.Error(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name + ", fileList is empty", "OnAddFileToKnowledgebase", 715);

            }
        }

        /// <summary>
        /// Opens a file with the program the shell associates with it. Empty paths and files that
        /// do not exist are logged and skipped. Launch failures are caught and logged at info
        /// level, so nothing reaches the caller.
        /// </summary>
        public void OpenDocument(string filePath)
        {

            // 检查文件路径是否为空
            if (string.IsNullOrEmpty(filePath))
            {

                LogHelper.Info(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod().Name + ", 文件路径为空", "OpenDocument", 723);
                return;
            }

            // 检查文件是否存在
            if (!File.Exists(filePath))
            {
                // A missing file is reported only in the log; the web side receives no reply.
                LogHelper.Info(GetType().Name,
                   $"-->{MethodInfo.GetCurrentMethod().Name}," +
                   $" 文件不存在，路径：{filePath}", "OpenDocument", 729);
                return;
            }

            // UseShellExecute lets documents, images and other non-executables open in their
            // associated program instead of being run as a process image.
            try
            {
                // 创建进程启动信息实例
                ProcessStartInfo startInfo = new()
                {
                    // 设置要启动的文件路径
                    FileName = filePath,

                    // 使用系统默认外壳执行文件（支持打开文档/图片/视频等）
                    // 此选项允许通过系统关联的程序自动打开文件
                    UseShellExecute = true,

                    // 允许创建窗口
                    CreateNoWindow = false
                };
                // 启动外部程序
                using (Process? process = Process.Start(startInfo))
                {
                    // Process.Start can return null with shell execute, for example when an
                    // already running program takes the file, so a null here is not treated as a
                    // failure.
                    if (process != null)
                    {
                        LogHelper.Info(GetType().Name,
                           $"-->{MethodInfo.GetCurrentMethod().Name}," +
                           $" 文件打开成功，路径：{filePath}", "OpenDocument", 746);
                    }
                }
            }
            catch (Win32Exception)
            {
                // A Win32Exception typically means no program is associated with the file or the
                // launch was refused. It is logged the same way as other errors.
                LogHelper.Info(GetType().Name,
                           $"-->{MethodInfo.GetCurrentMethod().Name}," +
                           $" 文件打开失败，路径：{filePath}", "OpenDocument", 752);
            }
            catch (Exception)
            {
                LogHelper.Info(GetType().Name,
                          $"-->{MethodInfo.GetCurrentMethod().Name}," +
                          $" 文件打开失败，路径：{filePath}", "OpenDocument", 756);
            }
        }
        /// <summary>
        /// Opens the path given in "filePath" through OpenDocument; a blank or missing path is
        /// logged as an error.
        /// </summary>
        private void OnOpenFile(JsMessage msg)
        {
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnOpenFile", 762);

            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnOpenFile", 765);
                return;
            }
            string? filePath = GetSubNodeAsString(msg.Request, "filePath");
            if (filePath != null)
            {
                OpenDocument(filePath);
            }else
            {
                LogHelper.Error(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name + ", filePath is null", "OnOpenFile", 776);

            }

        }
        /// <summary>
        /// 添加URL
        /// </summary>
        /// <param name="msg"></param>
        private void OnAddUrlToKnowledgebase(JsMessage msg)
        {
            // Adds web pages to a knowledge base. Each item's name is the page address, and
            // ConvertFileInfoToKbInfo with FT_URL moves it into path.
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnAddUrlToKnowledgebase", 781);

            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnAddUrlToKnowledgebase", 784);
                return;
            }

            // 从请求中获取知识库ID和URL列表
            string? kbid = GetSubNodeAsString(msg.Request, "id");
            string? sItems = GetSubNodeAsString(msg.Request, "itemList");

            CSRagOperationReq req = new()
            {
                msgid = msg.Id,
                srckbid = "",
                opttype = OperationType.OT_ADD,
                kbinfo = []
            };


            // If either parameter is missing, nothing is sent and nothing is logged.
            if (sItems != null &&kbid!=null)
            {
                ConvertFileInfoToKbInfo(sItems, req.kbinfo, kbid, FileType.FT_URL,ParseStatus.PS_PARSING,false);
                // 构建并发送添加URL请求
                SendMsgToService(req);
            }
        }

        /// <summary>
        /// 暂停文件解析
        /// </summary>
        /// <param name="msg"></param>
        private void OnPauseFileParsing(JsMessage msg)
        {
            // The pause and start handlers build the same CSPauseKnowledgebaseReq and differ only
            // in the pause flag. The id is not checked, so a missing "id" is sent as null.
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnPauseFileParsing", 807);

            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnPauseFileParsing", 810);

                return;
            }
            // 从请求中获取知识库ID
            string? kbid = GetSubNodeAsString(msg.Request, "id");
            CSPauseKnowledgebaseReq req = new()
            {
                msgid = msg.Id,
                id = kbid,
                pause = false
            };
            SendMsgToService(req);
        }

        /// <summary>
        /// 开启文件解析
        /// </summary>
        /// <param name="msg"></param>
        private void OnStartFileParsing(JsMessage msg)
        {
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnStartFileParsing", 825);

            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name+ ", msg.Request is null", "OnStartFileParsing", 828);

                return;
            }
            // 从请求中获取知识库ID
            string? kbid = GetSubNodeAsString(msg.Request, "id");
            // Same request shape as OnPauseFileParsing, with the opposite pause value.
            CSPauseKnowledgebaseReq req = new()
            {
                msgid = msg.Id,
                id = kbid,
                pause = true
            };
            SendMsgToService(req);
        }

        /// <summary>
        /// Resolves a name clash when adding files: optType "0" sends OT_REPLACE, and every other
        /// value, including none, sends OT_SAVEALL. The files go in as parsing FT_FILE entries of
        /// the given knowledge base.
        /// </summary>
        private void OnFileDuplicateNameKnowledgebase(JsMessage msg)
        {
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnFileDuplicateNameKnowledgebase", 843);

            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name+ ", msg.Request is null", "OnFileDuplicateNameKnowledgebase", 846);

                return;
            }
            // 从请求中获取知识库ID、文件列表和操作类型
            string? kbid = GetSubNodeAsString(msg.Request, "id");
            string? sItems = GetSubNodeAsString(msg.Request, "itemList");
            string? optType = GetSubNodeAsString(msg.Request, "optType");

            // optType != null is redundant with the equality test, but the result is the same:
            // only the exact text "0" selects OT_REPLACE.
            CSRagOperationReq req = new()
            {
                msgid = msg.Id,
                srckbid = "",
                // 现在仅考虑添加文件和复制文件两种情况
                opttype = (optType != null && optType == "0")
                    ? OperationType.OT_REPLACE
                    : OperationType.OT_SAVEALL,
                kbinfo = []
            };

            if (sItems != null && kbid != null)
            {
                ConvertFileInfoToKbInfo(sItems, req.kbinfo, kbid, FileType.FT_FILE,ParseStatus.PS_PARSING,false);
                // 构建并发送重名文件处理请求
                SendMsgToService(req);
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="msg"></param>
        private void OnDeleteFileFromKnowledgebase(JsMessage msg)
        {
            // Deletes files from a knowledge base. Both itemList and id are required, and either
            // missing one returns after logging.
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnDeleteFileFromKnowledgebase", 873);

            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnDeleteFileFromKnowledgebase", 876);

                return;
            }
            // 从请求中获取文件列表
            string? sItems = GetSubNodeAsString(msg.Request, "itemList");
            // Checked first, so a request without itemList never reads the id.
            if (sItems == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", fileList is null", "OnDeleteFileFromKnowledgebase", 883);

                return;
            }

            string? kbid = GetSubNodeAsString(msg.Request, "id");
            if (kbid == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", kbid is null", "OnDeleteFileFromKnowledgebase", 890);

                return;
            }

            CSRagOperationReq req = new()
            {
                msgid = msg.Id,
                srckbid = "",
                opttype = OperationType.OT_DELETE
            };

            req.srckbid = "";
            // The exact text "[]" means delete every file. The request then becomes OT_DELETEALL
            // with the knowledge base in srckbid instead of per-file entries. The comparison is on
            // text, so "[ ]" with a space would instead send an OT_DELETE with no entries.
            if (sItems == "[]")
            {
                req.opttype = OperationType.OT_DELETEALL;
                req.srckbid = kbid;
            }

            // For "[]" the conversion below adds nothing, so an OT_DELETEALL request carries an
            // empty kbinfo list.
            req.kbinfo = [];
            // 构建并发送删除文件请求
            ConvertFileInfoToKbInfo(sItems, req.kbinfo,kbid, FileType.FT_FILE, ParseStatus.PS_SUCCESS, false);
            SendMsgToService(req);
        }

        /// <summary>
        /// 复制文件到其他知识库
        /// </summary>
        /// <param name="msg"></param>
        private void OnCopyFileToOtherKnowledgebase(JsMessage msg)
        {
            // Copies files from srcId into each knowledge base in distIdList. srcId is only sent
            // in the copy-all case; for chosen files the source is implied by the file entries.
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnCopyFileToOtherKnowledgebase", 912);

            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnCopyFileToOtherKnowledgebase", 915);

                return;
            }
            // 从请求中获取文件列表
            string? sItems = GetSubNodeAsString(msg.Request, "itemList");
            if (sItems == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", fileList is null", "OnCopyFileToOtherKnowledgebase", 922);

                return;
            }

            string? srcId = GetSubNodeAsString(msg.Request, "srcId");
            if (srcId == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", id is null", "OnCopyFileToOtherKnowledgebase", 928);

                return;
            }
            string? distIds = GetSubNodeAsString(msg.Request, "distIdList");
            if (distIds == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", distIds is null", "OnCopyFileToOtherKnowledgebase", 934);

                return;
            }
            JsonArray jsonArray = [];
            if (string.IsNullOrWhiteSpace(distIds))
                return;
            // Invalid JSON in distIdList throws from JsonNode.Parse without being caught. A
            // non-array value leaves no destinations, and the request is then sent with nothing to
            // copy.
            if (JsonNode.Parse(distIds) is JsonArray jsonArray1)
                jsonArray = jsonArray1;
            List<string> dists = [];
            if (jsonArray != null)
            {
                foreach (JsonNode? id in jsonArray)
                {
                    if (id != null)
                    {
                        dists?.Add(id.ToString());
                    }
                }
            }
            // Starts as a per-file OT_COPY with an empty source; the "[]" case below switches it
            // to OT_COPYALL.
            CSRagOperationReq req = new()
            {
                msgid = msg.Id,
                opttype = OperationType.OT_COPY,
                srckbid = ""
            };
            // Copy-all: one placeholder entry per destination, with an empty id, whose kbid names
            // the target. Two destinations give two entries and srckbid set to srcId.
            if (sItems == "[]")
            {
                req.opttype = OperationType.OT_COPYALL;
                req.srckbid = srcId;
                req.kbinfo = [];
                foreach (string dist in dists)
                {
                    KBInfo kbinfo = new()
                    {
                        id = "",
                        format = "",
                        status = ParseStatus.PS_SUCCESS,
                        createtime = (long)0,
                        filetype = FileType.FT_FILE,
                        kbid = dist
                    };
                    req.kbinfo?.Add(kbinfo);
                }
            }
            else
            {
                // Per-file copy: the file list is expanded once per destination with isCopy set,
                // so each copy gets its own GUID. For example, 2 files into 3 knowledge bases give
                // 6 entries and 6 new ids.
                req.kbinfo = [];
                foreach (string dist in dists)
                {
                    ConvertFileInfoToKbInfo(sItems, req.kbinfo, dist,FileType.FT_FILE,ParseStatus.PS_SUCCESS,true);
                }
            }
                // 构建并发送复制文件请求
            SendMsgToService(req);
        }

        /// <summary>
        /// 移动文件到其他知识库
        /// </summary>
        /// <param name="msg"></param>
        private void OnMoveFileToOtherKnowledgebase(JsMessage msg)
        {
            // Moves files from srcId into the knowledge bases in distIdList. It parses and
            // branches exactly like the copy handler, except that entries keep their original file
            // ids, and repeats are then renamed.
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnMoveFileToOtherKnowledgebase", 993);

            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnMoveFileToOtherKnowledgebase", 996);

                return;
            }
            // 从请求中获取文件列表
            string? sItems = GetSubNodeAsString(msg.Request, "itemList");
            if (sItems == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", fileList is null", "OnMoveFileToOtherKnowledgebase", 1003);

                return;
            }

            string? srcId = GetSubNodeAsString(msg.Request, "srcId");
            if (srcId == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", id is null", "OnMoveFileToOtherKnowledgebase", 1009);

                return;
            }
            string? distIds = GetSubNodeAsString(msg.Request, "distIdList");
            if (distIds == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", distIds is null", "OnMoveFileToOtherKnowledgebase", 1015);

                return;
            }
            JsonArray jsonArray = [];
            if (string.IsNullOrWhiteSpace(distIds))
                return;
            if (JsonNode.Parse(distIds) is JsonArray jsonArray1)
                jsonArray = jsonArray1;
            List<string> dists = [];
            if (jsonArray != null)
            {
                foreach (JsonNode? id in jsonArray)
                {
                    if (id != null)
                    {
                        dists?.Add(id.ToString());
                    }
                }
            }
            CSRagOperationReq req = new()
            {
                msgid = msg.Id,
                opttype = OperationType.OT_MOVE,
                srckbid = ""
            };
            // Move-all mirrors copy-all: OT_MOVEALL, srcId in srckbid, and one empty-id entry per
            // destination.
            if (sItems == "[]")
            {
                req.opttype = OperationType.OT_MOVEALL;
                req.srckbid = srcId;
                req.kbinfo = [];
                foreach (string dist in dists)
                {
                    KBInfo kbinfo = new()
                    {
                        id = "",
                        format = "",
                        status = ParseStatus.PS_SUCCESS,
                        createtime = (long)0,
                        filetype = FileType.FT_FILE,
                        kbid = dist
                    };
                    req.kbinfo?.Add(kbinfo);
                }
            }
            else
            {
                req.kbinfo = [];
                foreach (string dist in dists)
                {
                    // isCopy is false, so moving the same files to several destinations repeats
                    // each file id once per destination.
                    ConvertFileInfoToKbInfo(sItems, req.kbinfo, dist,FileType.FT_FILE,ParseStatus.PS_SUCCESS,false);
                }
                // The first occurrence of each id keeps it and later repeats get new GUIDs. For
                // files A and B moved to X and Y, A and B under X keep their ids, while A and B
                // under Y are renamed.
                HandleDuplicateIdInList(req.kbinfo);
            }
            // 构建并发送移动文件请求
            SendMsgToService(req);
        }

        /// <summary>
        /// 检测并处理List中id重复的元素（生成新GUID替换）
        /// </summary>
        /// <param name="dataList">目标列表</param>

        public static void HandleDuplicateIdInList(List<KBInfo> dataList)
        {
            // 仅用于快速判断ID是否重复的辅助集合
            HashSet<string> idHashSet = new HashSet<string>();

            // Walks the list in order and changes items in place; the first item seen with a given
            // id always keeps it.
            foreach (var item in dataList)
            {
                // Null or empty ids are neither recorded nor replaced, so several empty-id entries
                // all stay empty.
                if (string.IsNullOrEmpty(item.id))
                    continue;

                // The HashSet uses the default ordinal, case-sensitive comparison, so "ABC" and
                // "abc" count as different ids.
                if (idHashSet.Contains(item.id))
                {
                    // ID重复，生成新的GUID替换
                    item.id = Guid.NewGuid().ToString("D");
                }
                else
                {
                    idHashSet.Add(item.id);
                }
            }
        }

        /// <summary>
        /// 修改文件名
        /// </summary>
        /// <param name="msg"></param>
        private void OnRenameFileFromKnowledgebase(JsMessage msg)
        {
            // Renames one file. The file's identity comes from the "fileInfo" JSON object and the
            // new title from "newName"; the knowledge base id is "id".
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnRenameFileFromKnowledgebase", 1097);

            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name+ ", msg.Request is null", "OnRenameFileFromKnowledgebase", 1100);

                return;
            }
            // Only case-insensitive matching affects reading here; WriteIndented applies to output
            // only.
            JsonSerializerOptions options = new()
            {
                PropertyNameCaseInsensitive = true, // 类属性和Json属性 不区分大小写
                WriteIndented = true                // 美化输出（可选）
            };

            // 从请求中获取知识库ID和文件信息
            string? kbid = GetSubNodeAsString(msg.Request, "id");
            string? sItems = GetSubNodeAsString(msg.Request, "fileInfo");
            // Invalid JSON or a fileInfo missing a required id, name or format throws
            // JsonException, which this handler does not catch. A missing parameter gives null and
            // is handled below.
            var fileInfo = sItems == null ? null : JsonSerializer.Deserialize<FileInfo>(sItems, options);

            if (fileInfo == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", fileInfo is null", "OnRenameFileFromKnowledgebase", 1115);

                return;
            }
            string? originName = GetSubNodeAsString(msg.Request, "originName");
            string? newName = GetSubNodeAsString(msg.Request, "newName");
            // The entry keeps the file's id, path, format and createTime and sets the new name.
            // newName and kbid are sent even when they are null.
            CSRagOperationReq req = new()
            {
                msgid = msg.Id,
                srckbid = "",
                opttype = OperationType.OT_RENAME,
                kbinfo = [new KBInfo { id = fileInfo.Id, path = fileInfo.Path, format = fileInfo.Format, createtime = fileInfo.CreateTime,
                    name = newName,kbid = kbid, status = ParseStatus.PS_SUCCESS,filetype = FileType.FT_FILE} ]
            };
            SendMsgToService(req);
        }

        /// <summary>
        /// 获取文件列表
        /// </summary>
        /// <param name="msg"></param>
        private void OnGetFileList(JsMessage msg)
        {
            // Queries one page of files from a knowledge base, either still parsing or already
            // parsed.
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnGetFileList", 1141);

            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnGetFileList", 1144);

                return;
            }
            // 从请求中获取知识库ID、类型和页码
            string? kbid = GetSubNodeAsString(msg.Request, "id");
            string? type = GetSubNodeAsString(msg.Request, "type");
            string? pageIndex = GetSubNodeAsString(msg.Request, "pageIndex");

            CSRagOperationReq req = new()
            {
                msgid = msg.Id,
                srckbid = "",
                opttype = OperationType.OT_QUERY
            };
            KBInfo kbinfo = new();
            // Twenty files per page.
            req.pagesize = 20;
            int ipageIndex;
            // A missing or non-numeric pageIndex falls back to 0, e.g. "3" gives 3 and "x" gives
            // 0.
            ipageIndex = int.TryParse(pageIndex, out int result) ? result : 0;

            // type "1" asks for files still parsing, always from page 0, whatever pageIndex holds.
            if (type == "1")
            {
                req.pageindex = 0;
                kbinfo.status = ParseStatus.PS_PARSING;
            }
            else if (type == "0")
            {
                // type "0" asks for parsed files on the requested page, e.g. pageIndex "2" gives
                // page 2 of 20. Any other type leaves status and pageindex at their defaults.
                req.pageindex = ipageIndex;
                kbinfo.status = ParseStatus.PS_SUCCESS;
            }
            // In this query the knowledge base id goes into KBInfo.id, not kbid.
            kbinfo.id = kbid;
            kbinfo.filetype = FileType.FT_FILE;
            req.kbinfo = [];
            req.kbinfo.Add(kbinfo);
            LogHelper.Info(GetType().Name,
                $"-->{MethodInfo.GetCurrentMethod()?.Name},msgid:{msg.Id}, opttype:{req.opttype},kbid:{kbid}, type:{type}, pageIndex:{pageIndex}"
                , "OnGetFileList", 1175);
            // 构建并发送获取文件列表请求
            SendMsgToService(req);
        }
        #endregion

        #region Ai Question and res

        /// <summary>
        /// Posts an empty answer for req.ansId in req.sessionId to the web view, so the page can
        /// show the answer slot before the service replies. The payload has type "mdTxtRes", role
        /// 1, status 1, timestamp 0, and empty citations and search file lists.
        /// </summary>
        private void SendAnswerIngStatus(AIRagCLR.CSSubmitAiQuestionReq req)
        {
            JsonObject msg = [];
            msg["type"] = "mdTxtRes";
            JsonObject msgData = [];
            msg["data"] = msgData;
            msgData["id"] = req.ansId;
            msgData["sessionId"] = req.sessionId;
            msgData["role"] = 1;
            msgData["content"] = "";
            // status 1 and empty content are the placeholder values; the service's real answer is
            // expected to come later under the same ansId.
            msgData["status"] = 1;
            msgData["timestamp"] = 0;
            JsonArray quotes = [];
            msgData["citations"] = quotes;
            JsonArray fileList = [];
            msgData["searchFileList"] = fileList;
            msgData["searchResultCount"] = 0;
            LogHelper.Trace(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod().Name + " : " + JsonHelper.GenerateJsResponseJsonText(req.msgid, msg, 0), "SendAnswerIngStatus", 1199);
            // The response text is generated once for the log and again for the post. If the web
            // view service cannot be resolved, the placeholder is silently skipped.
            RennoRen.Helper.IocHelper.Services?.GetService<IRagWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(req.msgid, msg, 0));
        }

            
        /// <summary>
        /// Submits a question. It resets the thinking status in the RAG UI service, builds the
        /// request, then posts the in-progress placeholder before sending to the service, so the
        /// placeholder goes out before the service call.
        /// </summary>
        private void OnSubmitQuestion(JsMessage msg)
        {
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnSubmitQuestion", 1205);
            if (msg.Request == null)
            {
                // 如果请求为空，记录错误日志并返回
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnSubmitQuestion", 1208);
                return;
            }
            // 更新回答创建时请求状态变量
            RennoRen.Helper.IocHelper.Services?.GetService<IRagUIService>()?.SetThinkingStatus(false);

            // All fields are optional; missing strings are sent as null.
            string? id = GetSubNodeAsString(msg.Request, "id");
            bool? isThinking = GetSubNodeAsBool(msg.Request, "isThinking");
            string? queryWord = GetSubNodeAsString(msg.Request, "queryWord");
            string? sessionId = GetSubNodeAsString(msg.Request, "sessionId");
            string? queId = GetSubNodeAsString(msg.Request, "queId");
            string? ansId = GetSubNodeAsString(msg.Request, "ansId");
            bool? reQues = GetSubNodeAsBool(msg.Request, "isReQues");

            // isThinking is true only when the flag parsed as true, e.g. "1" or "true"; null or
            // "0" give false. isReQues true selects ST_RE, and anything else selects ST_FIRST.
            AIRagCLR.CSSubmitAiQuestionReq req = new()
            {
                msgid = msg.Id,
                id = id,
                isThinking = (isThinking != null && (bool)isThinking) ? true : false,
                queryWord = queryWord,
                sessionId = sessionId,
                queId = queId,
                ansId = ansId,
                submit_type = (reQues != null && (bool)reQues) ?  CSSubmitType.ST_RE : CSSubmitType.ST_FIRST
            };
            // 发送回答为答案处理中状态回调
            SendAnswerIngStatus(req);
            // 发送提问请求到AIRag服务
            SendMsgToService(req);
        }

        /// <summary>
        /// Copies an answer's text. type is parsed as an integer, and a missing or non-numeric
        /// value becomes 0.
        /// </summary>
        private void OnCopyRespond(JsMessage msg)
        {
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnCopyRespond", 1252);
            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnCopyRespond", 1255);
                return;
            }
            string? id = GetSubNodeAsString(msg.Request, "id");
            string? strType = GetSubNodeAsString(msg.Request, "type");
            string? copyText = GetSubNodeAsString(msg.Request, "copyText");

            // copyText and id are passed as given, null included; nothing is written to the
            // clipboard here.
            CSCopyRespondReq req = new()
            {
                msgid = msg.Id,
                id = id,
                copyText = copyText,
                type = int.TryParse(strType, out int result) ? result : 0
            };
            // 发送复制回答请求到AIRag服务
            SendMsgToService(req);
        }


        #endregion

        #region Ai session content management

        // 删除指定session
        private void OnDeleteSession(JsMessage msg)
        {
            // Deletes one session. Paging is set to 0 and 0, since only id and sessionId identify
            // the target.
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnDeleteSession", 1273);
            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnDeleteSession", 1276);
                return;
            }
            string? id = GetSubNodeAsString(msg.Request, "id");
            string? sessionId = GetSubNodeAsString(msg.Request, "sessionId");
            // SOT_DEL_SPECIFIED_SESSION acts on sessionId within the item given by id.
            CSRagSessionOperatorReq req = new()
            {
                msgid = msg.Id,
                id = id,
                sessionId = sessionId,
                optType = SessionOperatorType.SOT_DEL_SPECIFIED_SESSION,
                pageindex = 0,
                pagesize = 0
            };
            // 发送删除session请求到AIRag服务
            SendMsgToService(req);
        }

        // 获取指定session的context
        private void OnGetSessionContext(JsMessage msg)
        {
            // Reads sessions for the given id. sessionId is always empty, and the page comes from
            // "pageIndex", defaulting to 0.
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnGetSessionContext", 1294);
            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnGetSessionContext", 1297);
                return;
            }
            string? id = GetSubNodeAsString(msg.Request, "id");
            string? pageIndex = GetSubNodeAsString(msg.Request, "pageIndex");
            // pagesize is -1 and pageindex is the parsed value; a non-numeric pageIndex gives 0.
            CSRagSessionOperatorReq req = new()
            {
                msgid = msg.Id,
                id = id,
                sessionId = "",
                optType = SessionOperatorType.SOT_READ_SESSIONS,
                pageindex = int.TryParse(pageIndex, out int result) ? result : 0,
                pagesize = -1
            };
            SendMsgToService(req);
        }

        /// <summary>
        /// Creates a new session under id, passing the sessionId from the page, with fixed paging
        /// of index 1 and size 10.
        /// </summary>
        private void OnCreateNewSession(JsMessage msg)
        {
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnCreateNewSession", 1316);
            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnCreateNewSession", 1319);
                return;
            }
            string? id = GetSubNodeAsString(msg.Request, "id");
            string? sessionId = GetSubNodeAsString(msg.Request, "sessionId");
            CSRagSessionOperatorReq req = new()
            {
                msgid = msg.Id,
                id = id,
                sessionId = sessionId,
                optType = SessionOperatorType.SOT_CREATE_NEW_SESSION,
                pageindex = 1,
                pagesize = 10
            };
            SendMsgToService(req);
        }

        // 停止指定session中ai的执行
        private void OnStopSession(JsMessage msg)
        {
            // Stops the running AI work for the given id. Only msgid and id are sent, and a
            // missing id is sent as null.
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnStopSession", 1336);
            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnStopSession", 1339);
                return;
            }
            string? id = GetSubNodeAsString(msg.Request, "id");
            CSStopSessionReq req = new()
            {
                msgid = msg.Id,
                id = id
            };
            SendMsgToService(req);
        }

        private void OnDeleteAllSession(JsMessage msg)
        {
            // Deletes every session under id with SOT_DEL_ALL_SESSIONS; sessionId is left empty,
            // and the paging is fixed at index 1 and size -1.
            LogHelper.Info(GetType().Name,
                "-->" + MethodInfo.GetCurrentMethod()?.Name, "OnDeleteAllSession", 1351);
            if (msg.Request == null)
            {
                LogHelper.Error(GetType().Name,
                    "-->" + MethodInfo.GetCurrentMethod()?.Name + ", msg.Request is null", "OnDeleteAllSession", 1354);
                return;
            }
            string? id = GetSubNodeAsString(msg.Request, "id");

            CSRagSessionOperatorReq req = new()
            {
                msgid = msg.Id,
                id = id,
                sessionId = "",
                optType = SessionOperatorType.SOT_DEL_ALL_SESSIONS,
                pageindex = 1,
                pagesize = -1
            };
            SendMsgToService(req);
        }

        #endregion
        /// <summary>
        /// JSON shape of one file item sent by the page. Inside RagMsgHandler this nested type
        /// hides System.IO.FileInfo, so every unqualified FileInfo in this class means this one.
        /// </summary>
        public class FileInfo
        {
            /// <summary>
            /// The JSON names are lower camel case. Because id, name and format are required, the
            /// deserializer rejects any item that lacks one of them.
            /// </summary>
            [JsonPropertyName("id")]
            public required string Id { get; set; }

            [JsonPropertyName("name")]
            public required string Name { get; set; }

            [JsonPropertyName("path")]
            public string? Path { get; set; }

            [JsonPropertyName("format")]
            public required string Format { get; set; }

            /// <summary>
            /// Copied into KBInfo.createtime unchanged; it defaults to 0 when absent.
            /// </summary>
            [JsonPropertyName("createTime")]
            public long CreateTime { get; set; }

        }
        
        /// <summary>
        /// Holds one file picked in OpenFileDialog until SendFilePathsToWebView turns it into JSON.
        /// </summary>
        private struct SelectFileInfo
        {
            /// <summary>
            /// OpenFileDialog sets filepath_ and fileallpath_ to the same full path; filename_ has
            /// no extension, and fileextension_ has no dot.
            /// </summary>
            public string filepath_;
            public string filename_;
            public string fileextension_;
            public string fileallpath_;

        }

    }
}
