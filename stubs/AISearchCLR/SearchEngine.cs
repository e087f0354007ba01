// Stand-in for the native AI search engine behind AISearchCLR.SearchBusinessCLRWrapper (the
// engine and its index service are not part of this repository). A plain, working replacement:
// it searches the file names under the configured search folder for the keyword, reads match
// points from the text of a found file, lists and extracts zip entries with System.IO.Compression,
// takes video frames and audio durations from Windows' media APIs (WAVE headers elsewhere),
// keeps the search bar's shortcut settings in memory and checks a shortcut against the keys Windows
// reserves, and answers on the registered SearchUICLRWrapper callbacks, asynchronously, with the caller's ids.
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using Windows.Graphics.Imaging;
using Windows.Media.Editing;
using Windows.Storage;

namespace AISearchCLR
{
    public enum SearchServiceStatus
    {
        SERVICE_STATUS_UNSTARTED,
        SERVICE_STATUS_STARTING,
        SERVICE_STATUS_STARTED,
        SERVICE_STATUS_FAILED,
    }

    public enum ShortCutKeyType
    {
        kAiSearchBar,
    }

    public interface SearchUICLRWrapper
    {
        void OnSearchResponse(SearchRes res);
        void OnServiceStatus(SearchServiceStatus status);
        void OnAiIndexFilesCount(int count);
        void OnCheckShortCutKeyResult(long query_id, bool bNormalFlag);
        void OnMatchPointsResult(MatchPointsSearchRes res);
        void OnExtraZipFile(ExtraZipFileInfo info);
    }

    public struct SearchParam
    {
        public long query_id;
        public string key_word;
        public ulong file_type;
        public int drive_type;
        public ulong current_page;
        public ulong page_size;
        public string extra_data;
        public int search_target;
        public string device_id;
        public string source_id;
    }

    public struct SearchFile
    {
        public ulong file_id;
        public string file_uid;
        public string file_path;
        public string file_name_with_highlight;
        public string file_content_with_highlight;
        public ulong file_size;
        public ulong file_type;
        public ulong drive_type;
        public string content;
        public string extra_data;
        public string time_stamp;
        public ulong match_with;
        public ulong best_match_point;
    }

    public struct SearchFileCluster
    {
        public ulong file_type;
        public List<SearchFile> files;
    }

    public struct SearchRes
    {
        public SearchServiceStatus status;
        public long query_id;
        public int search_target;
        public SearchFile best_match_file;
        public List<SearchFileCluster> type_match_files;
        public List<SearchFile> type_files;
        public string extra_data;
        public ulong current_page;
        public ulong page_size;
        public bool search_end;
    }

    public struct ZipHighlight
    {
        public ulong ZipInnerFileIndex;
        public string ZipInnerFileName;
        public ulong ZipInnerFileSize;
        public string ZipInnerFileMTime;
    }

    public class AISearchCLRWrapper
    {
        private static readonly AISearchCLRWrapper instance_ = new();
        public string SingleMutexDescription { get; private set; } = "";

        public static AISearchCLRWrapper GetInstance() => instance_;

        public void Init(string singleMutexDescription)
        {
            SingleMutexDescription = singleMutexDescription;
        }
    }

    public class SearchBusinessCLRWrapper
    {
        // File type flags of the engine (the page and MainHelper's SearchFileType use the same bits).
        private const ulong FS_UNCLASSIFIED = 0x0001, FS_FOLDER = 0x0002, FS_WORD = 0x0004, FS_EXCEL = 0x0008,
            FS_PPT = 0x0010, FS_PDF = 0x0020, FS_DOC = 0x0040, FS_MUSIC = 0x0080, FS_PICTURE = 0x0100,
            FS_VIDEO = 0x0200, FS_ZIP = 0x0400, FS_EXE = 0x0800, FS_ALL = 0x0FFF;
        private const int kMaxFilesPerType = 50;
        private const int kMaxMatchPoints = 20;
        private static readonly Dictionary<string, ulong> typeOfExtension_ = new()
        {
            [".doc"] = FS_WORD, [".docx"] = FS_WORD, [".wps"] = FS_WORD, [".rtf"] = FS_WORD,
            [".xls"] = FS_EXCEL, [".xlsx"] = FS_EXCEL, [".et"] = FS_EXCEL, [".csv"] = FS_EXCEL,
            [".ppt"] = FS_PPT, [".pptx"] = FS_PPT, [".dps"] = FS_PPT,
            [".pdf"] = FS_PDF,
            [".txt"] = FS_DOC, [".md"] = FS_DOC, [".log"] = FS_DOC, [".json"] = FS_DOC, [".xml"] = FS_DOC, [".html"] = FS_DOC,
            [".mp3"] = FS_MUSIC, [".wav"] = FS_MUSIC, [".m4a"] = FS_MUSIC, [".flac"] = FS_MUSIC, [".aac"] = FS_MUSIC, [".ogg"] = FS_MUSIC, [".wma"] = FS_MUSIC,
            [".jpg"] = FS_PICTURE, [".jpeg"] = FS_PICTURE, [".png"] = FS_PICTURE, [".bmp"] = FS_PICTURE, [".gif"] = FS_PICTURE, [".webp"] = FS_PICTURE,
            [".mp4"] = FS_VIDEO, [".avi"] = FS_VIDEO, [".mkv"] = FS_VIDEO, [".mov"] = FS_VIDEO, [".wmv"] = FS_VIDEO, [".flv"] = FS_VIDEO,
            [".zip"] = FS_ZIP,
            [".exe"] = FS_EXE, [".msi"] = FS_EXE,
        };

        private static readonly HashSet<string> modifierKeys_ = new(StringComparer.OrdinalIgnoreCase) { "Ctrl", "Alt", "Shift", "Win" };
        private static readonly HashSet<string> reservedShortCuts_ = new(StringComparer.OrdinalIgnoreCase)
        {
            "Alt+Ctrl+Delete", "Ctrl+Esc+Shift", "Alt+Tab", "Alt+F4", "Alt+Esc", "Ctrl+Esc",
            "L+Win", "D+Win", "E+Win", "R+Win", "I+Win", "X+Win", "Tab+Win",
        };

        private static readonly SearchBusinessCLRWrapper instance_ = new();
        private readonly List<SearchUICLRWrapper> uis_ = new();
        private readonly object settingsLock_ = new();
        private readonly Dictionary<string, int> noteSwitchOfAccount_ = new();
        private int shortCutSwitch_ = 1;
        private readonly Dictionary<ulong, string> pathOfFileId_ = new();
        private string searchFolder_ = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        public static SearchBusinessCLRWrapper GetInstance() => instance_;

        public void SetCSUI(SearchUICLRWrapper ui)
        {
            lock (uis_)
            {
                uis_.Add(ui);
            }
            Task.Run(() =>
            {
                ui.OnServiceStatus(SearchServiceStatus.SERVICE_STATUS_STARTED);
                ui.OnAiIndexFilesCount(CountFiles());
            });
        }

        public List<SearchUICLRWrapper> GetCSUI()
        {
            lock (uis_)
            {
                return new List<SearchUICLRWrapper>(uis_);
            }
        }

        public void HandleSearchPathUpdate(bool useDefaultPath, string customPath)
        {
            searchFolder_ = useDefaultPath || string.IsNullOrEmpty(customPath)
                ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) : customPath;
            Notify(ui => ui.OnAiIndexFilesCount(CountFiles()));
        }

        public void HandleAiSearchSwitchUpdate(int flag)
        {
            Notify(ui => ui.OnServiceStatus(flag == 0 ? SearchServiceStatus.SERVICE_STATUS_UNSTARTED : SearchServiceStatus.SERVICE_STATUS_STARTED));
        }

        public void HandleAiIndexPathUpdate(int option, string customPath)
        {
        }

        public void HandleTimeOfCreateIndexUpdate(int option)
        {
        }

        public void HandleAiSearchNoteSwitchUpdate(string accountId, int flag)
        {
            lock (settingsLock_)
            {
                noteSwitchOfAccount_[accountId ?? ""] = flag;
            }
        }

        public void HandleAiSearchBarShortCutSwitchUpdate(int flag)
        {
            lock (settingsLock_)
            {
                shortCutSwitch_ = flag;
            }
        }

        public void HandleAiSearchBarShortCutUpdate(string key1, string key2, string key3)
        {
            // The search bar reads its shortcut from its registry settings (RennoRen LocalSettingsHelper.s_registerPath).
            using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\MI\BratelixAISearch", true);
            key.SetValue("open_ai_search_bar", string.Join("+", KeysOf(key1, key2, key3)));
        }

        // Normal: one modifier pressed twice (the search bar's default Ctrl+Ctrl), or modifiers plus
        // one or more other keys that are not a combination Windows keeps for itself.
        public void HandleCheckShortcutKeyConflicts(long msgId, ShortCutKeyType type, string key1, string key2, string key3)
        {
            var keys = KeysOf(key1, key2, key3);
            bool doublePress = keys.Length == 2 && modifierKeys_.Contains(keys[0]) && keys[0].Equals(keys[1], StringComparison.OrdinalIgnoreCase);
            bool combination = keys.Any(modifierKeys_.Contains) && keys.Any(k => !modifierKeys_.Contains(k))
                && keys.Distinct(StringComparer.OrdinalIgnoreCase).Count() == keys.Length
                && !reservedShortCuts_.Contains(string.Join("+", keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase)));
            Task.Run(() => Notify(ui => ui.OnCheckShortCutKeyResult(msgId, doublePress || combination)));
        }

        public void InitAiSearchModel()
        {
            Task.Run(() => Notify(ui => ui.OnServiceStatus(SearchServiceStatus.SERVICE_STATUS_STARTED)));
        }

        public void Search(SearchParam p)
        {
            Task.Run(() =>
            {
                var res = new SearchRes
                {
                    status = SearchServiceStatus.SERVICE_STATUS_STARTED,
                    query_id = p.query_id,
                    search_target = p.search_target,
                    extra_data = p.extra_data,
                    current_page = p.current_page,
                    page_size = p.page_size,
                    type_match_files = new List<SearchFileCluster>(),
                    type_files = new List<SearchFile>(),
                };
                var found = FindFiles(p.key_word, p.extra_data);
                if (p.search_target == 2)
                {
                    var ofType = found.Where(f => (f.file_type & p.file_type) != 0).ToList();
                    int page = (int)Math.Max(p.current_page, 1UL), size = (int)Math.Max(p.page_size, 1UL);
                    res.type_files = ofType.Skip((page - 1) * size).Take(size).ToList();
                    res.search_end = page * size >= ofType.Count;
                }
                else
                {
                    res.best_match_file = found.FirstOrDefault(f => (ulong)f.match_with == 1);
                    foreach (var group in found.GroupBy(f => f.file_type))
                    {
                        res.type_match_files.Add(new SearchFileCluster { file_type = group.Key, files = group.Take(kMaxFilesPerType).ToList() });
                    }
                    res.search_end = true;
                }
                Notify(ui => ui.OnSearchResponse(res));
                Notify(ui => ui.OnAiIndexFilesCount(CountFiles()));
            });
        }

        public void GetMatchPoints(MatchPointsSearchParam p)
        {
            Task.Run(() =>
            {
                var res = new MatchPointsSearchRes
                {
                    query_id = p.query_id,
                    file_id = p.file_id,
                    file_uid = p.file_uid,
                    MediaHighlights = new List<MediaHighlight>(),
                    DocHighlights = new List<DocHighlight>(),
                    ZipHighlights = new List<ZipHighlight>(),
                };
                string path = PathOf(p.file_id, p.file_uid);
                string keyword = KeywordOf(p.key_word, out _);
                if (File.Exists(path) && keyword.Length > 0)
                {
                    if (string.Equals(Path.GetExtension(path), ".zip", StringComparison.OrdinalIgnoreCase))
                    {
                        res.ZipHighlights = ZipMatchPoints(path, keyword);
                    }
                    else
                    {
                        res.DocHighlights = TextMatchPoints(path, keyword);
                    }
                }
                Notify(ui => ui.OnMatchPointsResult(res));
            });
        }

        public void HandleExtraTargetFile(string zipPath, int targetIndex, string extractDir)
        {
            Task.Run(() =>
            {
                Notify(ui => ui.OnExtraZipFile(new ExtraZipFileInfo { state = ExtractState.kStart, path = zipPath }));
                var info = new ExtraZipFileInfo { state = ExtractState.kFail, path = zipPath };
                try
                {
                    using var archive = ZipFile.OpenRead(zipPath);
                    var entry = archive.Entries[targetIndex];
                    string target = Path.GetFullPath(Path.Combine(extractDir, entry.FullName));
                    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                    entry.ExtractToFile(target, true);
                    info = new ExtraZipFileInfo { state = ExtractState.kDone, path = target, total_bytes = (ulong)entry.Length, process_bytes = (ulong)entry.Length };
                }
                catch (Exception)
                {
                }
                Notify(ui => ui.OnExtraZipFile(info));
            });
        }

        public void HandleOpenExtactFile(string zipPath)
        {
            Task.Run(() =>
            {
                var info = new ExtraZipFileInfo { state = ExtractState.kFail, path = zipPath };
                try
                {
                    string target = Path.Combine(Path.GetTempPath(), "ZipExtraTemp", Path.GetFileNameWithoutExtension(zipPath));
                    ZipFile.ExtractToDirectory(zipPath, target, true);
                    info = new ExtraZipFileInfo { state = ExtractState.kDone, path = target };
                }
                catch (Exception)
                {
                }
                Notify(ui => ui.OnExtraZipFile(info));
            });
        }

        // A frame of the video at the timestamp (ms), through Windows' media composition, as 24-bit
        // rows for the caller's bitmap; no frame where Windows media is not available.
        public IntPtr FetchVideoPreview(string video, ulong timestamp, ref int length, ref int width, ref int height, ref int stride)
        {
            try
            {
                var file = StorageFile.GetFileFromPathAsync(video).AsTask().GetAwaiter().GetResult();
                var clip = MediaClip.CreateFromFileAsync(file).AsTask().GetAwaiter().GetResult();
                var composition = new MediaComposition();
                composition.Clips.Add(clip);
                var size = clip.GetVideoEncodingProperties();
                using var stream = composition.GetThumbnailAsync(TimeSpan.FromMilliseconds(timestamp), (int)size.Width, (int)size.Height,
                    VideoFramePrecision.NearestFrame).AsTask().GetAwaiter().GetResult();
                var decoder = BitmapDecoder.CreateAsync(stream).AsTask().GetAwaiter().GetResult();
                byte[] pixels = decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Ignore, new BitmapTransform(),
                    ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage).AsTask().GetAwaiter().GetResult().DetachPixelData();
                width = (int)decoder.PixelWidth;
                height = (int)decoder.PixelHeight;
                stride = (width * 3 + 3) & ~3;
                length = stride * height;
                IntPtr buffer = Marshal.AllocHGlobal(length);
                var row = new byte[stride];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Array.Copy(pixels, (y * width + x) * 4, row, x * 3, 3);
                    }
                    Marshal.Copy(row, 0, buffer + y * stride, stride);
                }
                return buffer;
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        public void FreeFetchVideoPreview(IntPtr buffer, int length)
        {
            Marshal.FreeHGlobal(buffer);
        }

        // Duration in milliseconds: Windows' media properties, else a WAVE file's header.
        public ulong FetchAudioDuration(string audioPath)
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    var file = StorageFile.GetFileFromPathAsync(audioPath).AsTask().GetAwaiter().GetResult();
                    return (ulong)file.Properties.GetMusicPropertiesAsync().AsTask().GetAwaiter().GetResult().Duration.TotalMilliseconds;
                }
                using var reader = new BinaryReader(File.OpenRead(audioPath));
                if (new string(reader.ReadChars(4)) != "RIFF" || reader.ReadInt32() < 0 || new string(reader.ReadChars(4)) != "WAVE")
                {
                    return 0;
                }
                uint byteRate = 0;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string chunk = new string(reader.ReadChars(4));
                    uint size = reader.ReadUInt32();
                    if (chunk == "fmt ")
                    {
                        reader.ReadBytes(8);
                        byteRate = reader.ReadUInt32();
                        reader.BaseStream.Seek(size - 12, SeekOrigin.Current);
                    }
                    else if (chunk == "data")
                    {
                        return byteRate == 0 ? 0 : (ulong)size * 1000 / byteRate;
                    }
                    else
                    {
                        reader.BaseStream.Seek(size, SeekOrigin.Current);
                    }
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        private void Notify(Action<SearchUICLRWrapper> call)
        {
            foreach (var ui in GetCSUI())
            {
                call(ui);
            }
        }

        private static string[] KeysOf(params string[] keys)
        {
            return keys.Where(k => !string.IsNullOrWhiteSpace(k)).Select(k => k.Trim()).Select(k => k.ToLowerInvariant() switch
            {
                "control" => "Ctrl",
                "windows" or "meta" => "Win",
                "escape" => "Esc",
                "del" => "Delete",
                _ => k,
            }).ToArray();
        }

        private int CountFiles()
        {
            return Directory.Exists(searchFolder_) ? EnumerateFiles(searchFolder_).Count() : 0;
        }

        private static IEnumerable<string> EnumerateFiles(string folder)
        {
            var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true };
            return Directory.EnumerateFileSystemEntries(folder, "*", options);
        }

        // The page sends a condition in extra_data (`{"condition":{"path":..,"file_type":..,"min_time":..,...}}`);
        // a keyword may also carry one after it: `name {"condition":{...}}`.
        private static string KeywordOf(string keyWord, out JsonObject condition)
        {
            keyWord ??= "";
            int brace = keyWord.IndexOf('{');
            condition = brace >= 0 ? ConditionOf(keyWord.Substring(brace)) : null;
            return (brace >= 0 ? keyWord.Substring(0, brace) : keyWord).Trim();
        }

        private static JsonObject ConditionOf(string json)
        {
            try
            {
                return string.IsNullOrEmpty(json) ? null : JsonNode.Parse(json)?["condition"]?.AsObject();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private List<SearchFile> FindFiles(string keyWord, string extraData)
        {
            var result = new List<SearchFile>();
            string keyword = KeywordOf(keyWord, out var condition);
            condition = ConditionOf(extraData) ?? condition;
            string folder = condition?["path"]?.GetValue<string>() ?? searchFolder_;
            if (keyword.Length == 0 || !Directory.Exists(folder))
            {
                return result;
            }
            ulong typeMask = (ulong)(condition?["file_type"]?.GetValue<int>() ?? (int)FS_ALL);
            long minTime = condition?["min_time"]?.GetValue<long>() ?? long.MinValue;
            long maxTime = condition?["max_time"]?.GetValue<long>() ?? long.MaxValue;
            long minSize = condition?["min_size"]?.GetValue<long>() ?? long.MinValue;
            long maxSize = condition?["max_size"]?.GetValue<long>() ?? 0;
            maxSize = maxSize <= 0 ? long.MaxValue : maxSize;
            foreach (var path in EnumerateFiles(folder))
            {
                string name = Path.GetFileName(path);
                int at = name.IndexOf(keyword, StringComparison.OrdinalIgnoreCase);
                if (at < 0)
                {
                    continue;
                }
                bool isFolder = Directory.Exists(path);
                var info = isFolder ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
                ulong type = isFolder ? FS_FOLDER : typeOfExtension_.GetValueOrDefault(Path.GetExtension(path).ToLowerInvariant(), FS_UNCLASSIFIED);
                long size = isFolder ? 0 : ((FileInfo)info).Length;
                long time = info.LastWriteTime.ToFileTime();
                if ((type & typeMask) == 0 || time < minTime || time > maxTime || size < minSize || size > maxSize)
                {
                    continue;
                }
                ulong id = (ulong)path.GetHashCode() & 0x7FFFFFFF;
                lock (pathOfFileId_)
                {
                    pathOfFileId_[id] = path;
                }
                result.Add(new SearchFile
                {
                    file_id = id,
                    file_uid = path,
                    file_path = path,
                    file_name_with_highlight = name.Substring(0, at) + "<em>" + name.Substring(at, keyword.Length) + "</em>" + name.Substring(at + keyword.Length),
                    file_content_with_highlight = "",
                    file_size = (ulong)size,
                    file_type = type,
                    drive_type = 1,
                    content = "",
                    extra_data = "",
                    time_stamp = info.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    match_with = name.Length == keyword.Length || Path.GetFileNameWithoutExtension(name).Equals(keyword, StringComparison.OrdinalIgnoreCase) ? 1UL : 0UL,
                    best_match_point = (ulong)at,
                });
            }
            return result.OrderByDescending(f => f.match_with).ThenBy(f => f.file_path.Length).ToList();
        }

        private string PathOf(ulong fileId, string fileUid)
        {
            lock (pathOfFileId_)
            {
                return pathOfFileId_.GetValueOrDefault(fileId, fileUid);
            }
        }

        private static List<DocHighlight> TextMatchPoints(string path, string keyword)
        {
            var points = new List<DocHighlight>();
            string text;
            try
            {
                text = File.ReadAllText(path);
            }
            catch (Exception)
            {
                return points;
            }
            for (int at = text.IndexOf(keyword, StringComparison.OrdinalIgnoreCase); at >= 0 && points.Count < kMaxMatchPoints;
                at = text.IndexOf(keyword, at + keyword.Length, StringComparison.OrdinalIgnoreCase))
            {
                int start = Math.Max(0, at - 30), end = Math.Min(text.Length, at + keyword.Length + 30);
                points.Add(new DocHighlight
                {
                    Index = (ulong)points.Count,
                    Position = at.ToString(),
                    HLFileContent = text.Substring(start, at - start) + "<em>" + text.Substring(at, keyword.Length) + "</em>" + text.Substring(at + keyword.Length, end - at - keyword.Length),
                    OriImg = "",
                });
            }
            return points;
        }

        private static List<ZipHighlight> ZipMatchPoints(string path, string keyword)
        {
            var points = new List<ZipHighlight>();
            try
            {
                using var archive = ZipFile.OpenRead(path);
                for (int i = 0; i < archive.Entries.Count; i++)
                {
                    var entry = archive.Entries[i];
                    if (entry.Name.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                    {
                        points.Add(new ZipHighlight
                        {
                            ZipInnerFileIndex = (ulong)i,
                            ZipInnerFileName = entry.FullName,
                            ZipInnerFileSize = (ulong)entry.Length,
                            ZipInnerFileMTime = entry.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        });
                    }
                }
            }
            catch (Exception)
            {
            }
            return points;
        }
    }
}
