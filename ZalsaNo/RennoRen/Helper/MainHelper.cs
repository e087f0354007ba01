/*
 * Gathers process-wide helpers for the search client: NLog file logging, WM_COPYDATA string
 * messaging between windows, command-line parsing, feature and model checks, usage tracking, and
 * notifications posted to the web view. On the command-line path, ProcessCommandLine hands the
 * arguments to ParseCommandLineToArgs. That fills Args on the shared instance returned by
 * GetInstance and, when no natural-language query is given, turns a JSON file-search command into
 * a keyword plus condition string through TryParseQueryCmd and the two Convert helpers. The Notify
 * methods build a JSON payload, wrap it with JsonHelper under a register ID, and post it through
 * the IWebViewService resolved from IocHelper, posting nothing when that service is null. Search
 * service status is a static value guarded by a lock, and usage tracking runs on thread-pool
 * tasks.
 */
using System.Text.Json.Nodes;
using System.Diagnostics;
using AISearchCLR;
using CommandLine;
using System.Runtime.InteropServices;
using NLog.Config;
using NLog.Targets;
using System.Text.Json;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.Services.Business.Interface;
using LogHelper = RennoRen.LogHelper;
using Windows.Win32;
using Windows.Win32.Foundation;
using NativeApiWrapper;
using System.Threading.Tasks;
using RennoRen.Services.UI.Interface;
using Microsoft.Extensions.DependencyInjection;
using CloseInfo = AISearchCLR.CloseInfo;

namespace RennoRen.Helper
{
    public class MainHelper
    {
        public static readonly int kCopyDataSearchFileOpenWindowMsgID = 2;
        public static readonly int kCopyDataSearchFileSearchMsgID = 3;

        /// <summary>
        /// Status of the search service shared across the process; each read and each write takes
        /// lock_object_, so single accesses are atomic, but a read followed by a write is not one
        /// atomic step.
        /// </summary>
        public static SearchServiceStatus SearchModelStatus
        {
            get
            {
                lock (lock_object_)
                {
                    return searchModelStatus_;
                }
            }
            set
            {
                lock (lock_object_)
                {
                    searchModelStatus_ = value;
                }
            }
        }

        /// <summary>
        /// Lazy uses its default thread-safe mode, so concurrent first calls to GetInstance build
        /// only one MainHelper.
        /// </summary>
        private static Lazy<MainHelper> instance_ = new Lazy<MainHelper>(() => new MainHelper());

        private static readonly object lock_object_ = new object();

        /// <summary>
        /// Starts as unstarted until some caller assigns SearchModelStatus.
        /// </summary>
        private static SearchServiceStatus searchModelStatus_ = SearchServiceStatus.SERVICE_STATUS_UNSTARTED;

        public MainHelper() { }

        /// <summary>
        /// Filled by ProcessCommandLine; it keeps its default value until a command line containing
        /// an element that starts with "--" has been processed.
        /// </summary>
        public CommandArgs Args;


        /// <summary>
        /// 1:快捷键
        /// 2:控制中心
        /// 3:语音助手
        /// </summary>
        public enum AiSearchBarStartupMode
        {
            StartupMode_ShortCutKey = 1,

            StartupMode_ControlCenter = 2,

            StartupMode_Xiaoai = 3,
         
        }

        /// <summary>
        /// Mirrors the Win32 COPYDATASTRUCT layout used with WM_COPYDATA: a pointer-sized tag, a
        /// byte count, then a pointer to the payload; the field order must stay as it is for
        /// marshalling to match.
        /// </summary>
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }
       

        /// <summary>
        /// Bit flags with one bit per category from 0x0001 to 0x0800; the combined members are
        /// unions, e.g. FS_MICOFFICE 0x001C = WORD 0x4 | EXCEL 0x8 | PPT 0x10, FS_EXMICOFFICE
        /// 0x003C adds PDF 0x20, FS_ARCHIVE 0x007C adds DOC 0x40, and FS_ALL 0x0FFF sets all twelve
        /// single bits.
        /// </summary>
        private enum SearchFileType
        {
            FS_UNCLASSIFIED = 0x0001,
            FS_FOLDER = 0x0002,
            FS_WORD = 0x0004,
            FS_EXCEL = 0x0008,
            FS_PPT = 0x0010,
            FS_PDF = 0x0020,
            FS_DOC = 0x0040,
            FS_MUSIC = 0x0080,
            FS_PICTURE = 0x0100,
            FS_VIDEO = 0x0200,
            FS_ZIP = 0x0400,
            FS_EXE = 0x0800,
            FS_MICOFFICE = 0x001C,
            FS_EXMICOFFICE = 0x003C,

            FS_ARCHIVE = 0x007C,
            FS_ALL = 0x0FFF,
        }

        /// <summary>
        /// Unknown is -1, so the remaining members take 0, 1 and 2; TryParseQueryCmd builds size
        /// bounds only when the parsed value is not Unknown.
        /// </summary>
        enum SizeCompareType
        {
            SizeCompareType_UnKown = -1,
            SizeCompareType_Large,
            SizeCompareType_Equal,
            SizeCompareType_Less,
        };

        /// <summary>
        /// Returns the lazily created shared instance; the public constructor still allows separate
        /// instances, each with its own Args.
        /// </summary>
        public static MainHelper GetInstance()
        {
            return instance_.Value;
        }

        public static void Init()
        {
        }

        /// <summary>
        /// Creates the log folder under the common application data path if it is missing and
        /// writes one file there at Debug level and above. The file rolls over past 2097152 bytes
        /// (2 MiB), keeping at most 10 archives, and only then does LogHelper receive its logger.
        /// Any exception during setup is caught and ignored, in which case LogHelper.Init is not
        /// reached.
        /// </summary>
        public static void InitLogger()
        {
            try
            {      
                var config = new LoggingConfiguration();
                var strTime = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                String logDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\MI\\BratelixAISearch\\Log";
                if (!Directory.Exists(logDir))
                {
                    Directory.CreateDirectory(logDir);
                }

                var logFile = new FileTarget("logfile")
                {
                    Layout = "${longdate} [${threadid}] ${level:uppercase=true} ${message} ${exception:format=tostring}",
                    FileName = logDir + "\\" + "ai_search_client_log.txt",
                    AutoFlush = true,
                    MaxArchiveFiles = 10,
                    ArchiveAboveSize = 2097152,
                    ConcurrentWrites = true,
                 
                };
                // Debug through Fatal covers every NLog level except Trace.
                config.AddRule(NLog.LogLevel.Debug, NLog.LogLevel.Fatal, logFile);			
                NLog.LogManager.Configuration = config;
                LogHelper.Init(NLog.LogManager.GetCurrentClassLogger());
            }
            catch (Exception ex)
            {
            }
        }
        
        /// <summary>
        /// Sends str as a WM_COPYDATA message, with msgID in wParam, to the top-level window whose
        /// title is strMainWindowName. The text is copied to unmanaged memory and described by a
        /// COPYDATASTRUCT, which is itself copied to unmanaged memory. Both blocks are freed
        /// afterwards whether or not the window was found; freeing right away is possible because
        /// SendMessage returns only after the receiving window has handled the message.
        /// </summary>
        static  public void SendMsgToWindow(string str, int msgID,String strMainWindowName)
        {
            LogHelper.Info(LogConsts.AppTag, $"SendMsgToWindow() begin,str={str},msgID={msgID},strMainWindowName={strMainWindowName}");
            COPYDATASTRUCT copyData;
            copyData.lpData = Marshal.StringToHGlobalAuto(str); //你要发送的信息
            // Byte count of the UTF-16 text plus its terminator at two bytes per char: "abc" gives
            // 2 * (3 + 1) = 8.
            copyData.cbData = 2 * (str.Length + 1);
            copyData.dwData = IntPtr.Zero;
            IntPtr intptrStruct = Marshal.AllocHGlobal(Marshal.SizeOf(copyData));//开辟内存空间              
            Marshal.StructureToPtr(copyData, intptrStruct, true);

            HWND hwnd = PInvoke.FindWindow( default, strMainWindowName);
            if (hwnd != IntPtr.Zero)
            {
                LogHelper.Info(LogConsts.AppTag, $"SendMsgToWindow(), find the window of strMainWindowName={strMainWindowName}");
                PInvoke.SendMessage(hwnd, PInvoke.WM_COPYDATA, new WPARAM((nuint)msgID), intptrStruct);//发送非托管代码内存
            }
           
            Marshal.FreeHGlobal(intptrStruct);//释放非托管代码内存
            Marshal.FreeHGlobal(copyData.lpData);
        }

        /// <summary>
        /// Receiving side of SendMsgToWindow: ptr is expected to be a WM_COPYDATA lParam. The
        /// payload is read up to its terminator, so cbData is not consulted, and a null result or
        /// any exception yields an empty string.
        /// </summary>
        public static string GetMsgFromIntptr(IntPtr ptr)
        {
            try
            {
                COPYDATASTRUCT copyData = Marshal.PtrToStructure<COPYDATASTRUCT>(ptr);
                return Marshal.PtrToStringAuto(copyData.lpData) ?? "";
            }
            catch (Exception ex)
            {
                return "";
            }            
        }

        /// <summary>
        /// Args is replaced only when ParseCommandLineToArgs finds an option, and its true/false
        /// result is not used here.
        /// </summary>
        public void ProcessCommandLine(string[] cmdArgs)
        {
            ParseCommandLineToArgs(cmdArgs, ref Args);
        }


        /// <summary>
        /// Returns true without touching args when no element starts with "--", e.g. a launch with
        /// no arguments. Otherwise args is replaced by a fresh CommandArgs even when parsing fails;
        /// the failure is only logged and the new args keep their defaults. Returns false only when
        /// an exception is thrown, and args is then left unchanged.
        /// </summary>
        private bool ParseCommandLineToArgs(string[] cmdLine, ref CommandArgs args)
        {
            try
            {
                int optionIndex = cmdLine.ToList().FindIndex(s => s.StartsWith("--"));
                if (optionIndex < 0)
                {
                    return true;
                }

                var tempArgs = new CommandArgs();
                Parser.Default.ParseArguments<Options>(cmdLine)
                    .WithParsed<Options>(o =>
                    {
                        tempArgs.ActivateService = o.ActivateService;
                        tempArgs.Startup = o.StartupCmd;
                        // A natural-language query takes precedence; the JSON file-search command
                        // is converted only when that query is null or empty.
                        tempArgs.SearchQuery = o.NlSearchCmd;
                        if (string.IsNullOrEmpty(tempArgs.SearchQuery))
                        {
                            tempArgs.SearchQuery = TryParseQueryCmd(o.SearchFileCmd);
                        }
                    })
                    .WithNotParsed(err =>
                    {
                        LogHelper.Warn(LogConsts.AppTag, $"ParseCommandLine, WithNotParsed: {err}");
                    });
                args = tempArgs;
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, $"ParseCommandLine, exception: {ex.Message}");
            }
            return false;
        }


        /// <summary>
        /// Records the startup source as mode 3 on a background task, then passes query straight to
        /// the search service's bypass search. If the service container or the service is missing,
        /// nothing is searched.
        /// </summary>
        public void FileSearchForce(string query)
        {
            TrackEventOfStartupOfAiSearchBar((int)AiSearchBarStartupMode.StartupMode_Xiaoai);
            ISearchService? mSearchService = IocHelper.Services?.GetService<ISearchService>();;
            var methodName = this.GetType().Name;
            LogHelper.Info(methodName, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}," +
                                       $"SearchForceByPass,key_word: {query}");
            mSearchService?.SearchForceByPass(query);

        }


        /// <summary>
        /// Exact, case-sensitive match of LG, EQ or LE; any other text, including lowercase, gives
        /// Unknown.
        /// </summary>
        private  SizeCompareType ConvertToEnumSizeCompareType(string strSizecompare)
        {
            SizeCompareType mSizecompare = SizeCompareType.SizeCompareType_UnKown;
            switch (strSizecompare)
            {
                case "LG":
                    mSizecompare = SizeCompareType.SizeCompareType_Large;
                    break;
                case "EQ":
                    mSizecompare = SizeCompareType.SizeCompareType_Equal;
                    break;
                case "LE":
                    mSizecompare = SizeCompareType.SizeCompareType_Less;
                    break;
                default:
                    break;
            }

            return mSizecompare;
        }

        /// <summary>
        /// Exact, case-sensitive mapping from a category name to a single flag or a combined flag;
        /// unrecognized names, e.g. "picture" in lowercase, fall back to FS_ALL, so the type filter
        /// matches every category.
        /// </summary>
        private SearchFileType ConvertSearchFileType(string strFileType)
        {
            SearchFileType mfTileType = SearchFileType.FS_ALL;

     
            switch (strFileType)
            {
                case "PICTURE":
                    mfTileType = SearchFileType.FS_PICTURE;
                    break;
                case "MUSIC":
                    mfTileType = SearchFileType.FS_MUSIC;
                    break;
                case "VIDEO":
                    mfTileType = SearchFileType.FS_VIDEO;
                    break;
                case "WORD":
                    mfTileType = SearchFileType.FS_WORD;
                    break;
                case "PPT":
                    mfTileType = SearchFileType.FS_PPT;
                    break;
                case "EXCEL":
                    mfTileType = SearchFileType.FS_EXCEL;
                    break;
                case "PDF":
                    mfTileType = SearchFileType.FS_PDF;
                    break;
                case "FOLDER":
                    mfTileType = SearchFileType.FS_FOLDER;
                    break;
                case "DOC":
                    mfTileType = SearchFileType.FS_DOC;
                    break;
                case "ALL":
                    mfTileType = SearchFileType.FS_ALL;
                    break;
                case "ARCHIVE":
                    mfTileType = SearchFileType.FS_ARCHIVE;
                    break;
                case "ZIP":
                    mfTileType = SearchFileType.FS_ZIP;
                    break;
                default:
                    break;
            }

            return mfTileType;
        }


        /// <summary>
        /// Turns a JSON search command into the string the search service expects. That string is
        /// the keyword, followed by a space and the serialized JsConditionContext holding the
        /// conditions when at least one condition was built; with no conditions, it is the bare
        /// keyword. The keyword is Name, or else Query. Returns an empty string for empty input, a
        /// missing keyword, a USB-drive path or any exception such as malformed JSON.
        /// </summary>
        private string TryParseQueryCmd(string query)
        {
            LogHelper.Info(this.GetType().Name, $"TryParseQueryCmd begin,query={query}");
            try
            {
          
                JsonObject conditionList = new JsonObject();

                var keyWord = string.Empty;
                var strTotalResult = string.Empty;
                if (string.IsNullOrEmpty(query))
                {
                    return string.Empty;
                }

                JsSearchCmd cmdObj = JsonSerializer.Deserialize<JsSearchCmd>(query);
                if (!string.IsNullOrEmpty(cmdObj.Name))
                {
                    keyWord = cmdObj.Name;
                }
                else if (!string.IsNullOrEmpty(cmdObj.Query))
                {
                    keyWord = cmdObj.Query;
                }

                if (string.IsNullOrEmpty(keyWord))
                {
                    return string.Empty;
                }

                LogHelper.Info(this.GetType().Name, $"TryParseQueryCmd begin,strKeyQuery={keyWord}");
                // Path is optional, and only a recognized path adds a "path" condition.
                if (!string.IsNullOrEmpty(cmdObj.Path))
                {
                    LogHelper.Info(this.GetType().Name, $"TryParseQueryCmd begin,Path={cmdObj.Path}");
                    var strPath = "all";
                    int iDriveType = 0;
                    //支持 桌面 x盘（a,b,c）
                    if (cmdObj.Path == "桌面")
                    {
                        // The desktop keyword maps to the Desktop folder under the user profile,
                        // ending in a backslash.
                        strPath = System.Environment.GetFolderPath(
                            Environment.SpecialFolder.UserProfile) + "\\Desktop\\";

                    }
                    else if (cmdObj.Path == "u盘" || cmdObj.Path == "U盘")
                    {
                        // A USB-drive path rejects the whole command, so no search text is
                        // returned at all.
                        LogHelper.Info(GetType().Name, $"TryParseQueryCmd not support U DISK");
                        return string.Empty;

                    }

                    else
                    {
                        // For other paths, the text before the first drive-marker character
                        // becomes a drive root: "D盘" gives "D:". Without the marker, strPath stays
                        // "all" and no path condition is added.
                        var chPos = cmdObj.Path.IndexOf("盘", StringComparison.Ordinal);
                        if (chPos != -1)
                        {
                            strPath = cmdObj.Path.Substring(0, chPos) + ":";
                            LogHelper.Info(this.GetType().Name, $"TryParseQueryCmd ,strPath={strPath}");
                        }
                    }

                    if (!string.IsNullOrEmpty(strPath) && strPath != "all")
                    {
                        conditionList["path"] = strPath;
                    }

                    if (iDriveType != 0)
                    {
                        conditionList["drive_type"] = iDriveType;
                    }

                }

                if (!string.IsNullOrEmpty(cmdObj.FileType))
                {
                    //picture/music/video/doc(word)/(excel)/ppt/pdf/folder
                    {
                        // Unknown type names become FS_ALL, so file_type is still written, as
                        // 0x0FFF = 4095.
                        var mFileType = ConvertSearchFileType(cmdObj.FileType);
                        conditionList["file_type"] = (int)mFileType;
                    }
                }

                if (!string.IsNullOrEmpty(cmdObj.StartTime))
                {
                    // The start time must be in the sortable form yyyy-MM-ddTHH:mm:ss; any other
                    // text is ignored silently and adds no min_time.
                    if (DateTime.TryParseExact(cmdObj.StartTime.ToString(), "s", System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
                    {
                        // The parsed time is treated as local, and ToFileTime converts it to UTC
                        // FILETIME ticks (100 ns units counted from 1601), the unit carried by
                        // min_time and max_time.
                        DateTime dtLocal = DateTime.SpecifyKind(parsedDate, DateTimeKind.Local);
                        var timestamp = dtLocal.ToFileTime();
                        conditionList["min_time"] = timestamp;
                    }

                }

                // Same parsing and conversion as the start time, producing max_time.
                if (!string.IsNullOrEmpty(cmdObj.EndTime))
                {
                    if (DateTime.TryParseExact(cmdObj.EndTime.ToString(), "s", System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
                    {
                        DateTime dtLocal = DateTime.SpecifyKind(parsedDate, DateTimeKind.Local);
                        var timestamp = dtLocal.ToFileTime();
                        conditionList["max_time"] = timestamp;
                    }

                }

                if (!string.IsNullOrEmpty(cmdObj.SizeCompare))
                {
                    //size_compare   LG:Large,EQ:Equal,LE:Less

                    SizeCompareType type = ConvertToEnumSizeCompareType(cmdObj.SizeCompare);
                    if (type != SizeCompareType.SizeCompareType_UnKown)
                    {
                        // Bounds are written only for a known comparison with a positive Size; a
                        // Size of 0 or less leaves no size condition.
                        if (cmdObj.Size > 0)
                        {
                            switch (type)
                            {
                                case SizeCompareType.SizeCompareType_Large:
                                    // Larger: the lower bound is Size itself, and the upper bound
                                    // is written as 0.
                                    conditionList["min_size"] = cmdObj.Size * 1;
                                    conditionList["max_size"] = 0;
                                    break;
                                case SizeCompareType.SizeCompareType_Equal:
                                    // Equal uses a ±10% window truncated toward zero: Size 1000
                                    // gives 900 and 1100, and Size 15 gives 13 and 16.
                                    conditionList["min_size"] = (Int64)(cmdObj.Size * 0.9);
                                    conditionList["max_size"] =  (Int64)(cmdObj.Size * 1.1);
                                    break;
                                case SizeCompareType.SizeCompareType_Less:
                                    // Less: the lower bound is 0 and the upper bound is Size.
                                    conditionList["min_size"] = 0;
                                    conditionList["max_size"] = cmdObj.Size * 1;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }


                var strQueryCondition = string.Empty;
                // With no conditions, no trailing space is added, so the result is just the
                // keyword.
                if (conditionList.Count > 0)
                {
                    var jsonString = JsonSerializer.Serialize(new JsConditionContext { Condition = conditionList });
                    strQueryCondition = " " + jsonString;
                }

                strTotalResult = keyWord + strQueryCondition;    //要求这样的格式。非正常的json格式

                LogHelper.Info(this.GetType().Name, $"TryParseQueryCmd end,strTotalResult={strTotalResult}");
                return strTotalResult;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, $"TryParseQueryCmd, exception: {ex}");
            }

            return string.Empty;
        }


        /// <summary>
        /// True only when every model ID in the chosen list reports a non-empty local version; the
        /// WithoutKnowledgeBase list is used when JudgeIsShowKnowledgeBase returns false. The loop
        /// does not stop at the first missing model, so each ID gets logged. A non-numeric ID makes
        /// Int32.Parse throw, and nothing here catches it.
        /// </summary>
        public static bool CheckInstallStatusOfAllAiModels()
        {
            bool bRet = true;

            var bShowKnowledgeBase = JudgeIsShowKnowledgeBase();           

            foreach (var eachModelAppId in bShowKnowledgeBase
                         ? AppConsts.AiModelsAppIdList
                         : AppConsts.AiModelsAppIdListWithoutKnowledgeBase)
            {
                int iModelAppId = Int32.Parse(eachModelAppId);
                var strAppLocalVersion = NativeApiWrapper.BusinessHelper.GetAppInfo(iModelAppId, AppInfoParam.kVersion);
                LogHelper.Info(LogConsts.AppTag, $"CheckInstallStatusOfAllAiModels(), iModelAppId:{iModelAppId},strAppLocalVersion:{strAppLocalVersion}");
                if (string.IsNullOrEmpty(strAppLocalVersion))
                {
                    bRet = false;
                }
            }       
           
            LogHelper.Info(LogConsts.AppTag, $"CheckInstallStatusOfAllAiModels() end, bShowKnowledgeBase:{bShowKnowledgeBase},bInstallAllModels:{bRet}");
            return bRet;
        }



        /// <summary>
        /// Posts {"install_status": true or false} to the web view under the offline large model
        /// status register ID. The install check and payload are built first, and nothing is posted
        /// if no web view service exists.
        /// </summary>
        public static void NotifyOfflineLargeModelStatus()
        {
           
            bool bInstallAllModels = CheckInstallStatusOfAllAiModels();
            LogHelper.Info(LogConsts.AppTag, $"NotifyOfflineLargeModelStatus() bInstallAllModels:{bInstallAllModels}");
            JsonObject data = new JsonObject()
            {
                ["install_status"] = bInstallAllModels,
            };

            string? request = JsonHelper.GenerateJsResponseJsonText(RegisterID.RegisterGetOfflineLargeModelStatusId, data);

            var mWebViewService = IocHelper.Services?.GetService<IWebViewService>();;
            if (mWebViewService == null)
            {
                return;
            }
            mWebViewService.PostWebMessageAsJson(request);
        }

        /// <summary>
        /// Reads the ai_search_switch integer from the settings path, 0 when absent, and posts it
        /// unchanged to the web view; nothing is posted if the service is unavailable.
        /// </summary>
        public static void NotifyAiSearchSwitchStatus()
        {
            String strKey = "ai_search_switch";
            int iAiSearchTotalOpenFlag =    LocalSettingsHelper.ReadValueWithDefault<int>(LocalSettingsHelper.s_registerPath, strKey, 0);
            JsonObject data = new JsonObject()
            {
                ["ai_search_switch"] = iAiSearchTotalOpenFlag,
            };

            string? request = JsonHelper.GenerateJsResponseJsonText(RegisterID.RegisterAiSearchSwitchStatusId, data);
            LogHelper.Info(LogConsts.AppTag, $"NotifyAiSearchSwitchStatus() iAiSearchTotalOpenFlag: {iAiSearchTotalOpenFlag} ");
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(request);         
        }

        /// <summary>
        /// Only a signed-in account triggers a post. The switch value is read from a per-account
        /// subkey built as agent settings path, backslash, account ID, defaults to 1, and is sent
        /// to the web view; with no account ID, only a log line is written.
        /// </summary>
        public static void NotifyAiSearchNoteSwitchStatus()
        {           
            var strAccountId = AccountBusinessCLRWrapper.GetInstance().GetCurAccountId();
            int iAiSearchNoteSwitchStatus = 1;//只有登录时才显示
            if (!string.IsNullOrEmpty(strAccountId))
            {

                String strSubPath = string.Concat(LocalSettingsHelper.s_registerPathOfXiaoaiAgent, "\\", strAccountId);
                iAiSearchNoteSwitchStatus =
                    LocalSettingsHelper.ReadValueWithDefault<int>(strSubPath, LocalSettingsHelper.kRegKeyAiSearchNoteSwitch,
                        1);

                JsonObject data = new JsonObject()
                {
                    ["ai_search_note_switch"] = iAiSearchNoteSwitchStatus,
                };

                string? request = JsonHelper.GenerateJsResponseJsonText(RegisterID.RegisterAiSearchNoteSwitchStatusId, data);

                IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(request);
            }
            else
            {
                LogHelper.Info(LogConsts.AppTag, $"NotifyAiSearchNoteSwitchStatus(),strAccountId is empty,so skip");
            }

          

        }

        /// <summary>
        /// Returns the length in bytes, or 0 when the file can't be read, e.g. a missing path, so
        /// callers can't tell that 0 from an empty file.
        /// </summary>
        public static long GetFileSize(string fullPathName)
        {
            long iFileSize = 0;
            try
            {
                FileInfo fileInfo = new FileInfo(fullPathName);
                iFileSize = fileInfo.Length;
            }
            catch
            {
                LogHelper.Error(LogConsts.AppTag, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, GetFileSize failed.");
            }

            return (iFileSize);
        }

        /// <summary>
        /// The label is chosen and the event sent on a thread-pool task, so the caller neither
        /// waits nor sees its exceptions. Mode 1 reads the configured hotkey, modes 2 and 3 use
        /// fixed labels, and any other value sends no event.
        /// </summary>
        public static void TrackEventOfStartupOfAiSearchBar(int iStartupModeOfAiSearchBar)
        {
            Task.Run(() =>
            {

                LogHelper.Info(LogConsts.AppTag, $"TrackEventOfStartupOfAiSearchBar() begin ,iAiSearchBarStartupMode={iStartupModeOfAiSearchBar} ");
                string strParamValue = "";
                if (iStartupModeOfAiSearchBar == (int)AiSearchBarStartupMode.StartupMode_ShortCutKey)
                {
                    strParamValue = GetTrackValueOfAiSearchBarShortCutKey();
                }
                else if (iStartupModeOfAiSearchBar == (int)AiSearchBarStartupMode.StartupMode_ControlCenter)
                {
                    strParamValue = "控制中心";
                }
                else if (iStartupModeOfAiSearchBar == (int)AiSearchBarStartupMode.StartupMode_Xiaoai)
                {
                    strParamValue = "小爱对话框";
                }
                else
                {
                    return;
                }

                LogHelper.Info(LogConsts.AppTag, $"OnAppStartup, track strParamValue::{strParamValue} ");

                // Sent under a fixed event name and tip, with the chosen label as the "source"
                // property.
                TrackEvent("function_retrieval", "2003.0.0.0.51324", "source", strParamValue);

            });

        }

        /// <summary>
        /// Reads the saved hotkey, defaulting to Ctrl+Ctrl, swaps that default for a fixed
        /// double-Ctrl label and prefixes a fixed hotkey label; any other hotkey text is kept as
        /// stored.
        /// </summary>
        public static string GetTrackValueOfAiSearchBarShortCutKey()
        {
            var strHotKey = LocalSettingsHelper.ReadValueWithDefault(LocalSettingsHelper.s_registerPath, LocalSettingsHelper.kRegKeyShortCutOfAiSearchBar, "Ctrl+Ctrl");     
            if (strHotKey == "Ctrl+Ctrl")
            {
                strHotKey = "双击ctrl";
            }            
            var strResult = "快捷键：" + strHotKey;
            LogHelper.Info(LogConsts.AppTag, $"GetTrackValueOfAiSearchBarShortCutKey,strResult: {strResult}");
            return strResult;
        }

        /// <summary>
        /// The tip property is always added; the extra property is added only when strParamName is
        /// non-empty, even if strParamValue is empty.
        /// </summary>
        public static void TrackEvent(string eventName, string tip, string strParamName = "", string strParamValue = "")
        {
            TrackEventPropertiesCLRWrapper trackEventPropertiesCLRWrapper = new TrackEventPropertiesCLRWrapper();
            trackEventPropertiesCLRWrapper.AddProperty("tip", tip);
            if (!string.IsNullOrEmpty(strParamName))
            {
                trackEventPropertiesCLRWrapper.AddProperty(strParamName, strParamValue);
            }
            TrackerCLRWrapper.TrackEvent(eventName, trackEventPropertiesCLRWrapper);
        }

        /// <summary>
        /// ShowAIMark equal to 1 forces true before any device lookup; otherwise the answer is
        /// whether the device model is in the knowledge-base support list. The two checks below
        /// follow the same pattern, each with its own list.
        /// </summary>
        public static bool JudgeIsShowKnowledgeBase()
        {
            if (LocalSettingsHelper.ShowAIMark == 1)
            {
                return true;
            }
            
            var strPcModel = AISearchCLR.BusinessHelper.GetInstance().GetPcModel();
            var bShowKnowledgeBase = AppConsts.PcModelListSupportKnowledgeBase.Contains(strPcModel);
            LogHelper.Info(LogConsts.AppTag, $"JudgeIsShowKnowledgeBase(),strPcModel: {strPcModel},bShowKnowledgeBase:{bShowKnowledgeBase}");
            return bShowKnowledgeBase;
        }

        public static bool JudgeIsShowAiSearch()
        {
            if (LocalSettingsHelper.ShowAIMark == 1)
            {
                return true;
            }

            var strPcModel = AISearchCLR.BusinessHelper.GetInstance().GetPcModel();
            var bShowAiSearch = AppConsts.PcModelListSupportAISearch.Contains(strPcModel);
            LogHelper.Info(LogConsts.AppTag, $"JudgeIsShowAiSearch(),strPcModel: {strPcModel},bShowAiSearch:{bShowAiSearch}");
            return bShowAiSearch;
        }

        /// <summary>
        /// Here the device model comes from NativeApiWrapper.BusinessHelper.GetPcDeviceModel rather
        /// than from the AISearchCLR helper used by the two checks above.
        /// </summary>
        public static bool JudgeIsShowXiaomiNote()
        {
            if (LocalSettingsHelper.ShowAIMark == 1)
            {
                return true;
            }

            var strPcModel = NativeApiWrapper.BusinessHelper.GetPcDeviceModel();
            var bShowXiaomiNote = AppConsts.PcModelListSupportXiaomiNote.Contains(strPcModel);
            LogHelper.Info(LogConsts.AppTag, $"JudgeIsShowXiaomiNote(),strPcModel: {strPcModel},bShowXiaomiNote:{bShowXiaomiNote}");
            return bShowXiaomiNote;
        }
    }
}
