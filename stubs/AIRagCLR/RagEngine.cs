// Stand-in for the native knowledge-base (RAG) engine behind AIRagCLR.RagBusinessCLRWrapper and
// AIRagCLR.AIRagCLRWrapper (the engine and its models are not part of this repository). A plain,
// working replacement: knowledge bases, their files with the parsed text, and the chat records are
// kept in <root>/knowledge.json, root = LocalApplicationData/MI/XiaoaiAgent/rag or the setting
// XIAOAI_RAG_ROOT. Added files are parsed one by one in the background (text files and web pages
// are read; other extensions: bad extension; empty: bad body). A question is answered with the
// passages of the knowledge base's parsed text that share the most words with it, streamed through
// OnAnswerMsg with citations. Answers go asynchronously to the registered IRagUICLRWrapper and echo
// the caller's msgid.
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace AIRagCLR
{
    public class AIRagCLRWrapper
    {
        private static readonly AIRagCLRWrapper instance_ = new();

        public static AIRagCLRWrapper GetInstance() => instance_;

        public void RagServiceInitModel()
        {
            RagBusinessCLRWrapper.GetInstance().LoadAndReport();
        }
    }

    public class RagBusinessCLRWrapper
    {
        private class KbFile
        {
            public string id, name, path, format, kbid, text;
            public long createtime;
            public FileType filetype;
            public ParseStatus status;
        }

        private class Kb
        {
            public string id, name;
            public long createtime;
            public List<KbFile> files = new();
        }

        // One question and its answer (or a new-session mark) in the shape the app's session reader takes.
        private class ChatRecord
        {
            public string AccountID, AnswerJson, KBID, QuestionJson, SessionID;
            public int SUID;
            public long TimeStamp;
        }

        private class Store
        {
            public List<Kb> kbs = new();
            public List<ChatRecord> records = new();
            public int lastSuid;
        }

        private class RunningAnswer
        {
            public string kbid, sessionId, ansId;
            public CancellationTokenSource cts = new();
        }

        private const long kMaxFileSize = 50L * 1024 * 1024;
        private const int kMaxPassages = 3;
        private const int kMaxPassageLength = 600;
        private const int kPartDelayMs = 150;
        private static readonly HashSet<string> textFormats_ = new()
        {
            "txt", "md", "markdown", "json", "log", "ini", "csv", "xml", "xm", "html", "htm", "bat", "cmd",
        };
        private static readonly JsonSerializerOptions jsonOptions_ = new() { IncludeFields = true };

        private static readonly RagBusinessCLRWrapper instance_ = new();
        private readonly object lock_ = new();
        private readonly object queueLock_ = new();
        private Task queue_ = Task.CompletedTask;
        private readonly List<IRagUICLRWrapper> uis_ = new();
        private readonly List<RunningAnswer> answers_ = new();
        private Store store_;
        private bool loadFailed_;
        private bool parsing_;
        private string accountId_ = "";
        private bool loggedIn_;

        public static RagBusinessCLRWrapper GetInstance() => instance_;

        public void SetCSUI(IRagUICLRWrapper ui)
        {
            lock (uis_)
            {
                uis_.Add(ui);
            }
            bool loggedIn = loggedIn_;
            Post(() => ui.OnSyncAccountStatus(loggedIn));
            LoadAndReport();
        }

        public void SetAccoundId(string accountId, bool loggedIn)
        {
            bool signedIn = loggedIn && !string.IsNullOrEmpty(accountId);
            lock (lock_)
            {
                loggedIn_ = signedIn;
                accountId_ = signedIn ? accountId : "";
            }
            Post(() => Notify(ui => ui.OnSyncAccountStatus(signedIn)));
        }

        internal void LoadAndReport()
        {
            Post(() =>
            {
                bool loaded = Load();
                Notify(ui => ui.OnSyncServiceStatus(loaded ? CSServiceStatus.SS_DBLOADCOMPLETED : CSServiceStatus.SS_POSTSERVICESFAILED));
                StartParser();
            });
        }

        public void RagOperation(CSRagOperationReq req)
        {
            Post(() =>
            {
                var res = new CSRagOperationRes { msgid = req.msgid, pageindex = req.pageindex, opttype = req.opttype, kbinfo = new List<KBInfo>(), errorinfo = Ok() };
                var items = req.kbinfo ?? new List<KBInfo>();
                lock (lock_)
                {
                    var kbs = Data().kbs;
                    switch (req.opttype)
                    {
                        case OperationType.OT_ADD:
                        case OperationType.OT_REPLACE:
                        case OperationType.OT_SAVEALL:
                            foreach (var item in items)
                            {
                                if (item.filetype == FileType.FT_BASE)
                                {
                                    if (FindKb(item.id) != null)
                                    {
                                        res.errorinfo = Fail("knowledge base exists: " + item.id);
                                        continue;
                                    }
                                    kbs.Add(new Kb { id = item.id, name = item.name, createtime = item.createtime });
                                    res.kbinfo.Add(item);
                                    continue;
                                }
                                if (req.opttype != OperationType.OT_ADD)
                                {
                                    // Same-name files of the knowledge base are replaced.
                                    FindKb(item.kbid)?.files.RemoveAll(f => f.name == item.name && f.format == item.format);
                                }
                                var source = req.opttype == OperationType.OT_SAVEALL ? FindSource(item) : null;
                                Collect(ref res, AddFile(item, source), item);
                            }
                            break;
                        case OperationType.OT_RENAME:
                            foreach (var item in items)
                            {
                                if (item.filetype == FileType.FT_BASE && FindKb(item.id) is Kb kb)
                                {
                                    kb.name = item.name;
                                }
                                else if (FindKb(item.kbid)?.files.Find(f => f.id == item.id) is KbFile file)
                                {
                                    file.name = item.name;
                                }
                                else
                                {
                                    res.errorinfo = Fail("not found: " + item.id);
                                    continue;
                                }
                                res.kbinfo.Add(item);
                            }
                            break;
                        case OperationType.OT_DELETE:
                            foreach (var item in items)
                            {
                                if (item.filetype == FileType.FT_BASE)
                                {
                                    if (kbs.RemoveAll(k => k.id == item.id) == 0)
                                    {
                                        res.errorinfo = Fail("knowledge base not found: " + item.id);
                                    }
                                    Data().records.RemoveAll(r => r.KBID == item.id);
                                    continue;
                                }
                                var kb = FindKb(item.kbid);
                                var file = kb?.files.Find(f => f.id == item.id);
                                Collect(ref res, file, item);
                                kb?.files.Remove(file);
                            }
                            break;
                        case OperationType.OT_DELETEALL:
                            if (FindKb(req.srckbid) is Kb all)
                            {
                                res.kbinfo.AddRange(all.files.Select(ToInfo));
                                all.files.Clear();
                            }
                            break;
                        case OperationType.OT_QUERY:
                            Query(ref res, items.FirstOrDefault(), req.pageindex, req.pagesize);
                            break;
                        case OperationType.OT_COPY:
                        case OperationType.OT_MOVE:
                            // The sources are found before anything is added (a moved file keeps its id).
                            var sources = items.Select(FindSource).ToList();
                            for (int i = 0; i < items.Count; i++)
                            {
                                Collect(ref res, AddFile(items[i], sources[i]), items[i]);
                            }
                            if (req.opttype == OperationType.OT_MOVE)
                            {
                                sources.Where(s => s != null).Distinct().ToList().ForEach(s => FindKb(s.kbid)?.files.Remove(s));
                            }
                            break;
                        case OperationType.OT_COPYALL:
                        case OperationType.OT_MOVEALL:
                            var src = FindKb(req.srckbid);
                            var targets = items.Select(i => FindKb(i.kbid)).Where(k => k != null && k != src).Distinct().ToList();
                            if (src == null || targets.Count == 0)
                            {
                                res.errorinfo = Fail("knowledge base not found");
                                break;
                            }
                            foreach (var target in targets)
                            {
                                foreach (var f in src.files)
                                {
                                    var copy = new KBInfo { id = NewId(), name = f.name, path = f.path, format = f.format, createtime = f.createtime, filetype = f.filetype, kbid = target.id };
                                    res.kbinfo.Add(ToInfo(AddFile(copy, f)));
                                }
                            }
                            if (req.opttype == OperationType.OT_MOVEALL)
                            {
                                src.files.Clear();
                            }
                            break;
                        default:
                            res.errorinfo = Fail("unsupported operation " + (int)req.opttype);
                            break;
                    }
                    Save();
                }
                Notify(ui => ui.OnRagOperation(res));
                StartParser();
            });
        }

        // The app sends pause = false from "rag_pause_file_paser" and pause = true from
        // "rag_start_file_paser" (RagMsgHandler): the field says whether the parsing runs.
        public void OnRagParseStatus(CSPauseKnowledgebaseReq req)
        {
            Post(() =>
            {
                var res = new CSPauseKnowledgebaseRes { msgid = req.msgid, id = req.id, errorinfo = Ok() };
                lock (lock_)
                {
                    var kb = FindKb(req.id);
                    if (kb == null)
                    {
                        res.errorinfo = Fail("knowledge base not found: " + req.id);
                    }
                    foreach (var f in kb?.files ?? new List<KbFile>())
                    {
                        if (req.pause && f.status == ParseStatus.PS_PAUSE)
                        {
                            f.status = ParseStatus.PS_WAITING;
                        }
                        else if (!req.pause && (f.status == ParseStatus.PS_WAITING || f.status == ParseStatus.PS_PARSING))
                        {
                            f.status = ParseStatus.PS_PAUSE;
                        }
                    }
                    Save();
                }
                Notify(ui => ui.OnRagParseStatus(res));
                Notify(ui => ui.OnSyncParseStatus(req.id));
                StartParser();
            });
        }

        public void SubmitAiQuestion(CSSubmitAiQuestionReq req)
        {
            Post(() =>
            {
                Notify(ui => ui.OnSubmitAiQuestion(new CSSubmitAiQuestionRes { msgid = req.msgid, code = 0, message = "success" }));
                if (req.submit_type == CSSubmitType.ST_WARMUP)
                {
                    return;
                }
                var running = new RunningAnswer { kbid = req.id, sessionId = req.sessionId, ansId = req.ansId };
                lock (answers_)
                {
                    answers_.Add(running);
                }
                Task.Run(() => Answer(req, running));
            });
        }

        public void CopyRespond(CSCopyRespondReq req)
        {
            bool hasText = !string.IsNullOrEmpty(req.copyText);
            Post(() => Notify(ui => ui.OnCopyRespond(new CSCopyRespondRes { msgid = req.msgid, code = hasText ? 0 : 1, message = hasText ? "success" : "nothing to copy" })));
        }

        public void SessionOperator(CSRagSessionOperatorReq req)
        {
            Post(() =>
            {
                var res = new CSRagSessionOperatorRes { msgid = req.msgid, code = 0, message = "success", optType = req.optType, sessionContext = "[]" };
                lock (lock_)
                {
                    var records = Data().records;
                    switch (req.optType)
                    {
                        case SessionOperatorType.SOT_CREATE_NEW_SESSION:
                            if (!records.Any(r => r.KBID == req.id && r.SessionID == req.sessionId))
                            {
                                var mark = new { answer_id = "", is_new = true, kb_id = req.id, msg_id = MsgId(req.msgid), question_data = "", question_id = "", session_id = req.sessionId, submit_type = 0, thinking = 0, timestamp = Now() };
                                records.Add(NewRecord(req.id, req.sessionId, JsonSerializer.Serialize(mark), null));
                            }
                            // The reply carries the latest page of the knowledge base's conversation, which now ends with the new session.
                            res.optType = SessionOperatorType.SOT_READ_SESSIONS;
                            res.sessionContext = ReadRecords(req.id, null, req.pageindex, req.pagesize);
                            break;
                        case SessionOperatorType.SOT_READ_SESSIONS:
                            res.sessionContext = ReadRecords(req.id, req.sessionId, req.pageindex, req.pagesize);
                            break;
                        case SessionOperatorType.SOT_DEL_SPECIFIED_SESSION:
                            if (records.RemoveAll(r => r.KBID == req.id && r.SessionID == req.sessionId) == 0)
                            {
                                res.code = 1;
                                res.message = "session not found";
                            }
                            break;
                        case SessionOperatorType.SOT_DEL_ALL_SESSIONS:
                            records.RemoveAll(r => r.KBID == req.id);
                            break;
                        default:
                            res.code = 1;
                            res.message = "unsupported operation " + (int)req.optType;
                            break;
                    }
                    Save();
                }
                Notify(ui => ui.OnSessionOperator(res));
            });
        }

        // The id names the answer, its session or its knowledge base.
        public void StopSession(CSStopSessionReq req)
        {
            Post(() =>
            {
                lock (answers_)
                {
                    answers_.Where(a => a.ansId == req.id || a.sessionId == req.id || a.kbid == req.id).ToList().ForEach(a => a.cts.Cancel());
                }
                Notify(ui => ui.OnStopSession(new CSStopSessionRes { msgid = req.msgid, code = 0, message = "success" }));
            });
        }

        public void GetKbDataSize(CSGetKbDataSizeReq req)
        {
            Post(() =>
            {
                var res = new CSGetKbDataSizeRes { msgid = req.msgid, kbDataSize = new List<KbCount>() };
                lock (lock_)
                {
                    foreach (var id in req.kbids ?? new List<string>())
                    {
                        res.kbDataSize.Add(new KbCount { id = id, count = FindKb(id)?.files.Count ?? 0 });
                    }
                }
                Notify(ui => ui.OnGetKbDataSize(res));
            });
        }

        private async Task Answer(CSSubmitAiQuestionReq req, RunningAnswer running)
        {
            var token = running.cts.Token;
            var words = Words(req.queryWord);
            List<(KbFile file, string text, int score)> passages;
            int fileCount;
            lock (lock_)
            {
                var files = FindKb(req.id)?.files.Where(f => f.status == ParseStatus.PS_SUCCESS).ToList() ?? new List<KbFile>();
                fileCount = files.Count;
                passages = files.SelectMany(f => Passages(f.text).Select(p => (f, p, words.Count(w => p.Contains(w, StringComparison.OrdinalIgnoreCase)))))
                    .Where(p => p.Item3 > 0).OrderByDescending(p => p.Item3).Take(kMaxPassages).ToList();
            }
            var parts = new List<string>();
            if (req.isThinking)
            {
                parts.Add($"<think>在知识库的 {fileCount} 个已解析文件中查找“{string.Join("”“", words)}”，找到 {passages.Count} 段相关内容。");
            }
            int first = parts.Count;
            parts.Add(passages.Count == 0 ? $"知识库中没有找到与“{req.queryWord}”相关的内容。" : "根据知识库中的内容：\n\n");
            parts.AddRange(passages.Select((p, i) => $"{p.text} [{i + 1}]\n\n"));
            var citations = passages.Select(p => new CSCitationsInfo { url = p.file.path, kuid = p.file.id, text = p.text }).ToList();
            var answer = new StringBuilder();
            bool kept = false;
            for (int i = 0; i < parts.Count && !token.IsCancellationRequested; i++)
            {
                bool last = i == parts.Count - 1;
                var res = new CSAnswerRes { msgid = req.msgid, id = req.ansId, ans_id = req.ansId, session_id = req.sessionId, timestamp = Now(),
                    ans_content = (i == first && first > 0 ? "</think>" : "") + parts[i],
                    status = last ? CSQuestionStatus.QS_COMPLETED : CSQuestionStatus.QS_STREAMING,
                    citations = last ? citations : new List<CSCitationsInfo>() };
                if (i >= first)
                {
                    answer.Append(parts[i]);
                }
                if (last)
                {
                    // The record is kept before the page learns the answer is complete (it may read the session next).
                    Remember(req, answer.ToString(), citations);
                    kept = true;
                }
                Notify(ui => ui.OnAnswerMsg(res));
                if (!last)
                {
                    await Task.Delay(kPartDelayMs, token).ContinueWith(_ => { });
                }
            }
            if (!kept)
            {
                Remember(req, answer.ToString(), citations);
            }
            lock (answers_)
            {
                answers_.Remove(running);
            }
        }

        private void Remember(CSSubmitAiQuestionReq req, string content, List<CSCitationsInfo> citations)
        {
            long now = Now();
            var question = new { answer_id = req.ansId, is_new = false, kb_id = req.id, msg_id = MsgId(req.msgid), question_data = req.queryWord, question_id = req.queId, session_id = req.sessionId, submit_type = (int)req.submit_type, thinking = req.isThinking ? 1 : 0, timestamp = now };
            var answer = new { answer_content = content, answer_id = req.ansId, citations = citations.Select(c => new { c.url, c.kuid, c.text }), kb_id = req.id, msg_id = MsgId(req.msgid), session_id = req.sessionId, status = (int)CSQuestionStatus.QS_COMPLETED, timestamp = now };
            lock (lock_)
            {
                if (req.submit_type == CSSubmitType.ST_RE)
                {
                    Data().records.RemoveAll(r => r.KBID == req.id && r.SessionID == req.sessionId && r.AnswerJson != null
                        && JsonNode.Parse(r.QuestionJson)?["question_id"]?.ToString() == req.queId);
                }
                Data().records.Add(NewRecord(req.id, req.sessionId, JsonSerializer.Serialize(question), JsonSerializer.Serialize(answer)));
                Save();
            }
        }

        private void StartParser()
        {
            lock (lock_)
            {
                if (parsing_ || !Data().kbs.Any(k => k.files.Any(f => f.status == ParseStatus.PS_WAITING)))
                {
                    return;
                }
                parsing_ = true;
            }
            Task.Run(ParseQueued);
        }

        private void ParseQueued()
        {
            while (true)
            {
                KbFile file;
                lock (lock_)
                {
                    file = Data().kbs.SelectMany(k => k.files).FirstOrDefault(f => f.status == ParseStatus.PS_WAITING);
                    if (file == null)
                    {
                        parsing_ = false;
                        return;
                    }
                    file.status = ParseStatus.PS_PARSING;
                }
                Notify(ui => ui.OnSyncParseStatus(file.kbid));
                var (status, text) = Parse(file);
                lock (lock_)
                {
                    // A file paused, moved or deleted meanwhile keeps its new state.
                    if (file.status == ParseStatus.PS_PARSING)
                    {
                        file.status = status;
                        file.text = text;
                        Save();
                    }
                }
                Notify(ui => ui.OnSyncParseStatus(file.kbid));
            }
        }

        private static (ParseStatus, string) Parse(KbFile file)
        {
            try
            {
                string text;
                if (file.filetype == FileType.FT_URL)
                {
                    using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
                    text = StripTags(http.GetStringAsync(file.path.Contains("://") ? file.path : "https://" + file.path).Result);
                }
                else
                {
                    string format = Path.GetExtension(file.path ?? "").TrimStart('.').ToLowerInvariant();
                    if (!textFormats_.Contains(format))
                    {
                        return (ParseStatus.PS_TYPEINVALID, null);
                    }
                    if (!File.Exists(file.path))
                    {
                        return (ParseStatus.PS_FAILED, null);
                    }
                    if (new FileInfo(file.path).Length > kMaxFileSize)
                    {
                        return (ParseStatus.PS_SIZEINVALID, null);
                    }
                    text = File.ReadAllText(file.path);
                    text = format is "html" or "htm" or "xml" or "xm" ? StripTags(text) : text;
                }
                return string.IsNullOrWhiteSpace(text) || text.Contains('\0') ? (ParseStatus.PS_CONTENTINVALID, null) : (ParseStatus.PS_SUCCESS, text);
            }
            catch (Exception)
            {
                return (ParseStatus.PS_FAILED, null);
            }
        }

        private static string StripTags(string html)
        {
            string text = Regex.Replace(html, @"<(script|style)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<(br|/p|/div|/li|/tr|/h\d)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
        }

        // Paragraphs (separated by blank lines); a long paragraph gives its lines.
        private static IEnumerable<string> Passages(string text)
        {
            foreach (var paragraph in Regex.Split(text ?? "", @"\n\s*\n").Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                var pieces = paragraph.Length <= kMaxPassageLength ? new[] { paragraph } : paragraph.Split('\n');
                foreach (var piece in pieces.Select(p => p.Trim()).Where(p => p.Length > 0))
                {
                    yield return piece;
                }
            }
        }

        // Query words: Latin words and numbers of two or more characters, and the pairs of adjacent
        // characters of Chinese text (a lone Chinese character as itself).
        private static List<string> Words(string query)
        {
            var words = new HashSet<string>();
            foreach (Match m in Regex.Matches((query ?? "").ToLowerInvariant(), @"(\p{IsCJKUnifiedIdeographs}+)|[\p{L}\p{N}-[\p{IsCJKUnifiedIdeographs}]]{2,}"))
            {
                bool pairs = m.Groups[1].Success && m.Length > 1;
                for (int i = 0; i == 0 || (pairs && i + 1 < m.Length); i++)
                {
                    words.Add(pairs ? m.Value.Substring(i, 2) : m.Value);
                }
            }
            return words.ToList();
        }

        private void Query(ref CSRagOperationRes res, KBInfo what, int pageindex, int pagesize)
        {
            if (what == null || what.filetype == FileType.FT_BASE)
            {
                res.kbinfo.AddRange(Page(Data().kbs, pageindex, pagesize).Select(k => new KBInfo { id = k.id, name = k.name, createtime = k.createtime, filetype = FileType.FT_BASE, filenum = k.files.Count }));
                return;
            }
            var kb = FindKb(what.id);
            if (kb == null)
            {
                res.errorinfo = Fail("knowledge base not found: " + what.id);
                return;
            }
            // Parsed files page by page (newest first); the files not parsed yet all at once.
            bool parsed = what.status == ParseStatus.PS_SUCCESS;
            var files = Enumerable.Reverse(kb.files).Where(f => (f.status == ParseStatus.PS_SUCCESS) == parsed);
            res.kbinfo.AddRange((parsed ? Page(files, pageindex, pagesize) : files).Select(ToInfo));
        }

        private static IEnumerable<T> Page<T>(IEnumerable<T> list, int pageindex, int pagesize)
        {
            return pagesize <= 0 ? list : list.Skip((Math.Max(pageindex, 1) - 1) * pagesize).Take(pagesize);
        }

        // The records of a knowledge base (or of one session), oldest first; page 1 holds the newest.
        private string ReadRecords(string kbid, string sessionId, int pageindex, int pagesize)
        {
            var list = Data().records.Where(r => r.KBID == kbid && (string.IsNullOrEmpty(sessionId) || r.SessionID == sessionId)).ToList();
            if (pagesize > 0)
            {
                int end = list.Count - (Math.Max(pageindex, 1) - 1) * pagesize;
                list = end <= 0 ? new List<ChatRecord>() : list.GetRange(Math.Max(0, end - pagesize), Math.Min(end, pagesize));
            }
            return JsonSerializer.Serialize(list.Select(r => JsonSerializer.Serialize(r, jsonOptions_)));
        }

        private ChatRecord NewRecord(string kbid, string sessionId, string question, string answer)
        {
            return new ChatRecord { AccountID = accountId_, KBID = kbid, SessionID = sessionId, QuestionJson = question, AnswerJson = answer, SUID = ++Data().lastSuid, TimeStamp = Now() };
        }

        private KbFile AddFile(KBInfo item, KbFile source)
        {
            var kb = FindKb(item.kbid);
            if (kb == null)
            {
                return null;
            }
            var file = new KbFile
            {
                id = string.IsNullOrEmpty(item.id) ? NewId() : item.id,
                name = item.name,
                path = item.path,
                format = item.format,
                kbid = kb.id,
                createtime = item.createtime != 0 ? item.createtime : source?.createtime ?? Now(),
                filetype = item.filetype,
                status = source == null || source.status == ParseStatus.PS_PARSING ? ParseStatus.PS_WAITING : source.status,
                text = source?.text,
            };
            kb.files.RemoveAll(f => f.id == file.id);
            kb.files.Add(file);
            return file;
        }

        // The file an item was taken from: the same id in another knowledge base, else the same path and name.
        private KbFile FindSource(KBInfo item)
        {
            var others = Data().kbs.Where(k => k.id != item.kbid).SelectMany(k => k.files).ToList();
            return others.Find(f => f.id == item.id) ?? others.Find(f => f.path == item.path && f.name == item.name);
        }

        private static void Collect(ref CSRagOperationRes res, KbFile file, KBInfo item)
        {
            if (file == null)
            {
                res.errorinfo = Fail("not found: " + (item.kbid ?? item.id));
                return;
            }
            res.kbinfo.Add(ToInfo(file));
        }

        private static KBInfo ToInfo(KbFile f)
        {
            // A fetched web page is a document of the knowledge base like any file.
            var filetype = f.filetype == FileType.FT_URL ? FileType.FT_FILE : f.filetype;
            return new KBInfo { id = f.id, name = f.name, path = f.path, format = f.format, kbid = f.kbid, status = f.status, createtime = f.createtime, filetype = filetype };
        }

        private Kb FindKb(string id) => Data().kbs.Find(k => k.id == id);

        private Store Data()
        {
            if (store_ == null)
            {
                Load();
            }
            return store_;
        }

        // A store that cannot be read is left alone on disk (no saving) and reported as a failed service.
        private bool Load()
        {
            lock (lock_)
            {
                try
                {
                    string file = StoreFile();
                    store_ = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file), jsonOptions_) ?? new Store() : new Store();
                    store_.kbs.SelectMany(k => k.files).Where(f => f.status == ParseStatus.PS_PARSING).ToList().ForEach(f => f.status = ParseStatus.PS_WAITING);
                    loadFailed_ = false;
                }
                catch (Exception)
                {
                    store_ = new Store();
                    loadFailed_ = true;
                }
                return !loadFailed_;
            }
        }

        private void Save()
        {
            if (loadFailed_)
            {
                return;
            }
            string file = StoreFile();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(store_, jsonOptions_));
            File.Move(file + ".tmp", file, true);
        }

        private static string StoreFile()
        {
            string root = Environment.GetEnvironmentVariable("XIAOAI_RAG_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MI", "XiaoaiAgent", "rag");
            }
            return Path.Combine(root, "knowledge.json");
        }

        // Requests are handled one after another, in the order they came, off the caller's thread.
        private void Post(Action work)
        {
            lock (queueLock_)
            {
                queue_ = queue_.ContinueWith(_ => work(), TaskScheduler.Default);
            }
        }

        private void Notify(Action<IRagUICLRWrapper> call)
        {
            List<IRagUICLRWrapper> uis;
            lock (uis_)
            {
                uis = new List<IRagUICLRWrapper>(uis_);
            }
            foreach (var ui in uis)
            {
                try
                {
                    call(ui);
                }
                catch (Exception)
                {
                    // A failing page must not stop the engine's parser or answer stream.
                }
            }
        }

        private static ErrorInfo Ok() => new ErrorInfo { code = 0, message = "success" };

        private static ErrorInfo Fail(string message) => new ErrorInfo { code = 1, message = message };

        private static string NewId() => Guid.NewGuid().ToString("D");

        private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        private static int MsgId(long msgid) => (int)Math.Clamp(msgid, 0, int.MaxValue);
    }
}
