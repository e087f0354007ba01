/*
 * Checks an update service for newer versions of a setup package and several model packages, then
 * downloads the ones that need it into a temp folder, resuming from a saved progress file,
 * verifying MD5 and renaming each result to a fixed setup name. DownloadFileMultiThreadAsync
 * drives the run: it clears the shared downloadDataDict_, asks UpgradeExecute about the setup id
 * and then each model id, builds one SegmentInfo per package, and runs one transfer task per
 * unfinished package alongside a monitor task that saves progress and reports it every second.
 * UpgradeExecute builds the request, sends it through CheckUpgradeExist and fills
 * downloadDataDict_ from the reply. GetInstallParamsOfAppId, CheckInstallAiModelSuccess and
 * DeleteDownloadTempOfAiModels only read what the latest run left in that dictionary.
 * PauseDownLoad cancels the token of the run in progress.
 */
using NativeApiWrapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using XiaoaiAgent.Helper;
using RennoRen;
using RennoRen.Helper;


namespace XiaoaiAgent.Services.Business.Instance
{
    public class UltimateDownloader: IDisposable
    {
        /// <summary>
        /// One client serves the update request, the HEAD size queries and the ranged GETs. Its
        /// timeout is switched off in the constructor, so a stalled transfer is caught only by the
        /// 20-second per-read race in the download loop.
        /// </summary>
        private readonly HttpClient httpClient_;
        /// <summary>
        /// Replaced by each run that reaches the transfer stage and still null before the first
        /// such run, so PauseDownLoad does nothing until then.
        /// </summary>
        private CancellationTokenSource cts_;
        /// <summary>
        /// 81920 bytes, used both as the FileStream buffer size and as the size of each network
        /// read.
        /// </summary>
        private const int BufferSize = 81920;
        /// <summary>
        /// Keyed by module app id. Only UpgradeExecute fills it, and DownloadFileMultiThreadAsync
        /// clears it at the start of each run. Entries hold version, size, MD5, URL, install
        /// parameters and the save path.
        /// </summary>
        private Dictionary<string, DownloadDataGroup> downloadDataDict_ = new();
        /// <summary>
        /// Fixed target names for the four known ids. A finished download is renamed to this name,
        /// and an existing file with this name and the expected size counts as already downloaded.
        /// Looking up any other id throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> appIdToFileNameDict_ = new();
        /// <summary>
        /// Set by CheckUpgradeExist. It lets the caller tell a failed request apart from a reply
        /// that simply offers no update.
        /// </summary>
        private bool upgradeCheckFailed_ = false;
        public  UltimateDownloader()
        {
            httpClient_ = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan   };
            appIdToFileNameDict_.Add(AppConsts.AiModelSearchAppId, "AIModelSearch_Setup.exe");
            appIdToFileNameDict_.Add(AppConsts.AiModelLLMAppId, "AIModelLLM_Setup.exe");
            appIdToFileNameDict_.Add(AppConsts.AiModelVLMAppId, "AIModelVLM_Setup.exe");
            appIdToFileNameDict_.Add(AppConsts.AiSpaceSetUpAppId, "AIModelSpace_Setup.exe");

        }

        

        /// <summary>
        /// Posts the encoded request as a multipart "data" field and returns the response body. Any
        /// exception, including a non-success status from EnsureSuccessStatusCode, is logged and
        /// turns into an empty string with the failure flag set. The flag is reset first, so it
        /// reflects only this call.
        /// </summary>
        private async Task<string> CheckUpgradeExist(string base64EncodedText)
        {
            upgradeCheckFailed_ = false;
            try
            {
                using var multipartContent = new MultipartFormDataContent();
                multipartContent.Add(new StringContent(base64EncodedText), "data");

                var response = await httpClient_.PostAsync(LocalSettingsHelper.OTARequestUrl, multipartContent);

                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
            catch(Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, $"CheckUpgradeExist, exception: {ex.Message}");
                upgradeCheckFailed_ = true;
            }

            return "";

        }


        /// <summary>
        /// Returns true only when the reply parses, contains every field in the long check below,
        /// and yields a save path inside the target folder. On true, downloadDataDict_[moduleAppId]
        /// is fully filled. Every exception, including a parse failure, is logged and gives false.
        /// </summary>
        public async Task<bool> UpgradeExecute(string moduleAppId, string curVer)
        {
            bool bRetFlag = false;
            // An empty installed version is sent as "0.0". For example, GetAIModelVersion returns
            // "" for a non-numeric id, so such a module is offered as if nothing were installed.
            string version = string.IsNullOrEmpty(curVer) ? "0.0" : curVer;
            try
            {
                var body = new
                {
                    productLine = "application",
                    language = "zh_CN",
                    channelName = "application",
                    regionId = "CN",
                    appId = UrlDownLoadHelper.GetSN(),
                    rdmVersion = UrlDownLoadHelper.GetWindowsBuildNumber(),
                    modules = new JArray {

                        new JObject {
                            ["moduleName"] = moduleAppId,
                            ["version"] = version
                        }
                    }

                };


                // The body is serialized compactly and passed through
                // UrlDownLoadHelper.BodyBase64. The result goes into the head beside the OTAAppID
                // setting.
                string data = Newtonsoft.Json.JsonConvert.SerializeObject(body, Formatting.None);
                string base64 = UrlDownLoadHelper.BodyBase64(data);

                var dataObject = new
                {
                    sign = LocalSettingsHelper.OTAAppID,
                    data = base64
                };
                // 序列化为 JSON
                string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(new { body = body, head = dataObject }, Formatting.None);
                // 去掉前后空格
                jsonString = jsonString.Trim();
                // 转换为 Base64 字符串
                string encodedString = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(jsonString));



                // The envelope holds both the plain body and the head. Its Base64 form is what
                // CheckUpgradeExist posts.
                string upgradeInfo = await this.CheckUpgradeExist(encodedString);

                LogHelper.Info(LogConsts.AppTag, $"[UpgradeExecute] upgradeInfo={upgradeInfo}");

                // An empty string means the request failed or the body was empty. Both lead to a
                // false return without any parsing.
                if (upgradeInfo != null && upgradeInfo.Length > 0)
                {
                    JObject jsonObject = JObject.Parse(upgradeInfo);


                    LogHelper.Info(LogConsts.AppTag, $"[UpgradeExecute] moduleAppId:{moduleAppId},local Version:{version},num of upgrade is{jsonObject["modules"].Count()}");


                    // Only the first module, its first package and that package's first mirror are
                    // used. installParams is optional and read only if present. The keys md5 and
                    // fileName are read below without being part of this check.
                    if (jsonObject != null
                        && jsonObject.ContainsKey("modules")
                        && jsonObject["modules"].Count() > 0
                        && jsonObject["modules"][0] != null
                        && jsonObject["modules"][0].ToObject<JObject>().ContainsKey("latestVer")
                        && jsonObject["modules"][0]["latestVer"] != null
                        && jsonObject["modules"][0]["latestVer"].ToObject<JObject>().ContainsKey("version")
                        && jsonObject["modules"][0]["latestVer"].ToObject<JObject>().ContainsKey("strategy")
                        && jsonObject["modules"][0]["latestVer"]["strategy"].ToObject<JObject>().ContainsKey("installStrategy")
                        && jsonObject["modules"][0]["latestVer"].ToObject<JObject>().ContainsKey("packages")
                        && jsonObject["modules"][0]["latestVer"]["packages"] != null
                        && jsonObject["modules"][0]["latestVer"]["packages"].Count() > 0
                        && jsonObject["modules"][0]["latestVer"]["packages"][0].ToObject<JObject>().ContainsKey("fileSize")
                        && jsonObject["modules"][0]["latestVer"]["packages"][0].ToObject<JObject>().ContainsKey("mirrors")
                        && jsonObject["modules"][0]["latestVer"]["packages"][0]["mirrors"].Count() > 0

                       )
                    {
                        // Add throws if the id is already present. The outer catch turns that into
                        // false, which is why the download run clears the dictionary before
                        // checking again.
                        downloadDataDict_.Add(moduleAppId, new DownloadDataGroup());

                        string strVersion = (string)jsonObject["modules"][0]["latestVer"]["version"];
                        downloadDataDict_[moduleAppId].version = strVersion;
                        downloadDataDict_[moduleAppId].totalBytes = (ulong)jsonObject["modules"][0]["latestVer"]["packages"][0]["fileSize"];
                        downloadDataDict_[moduleAppId].fileMd5 = (string)jsonObject["modules"][0]["latestVer"]["packages"][0]["md5"];
                        downloadDataDict_[moduleAppId].fileUrl = (string)jsonObject["modules"][0]["latestVer"]["packages"][0]["mirrors"][0];
                        string strFileName = (string)jsonObject["modules"][0]["latestVer"]["packages"][0]["fileName"];
                        if (jsonObject["modules"][0]["latestVer"]["strategy"].ToObject<JObject>().ContainsKey("installParams"))
                        {
                            downloadDataDict_[moduleAppId].installParams = (string)jsonObject["modules"][0]["latestVer"]["strategy"]["installParams"];
                        }


                        // Path.GetTempPath ends with a separator, so plain concatenation gives
                        // <temp>\MI\AIModelSpaceTMPX\. The setup package goes to this root and the
                        // three model packages to its dependences subfolder.
                        string pathTempRootDir = Path.GetTempPath() + @"MI\AIModelSpaceTMPX\";
                        // Any other id leaves this empty. CreateDirectory("") then throws, and the
                        // outer catch turns that into false.
                        string pathTargetDir = "";
                        if (moduleAppId == AppConsts.AiSpaceSetUpAppId)
                        {
                            pathTargetDir = pathTempRootDir;
                        }
                        else if (moduleAppId == AppConsts.AiModelSearchAppId || moduleAppId == AppConsts.AiModelLLMAppId || moduleAppId == AppConsts.AiModelVLMAppId)
                        {
                            pathTargetDir = pathTempRootDir + @"dependences\";
                        }

                        if (!Directory.Exists(pathTargetDir))
                        {
                            Directory.CreateDirectory(pathTargetDir);
                        }

                        // The server's version prefixes the server's file name, so version 2.1 and
                        // name pkg.exe give "2.1-pkg.exe".
                        string strRawDownloaFileName = strVersion + "-" + strFileName;

                        // GetFullPath resolves any ".." segments or a rooted part coming from the
                        // server's version or file name. If the resolved path leaves the target
                        // folder, the entry is removed so no half-filled record stays behind.
                        string strSavePath = Path.GetFullPath(Path.Combine(pathTargetDir, strRawDownloaFileName));
                        if (!strSavePath.StartsWith(Path.GetFullPath(pathTargetDir), StringComparison.OrdinalIgnoreCase))
                        {
                            downloadDataDict_.Remove(moduleAppId);
                            LogHelper.Error(LogConsts.AppTag, $"[UpgradeExecute],the file name of upgradeInfo is invalid");
                            return bRetFlag;
                        }

                        downloadDataDict_[moduleAppId].savePath = strSavePath;

                        LogHelper.Info(LogConsts.AppTag, $"[UpgradeExecute] Version:{downloadDataDict_[moduleAppId].version}, Download ai location= {downloadDataDict_[moduleAppId].savePath} ");
                        bRetFlag = true;
                    }
                    else
                    {
                        LogHelper.Error(LogConsts.AppTag, $"[UpgradeExecute],the format of upgradeInfo is invalid");

                    }


                }
            }

            
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, $"DispatcherUnhandledException, exception: {ex.Message}");
            }
            return bRetFlag;

        }

        /// <summary>
        /// After cancellation each transfer task stops at its next read check. Its segment keeps
        /// its Current offset and the final SaveSegments records it, so a later run resumes from
        /// there.
        /// </summary>
        public void PauseDownLoad()
        {
            this.cts_?.Cancel(); //CancellationTokenSource.Cancel
        }


        /// <summary>
        /// Deletes the .tmp file of every entry from the latest update check, then the shared
        /// progress file. It returns true whenever it completes, and exceptions from File.Delete
        /// propagate to the caller.
        /// </summary>
        public bool DeleteDownloadTempOfAiModels()
        {
            LogHelper.Info(LogConsts.AppTag, "DeleteDownloadTempOfAiModels() begin");

            foreach (var item in this.downloadDataDict_)
            {
                string strAppId = item.Key;
                string tempFilePath = item.Value.savePath + ".tmp";
                LogHelper.Info(LogConsts.AppTag, "DeleteDownloadTempOfAiModels(), moduleAppId:" + strAppId + ",tempFilePath::" + tempFilePath);

                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }

            }

            //delete download.meta
            string pathTempRootDir = Path.GetTempPath() + @"MI\AIModelSpaceTMPX\";
            // This is the same path that DownloadFileMultiThreadAsync uses as its progress file.
            string metaFilePath = pathTempRootDir + "download.meta";

            LogHelper.Info(LogConsts.AppTag, "DeleteDownloadTempOfAiModels(), metaFilePath:" + metaFilePath);
            if (File.Exists(metaFilePath))
            {
                File.Delete(metaFilePath);

            }

            return true;

        }

        /// <summary>
        /// Ids that do not parse as int give "", which UpgradeExecute sends as "0.0". Other ids are
        /// passed to BusinessHelper.GetAppInfo to read the installed version.
        /// </summary>
        private string GetAIModelVersion(string strAppId)
        {
            string strCurVersion = "";
            int iModelAppId;

            if (!int.TryParse(strAppId, out iModelAppId))
            {
                return strCurVersion;
            }

            strCurVersion = BusinessHelper.GetAppInfo(iModelAppId, AISearchCLR.AppInfoParam.kVersion, false);
            LogHelper.Info(LogConsts.AppTag, $"GetAIModelVersion() end, iModelAppId:{iModelAppId},strCurVersion:{strCurVersion}");
            return strCurVersion;

        }

        /// <summary>
        /// Returns "" when the latest check produced no entry for this id.
        /// </summary>
        public string GetInstallParamsOfAppId(string strAppId)
        {
            string strInstallParams = "";
            if (downloadDataDict_.ContainsKey(strAppId))
            {
                strInstallParams = downloadDataDict_[strAppId].installParams;
            }

            return strInstallParams;
        }

        /// <summary>
        /// Compares each entry's installed version with the cloud version as exact strings and
        /// stops at the first mismatch. An empty dictionary gives true, and the setup id's entry is
        /// compared too when present.
        /// </summary>
        public bool CheckInstallAiModelSuccess()
        {
            bool bInstallAllSuccessFlag = true;
            foreach (var item in this.downloadDataDict_)
            {
                string strAppId = item.Key;
                var downloadDataGroup = item.Value;

                string strAppVersionAfterIntall = GetAIModelVersion(strAppId);
                LogHelper.Info(LogConsts.AppTag, $"CheckInstallAiModelSuccess(), moduleAppId:{strAppId},strAppVersionAfterIntall:{strAppVersionAfterIntall},cloud version:{downloadDataGroup.version}");
                if (strAppVersionAfterIntall != downloadDataGroup.version)
                {
                    bInstallAllSuccessFlag = false;
                    break;
                }

            }
            LogHelper.Info(LogConsts.AppTag, $"CheckInstallAiModelSuccess() end, bInstallAllSuccessFlag:{bInstallAllSuccessFlag}");

            return bInstallAllSuccessFlag;
        }

        /// <summary>
        /// Returns WrongNum.None both when all packages downloaded, verified and were renamed, and
        /// when nothing needed downloading. Every other outcome maps to a specific WrongNum, and
        /// exceptions are logged rather than thrown.
        /// </summary>
        public async Task<WrongNum> DownloadFileMultiThreadAsync(IProgress<DownloadProgressInfo>? progress = null)
        {
            WrongNum error = WrongNum.None;
            try
            {

                // Clearing drops stale entries from a previous run and keeps UpgradeExecute's Add
                // from throwing for an id checked before.
                downloadDataDict_.Clear();


                //step 0, need choose setup AIModelSpace or update AIModels

                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    return WrongNum.TimeOutOrNoNetwork;
                }

                // The setup package gates the whole run. If it offers no update, or its reply is
                // malformed, nothing else is checked. A failed request is reported as a network
                // problem and anything else as NoNeedUpdate.
                bool bUpgradeExistFlag_SpaceSetUp = await UpgradeExecute(AppConsts.AiSpaceSetUpAppId, GetAIModelVersion(AppConsts.AiSpaceSetUpAppId));
                if (bUpgradeExistFlag_SpaceSetUp == false)
                {
                    return upgradeCheckFailed_ ? WrongNum.TimeOutOrNoNetwork : WrongNum.NoNeedUpdate;
                }

                // Determine the apps to download. If the device does not contain a knowledge base, download the AI models excluding the knowledge base.
                List<string> modelAppIdToDownload = RennoRen.Helper.MainHelper.JudgeIsShowKnowledgeBase() ? AppConsts.AiModelsAppIdList : AppConsts.AiModelsAppIdListWithoutKnowledgeBase;

                //step 1, download SpaceSetUp if need
                //step 2, load all segments to be downloaded


                long iTotalModeSize = 0;
                // One SegmentInfo per package still to fetch. Each segment spans its whole file,
                // so the parallelism is one task per package.
                List<SegmentInfo> segments = new();

                var metaFilePath = Path.GetTempPath() + @"MI\AIModelSpaceTMPX\download.meta";


                // The setup id is not checked again, because its entry was filled by the call
                // above. It is downloaded only if it appears in the chosen list.
                foreach (var modelAppId in modelAppIdToDownload)
                {

                    //step1, download SpaceSetUp if need
                    bool bUpgradeExistFlag = false;
                    if (modelAppId != AppConsts.AiSpaceSetUpAppId)
                    {
                        bUpgradeExistFlag = await UpgradeExecute(modelAppId, GetAIModelVersion(modelAppId));
                    }
                    else
                    {
                        bUpgradeExistFlag = true;
                    }


                    // A model with no update or a failed check is skipped without stopping the
                    // others.
                    if (bUpgradeExistFlag == false)
                    {
                        continue;
                    }


                    string savePath = downloadDataDict_[modelAppId].savePath;

                    string url = downloadDataDict_[modelAppId].fileUrl;
                    string strAppVersion = downloadDataDict_[modelAppId].version;

                    // The HEAD size, not the fileSize from the reply, defines the segment range
                    // and the progress total. A HEAD failure throws to the outer catch and gives
                    // WrongNum.Wrong.
                    long iModelSize = await GetFileSizeAsync(url);

                    bool bSetupExeDownloadedFlag = false;
                    // A file already carrying the fixed name whose size equals the reply's
                    // fileSize is taken as finished and skipped, with no hash check.
                    string strFileExePath = Path.GetDirectoryName(downloadDataDict_[modelAppId].savePath) + @"\" + appIdToFileNameDict_[modelAppId];

                    // Check if file exists
                    if (File.Exists(strFileExePath))
                    {
                        FileInfo fileInfo = new FileInfo(strFileExePath);


                        long fileSizeInBytes = fileInfo.Length;
                        if (fileSizeInBytes == (long)downloadDataDict_[modelAppId].totalBytes)
                        {
                            bSetupExeDownloadedFlag = true;
                        }
                    }


                    if (bSetupExeDownloadedFlag == false)
                    {
                        // Only packages that still need fetching count toward the total used as
                        // the progress denominator.
                        iTotalModeSize += iModelSize;

                        // Reads the progress file again for each package and reuses the saved
                        // segment when it still matches.
                        var segment = LoadOrInitSegments(metaFilePath, modelAppId, iModelSize, strAppVersion);
                        segments.Add(segment);

                    }

                }

                LogHelper.Debug(LogConsts.AppTag, $"DownloadFileMultiThreadAsync(),segments.Count:{segments.Count}");

                // Nothing to fetch gives None before a token source is created.
                if (segments.Count == 0)
                {
                    error = WrongNum.None;
                    return error;
                }

                cts_ = new CancellationTokenSource();
                CancellationToken cancellationToken = cts_.Token;

                //step 3,判断是否有足够的磁盘空间
                string? strRoot = Path.GetPathRoot(Path.GetTempPath() + @"MI\AIModelSpaceTMPX\");
                // The loop body runs exactly once.
                for (int i = 0; i < 1; i++)
                {
                    DriveInfo drive = new DriveInfo(strRoot);
                    long availableFreeSpace = drive.AvailableFreeSpace;
                    LogHelper.Debug(LogConsts.AppTag, $"DownloadFileMultiThreadAsync(),strRoot:{strRoot} have available_space of {availableFreeSpace} size,and iTotalModeSize:{iTotalModeSize}");


                    //保证有20gb的磁盘空间
                    const long FREE_SPACE_20GB = 20L * 1024 * 1024 * 1024; // 20GB in bytes
                    // 20L*1024*1024*1024 = 21,474,836,480 bytes must be free on the temp drive.
                    // This threshold does not depend on iTotalModeSize.
                    if (availableFreeSpace < FREE_SPACE_20GB)
                    {
                        LogHelper.Debug(LogConsts.AppTag, $"DownloadFileMultiThreadAsync(),strRoot:{strRoot} have no enough space for temp file");
                        return WrongNum.NoFreeSpace;

                    }

                }


                //step 3, 多线程下载
                long totalBytesDownloadedInitial = segments.Sum(s => s.Current); // 已下载字节数
                // Starting from the bytes already recorded in resumed segments lets the percentage
                // continue from where an earlier run stopped.
                var totalBytesDownloaded = totalBytesDownloadedInitial; // 已下载字节数
                // Guards the shared byte total, which several transfer tasks add to at once.
                var progressLock = new object();


                var tasks = new List<Task<TaskResult>>();

                // 创建下载任务
                foreach (var segment in segments.Where(s => !s.IsFinished))
                {

                    // Each task turns its own exceptions into a TaskResult, so a failed read in
                    // one task does not fault Task.WhenAll for the others.
                    tasks.Add(Task.Run(async () =>
                    {
                        string strAppId = segment.AppId;
                        try
                        {
                            var tempFilePath = this.downloadDataDict_[segment.AppId].savePath + ".tmp";

                            // Open keeps the bytes written by an earlier run, so resumed writes
                            // land after them. Create is used only when no partial file exists.
                            FileMode fileMode = File.Exists(tempFilePath) ? FileMode.Open : FileMode.Create;

                            // For a 1000-byte file with Current 400, this requests bytes=400-999
                            // and seeks the file to 400. The range end is inclusive.
                            long from = segment.Start + segment.Current;
                            long to = segment.End;


                            using var request = new HttpRequestMessage(HttpMethod.Get, this.downloadDataDict_[segment.AppId].fileUrl);
                            request.Headers.Range = new RangeHeaderValue(from, to);

                            //ResponseHeadersRead 设置为：仅读取响应头后立即返回响应，内容可以稍后读取
                            using var response = await httpClient_.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                            response.EnsureSuccessStatusCode();


                            using var networkStream = await response.Content.ReadAsStreamAsync(cancellationToken);
                            // The file is opened for asynchronous writes with the 81920-byte
                            // buffer.
                            using var fileStream = new FileStream(tempFilePath, fileMode, FileAccess.Write, FileShare.ReadWrite, BufferSize, true);

                            // Start is always 0 for segments built by LoadOrInitSegments, so the
                            // file offset equals the bytes already done.
                            fileStream.Seek(from, SeekOrigin.Begin);

                            byte[] buffer = new byte[BufferSize];

                            int bytesRead = 0;


                            while (true)
                            {

                                // Each read races a fresh 20-second delay. If the delay wins, the
                                // read is treated as stalled.
                                var readTask = networkStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                                var timeoutTask = Task.Delay(20000, cancellationToken);//20秒的超时任务


                                // 等待任意一个任务完成
                                var completedTask = await Task.WhenAny(readTask, timeoutTask);

                                //step1, 检查取消标志
                                if (cancellationToken.IsCancellationRequested)
                                {

                                    // Cancellation is checked after WhenAny, so a pause is
                                    // reported as canceled even when the read finished in the same
                                    // moment.
                                    LogHelper.Debug(LogConsts.AppTag, $"strAppId={strAppId} detect CancellationRequested");
                                    throw new OperationCanceledException(cancellationToken); // 主动抛出取消异常
                                }

                                // The delay finished first. Network availability only changes what
                                // is logged, since a TimeoutException is thrown either way.
                                if (completedTask != readTask)
                                {
                                    //step2, 判定是否超时
                                    if (NetworkInterface.GetIsNetworkAvailable() == false)
                                    {
                                        LogHelper.Error(LogConsts.AppTag, $"DownloadFileMultiThreadAsync(), network is not Available()");
                                    }
                                    else
                                    {
                                        LogHelper.Debug(LogConsts.AppTag, $"The download process timed out, but it is not a network connection issue");
                                    }

                                    throw new TimeoutException("network Timeout"); // 超时抛出异常
                                }


                                bytesRead = await readTask;

                                // A zero-byte read marks end of stream. This, not a comparison
                                // with End, is what finishes the segment.
                                if (bytesRead <= 0)
                                {
                                    LogHelper.Debug(LogConsts.AppTag, $"strAppId={strAppId} read networkStream finish ");

                                    break; //下载ai model文件流结束
                                }

                                // Current is advanced only after the write is awaited, so a saved
                                // offset does not run ahead of data handed to the file stream.
                                await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);

                                //同步指向的是同一个 segment 对象, 不需要加锁,因为写入操作是线程安全的(写入不同的内存地址并且即使写入在原地址上，也是只有1个线程写入的情况)
                                segment.Current += bytesRead;

                                //总已下载字节数
                                lock (progressLock)
                                {
                                    // Added under the lock because all transfer tasks update this
                                    // one total.
                                    totalBytesDownloaded += bytesRead;


                                }
                            }


                            // Set only after end of stream. A task that throws leaves the segment
                            // unfinished, so a later run resumes it.
                            segment.IsFinished = true;

                            return TaskResult.TaskResult_Normal;


                        }

                        catch (TimeoutException ex)
                        {

                            // A read stall maps to TimeOutOrNoNetwork. The catch order matters:
                            // TaskCanceledException from HttpClient derives from
                            // OperationCanceledException, and exceptions such as
                            // HttpRequestException fall through to OtherExcept.
                            LogHelper.Error(LogConsts.AppTag, $"DownloadFileMultiThreadAsync(),strAppId={strAppId} timeout or network exception: {ex.Message}");

                            return TaskResult.TaskResult_TimeOutOrNoNetwork;
                        }
                        catch (IOException ex)
                        {
                            LogHelper.Error(LogConsts.AppTag, $"DownloadFileMultiThreadAsync(), IO exception: {ex.Message}");

                            return TaskResult.TaskResult_IOExcept;
                        }
                        catch (OperationCanceledException ex)
                        {
                            LogHelper.Error(LogConsts.AppTag, $"DownloadFileMultiThreadAsync(), strAppId={strAppId} catch OperationCanceledException = {ex.Message}");

                            return TaskResult.TaskResult_OperationCanceled;

                        }
                        catch (Exception ex)
                        {
                            LogHelper.Error(LogConsts.AppTag, $"DownloadFileMultiThreadAsync(), strAppId={strAppId} catch exception= {ex.Message}");

                            return TaskResult.TaskResult_OtherExcept;
                        }
                    }, cancellationToken));
                }

                //step 4, create downloadevent task for showing speed of network
                const int FPS_CALC_INTERVAL_SEC = 1;
                // Every second this saves the progress file and, when a progress sink was given,
                // reports speed and percentage. Cancellation makes its Task.Delay throw, which
                // ends the monitor.
                var monitorTask = Task.Run(async () =>
                {
                    DateTime lastTime = DateTime.UtcNow;
                    long lastBytes = totalBytesDownloadedInitial;

                    long lastReportedPercent = -1;


                    // Runs until every transfer task has completed or the run is canceled.
                    while (tasks.All(t => t.IsCompleted) == false && cancellationToken.IsCancellationRequested == false)
                    {

                        // 等待 FPS 计算周期
                        await Task.Delay(FPS_CALC_INTERVAL_SEC * 1000, cancellationToken);


                        // 保存元数据
                        SaveSegments(metaFilePath, segments);


                        if (progress != null)
                        {
                            DateTime now = DateTime.UtcNow;
                            long currentBytes = totalBytesDownloaded;


                            // Speed covers the last tick. For example, 5,242,880 new bytes over
                            // 1.0 second gives 5.0 MB/s.
                            double speedMBps = (currentBytes - lastBytes) / (now - lastTime).TotalSeconds / 1024 / 1024;
                            // Integer percentage: 3,000,000,000 of 6,000,000,000 bytes gives 50. A
                            // report goes out only when it changes, but lastBytes and lastTime
                            // move every tick so speed stays per-interval.
                            long currentPercent = currentBytes * 100 / iTotalModeSize;
                            if (currentPercent != lastReportedPercent)
                            {
                                lastReportedPercent = currentPercent;
                                progress.Report(new DownloadProgressInfo
                                {
                                    TotalBytes = iTotalModeSize,
                                    BytesDownloaded = currentBytes,
                                    ProgressPercentage = currentPercent,
                                    SpeedMBps = speedMBps
                                });
                            }


                            lastBytes = currentBytes;
                            lastTime = now;
                        }





                    }

                }, cancellationToken);

                // 等待任务完成
                var taskResultArray = await Task.WhenAll(tasks);

                // The monitor is awaited before the final save so its periodic write cannot race
                // the save below. Its cancellation exception is expected after a pause.
                try { await monitorTask; }
                catch (OperationCanceledException ex)
                {
                    LogHelper.Error(LogConsts.AppTag, $"DownloadFileMultiThreadAsync(),   monitor catch OperationCanceledException = {ex.Message}");
                }
                catch (Exception ex)
                {
                    LogHelper.Error(LogConsts.AppTag, $"DownloadFileMultiThreadAsync(),  monitor catch exception= {ex.Message}");
                }

                try
                {
                    // The final save records each segment's last Current, so a paused or failed
                    // run can resume.
                    SaveSegments(metaFilePath, segments);

                    bool bOperationCanceledFlag = taskResultArray != null && taskResultArray.Contains(TaskResult.TaskResult_OperationCanceled);
                    bool bTimeOutOrNoNetwork = taskResultArray != null && taskResultArray.Contains(TaskResult.TaskResult_TimeOutOrNoNetwork);
                    bool bIOExcept = taskResultArray != null && taskResultArray.Contains(TaskResult.TaskResult_IOExcept);
                    bool bOtherExcept = taskResultArray != null && taskResultArray.Contains(TaskResult.TaskResult_OtherExcept);


                    LogHelper.Debug(LogConsts.AppTag, $"DownloadFileMultiThreadAsync(),bOperationCanceledFlag:{bOperationCanceledFlag},bTimeOutOrNoNetwork:{bTimeOutOrNoNetwork}");
                    LogHelper.Debug(LogConsts.AppTag, $"DownloadFileMultiThreadAsync(),bIOExcept:{bIOExcept},bOtherExcept:{bOtherExcept}");

                    // Hashes are checked only when every segment finished. Otherwise the error is
                    // picked in priority order: canceled, then timeout, then IO, then other.
                    if (segments.All(s => s.IsFinished))
                    {

                        var deleteAppIdList = new List<string>();

                        foreach (var segment in segments)
                        {
                            var savePath = this.downloadDataDict_[segment.AppId].savePath; //ai model去掉tmp后的路径
                            var tempFilePath = savePath + ".tmp";


                            var hashResultTask = Task.Run(() =>
                            {

                                // MD5 from the reply is compared on a pool thread, so hashing a
                                // large file does not tie up the calling context.
                                return XiaoaiAgent.Helper.MainHelper.VerifyPackageHash(tempFilePath, this.downloadDataDict_[segment.AppId].fileMd5);
                            });

                            var hashResult = await hashResultTask;


                            if (!hashResult)
                            {
                                LogHelper.Error(GetType().Name, $"[DownloadFileMultiThreadAsync] Package:{tempFilePath} hash verification failed.");
                                // The failed package's partial file is deleted, and its id is
                                // collected to be dropped from the progress file.
                                deleteAppIdList.Add(segment.AppId);
                                if (File.Exists(tempFilePath))
                                {
                                    File.Delete(tempFilePath);
                                }
                            }
                        }


                        // If every package failed, the progress file is removed so the next run
                        // starts clean. On a partial failure the file is rewritten without the
                        // failed ids: those restart from 0 next time, while packages that passed
                        // stay finished and unrenamed until the next run hashes and renames them.
                        if (deleteAppIdList.Count >= segments.Count)
                        {
                            //delete the file of meta
                            if (File.Exists(metaFilePath))
                            {
                                File.Delete(metaFilePath);
                            }

                            error = WrongNum.VerficateFail;

                        }
                        else if (deleteAppIdList.Count > 0)
                        {
                            DeleteItemsAndSaveSegments(deleteAppIdList, metaFilePath, segments);

                            error = WrongNum.VerficateFail;
                        }
                        else
                        {
                            ///step 4, 下载完成后，将.tmp文件改名为.exe文件
                            foreach (var segment in segments)
                            {

                                // Each package is renamed from its version-prefixed .tmp name to
                                // the fixed name in the same folder.
                                var strSavePath = this.downloadDataDict_[segment.AppId].savePath; //ai model去掉tmp后的路径
                                string tempFilePath = strSavePath + ".tmp";
                                string strDestExePath = Path.GetDirectoryName(strSavePath) + @"\" + appIdToFileNameDict_[segment.AppId];

                                // File.Move throws when the destination exists, so any older setup
                                // file is removed first.
                                if (File.Exists(strDestExePath))
                                {
                                    File.Delete(strDestExePath);
                                }

                                File.Move(tempFilePath, strDestExePath);

                            }


                            //delete the file of meta
                            if (File.Exists(metaFilePath))
                            {
                                // After a full success no resume state is needed.
                                File.Delete(metaFilePath);
                            }

                            error = WrongNum.None;

                        }

                    }
                    else
                    {
                        if (bOperationCanceledFlag)
                        {
                            error = WrongNum.OperationCanceled;
                        }
                        else if (bTimeOutOrNoNetwork)
                        {
                            error = WrongNum.TimeOutOrNoNetwork;
                        }
                        else if (bIOExcept)
                        {
                            error = WrongNum.IOFail;
                        }
                        else
                        {
                            error = WrongNum.Wrong;
                        }
                    }



                }
                catch (Exception ex)
                {
                    // Catches failures during hashing, deleting or renaming.
                    LogHelper.Error(LogConsts.AppTag, $"DownloadFileMultiThreadAsync(), catch exception= {ex.Message}");
                    error = WrongNum.Wrong;


                }
                
            }
            catch (Exception ex)
            {


                // Catches failures before the transfers, such as the HEAD request, reading free
                // disk space or saving the progress file.
                LogHelper.Error(LogConsts.AppTag, $"DownloadFileMultiThreadAsync(), catch exception= {ex.Message}");
                error = WrongNum.Wrong;

            }
           

            return error;
        }

        /// <summary>
        /// Sends HEAD and returns the Content-Length. It returns 0 when the header is absent and
        /// throws on a non-success status.
        /// </summary>
        private async Task<long> GetFileSizeAsync(string url)
        {
            using var request = new HttpRequestMessage(HttpMethod.Head, url);
            using var response = await httpClient_.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return response.Content.Headers.ContentLength ?? 0;
        }

        /// <summary>
        /// A saved segment is reused only when the first entry with this id has the same version
        /// and a size equal to End+1; for example size 1,048,576 needs End 1,048,575. A mismatch,
        /// an unreadable file, or content that deserializes to null, which the general catch
        /// handles, gives a fresh segment from 0.
        /// </summary>
        private SegmentInfo LoadOrInitSegments(string metaFilePath, string strAppId, long iModelSize, string strAppVersion)
        {
            LogHelper.Debug(LogConsts.AppTag, $"LoadOrInitSegments() begin,metaFilePath:{metaFilePath}, strAppId:{strAppId},iModelSize:{iModelSize},strAppVersion:{strAppVersion}");

            if (File.Exists(metaFilePath))
            {

                LogHelper.Debug(LogConsts.AppTag, $"LoadOrInitSegments(),metaFilePath:{metaFilePath} exist already");
                try
                {
                    var segments = System.Text.Json.JsonSerializer.Deserialize<List<SegmentInfo>>(File.ReadAllText(metaFilePath));

                    foreach (var segment in segments)
                    {
                        if (strAppId == segment.AppId)
                        {

                            LogHelper.Debug(LogConsts.AppTag, $"LoadOrInitSegments(),find strAppId:{strAppId}");


                            if (strAppVersion == segment.AppVersion
                                && (iModelSize == (segment.End + 1)))
                            {

                                LogHelper.Debug(LogConsts.AppTag, $"LoadOrInitSegments(),using strAppId:{strAppId}");

                                return segment;

                            }
                            else
                            {

                                LogHelper.Debug(LogConsts.AppTag, $"LoadOrInitSegments(),strAppId:{strAppId} not newest");
                                // Only the first saved entry for an id is considered. A stale one
                                // ends the search.
                                break;
                            }



                        }



                    }


                }
                catch (System.Text.Json.JsonException)
                {
                    RennoRen.LogHelper.Error(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, metaFilePath:{metaFilePath} Deserialize fail");

                }

                catch (System.Exception)
                {
                    LogHelper.Debug(LogConsts.AppTag, $"{System.Reflection.MethodBase.GetCurrentMethod()?.Name},metaFilePath:{metaFilePath} is corrupted,need to regenerate List<SegmentInfo>");
                }

            }




            return new SegmentInfo
            {
                AppId = strAppId,
                AppVersion = strAppVersion,
                Start = 0,
                End = iModelSize - 1,
                Current = 0,
                IsFinished = false
            };
        }

        /// <summary>
        /// Overwrites the whole file with this run's list, so entries for packages not fetched in
        /// this run are dropped.
        /// </summary>
        private void SaveSegments(string metaPath, List<SegmentInfo> segments)
        {
            var json = System.Text.Json.JsonSerializer.Serialize(segments);
            File.WriteAllText(metaPath, json);
        }


        /// <summary>
        /// Writes the progress file without the given ids. The passed-in list is not changed, so
        /// the caller's segments stay as they were.
        /// </summary>
        private void DeleteItemsAndSaveSegments(List<string> deleteAppIdList, string metaPath, List<SegmentInfo> originSegments)
        {
            // 筛选出不需要删除的元素
            var remainingSegments = new List<SegmentInfo>();
            foreach (var seg in originSegments)
            {
                if (deleteAppIdList.Contains(seg.AppId) == false)
                {
                    remainingSegments.Add(seg);
                }
            }

            // 将剩余元素序列化为 JSON 并写入文件 (System.Text.Json)
            var json = System.Text.Json.JsonSerializer.Serialize(remainingSegments);
            File.WriteAllText(metaPath, json);
        }



        /// <summary>
        /// 释放资源（HttpClient）
        /// </summary>
        public void Dispose()
        {
            // Releases the shared HttpClient. The instance cannot send requests after this.
            httpClient_?.Dispose();

        }
    }

}
