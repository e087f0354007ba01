/*
 * Turns results from the AIRagCLR business layer into JSON messages for the RAG web view. These
 * cover knowledge-base operations, parse status, session operations, streamed answers, and service
 * and account state. Nearly every payload leaves through SendWebMessage, which wraps it with a
 * message id and posts it through an IRagWebViewService resolved from IocHelper; replies carry the
 * request's msgid and pushes use 0. Streamed answer chunks pass through CheckThinkTag, which keeps
 * state across calls to split reasoning inside <think>…</think> from answer text;
 * SetThinkingStatus resets that state. Service readiness is built from three fields updated by
 * separate sync calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using AIRagCLR;
using Microsoft.Extensions.DependencyInjection;
using XiaoaiAgent.JSNativeInterop.Handlers;
using RennoRen;
using RennoRen.Helper;

namespace XiaoaiAgent.Services.UI.Instance
{
    /// <summary>
    /// The think-tag fields are shared across calls, so chunks of two answers arriving interleaved
    /// would mix their parsing state.
    /// </summary>
    public class RagUIService : RennoRen.Services.UI.Interface.IRagUIService, IRagUICLRWrapper, RennoRen.Services.UI.Interface.IBaseUIService
    {
        /// <summary>
        /// Text before and after the tag from the last IsThinkTag split; IsThinkTag clears both on
        /// every call, so they only carry data between calls when the last split in CheckThinkTag
        /// succeeded.
        /// </summary>
        private string tag_predata_ = "";
        private string tag_nextdata_ = "";
        /// <summary>
        /// True while streamed text belongs to the reasoning part; OnAnswerMsg reads it after
        /// CheckThinkTag to choose thinkingContent or content.
        /// </summary>
        private bool is_thinking_status_;
        private const string kThinkStart_ = "<think>";
        private const string kTinkEnd_ = "</think>";
        /// <summary>
        /// Set when a chunk held &lt;/think&gt; preceded by reasoning text; the text after the tag
        /// then waits in tag_nextdata_ and the next CheckThinkTag call prepends it to its chunk as
        /// answer text.
        /// </summary>
        private bool has_thinkend_;
        /// <summary>
        /// Starts at the failed state, so any status push before the first OnSyncServiceStatus
        /// reports service_state 1.
        /// </summary>
        private CSServiceStatus serviceStatus_ = CSServiceStatus.SS_POSTSERVICESFAILED;
        private bool accountStatus_ = false;
        private bool webViewLoadStatus_ = false;

        /// <summary>
        /// Resets the think-tag parser so the next chunk starts in the given mode with no held text
        /// and no pending &lt;/think&gt;.
        /// </summary>
        public void SetThinkingStatus(bool status)
        {
            this.is_thinking_status_ = status;
            this.tag_predata_ = "";
            this.tag_nextdata_ = "";
            this.has_thinkend_ = false;
        }

        public void Init()
        {
            RagBusinessCLRWrapper.GetInstance().SetCSUI(this);
        }
        /// <summary>
        /// msgid ties a reply to the web request it answers, and 0 is used for pushes. If
        /// IocHelper.Services is null or no IRagWebViewService is registered, the message is logged
        /// but not sent.
        /// </summary>
        public void SendWebMessage(long msgid, JsonObject data)
        {
            var str = JsonHelper.GenerateJsResponseJsonText(msgid, data);
            LogHelper.Debug(this.GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name} : {str}");
            var ragWebViewService = IocHelper.Services?.GetService<RennoRen.Services.UI.Interface.IRagWebViewService>();
            ragWebViewService?.PostWebMessageAsJson(str);
        }

        /// <summary>
        /// Status codes for delete, auth and count results: parsing 0, waiting 1, pause 2, and both
        /// failed and success 3; any other status, such as the invalid-type cases, yields an empty
        /// string.
        /// </summary>
        private string GetParseStatus(ParseStatus status)
        {
            string parseStatus = "";
            switch (status)
            {
                case ParseStatus.PS_PARSING:
                    parseStatus = "0";
                    break;
                case ParseStatus.PS_FAILED:
                    parseStatus = "3";
                    break;
                case ParseStatus.PS_WAITING:
                    parseStatus = "1";
                    break;
                case ParseStatus.PS_SUCCESS:
                    parseStatus = "3";//成功了 web 不做处理，只在系统托盘做提示
                    break;
                case ParseStatus.PS_PAUSE:
                    parseStatus = "2";
                    break;
            }
            return parseStatus;
        }
        /// <summary>
        /// code and message are always set; itemList and other fields are only added when kbinfo is
        /// non-null and the operation type is one of the handled cases, otherwise the reply carries
        /// just the error info.
        /// </summary>
        public void OnRagOperation(CSRagOperationRes res)
        {
            var result = new JsonObject
            {
                ["code"] = res.errorinfo.code,
                ["message"] = res.errorinfo.message
            };
            if (res.kbinfo != null)
            {
                switch (res.opttype)
                {
                    case OperationType.OT_ADD://由于上传后需要马上返回这个文档id所以将file冗余在知识库下
                        {
                            // Files and knowledge bases share one itemList, while temporary files
                            // and null entries are skipped. id is the kbid of the last file entry
                            // and is left out when no file was present.
                            JsonArray files = new JsonArray();
                            string knowledgeId = "";
                            foreach (var kbinfo in res.kbinfo)
                            {
                                if (kbinfo != null && kbinfo.filetype == FileType.FT_FILE)
                                {
                                    //file
                                    files?.Add(new JsonObject()
                                    {
                                        ["name"] = kbinfo.name,
                                        ["id"] = kbinfo.id,
                                        ["format"] = kbinfo.format,
                                        ["path"] = kbinfo.path,
                                        ["createTime"] = kbinfo.createtime
                                    });
                                    knowledgeId = kbinfo.kbid;
                                }
                                else if (kbinfo != null && kbinfo.filetype == FileType.FT_BASE)
                                {
                                    //knowledge
                                    files?.Add(new JsonObject()
                                    {
                                        ["name"] = kbinfo.name,
                                        ["id"] = kbinfo.id
                                    });
                                }
                            }
                            if (knowledgeId != "")
                            {
                                result["id"] = knowledgeId;
                            }
                            result["itemList"] = files;
                        }
                        break;
                    case OperationType.OT_DELETE:
                    case OperationType.OT_DELETEHITFILE:
                    case OperationType.OT_AUTHLEVEL:
                    case OperationType.OT_QUERYCOUNT:
                        // Groups file entries by kbid, ignoring knowledge-base entries; the
                        // SortedDictionary orders the groups by kbid. E.g. files f1 (kb B), f2 (kb
                        // A), f3 (kb B) give [{id A, fileList [f2]}, {id B, fileList [f1, f3]}].
                        SortedDictionary<string, List<KBInfo>> map = new SortedDictionary<string, List<KBInfo>>();
                        foreach (var kbinfo in res.kbinfo)
                        {
                            if (kbinfo != null && kbinfo.filetype == FileType.FT_FILE)
                            {
                                //file
                                if (!map.ContainsKey(kbinfo.kbid))
                                {
                                    map[kbinfo.kbid] = new List<KBInfo>();
                                }
                                map[kbinfo.kbid]?.Add(kbinfo);
                            }
                        }
                        JsonArray knowledges = new JsonArray();
                        foreach (KeyValuePair<string, List<KBInfo>> pair in map)
                        {
                            JsonArray files = new JsonArray();
                            foreach (var kbinfo in pair.Value)
                            {
                                files?.Add(new JsonObject()
                                {
                                    ["name"] = kbinfo.name,
                                    ["id"] = kbinfo.id,
                                    ["format"] = kbinfo.format,
                                    ["path"] = kbinfo.path,
                                    ["status"] = GetParseStatus(kbinfo.status),
                                    ["createTime"] = kbinfo.createtime
                                });
                            }
                            knowledges?.Add(new JsonObject()
                            {
                                ["id"] = pair.Key,
                                ["fileList"] = files
                            });
                        }
                        result["itemList"] = knowledges;
                        break;
                    // Query results hold either files, including temporary files, with detailed
                    // status and failErrorCode, or knowledge bases with file counts.
                    case OperationType.OT_QUERY:
                        string queryKbId = "";
                        FileType listType = FileType.FT_FILE;
                        JsonArray itemList = new JsonArray();
                        foreach (var kbinfo in res.kbinfo)
                        {
                            if (kbinfo != null && (kbinfo.filetype == FileType.FT_FILE || kbinfo.filetype == FileType.FT_TEMPORARYFILE))
                            {
                                // Statuses not matched below, such as PS_SUCCESS, leave both
                                // strings empty. All failures share status 3, and failErrorCode
                                // tells them apart: type 0, size 1, content 2, general 3.
                                string statusStr = "";
                                string failStr = "";
                                if (kbinfo.status == ParseStatus.PS_PARSING)
                                {
                                    //文件解析中
                                    statusStr = "0";
                                    failStr = "";
                                }
                                else if (kbinfo.status == ParseStatus.PS_WAITING)
                                {
                                    //文件排队中
                                    statusStr = "1";
                                    failStr = "";
                                }
                                else if (kbinfo.status == ParseStatus.PS_PAUSE)
                                {
                                    //文件暂停
                                    statusStr = "2";
                                    failStr = "";
                                }
                                else if (kbinfo.status == ParseStatus.PS_TYPEINVALID)
                                {
                                    //文件类型不支持
                                    statusStr = "3";
                                    failStr = "0";

                                }
                                else if (kbinfo.status == ParseStatus.PS_SIZEINVALID)
                                {
                                    //文件大小超出限制
                                    statusStr = "3";
                                    failStr = "1";

                                }
                                else if (kbinfo.status == ParseStatus.PS_CONTENTINVALID)
                                {
                                    //文件内容不符合规定
                                    statusStr = "3";
                                    failStr = "2";

                                }
                                else if (kbinfo.status == ParseStatus.PS_FAILED)
                                {
                                    //文件解析失败
                                    statusStr = "3";
                                    failStr = "3";
                                }

                                //file
                                itemList?.Add(new JsonObject()
                                {
                                    ["name"] = kbinfo.name,
                                    ["id"] = kbinfo.id,
                                    ["format"] = kbinfo.format,
                                    ["path"] = kbinfo.path,
                                    ["status"] = statusStr,
                                    ["createTime"] = kbinfo.createtime,
                                    ["failErrorCode"] = failStr
                                });
                                queryKbId = kbinfo.kbid;
                                result["itemList"] = itemList;
                            }
                            else if (kbinfo != null && kbinfo.filetype == FileType.FT_BASE)
                            {
                                //knowledge
                                listType = FileType.FT_BASE;
                                itemList?.Add(new JsonObject()
                                {
                                    ["id"] = kbinfo.id,
                                    ["name"] = kbinfo.name,
                                    ["fileNum"] = kbinfo.filenum
                                });
                            }
                        }
                        // For file lists, id is the kbid of the last file entry, or empty if there
                        // is none. type is 1 on page 0 and 0 on any later page, e.g. pageindex 2
                        // gives type 0.
                        if (listType == FileType.FT_FILE)
                        {
                            result["id"] = queryKbId;
                            if (res.pageindex == 0)
                            {
                                result["type"] = "1";
                            }
                            else
                            {
                                result["type"] = "0";
                            }
                            result["pageIndex"] = res.pageindex;
                        }
                        result["itemList"] = itemList;
                        break;
                }
            }
            SendWebMessage(res.msgid, result);
        }
        /// <summary>
        /// Push with msgid 0 telling the web that file parsing in the given knowledge base has a
        /// new state.
        /// </summary>
        public void OnSyncParseStatus(string kbid)
        {
            var result = new JsonObject
            {
                ["type"] = "fileParsing",
                ["kbid"] = kbid
            };
            SendWebMessage(0, result);
        }
        /// <summary>
        /// Reports code 0 whatever the input; each entry pairs a knowledge-base id with its count.
        /// </summary>
        public void OnGetKbDataSize(CSGetKbDataSizeRes res)
        {
            JsonArray knowledges = new JsonArray();
            foreach (var kbSize in res.kbDataSize)
            {
                var kv = new JsonObject()
                {
                    ["kid"] = kbSize.id,
                    ["count"] = kbSize.count
                };
                knowledges?.Add(kv);
            }

            var result = new JsonObject
            {
                ["code"] = 0,
                ["itemList"] = knowledges,
                ["message"] = "success"
            };
            SendWebMessage(res.msgid, result);
        }
        public void OnRagParseStatus(CSPauseKnowledgebaseRes res)
        {
            var result = new JsonObject
            {
                ["type"] = "fileParsingErrorInfo",
                ["code"] = res.errorinfo.code,
                ["message"] = res.errorinfo.message
            };
            SendWebMessage(res.msgid, result);
        }
        public void OnSubmitAiQuestion(CSSubmitAiQuestionRes res)
        {
            var result = new JsonObject
            {
                ["code"] = res.code,
                ["message"] = res.message
            };
            SendWebMessage(res.msgid, result);
        }
        public void OnCopyRespond(CSCopyRespondRes res)
        {
            var result = new JsonObject
            {
                ["code"] = res.code,
                ["message"] = res.message
            };
            SendWebMessage(res.msgid, result);
        }
        /// <summary>
        /// Session reads forward the JSON text from RagSessionContextHandler as is, without
        /// SendWebMessage's wrapping. A null or empty result falls back to a plain code/message
        /// reply, and operation types not listed send nothing.
        /// </summary>
        public void OnSessionOperator(CSRagSessionOperatorRes res)
        {
            var data = "";
            switch (res.optType)
            {
                case SessionOperatorType.SOT_READ_SESSIONS:
                    //直接透传
                    data = RagSessionContextHandler.HandleSessionContext(res.msgid, res.sessionContext);
                    if (data != null && data != "")
                    {
                        LogHelper.Trace(this.GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name} : {data}");
                        var ragWebViewService = IocHelper.Services?.GetService<RennoRen.Services.UI.Interface.IRagWebViewService>();
                        ragWebViewService?.PostWebMessageAsJson(data);
                    }
                    else
                    {
                        JsonObject result = new JsonObject
                        {
                            ["code"] = res.code,
                            ["message"] = res.message
                        };
                        SendWebMessage(res.msgid, result);
                    }
                    break;
                case SessionOperatorType.SOT_READ_SINGLE_SESSION:
                case SessionOperatorType.SOT_DEL_SPECIFIED_SESSION:
                case SessionOperatorType.SOT_DEL_ALL_SESSIONS:
                case SessionOperatorType.SOT_RENAME_SESSION:
                    {
                        JsonObject result = new JsonObject
                        {
                            ["code"] = res.code,
                            ["message"] = res.message
                        };
                        SendWebMessage(res.msgid, result);
                    }
                    break;
            }
        }
        public void OnStopSession(CSStopSessionRes res)
        {
            var result = new JsonObject
                {
                { "code" , res.code },
                { "message", res.message }
            };

            SendWebMessage(res.msgid, result);
        }
        /// <summary>
        /// Returns true only when the tag occurs exactly once in src, storing the text before and
        /// after it; zero or repeated occurrences give false. Both fields are cleared first, so a
        /// failed check also discards any held text. E.g. "ab&lt;/think&gt;cd" split on
        /// &lt;/think&gt; gives pre "ab" and next "cd".
        /// </summary>
        private bool IsThinkTag(string src, string tag)
        {
            if (src == null || tag == null)
            {
                return false;
            }

            bool res = false;
            tag_predata_ = "";
            tag_nextdata_ = "";

            string[] parts = src.Split(new string[] { tag }, StringSplitOptions.None);
            if (parts.Length == 2)
            {
                tag_predata_ = parts[0];
                tag_nextdata_ = parts[1];
                res = true;
            }
            else
            {
                res = false;
            }

            return res;
        }
        /// <summary>
        /// Decides which part of a streamed chunk to return and sets is_thinking_status_ to match
        /// it.
        /// </summary>
        private string CheckThinkTag(string data, CSQuestionStatus status)
        {
            string result = data;
            //上一段</think>之后的回答内容，第1步的检测会清空tag_nextdata_
            string pending_answer = tag_nextdata_;

            //1 检测出<think>
            if (IsThinkTag(result, kThinkStart_))
            {
                // Text after <think> is reasoning, and text before it is dropped.
                this.is_thinking_status_ = true;
                result = tag_nextdata_;
                tag_predata_ = "";
                tag_nextdata_ = "";
            }

            //2 检测到满足eventType=0的场景 存在</think>
            if (this.has_thinkend_)
            {
                this.has_thinkend_ = false;
                this.is_thinking_status_ = false;
                // Answer text held from the previous chunk's </think> comes first. E.g. the
                // previous chunk "abc</think>xyz" returned "abc" as thinking and held "xyz"; the
                // chunk "123" now yields "xyz123" as content.
                result = pending_answer + result;
                tag_nextdata_ = "";
            }

            //3 处理</think>场景
            if (IsThinkTag(result, kTinkEnd_))
            {
                // With text before </think>, only that text is returned, still as thinking, and
                // the text after it stays in tag_nextdata_ for the next call.
                this.has_thinkend_ = true;
                //(1) 返回值前面有数据 思考中
                if (!string.IsNullOrEmpty(tag_predata_))
                {
                    this.is_thinking_status_ = true;
                    result = tag_predata_;
                }
                //(2) 返回值前面没有数据 没有思考过程
                else
                {
                    this.is_thinking_status_ = false;
                    // There is no reasoning before the tag, so the text after it is returned at
                    // once as answer and nothing is held.
                    result = tag_nextdata_;
                    tag_nextdata_ = "";
                    this.has_thinkend_ = false;
                }
            }

            //4 检查状态码 是否已经思考完成了（数据已经没有思考状态了）
            if (status == CSQuestionStatus.QS_COMPLETED)
            {
                // A completed status makes the chunk count as answer content whatever tags it had.
                this.is_thinking_status_ = false;
            }

            //最终返回值
            return result;

        }
        /// <summary>
        /// CheckThinkTag must run before is_thinking_status_ is read, because it updates that flag
        /// for this chunk.
        /// </summary>
        public void OnAnswerMsg(CSAnswerRes res)
        {
            var result = new JsonObject
            {
                ["type"] = "mdTxtRes"
            };
            var data = new JsonObject();
            result["data"] = data;
            var answercontent = CheckThinkTag(res.ans_content, res.status);
            data["id"] = res.id;
            data["sessionId"] = res.session_id;
            data["role"] = 1;
            if (is_thinking_status_)
            {
                data["thinkingContent"] = answercontent;
                data["content"] = "";
            }
            else
            {
                data["thinkingContent"] = "";
                data["content"] = answercontent;
            }

            data["status"] = (int)res.status;
            data["timestamp"] = res.timestamp;
            var citations = new JsonArray();
            var citationsList = new JsonArray();
            // Citations are keyed as url#kuid, so the same passage from the same file appears once
            // in searchFileList.
            List<string> listurl = new List<string>();
            foreach (var item in res.citations)
            {
                listurl.Add(item.url + "#" + item.kuid);
            }
            List<String> listunique = listurl.Distinct().ToList();
            //去重列表
            foreach (var item in listunique)
            {
                // Splits at the last '#', so a url containing '#' still comes out whole. The
                // extension loses its leading dot, e.g. "C:\docs\a.pdf" gives name a and format
                // pdf.
                int hashIndex = item.LastIndexOf('#');
                if (hashIndex >= 0)
                {
                    var url = item.Substring(0, hashIndex);
                    var kuid = item.Substring(hashIndex + 1);
                    var fileNamewithoutext = System.IO.Path.GetFileNameWithoutExtension(url);
                    var fileext = System.IO.Path.GetExtension(url);
                    //去掉.
                    if (fileext.StartsWith("."))
                    {
                        fileext = fileext.Substring(1, fileext.Length - 1);
                    }
                    var json = new JsonObject()
                    {
                        ["name"] = fileNamewithoutext,
                        ["id"] = kuid,
                        ["format"] = fileext,
                        ["path"] = url
                    };
                    citations.Add(json);
                }
            }
            data["searchFileList"] = citations;

            // The citations list keeps every entry. index counts entries from 1, and order is the
            // 1-based position of the entry's key in the deduplicated list. E.g. keys A#1, B#2,
            // A#1 give index 1, 2, 3, and the third entry shares the first one's order.
            int index = 1;
            foreach (var item in res.citations)
            {
                int order = 1;
                foreach (var uniqueItem in listunique)
                {
                    if (item.url + "#" + item.kuid == uniqueItem)
                    {
                        break;
                    }
                    order++;
                }
                var fileName = Path.GetFileName(item.url);
                var json = new JsonObject()
                {
                    ["order"] = order,
                    ["index"] = index++,
                    ["title"] = fileName,
                    ["content"] = item.text //编排需求是content传text
                };
                citationsList.Add(json);
            }
            data["citations"] = citationsList;
            // Counts deduplicated files, not raw citations.
            data["searchResultCount"] = citations.Count();
            //总的返回
            SendWebMessage(0, result);
        }
        public void OnSyncServiceStatus(CSServiceStatus status)
        {
            serviceStatus_ = status;
            SendServiceStatusToWeb();
        }
        /// <summary>
        /// Login state is pushed first, then the service state is evaluated again because readiness
        /// depends on login.
        /// </summary>
        public void OnSyncAccountStatus(bool status)
        {
            accountStatus_ = status;
            SendAccountStatusToWeb();
            SendServiceStatusToWeb();
        }
        public void OnSyncWebViewLoadStatus(bool status)
        {
            webViewLoadStatus_ = status;
            SendServiceStatusToWeb();
        }
        /// <summary>
        /// Sends failure whenever the service state is failed. Ready is sent only when the database
        /// has loaded, the account is logged in and the web view has loaded; any other combination
        /// sends nothing.
        /// </summary>
        private void SendServiceStatusToWeb()
        {

            LogHelper.Info(this.GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name} :ServiceStatus {serviceStatus_}, accountStatus:{accountStatus_}, webViewStatus:{webViewLoadStatus_}");
            var msg = new JsonObject
            {
                ["type"] = "syncServiceState"
            };
            var data = new JsonObject();
            msg["data"] = data;
            if (serviceStatus_ == CSServiceStatus.SS_POSTSERVICESFAILED)
            {
                data["service_state"] = "1";
                data["message"] = "服务端异常";

                SendWebMessage(0, msg);
                return;
            }
            else if (serviceStatus_ == CSServiceStatus.SS_DBLOADCOMPLETED && accountStatus_ && webViewLoadStatus_)
            {
                data["service_state"] = "0";
                data["message"] = "success";
                SendWebMessage(0, msg);
            }
        }
        /// <summary>
        /// Pushes the current login flag as an accountLogin message.
        /// </summary>
        private void SendAccountStatusToWeb()
        {
            var msg = new JsonObject
            {
                ["type"] = "accountLogin",
                ["data"] = new JsonObject
                {
                    ["isLogin"] = accountStatus_
                }
            };
            SendWebMessage(0, msg);
        }
    }
}
