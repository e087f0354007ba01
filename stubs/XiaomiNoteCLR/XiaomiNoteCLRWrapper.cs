// Stand-in for XiaomiNoteCLR.XiaomiNoteCLRWrapper, the maker's notes engine (the Xiaomi Notes
// client library; not part of this repository). A working local store: notes, folders, trash,
// history versions, to-dos and private-note passwords are kept in one JSON file, attachments in a
// folder beside it, under %LOCALAPPDATA%\MI\XiaoaiAgent\notes (or the folder in XIAOAI_NOTES_ROOT).
// Every request is answered asynchronously on the matching IXiaomiNoteUICLRWrapper callback with
// the caller's request id; changed notes and folders are then pushed through OnUpdateEntries and
// OnUpdateFolders. Tags are versions: each change gives the item a new one, and a paging cursor
// (syncTag, waterMark) is the last version a page returned. Cloud sync and end-to-end encryption
// belong to Xiaomi's servers and are plain: sync reports "off" ("idle" when switched on), the
// protection state is "unprotected" and captchas are refused.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace XiaomiNoteCLR
{
    public class XiaomiNoteCLRWrapper
    {
        private const string kNote = "note", kFolder = "folder", kRootFolder = "0";
        private const string kNormal = "normal", kDeleted = "deleted", kPurged = "purged";
        private const int kCodeBadInput = 400, kCodeNotFound = 404, kCodeIoError = 500, kCodeUnsupported = 501;
        private const int kMaxVersions = 20, kSnippetLength = 100;
        private const string kNoCloud = "end-to-end encryption needs Xiaomi's cloud service, which is not available";
        private static readonly JsonSerializerOptions jsonOptions_ = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, IncludeFields = true };
        private static readonly XiaomiNoteCLRWrapper instance_ = new();

        private readonly object lock_ = new();
        private readonly string root_;
        private readonly string storeFile_;
        private readonly string attachmentDir_;
        private readonly Store store_;
        private readonly List<Entry> changed_ = new();
        private bool dirty_;
        private volatile bool initComplete_;
        private IXiaomiNoteUICLRWrapper ui_;

        private XiaomiNoteCLRWrapper()
        {
            root_ = Environment.GetEnvironmentVariable("XIAOAI_NOTES_ROOT");
            if (string.IsNullOrEmpty(root_))
            {
                root_ = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MI", "XiaoaiAgent", "notes");
            }
            storeFile_ = Path.Combine(root_, "notes.json");
            attachmentDir_ = Path.Combine(root_, "attachments");
            store_ = Load();
        }

        public static XiaomiNoteCLRWrapper GetInstance() => instance_;

        public void SetCSUI(IXiaomiNoteUICLRWrapper ui)
        {
            lock (lock_)
            {
                ui_ = ui;
            }
            initComplete_ = true;
            string json = Body(Ok("init_complete_flag", true)).ToJsonString();
            Task.Run(() => ui.OnInitComplete(json));
        }

        public bool GetInitCompleteStatus(long msgId) => initComplete_;

        public void CreateNoteFolder(long msgId, string folderName) =>
            Run(msgId, (ui, json) => ui.OnCreateNoteFolder(json), () =>
                string.IsNullOrWhiteSpace(folderName) ? Fail(kCodeBadInput, "the folder name is empty") :
                Ok("entry", Json(Add(new Entry { Type = kFolder, FolderId = kRootFolder, Subject = folderName }), false)));

        public void CreateNote(long msgId, string noteFolderId, string noteType, int colorId)
        {
            Run(msgId, (ui, json) => ui.OnCreateNote(json), () =>
            {
                string folderId = string.IsNullOrEmpty(noteFolderId) ? kRootFolder : noteFolderId;
                Entry note = new() { Type = kNote, FolderId = folderId, NoteType = string.IsNullOrEmpty(noteType) ? "text" : noteType, ColorId = colorId };
                return FolderExists(folderId) ? Ok("entry", Json(Add(note), true)) : NotFound(folderId);
            });
        }

        public void GetNoteInfoById(long msgId, string noteId) =>
            Run(msgId, (ui, json) => ui.OnSingleNoteInfoRes(json), () =>
                Find(noteId, kNote) is Entry note ? Ok("entry", Json(note, true)) : NotFound(noteId));

        public void ModifyNoteFolder(long msgId, string folderId, string tag, string modifiedSubject, string stickyTime)
        {
            Run(msgId, (ui, json) => ui.OnModifyNoteFolderInfo(json), () =>
            {
                Entry folder = Find(folderId, kFolder);
                if (folder == null)
                {
                    return NotFound(folderId);
                }
                folder.Subject = string.IsNullOrEmpty(modifiedSubject) ? folder.Subject : modifiedSubject;
                folder.StickyTime = long.TryParse(stickyTime, out long sticky) ? sticky : folder.StickyTime;
                Touch(folder, true);
                return Ok("entry", Json(folder, false));
            });
        }

        // Content, colour and extra info are replaced; an empty folder id or sticky time keeps the old one.
        public void ModifyNote(long msgId, string noteId, string tag, int colorId, string content, string folderId, string extraInfo, string stickyTime, bool updateModifyTime)
        {
            Run(msgId, (ui, json) => ui.OnModifyNoteInfo(json), () =>
            {
                Entry note = Find(noteId, kNote);
                if (note == null || (!string.IsNullOrEmpty(folderId) && !FolderExists(folderId)))
                {
                    return NotFound(note == null ? noteId : folderId);
                }
                if ((content ?? "") != note.Content)
                {
                    KeepVersion(note);
                    note.Content = content ?? "";
                }
                note.ColorId = colorId;
                note.ExtraInfo = extraInfo ?? "";
                note.FolderId = string.IsNullOrEmpty(folderId) ? note.FolderId : folderId;
                note.StickyTime = long.TryParse(stickyTime, out long sticky) ? sticky : note.StickyTime;
                Touch(note, updateModifyTime);
                return Ok("entry", Json(note, false));
            });
        }

        public void DeleteNoteItemReq(long msgId, string noteOrFolderId, string tag, bool purge) =>
            Run(msgId, (ui, json) => ui.OnDeleteOneNoteOrFolder(json), () =>
                Find(noteOrFolderId, null) is Entry entry && Delete(entry, purge) ? Ok("entry", Json(entry, false)) : NotFound(noteOrFolderId));

        public void RecoverNote(long msgId, string noteId) =>
            Run(msgId, (ui, json) => ui.OnRestoreOneNote(json), () =>
                Find(noteId, kNote) is Entry note && Recover(note) ? Ok("entry", Json(note, false)) : NotFound(noteId));

        public void SearchKeyStringInNotes(long msgId, string key, string beginTag, int limit)
        {
            Run(msgId, (ui, json) => ui.OnSearchKeyStringInNotes(json), () =>
            {
                if (string.IsNullOrEmpty(key))
                {
                    return Fail(kCodeBadInput, "the search key is empty");
                }
                IEnumerable<Entry> matches = store_.Entries.Where(e => e.Type == kNote && e.Status == kNormal && PlainText(e.Content).Contains(key, StringComparison.OrdinalIgnoreCase));
                List<Entry> page = Slice(matches, e => e.Seq, beginTag, limit, out string next, out bool last);
                JsonArray found = new();
                foreach (Entry note in page)
                {
                    string text = PlainText(note.Content);
                    JsonObject json = Json(note, false);
                    json["snippet"] = Snippet(text, text.IndexOf(key, StringComparison.OrdinalIgnoreCase));
                    found.Add(json);
                }
                return new Result(0, "", new JsonObject { ["entries"] = found, ["syncTag"] = next, ["lastPage"] = last });
            });
        }

        // Everything changed after the cursor, trash and purged items included (incremental sync).
        public void SynNoteDatasByPage(long msgId, string syncTag, int limit) =>
            Run(msgId, (ui, json) => ui.OnGetBriefInfoOfAllNotesAndFolders(json), () => Page(syncTag, limit, e => true));

        public void GetAllNoteDatasByPage(long msgId, string syncTag, int limit) =>
            Run(msgId, (ui, json) => ui.OnGetBriefInfoOfAllNotesAndFolders(json), () => Page(syncTag, limit, e => e.Status == kNormal));

        public void GetAllDeletedNoteData(long msgId, string syncTag, int limit) =>
            Run(msgId, (ui, json) => ui.OnGetBriefInfoOfAllDeletedNotesAndFolders(json), () => Page(syncTag, limit, e => e.Status == kDeleted));

        public void GetAllNotesInfoInOneFolder(long msgId, string folderId)
        {
            Run(msgId, (ui, json) => ui.OnGetAllNotesInfoInOneFolder(json), () =>
            {
                string id = string.IsNullOrEmpty(folderId) ? kRootFolder : folderId;
                return FolderExists(id) ? Ok("entries", JsonList(store_.Entries.Where(e => e.Type == kNote && e.Status == kNormal && e.FolderId == id))) : NotFound(id);
            });
        }

        public void GetHistoryVersionsOfSingleNote(long msgId, string noteId)
        {
            Run(msgId, (ui, json) => ui.OnGetHistoryVersionsOfSingleNote(json), () =>
            {
                Entry note = Find(noteId, kNote);
                return note == null ? NotFound(noteId) : new Result(0, "", new JsonObject
                {
                    ["id"] = note.Id,
                    ["versions"] = new JsonArray(note.History.Select(v => (JsonNode)new JsonObject
                    {
                        ["version"] = v.Version, ["modifyDate"] = v.ModifyDate, ["snippet"] = Snippet(PlainText(v.Content), 0),
                    }).ToArray()),
                });
            });
        }

        public void GetContentOfHistoryVersionOfSingleNote(long msgId, string noteId, string version) =>
            Run(msgId, (ui, json) => ui.OnGetContentOfOneHistoryVersionOfSingleNote(json), () =>
                Find(noteId, kNote)?.History.Find(v => v.Version == version) is NoteVersion found ?
                Ok("entry", new JsonObject { ["id"] = noteId, ["version"] = found.Version, ["modifyDate"] = found.ModifyDate, ["content"] = found.Content }) :
                NotFound(noteId + "@" + version));

        // The current content becomes a version too, so a restore can be undone.
        public void RestoreToHistoryVersionOfSingleNote(long msgId, string noteId, string version)
        {
            Run(msgId, (ui, json) => ui.OnRestoreToHistoryVersionOfSingleNote(json), () =>
            {
                Entry note = Find(noteId, kNote);
                NoteVersion found = note?.History.Find(v => v.Version == version);
                if (found == null)
                {
                    return NotFound(noteId + "@" + version);
                }
                KeepVersion(note);
                note.Content = found.Content;
                Touch(note, true);
                return Ok("entry", Json(note, true));
            });
        }

        // The engine scheduled cloud sync around what the user does; there is no sync here.
        public void ReportCurrentBusiness(long msgId, string business)
        {
        }

        public void ReportBusinessState(long msgId, string business, string businessDetail)
        {
        }

        public void ReportClientVisibility(long msgId, bool visible)
        {
        }

        // Copies the file into the attachment folder; its name there is the file id.
        public void UploadAttachmentFileAndCompleteNotify(long msgId, string fileType, string fileName, string filePath, long fileSize, string sha1, string mimeType, string md5)
        {
            Run(msgId, (ui, json) => ui.OnUploadAttachmentFile(json), () =>
            {
                if (!File.Exists(filePath))
                {
                    return NotFound(filePath);
                }
                string fileId = Guid.NewGuid().ToString("N") + Path.GetExtension(string.IsNullOrEmpty(fileName) ? filePath : fileName);
                string target = Path.Combine(GetLocalAttachmentStorePath(msgId), fileId);
                File.Copy(filePath, target);
                JsonObject data = Attachment(fileId, fileType, mimeType, target);
                data["fileName"] = fileName;
                return new Result(0, "", data);
            });
        }

        public void DownloadAttachmentFile(long msgId, string fileType, string fileId, string mimeType)
        {
            Run(msgId, (ui, json) => ui.OnDownloadAttachmentFile(json), () =>
            {
                string path = Path.Combine(attachmentDir_, Path.GetFileName(fileId ?? ""));
                return string.IsNullOrEmpty(fileId) || !File.Exists(path) ? NotFound(fileId) : new Result(0, "", Attachment(fileId, fileType, mimeType, path));
            });
        }

        public string GetLocalAttachmentStorePath(long msgId) => Directory.CreateDirectory(attachmentDir_).FullName;

        public void CreateTodoRecord(long msgId, int localId, string content, string plainText, int remindType, int remindRepeatType, long remindTime)
        {
            Run(msgId, (ui, json) => ui.OnTodoRecordRes(json), () =>
            {
                Todo todo = new() { CloudRecordId = NextId(), CreateDate = Now() };
                store_.Todos.Add(todo);
                return Ok("record", SetTodo(todo, localId, content, plainText, remindType, remindRepeatType, remindTime));
            });
        }

        public void ModifyTodoRecord(long msgId, int localId, string cloudId, string previousETag, string etag, string content, string plainText, int remindType, int remindRepeatType, long remindTime) =>
            Run(msgId, (ui, json) => ui.OnTodoRecordRes(json), () =>
                store_.Todos.Find(t => t.CloudRecordId == cloudId) is Todo todo ?
                Ok("record", SetTodo(todo, localId, content, plainText, remindType, remindRepeatType, remindTime)) : NotFound(cloudId));

        public void GetTodoRecord(long msgId, string cloudId) =>
            Run(msgId, (ui, json) => ui.OnTodoRecordRes(json), () =>
                store_.Todos.Find(t => t.CloudRecordId == cloudId) is Todo todo ? Ok("record", JsonSerializer.SerializeToNode(todo, jsonOptions_)) : NotFound(cloudId));

        public void DeleteTodoRecord(long msgId, string cloudId, string previousETag)
        {
            Run(msgId, (ui, json) => ui.OnTodoRecordRes(json), () =>
            {
                Todo todo = store_.Todos.Find(t => t.CloudRecordId == cloudId);
                if (todo == null)
                {
                    return NotFound(cloudId);
                }
                store_.Todos.Remove(todo);
                dirty_ = true;
                return Ok("record", JsonSerializer.SerializeToNode(todo, jsonOptions_));
            });
        }

        public void SyncFullTodoRecords(long msgId, string syncExtraInfo, string waterMark, int limit)
        {
            Run(msgId, (ui, json) => ui.OnAllTodoRecordsRes(json), () =>
            {
                List<Todo> page = Slice(store_.Todos, t => t.Seq, waterMark, limit, out string next, out bool last);
                JsonArray records = new(page.Select(t => JsonSerializer.SerializeToNode(t, jsonOptions_)).ToArray());
                return new Result(0, "", new JsonObject { ["records"] = records, ["waterMark"] = next, ["lastPage"] = last });
            });
        }

        public bool SetCloudSyncEnableFlag(long msgId, bool enable)
        {
            lock (lock_)
            {
                store_.CloudSyncEnabled = enable;
                return Save();
            }
        }

        public bool GetCloudSyncEnableFlag(long msgId) => store_.CloudSyncEnabled;

        public void GetCloudSyncProgressStatus(long msgId) =>
            Run(msgId, (ui, json) => ui.OnGetCloudSyncProgressStatus(json), () => Ok("status", store_.CloudSyncEnabled ? "idle" : "off"));

        public void BatchDeleteNotes(long msgId, List<CsNoteItem> items, bool purge) =>
            Batch(msgId, (ui, json) => ui.OnBatchDeleteNotes(json), items, kNote, e => Delete(e, purge));

        public void BatchDeleteFolders(long msgId, List<CsNoteItem> items, bool purge) =>
            Batch(msgId, (ui, json) => ui.OnBatchDeleteFolders(json), items, kFolder, e => Delete(e, purge));

        public void BatchModifyNotes(long msgId, List<CsNoteItem> items, string actionType, string actionValue) =>
            Batch(msgId, (ui, json) => ui.OnBatchModifyNotes(json), items, kNote, e => Apply(e, actionType, actionValue));

        public void BatchModifyFolders(long msgId, List<CsNoteItem> items, string actionType, string actionValue) =>
            Batch(msgId, (ui, json) => ui.OnBatchModifyFolders(json), items, kFolder, e => Apply(e, actionType, actionValue));

        public void BatchRestoreNotes(long msgId, List<CsNoteItem> items) =>
            Batch(msgId, (ui, json) => ui.OnBatchRestoreNotes(json), items, kNote, Recover);

        public string GetPasswordOfPrivateNotes(long msgId, string accountId)
        {
            lock (lock_)
            {
                return store_.Passwords.GetValueOrDefault(accountId ?? "", "");
            }
        }

        public bool SetPasswordOfPrivateNotes(long msgId, string accountId, string password)
        {
            lock (lock_)
            {
                store_.Passwords[accountId ?? ""] = password ?? "";
                return Save();
            }
        }

        public void GetE2eeProtectStat(long msgId) =>
            Run(msgId, (ui, json) => ui.OnGetE2eeProtectStateRes(json), () => Ok("protectState", "unprotected"));

        public void SendMiE2eesdkCaptcha(long msgId) =>
            Run(msgId, (ui, json) => ui.OnVerifyCaptchaRes(json), () => Fail(kCodeUnsupported, kNoCloud));

        public bool InputMiE2eesdkCaptcha(long msgId, string captcha)
        {
            SendMiE2eesdkCaptcha(msgId);
            return false;
        }

        // Runs one request under the lock and saves what it changed; then, on a worker thread,
        // answers {"id", "response": {code, msg, message, data}} and pushes the changed items.
        private void Run(long msgId, Action<IXiaomiNoteUICLRWrapper, string> answer, Func<Result> work)
        {
            string json;
            JsonArray notes = new(), folders = new();
            IXiaomiNoteUICLRWrapper ui;
            lock (lock_)
            {
                Result result;
                try
                {
                    result = work();
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                {
                    result = Fail(kCodeIoError, e.Message);
                }
                result = dirty_ && !Save() ? Fail(kCodeIoError, "the note store could not be written") : result;
                foreach (Entry entry in changed_.Distinct())
                {
                    (entry.Type == kFolder ? folders : notes).Add(Json(entry, false));
                }
                changed_.Clear();
                json = new JsonObject { ["id"] = msgId, ["response"] = Body(result) }.ToJsonString();
                ui = ui_;
            }
            if (ui == null)
            {
                return;
            }
            Task.Run(() =>
            {
                answer(ui, json);
                if (notes.Count > 0)
                {
                    ui.OnUpdateEntries(Body(Ok("entries", notes)).ToJsonString());
                }
                if (folders.Count > 0)
                {
                    ui.OnUpdateFolders(Body(Ok("folders", folders)).ToJsonString());
                }
            });
        }

        private void Batch(long msgId, Action<IXiaomiNoteUICLRWrapper, string> answer, List<CsNoteItem> items, string type, Func<Entry, bool> apply)
        {
            Run(msgId, answer, () =>
            {
                JsonArray done = new(), failed = new();
                foreach (CsNoteItem item in items ?? new List<CsNoteItem>())
                {
                    Entry entry = Find(item.note_or_folder_id, type);
                    if (entry != null && apply(entry))
                    {
                        done.Add(Json(entry, false));
                    }
                    else
                    {
                        failed.Add(item.note_or_folder_id);
                    }
                }
                JsonObject data = new() { [type == kNote ? "entries" : "folders"] = done, ["failedIds"] = failed };
                return failed.Count == 0 ? new Result(0, "", data) : new Result(kCodeNotFound, "some items were not found or not changed", data);
            });
        }

        private Result Page(string syncTag, int limit, Func<Entry, bool> filter)
        {
            List<Entry> page = Slice(store_.Entries.Where(filter), e => e.Seq, syncTag, limit, out string next, out bool last);
            return new Result(0, "", new JsonObject
            {
                ["entries"] = JsonList(page.Where(e => e.Type == kNote)), ["folders"] = JsonList(page.Where(e => e.Type == kFolder)),
                ["syncTag"] = next, ["lastPage"] = last,
            });
        }

        // The items changed after the cursor, oldest change first, at most limit of them (all when limit <= 0).
        // The page sends the cursor back alone or as a key=value pair among others ("type=text&folderTag=").
        private static List<T> Slice<T>(IEnumerable<T> items, Func<T, long> seq, string cursorText, int limit, out string next, out bool last)
        {
            long cursor = 0;
            foreach (string part in (cursorText ?? "").Split('&'))
            {
                cursor = long.TryParse(part[(part.IndexOf('=') + 1)..], out long value) ? value : cursor;
            }
            List<T> after = items.Where(i => seq(i) > cursor).OrderBy(seq).ToList();
            List<T> page = limit > 0 ? after.Take(limit).ToList() : after;
            next = (page.Count > 0 ? seq(page[^1]) : cursor).ToString();
            last = page.Count == after.Count;
            return page;
        }

        // Deleting a folder deletes its notes too; purging removes the items from the store.
        private bool Delete(Entry entry, bool purge)
        {
            if (entry.Type == kFolder)
            {
                store_.Entries.Where(e => e.Type == kNote && e.FolderId == entry.Id).ToList().ForEach(e => Delete(e, purge));
            }
            entry.Status = purge ? kPurged : kDeleted;
            if (purge)
            {
                store_.Entries.Remove(entry);
            }
            Touch(entry, true);
            return true;
        }

        // A recovered note whose folder is gone goes to the root folder.
        private bool Recover(Entry entry)
        {
            entry.FolderId = entry.Type == kNote && !FolderExists(entry.FolderId) ? kRootFolder : entry.FolderId;
            entry.Status = kNormal;
            Touch(entry, true);
            return true;
        }

        // Batch actions: sticky_* / unsticky_* set (to the action value, else now) or clear the sticky time;
        // any other <mark>_* / un<mark>_* (bold_note, unhilight_note...) sets or clears that mark.
        private bool Apply(Entry entry, string actionType, string actionValue)
        {
            string verb = (actionType ?? "").Split('_')[0];
            if (verb.Length == 0)
            {
                return false;
            }
            if (verb == "sticky" || verb == "unsticky")
            {
                entry.StickyTime = verb == "unsticky" ? 0 : long.TryParse(actionValue, out long time) ? time : Now();
            }
            else if (verb.StartsWith("un"))
            {
                entry.Marks.Remove(verb[2..]);
            }
            else if (!entry.Marks.Contains(verb))
            {
                entry.Marks.Add(verb);
            }
            Touch(entry, false);
            return true;
        }

        private void KeepVersion(Entry note)
        {
            if (note.Content.Length == 0)
            {
                return;
            }
            note.History.Insert(0, new NoteVersion { Version = note.Tag, ModifyDate = note.ModifyDate, Content = note.Content });
            if (note.History.Count > kMaxVersions)
            {
                note.History.RemoveAt(kMaxVersions);
            }
        }

        private JsonNode SetTodo(Todo todo, int localId, string content, string plainText, int remindType, int remindRepeatType, long remindTime)
        {
            todo.LocalRecordId = localId;
            todo.Content = content ?? "";
            todo.PlainText = plainText ?? "";
            todo.RemindType = remindType;
            todo.RemindRepeatType = remindRepeatType;
            todo.RemindTime = remindTime;
            todo.Seq = ++store_.Seq;
            todo.ETag = todo.Seq.ToString();
            todo.ModifyDate = Now();
            dirty_ = true;
            return JsonSerializer.SerializeToNode(todo, jsonOptions_);
        }

        private Entry Add(Entry entry)
        {
            entry.Id = NextId();
            entry.CreateDate = Now();
            store_.Entries.Add(entry);
            Touch(entry, true);
            return entry;
        }

        private void Touch(Entry entry, bool updateModifyTime)
        {
            entry.Seq = ++store_.Seq;
            entry.Tag = entry.Seq.ToString();
            entry.ModifyDate = updateModifyTime ? Now() : entry.ModifyDate;
            changed_.Add(entry);
            dirty_ = true;
        }

        private Entry Find(string id, string type) => store_.Entries.Find(e => e.Id == id && (type == null || e.Type == type));

        private bool FolderExists(string id) => id == kRootFolder || Find(id, kFolder)?.Status == kNormal;

        private string NextId() => (++store_.Seq).ToString();

        private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        private static string PlainText(string content) => Regex.Replace(Regex.Replace(content ?? "", "<[^>]*>", " "), @"\s+", " ").Trim();

        // Up to kSnippetLength characters of the text, starting a little before position at.
        private static string Snippet(string text, int at)
        {
            int start = Math.Max(0, at - 20);
            return text.Substring(start, Math.Min(kSnippetLength, text.Length - start));
        }

        private static JsonObject Json(Entry entry, bool withContent)
        {
            JsonObject json = JsonSerializer.SerializeToNode(entry, jsonOptions_).AsObject();
            json.Remove("history");
            json["snippet"] = Snippet(PlainText(entry.Content), 0);
            if (!withContent)
            {
                json.Remove("content");
            }
            return json;
        }

        private static JsonArray JsonList(IEnumerable<Entry> entries) => new(entries.Select(e => (JsonNode)Json(e, false)).ToArray());

        private static JsonObject Attachment(string fileId, string fileType, string mimeType, string path) => new()
        {
            ["fileId"] = fileId, ["fileType"] = fileType, ["mimeType"] = mimeType, ["filePath"] = path, ["fileSize"] = new FileInfo(path).Length,
        };

        // "msg" is what the UI service reads from answers, "message" what it reads from pushes.
        private static JsonObject Body(Result result) => new() { ["code"] = result.Code, ["msg"] = result.Msg, ["message"] = result.Msg, ["data"] = result.Data };

        private static Result Ok(string key, JsonNode value) => new(0, "", new JsonObject { [key] = value });

        private static Result Fail(int code, string message) => new(code, message, new JsonObject());

        private static Result NotFound(string id) => Fail(kCodeNotFound, $"no item '{id}'");

        private Store Load()
        {
            try
            {
                return File.Exists(storeFile_) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(storeFile_), jsonOptions_) ?? new Store() : new Store();
            }
            catch (JsonException)
            {
                // Keep the unreadable file and start empty.
                File.Copy(storeFile_, storeFile_ + ".bad", true);
                return new Store();
            }
        }

        private bool Save()
        {
            dirty_ = false;
            try
            {
                Directory.CreateDirectory(root_);
                File.WriteAllText(storeFile_, JsonSerializer.Serialize(store_, jsonOptions_));
                return true;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                return false;
            }
        }

        private record Result(int Code, string Msg, JsonObject Data);

        // Stored with public fields (the serializer options include fields), named in camelCase.
        private class Store
        {
            public long Seq;
            public bool CloudSyncEnabled;
            public Dictionary<string, string> Passwords = new();
            public List<Entry> Entries = new();
            public List<Todo> Todos = new();
        }

        private class Entry
        {
            public string Id, Tag, Type, Status = kNormal, FolderId, Subject = "", NoteType = "", Content = "", ExtraInfo = "";
            public int ColorId;
            public long StickyTime, CreateDate, ModifyDate, Seq;
            public List<string> Marks = new();
            public List<NoteVersion> History = new();
        }

        private class NoteVersion
        {
            public string Version, Content;
            public long ModifyDate;
        }

        private class Todo
        {
            public string CloudRecordId, ETag, Content, PlainText;
            public int LocalRecordId, RemindType, RemindRepeatType;
            public long RemindTime, CreateDate, ModifyDate, Seq;
        }
    }
}
