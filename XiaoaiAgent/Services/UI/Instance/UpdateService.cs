/*
 * Runs update checks, package downloads and installs for the app, and reports each stage to the
 * web layer as JSON sent to every callback ID registered under "register_update_state". The public
 * entry points (CheckUpdate, RequestPackage, InstallPackage, CancelUpdate, AutoUpdateStart) start
 * native work on the business wrapper singleton through Task.Run. The On* result callbacks check
 * that the app ID matches CurUpdateAppID and that the status fields still allow the callback
 * before they act, so late callbacks are dropped. After a newer version is found, a probe package
 * request runs: a progress callback means a real download began and is cancelled, while a result
 * with no progress before it marks a cached package ready. A download requested while another
 * request is running is stored in a pending flag, the running request is cancelled, and the
 * pending download starts from the cancel or result callback that follows; CancelUpdate resets all
 * of this shared state and advances the auto-update queue.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using NLog;
using NLog.Config;
using NLog.Targets;
using System.Reflection;
using XiaoaiAgent.Helper;
using XiaoaiAgent.Services.UI.Interface;
using XiaoaiAgent.JSNativeInterop;
using XiaoaiAgentCLR;
using RennoRen;

namespace XiaoaiAgent.Services.UI.Instance
{
    public class UpdateService : UpdateUICLRWrapper, IBaseUIService
    {
        //对应接口中的服务ID
        public const int kMiService = 2;//1 is reseved
        /// <summary>
        /// This is the only app put in the auto-update queue and the second privacy ID that
        /// CheckUpdate requires. It is also the only app whose received version is compared with
        /// the local one.
        /// </summary>
        public const int kXiaoaiAgentAppId = 40;//use new appID
        public const string cDefaultChangeLog = "修复已知问题，提升使用体验。";
        /// <summary>
        /// Marks CurUpdateAppID and cachedPackageAppId as holding no app; callbacks compare app IDs
        /// against these fields, so a real app ID must never be -1.
        /// </summary>
        private const int kInvalidAppID = -1;

        /// <summary>
        /// NotStarted becomes AutoUpdating in AutoUpdateStart, and becomes Completed when the queue
        /// empties or an update is found; the package and install callbacks accept Completed in
        /// place of a manual Updating state.
        /// </summary>
        private enum AutoUpdatingStatus
        {
            AutoUpdateNotStarted = 0,
            AutoUpdating = 1,
            AutoUpdateCompleted = 2
        }
        /// <summary>
        /// AutoUpdateStart only proceeds from NotStarted, so after a run ends as Completed another
        /// run needs AutoUpdateStop with completed false first, as the privacy, network and
        /// disconnect paths do.
        /// </summary>
        private AutoUpdatingStatus autoUpdatingStatus = AutoUpdatingStatus.AutoUpdateNotStarted;
        /// <summary>
        /// Queue of app IDs that AutoUpdateNext consumes from the front.
        /// </summary>
        private List<int> autoUpdateList = new List<int>();
        /// <summary>
        /// Checking is set by a non-silent CheckUpdate, Updating when a download or install starts,
        /// and Idle again through CancelUpdate or a finished silent download.
        /// </summary>
        private enum ManualUpdateStatus
        {
            ManualUpdate_Idle = 0,
            ManualUpdate_Checking = 1,
            ManualUpdate_Updating = 2
        }
        /// <summary>
        /// Probe is the package request made right after a newer version is found, to learn whether
        /// the package is already cached; Manual posts progress and installs on success; Silent
        /// posts nothing and leaves a cached package for InstallPackage.
        /// </summary>
        private enum UpdateDownloadMode
        {
            None = 0,
            Probe = 1,
            Manual = 2,
            Silent = 3
        }
        /// <summary>
        /// Probing lasts until the first progress or result callback; CancelRequested follows
        /// progress during a probe; CacheReady follows a true result that arrived while still
        /// Probing.
        /// </summary>
        private enum UpdateProbeStatus
        {
            None = 0,
            Probing = 1,
            CancelRequested = 2,
            CacheReady = 3
        }
        private ManualUpdateStatus manualUpdateStatus = ManualUpdateStatus.ManualUpdate_Idle;
        //if not updating (in checking or update stage),this value is -1;
        private int CurUpdateAppID = kInvalidAppID;
        private bool bIsNewestVersionPopFlag = false;
        /// <summary>
        /// Version from the last check that found an update; every later check, progress, download
        /// and install message repeats it.
        /// </summary>
        private string updateVersion = string.Empty;
        private UpdateProbeStatus updateProbeStatus = UpdateProbeStatus.None;
        private UpdateDownloadMode downloadMode = UpdateDownloadMode.None;
        /// <summary>
        /// The two pending flags hold a download asked for while another request was being
        /// cancelled; it starts from OnManualRequestCancel or OnManualRequestPackege.
        /// </summary>
        private bool pendingFormalDownload = false;
        private bool pendingSilentDownload = false;
        /// <summary>
        /// Set when this service itself cancelled a probe, so OnManualRequestCancel can tell that
        /// cancel apart from one reported for a normal download.
        /// </summary>
        private bool probeCancelRequested = false;
        private bool downloadCancelPending = false;
        /// <summary>
        /// Set by a successful silent download or a probe ending CacheReady; InstallPackage needs
        /// it, and CancelUpdate clears it.
        /// </summary>
        private bool cachedPackageReady = false;
        private int cachedPackageAppId = kInvalidAppID;
        /// <summary>
        /// Change logs kept from the check so that has_update messages posted after a probe can
        /// repeat them.
        /// </summary>
        private string probeChangeLogs = string.Empty;

        // 通用的更新状态通知方法
        public void AddUpdateStateMethodID(long id)
        {
            updateMethodIDManager_.AddMethodID("register_update_state", id, /*bEvaluateScript =*/ false);
        }

        /// <summary>
        /// Wraps the same data for each registered ID through JsonHelper and posts it; if IocHelper
        /// yields no IWebViewService, the null-conditional call drops the message.
        /// </summary>
        private void PostUpdateStateToWeb(JsonObject data)
        {
            var updateStateNotifiers = updateMethodIDManager_.GetIDsForMethod("register_update_state", /*bEvaluateScript =*/ false);
            foreach (long updateStateNotifier in updateStateNotifiers)
            {
                string json = JsonHelper.GenerateJsResponseJsonText(updateStateNotifier, data);
                IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(json);
            }
        }

        public void Init()
        {
            // Hands this instance to the business wrapper singleton through SetCSUI.
            LogHelper.Debug(LogConsts.AppTag, "UpdateService Init()", "Init");
            UpdateBusinessCLRWrapper.GetInstance().SetCSUI(this);

        }

        public void AutoUpdateStart()
        {
            // Repeated calls during a run, or after it completed, return here. Example: from
            // NotStarted the queue becomes [40], the status becomes AutoUpdating, and
            // AutoUpdateNext at once removes 40 and runs a silent CheckUpdate for it.
            if (autoUpdatingStatus != AutoUpdatingStatus.AutoUpdateNotStarted)
            {
                LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, autoUpdatingStatus: {autoUpdatingStatus},not  AutoUpdateNotStarted", "AutoUpdateStart");
                return;
            }
            autoUpdateList = [kXiaoaiAgentAppId];
            autoUpdatingStatus = AutoUpdatingStatus.AutoUpdating;
            AutoUpdateNext();
        }

        public void AutoUpdateStop(bool completed = false)
        {
            //清空检查列表
            autoUpdateList = new List<int>();
            // true marks the run finished, which lets RequestPackage and the package callbacks
            // accept an update found by auto mode; false returns to NotStarted so AutoUpdateStart
            // can run again.
            if (completed) { autoUpdatingStatus = AutoUpdatingStatus.AutoUpdateCompleted; }
            else { autoUpdatingStatus = AutoUpdatingStatus.AutoUpdateNotStarted; }
        }

        public void AutoUpdateNext()
        {
            // Each call takes one ID off the front; on an empty queue the run is marked completed,
            // which is what follows once the single app 40 has been handled.
            if (autoUpdateList.Count > 0)
            {
                int appId = autoUpdateList[0];
                autoUpdateList.RemoveAt(0);
                //检查appId 是否需要更新
                CheckUpdate(appId, /*isAutoSilent =*/ true);
            }
            else
            {
                //列表为空结束检查
                AutoUpdateStop(true);
            }
        }

        /// <summary>
        /// The gates run in this order: MiService privacy, app privacy, busy, network. In an auto
        /// run with the silent flag, each failure ends or advances the run without a message;
        /// otherwise check_result is posted with has_update false and error_code 3 for privacy or 2
        /// for no network. Only once every gate passes is CurUpdateAppID set and the native check
        /// started off the calling thread.
        /// </summary>
        public void CheckUpdate(int appID, bool bAutoSilentFlag = false)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name} begin, appID: {appID},bAutoSilentFlag:{bAutoSilentFlag}", "CheckUpdate");
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name} , autoUpdatingStatus: {autoUpdatingStatus}", "CheckUpdate");

            //检查MiService是否授权
            if (!PrivacyClrWrapper.PrivacyController.GetInstance().IsAuthorizated(kMiService, string.Empty))
            {
                LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + " PrivacyController of kMiService is not Authorizated");
                if (autoUpdatingStatus == AutoUpdatingStatus.AutoUpdating && bAutoSilentFlag)
                {
                    AutoUpdateStop();
                }
                else
                {
                    var dataObj = new JsonObject
                    {
                        ["type"] = "check_result",
                        ["has_update"] = false,
                        ["error_code"] = 3,
                        ["error_msg"] = "请先同意 MiService 隐私协议"
                    };
                    PostUpdateStateToWeb(dataObj);
                }
                return;
            }
            if (!PrivacyClrWrapper.PrivacyController.GetInstance().IsAuthorizated(kXiaoaiAgentAppId, string.Empty))
            {
                LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + " PrivacyController of XiaoaiAgent is not Authorizated");
                if (autoUpdatingStatus == AutoUpdatingStatus.AutoUpdating && bAutoSilentFlag)
                {
                    AutoUpdateStop();
                }
                else
                {
                    var dataObj = new JsonObject
                    {
                        ["type"] = "check_result",
                        ["has_update"] = false,
                        ["error_code"] = 3,
                        ["error_msg"] = "请先同意隐私协议"
                    };
                    PostUpdateStateToWeb(dataObj);
                }
                return;
            }

            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name} , CurUpdateAppID: {CurUpdateAppID},manualUpdateStatus:{manualUpdateStatus}", "CheckUpdate");
            // Busy means an earlier check or update still holds CurUpdateAppID or the manual
            // status; an auto caller skips to the next queued app, while a manual caller is only
            // logged and gets no web message.
            if (CurUpdateAppID != kInvalidAppID || manualUpdateStatus != ManualUpdateStatus.ManualUpdate_Idle)
            {
                if (autoUpdatingStatus == AutoUpdatingStatus.AutoUpdating && bAutoSilentFlag)
                {
                    AutoUpdateNext();
                }
                else
                {
                    LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ",already have one manual checking update which have not finished yet,so please wait");
                }
                return;
            }

            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                if (autoUpdatingStatus == AutoUpdatingStatus.AutoUpdating && bAutoSilentFlag)
                {
                    AutoUpdateStop();
                }
                else
                {
                    var dataObj = new JsonObject
                    {
                        ["type"] = "check_result",
                        ["has_update"] = false,
                        ["error_code"] = 2,
                        ["error_msg"] = "检查更新失败，网络未连接"
                    };
                    PostUpdateStateToWeb(dataObj);
                }
                return;
            }

            // A silent check leaves the manual status Idle, so the result callbacks accept it only
            // through the AutoUpdating state.
            if (!bAutoSilentFlag)
            {
                //当前开始检查状态是检查中
                manualUpdateStatus = ManualUpdateStatus.ManualUpdate_Checking;
            }

            //初始化当前更新appID，传给AppUpdateMgr
            CurUpdateAppID = appID;

            //启动线程执行检查功能
            Task.Run(() => UpdateBusinessCLRWrapper.GetInstance().CheckUpdateInfo(appID));
        }

        /// <summary>
        /// With sendRequest false no cancel goes to the native side, which is how callbacks
        /// reporting an ended request call it; true also needs a live CurUpdateAppID. All probe,
        /// pending and cache flags are cleared, including a package cached by a silent download.
        /// </summary>
        public void CancelUpdate(bool sendRequest = true)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},sendRequest: {sendRequest}");

            if (sendRequest && CurUpdateAppID != kInvalidAppID)
            {
                UpdateBusinessCLRWrapper.GetInstance()?.CancelRequestPackage(CurUpdateAppID);
            }

            updateProbeStatus = UpdateProbeStatus.None;
            downloadMode = UpdateDownloadMode.None;
            pendingFormalDownload = false;
            pendingSilentDownload = false;
            probeCancelRequested = false;
            downloadCancelPending = false;
            cachedPackageReady = false;
            cachedPackageAppId = kInvalidAppID;
            probeChangeLogs = string.Empty;

            // In an auto run this advances the queue; with app 40 already taken off, the queue is
            // empty and the run becomes AutoUpdateCompleted.
            if (autoUpdatingStatus == AutoUpdatingStatus.AutoUpdating)
            {
                AutoUpdateNext();
            }

            if (manualUpdateStatus != ManualUpdateStatus.ManualUpdate_Idle)
            {
                manualUpdateStatus = ManualUpdateStatus.ManualUpdate_Idle;
            }

            // Cleared last, after the queue step, which releases the busy gate in CheckUpdate.
            CurUpdateAppID = kInvalidAppID;
        }
        public void RequestPackage(bool silent = false)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},silent:{silent},CurUpdateAppID: {CurUpdateAppID},manualUpdateStatus:{manualUpdateStatus},autoUpdatingStatus:{autoUpdatingStatus},downloadMode:{downloadMode}");
            // Accepted only for a live app during a manual check, or after an auto run completed,
            // which OnManualCheckUpdate sets when it finds an update.
            if (CurUpdateAppID == kInvalidAppID || (manualUpdateStatus != ManualUpdateStatus.ManualUpdate_Checking && autoUpdatingStatus != AutoUpdatingStatus.AutoUpdateCompleted))
            {
                return;
            }

            // A probe whose cancel is already under way still counts as active, so its late
            // callback is not taken for the new download.
            bool probeActive = downloadMode == UpdateDownloadMode.Probe &&
                               (updateProbeStatus == UpdateProbeStatus.Probing || updateProbeStatus == UpdateProbeStatus.CancelRequested);
            bool downloadActive = downloadMode == UpdateDownloadMode.Manual || downloadMode == UpdateDownloadMode.Silent;
            // Exactly one pending flag records the new request, the running request is cancelled,
            // and the download starts later from OnManualRequestCancel or OnManualRequestPackege
            // rather than overlapping; |= keeps a flag already set by a cancel that progress
            // triggered.
            if (probeActive || downloadActive)
            {
                pendingFormalDownload = !silent;
                pendingSilentDownload = silent;
                downloadCancelPending = true;
                probeCancelRequested |= probeActive;
                UpdateBusinessCLRWrapper.GetInstance()?.CancelRequestPackage(CurUpdateAppID);
                return;
            }

            downloadMode = UpdateDownloadMode.None;
            if (silent)
            {
                StartSilentDownload();
                return;
            }

            StartManualDownload();
        }

        /// <summary>
        /// Starts the package request without posting anything. The next callback decides the
        /// outcome: progress moves the probe to CancelRequested, and a result while still Probing
        /// means the package was already cached.
        /// </summary>
        private void StartProbeDownload(int appID)
        {
            updateProbeStatus = UpdateProbeStatus.Probing;
            downloadMode = UpdateDownloadMode.Probe;
            pendingFormalDownload = false;
            pendingSilentDownload = false;
            probeCancelRequested = false;
            downloadCancelPending = false;
            cachedPackageReady = false;
            LogHelper.Info(GetType().Name, $"Start update package probe, appID:{appID}, version:{updateVersion}");
            Task.Run(() => UpdateBusinessCLRWrapper.GetInstance()?.RequestPackege(appID));
        }

        private void StartManualDownload()
        {
            // Returns without effect when no app is current, for example after a silent download
            // has finished and cleared CurUpdateAppID.
            if (CurUpdateAppID == kInvalidAppID)
            {
                return;
            }

            downloadMode = UpdateDownloadMode.Manual;
            updateProbeStatus = UpdateProbeStatus.None;
            probeCancelRequested = false;
            downloadCancelPending = false;
            pendingFormalDownload = false;
            pendingSilentDownload = false;
            cachedPackageReady = false;
            // Moving Checking to Updating lets the package, progress and install callbacks pass
            // their gates in a manual flow.
            if (manualUpdateStatus == ManualUpdateStatus.ManualUpdate_Checking)
            {
                manualUpdateStatus = ManualUpdateStatus.ManualUpdate_Updating;
            }

            LogHelper.Info(GetType().Name, $"Start formal update package download, appID:{CurUpdateAppID}");
            Task.Run(() => UpdateBusinessCLRWrapper.GetInstance()?.RequestPackege(CurUpdateAppID));
        }

        /// <summary>
        /// Like StartManualDownload but in Silent mode: progress is not posted, and a successful
        /// result only records a cached package. pendingSilentDownload stays true until that result
        /// comes.
        /// </summary>
        private void StartSilentDownload()
        {
            if (CurUpdateAppID == kInvalidAppID)
            {
                return;
            }

            downloadMode = UpdateDownloadMode.Silent;
            updateProbeStatus = UpdateProbeStatus.None;
            probeCancelRequested = false;
            downloadCancelPending = false;
            pendingFormalDownload = false;
            pendingSilentDownload = true;
            cachedPackageReady = false;
            if (manualUpdateStatus == ManualUpdateStatus.ManualUpdate_Checking)
            {
                manualUpdateStatus = ManualUpdateStatus.ManualUpdate_Updating;
            }

            LogHelper.Info(GetType().Name, $"Start silent update package download, appID:{CurUpdateAppID}");
            Task.Run(() => UpdateBusinessCLRWrapper.GetInstance()?.RequestPackege(CurUpdateAppID));
        }

        public void OnAutoInstallUpdate(int appID, string version, string change_logs, bool can_skip)
        {
            // Returns at once and ignores every argument.
            return;
        }

        public void OnManualCheckUpdate(int appID, string version, string change_logs, bool can_skip)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},appID: {appID},version:{version}");
            // While NetConnectedDownloadSoftWare is checking, the result goes to it with true and
            // none of this service's state changes.
            if (NetConnectedDownloadSoftWare.GetInstance().checking)
            {
                //结束更新需要先断开与服务端的连接
                LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ",NetConnectedDownload checking");
                NetConnectedDownloadSoftWare.GetInstance().OnCheckResult(appID, version, true);
                return;
            }

            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},CurUpdateAppID: {CurUpdateAppID},manualUpdateStatus:{manualUpdateStatus},autoUpdatingStatus:{autoUpdatingStatus}");
            if (CurUpdateAppID != appID || (manualUpdateStatus != ManualUpdateStatus.ManualUpdate_Checking && autoUpdatingStatus != AutoUpdatingStatus.AutoUpdating))
            {
                return;
            }

            bool bIsNewestVersion = false;
            // An empty version counts as already newest. For app 40, a local version equal to or
            // newer than the received one also counts as newest. Example: local 1.2.3 against
            // received 1.2.10 is compared field by field, 3 < 10, so an update is found. A string
            // that System.Version cannot parse throws out of this method.
            if (string.IsNullOrEmpty(version))
            {
                bIsNewestVersion = true;
            }
            else
            {
                // For any other app, a non-empty version is always treated as an update.
                if (appID == kXiaoaiAgentAppId)
                {
                    Version currentVersion = new Version(LocalSettingsHelper.XiaoaiAgentVersion);
                    Version recvVersion = new Version(version);
                    //本地版本号较新
                    if (currentVersion.CompareTo(recvVersion) >= 0)
                    {
                        bIsNewestVersion = true;
                    }
                }
            }
            if (bIsNewestVersion)
            {
                // In an auto run, CancelUpdate advances the empty queue, the run ends as
                // completed, and nothing is posted.
                if (autoUpdatingStatus == AutoUpdatingStatus.AutoUpdating)
                {
                    //CancelUpdate会重置AppUpdateState
                    CancelUpdate(false);
                }
                else
                {
                    // The flag is raised only around this post of update_state local_latest;
                    // CancelUpdate then frees the busy gate for the next check.
                    if (!bIsNewestVersionPopFlag) //避免连续两次弹已经是最新版本
                    {
                        bIsNewestVersionPopFlag = true; //已经弹出了//弹出消息:已经是最新版本
                        PostUpdateStateToWeb(new JsonObject
                        {
                            ["type"] = "check_result",
                            ["has_update"] = false,
                            ["update_state"] = "local_latest",
                            ["version"] = version,
                            ["error_code"] = 0,
                            ["error_msg"] = ""
                        });
                        bIsNewestVersionPopFlag = false; //重置
                    }

                    //CancelUpdate会重置AppUpdateState//解开被阻塞的检查更新
                    CancelUpdate(false);
                    manualUpdateStatus = ManualUpdateStatus.ManualUpdate_Idle;
                }

                LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ",local version is newest,not need to continue");
                return;
            }

            //如果是自动更新，当前状态是检查中则最近检查更新的状态清空，需要继续下一个检查
            if (autoUpdatingStatus == AutoUpdatingStatus.AutoUpdating)
            {
                //不影响当前流程
                AutoUpdateStop(true);
            }

            // An auto run marked completed just above still keeps CurUpdateAppID, so
            // RequestPackage and the package callbacks accept this app. Version and change logs,
            // with null turned into empty, are kept for later messages before the probe starts.
            updateVersion = version;
            probeChangeLogs = change_logs ?? string.Empty;
            StartProbeDownload(appID);
        }

        public void OnManualCheckTimeout(int appID)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name} begin,appID:{appID}");
            if (NetConnectedDownloadSoftWare.GetInstance().checking)
            {
                //结束更新需要先断开与服务端的连接
                LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ",NetConnectedDownload checking");
                // Same hand-off as OnManualCheckUpdate, but with an empty version and false.
                NetConnectedDownloadSoftWare.GetInstance().OnCheckResult(appID, "", false);
                return;
            }

            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},CurUpdateAppID: {CurUpdateAppID},manualUpdateStatus:{manualUpdateStatus},autoUpdatingStatus:{autoUpdatingStatus}");
            if (CurUpdateAppID != appID || (manualUpdateStatus != ManualUpdateStatus.ManualUpdate_Checking && autoUpdatingStatus != AutoUpdatingStatus.AutoUpdating))
            {
                return;
            }

            // Both branches cancel with a native cancel request. The manual branch first posts
            // check_result with error_code 1, and in the auto branch CancelUpdate advances the
            // queue.
            if (autoUpdatingStatus == AutoUpdatingStatus.AutoUpdating)
            {
                //CancelUpdate会重置AppUpdateState
                CancelUpdate();
            }
            else
            {
                //调用方法，主动朝web层报告
                PostUpdateStateToWeb(new JsonObject
                {
                    ["type"] = "check_result",
                    ["has_update"] = false,
                    ["error_code"] = 1,
                    ["error_msg"] = "检查更新失败"
                });
                //CancelUpdate会重置AppUpdateState
                CancelUpdate();
            }
        }

        public void OnManualRequestPackege(int appID, bool result)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name} begin,appID:{appID},result:{result}");
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},CurUpdateAppID: {CurUpdateAppID},manualUpdateStatus:{manualUpdateStatus},autoUpdatingStatus:{autoUpdatingStatus}");
            // The result is accepted when the app matches and a manual update, a completed auto
            // run or a probe is under way.
            if (CurUpdateAppID != appID || (manualUpdateStatus != ManualUpdateStatus.ManualUpdate_Updating && autoUpdatingStatus != AutoUpdatingStatus.AutoUpdateCompleted && updateProbeStatus == UpdateProbeStatus.None))
            {
                return;
            }

            // A probe whose cancel was requested ignores its result and waits for
            // OnManualRequestCancel.
            if (updateProbeStatus == UpdateProbeStatus.CancelRequested)
            {
                return;
            }

            // Still Probing means no progress came before the result. A download queued by
            // RequestPackage starts now, formal before silent. Otherwise a true result marks the
            // package cached and posts cached_package_ready, and a false one posts has_update true
            // with the stored change logs.
            if (updateProbeStatus == UpdateProbeStatus.Probing)
            {
                downloadMode = UpdateDownloadMode.None;
                if (pendingFormalDownload)
                {
                    pendingFormalDownload = false;
                    updateProbeStatus = UpdateProbeStatus.None;
                    StartManualDownload();
                    return;
                }

                if (pendingSilentDownload)
                {
                    pendingSilentDownload = false;
                    updateProbeStatus = UpdateProbeStatus.None;
                    StartSilentDownload();
                    return;
                }

                if (result)
                {
                    updateProbeStatus = UpdateProbeStatus.CacheReady;
                    cachedPackageReady = true;
                    cachedPackageAppId = appID;
                    PostUpdateStateToWeb(new JsonObject
                    {
                        ["type"] = "check_result",
                        ["has_update"] = false,
                        ["update_state"] = "cached_package_ready",
                        ["version"] = updateVersion,
                        ["error_code"] = 0,
                        ["error_msg"] = "已经下载了最新安装包"
                    });
                    return;
                }

                updateProbeStatus = UpdateProbeStatus.None;
                PostUpdateStateToWeb(new JsonObject
                {
                    ["type"] = "check_result",
                    ["has_update"] = true,
                    ["version"] = updateVersion,
                    ["change_logs"] = probeChangeLogs,
                    ["error_code"] = 0,
                    ["error_msg"] = ""
                });
                return;
            }

            // The probe is over, so only an active Manual or Silent download may use the result;
            // any other mode means a late callback.
            if (downloadMode != UpdateDownloadMode.Manual && downloadMode != UpdateDownloadMode.Silent)
            {
                LogHelper.Info(GetType().Name, $"Ignore stale package callback, appID:{appID}, downloadMode:{downloadMode}, updateProbeStatus:{updateProbeStatus}");
                return;
            }

            if (downloadMode == UpdateDownloadMode.Silent)
            {
                // A silent success records the cache and frees CurUpdateAppID and the manual
                // status without posting, so a new check can run while InstallPackage can still
                // use cachedPackageAppId.
                if (result)
                {
                    cachedPackageReady = true;
                    cachedPackageAppId = appID;
                    downloadMode = UpdateDownloadMode.None;
                    pendingSilentDownload = false;
                    ManualUpdateStatus finishedStatus = manualUpdateStatus;
                    manualUpdateStatus = ManualUpdateStatus.ManualUpdate_Idle;
                    CurUpdateAppID = kInvalidAppID;
                    LogHelper.Info(GetType().Name, $"Silent download finished, cache ready, appID:{appID}, manualUpdateStatus:{finishedStatus}");
                    return;
                }

                // A silent failure resets without a native cancel request.
                downloadMode = UpdateDownloadMode.None;
                pendingSilentDownload = false;
                CancelUpdate(false);
                return;
            }

            // A manual download reports download_result either way. Failure cancels with a native
            // cancel request, and success starts the install off the calling thread and keeps the
            // Updating state for OnInstallFinished.
            PostUpdateStateToWeb(new JsonObject
            {
                ["type"] = "download_result",
                ["success"] = result,
                ["version"] = updateVersion
            });

            if (!result)
            {
                //CancelUpdate会重置AppUpdateState
                CancelUpdate();
                return;
            }

            //启动线程执行安装
            Task.Run(() => UpdateBusinessCLRWrapper.GetInstance().InstallPackege(appID));
        }

        public void InstallPackage()
        {
            // A cached package's app wins over the current app, and the install proceeds only when
            // a cache was recorded. Example: after a silent download for app 40, CurUpdateAppID is
            // -1 but cachedPackageAppId is 40, so 40 becomes current again.
            int appId = cachedPackageReady ? cachedPackageAppId : CurUpdateAppID;
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},CurUpdateAppID: {CurUpdateAppID},cachedPackageAppId:{cachedPackageAppId},updateProbeStatus:{updateProbeStatus},cachedPackageReady:{cachedPackageReady}");
            if (appId == kInvalidAppID || (!cachedPackageReady && updateProbeStatus != UpdateProbeStatus.CacheReady))
            {
                return;
            }

            CurUpdateAppID = appId;
            updateProbeStatus = UpdateProbeStatus.None;
            cachedPackageReady = false;
            cachedPackageAppId = kInvalidAppID;
            // Manual mode and Updating status make OnInstallFinished pass its gate for this
            // install.
            downloadMode = UpdateDownloadMode.Manual;
            manualUpdateStatus = ManualUpdateStatus.ManualUpdate_Updating;
            Task.Run(() => UpdateBusinessCLRWrapper.GetInstance()?.InstallPackege(appId));
        }

        public void OnManualRequestPackegeProcess(int appID, double total, double now)
        {
            String strText = $"now={now:N1} and total={total:N1} ";
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name} begin,appID:{appID},strText:{strText}");

            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},CurUpdateAppID: {CurUpdateAppID},manualUpdateStatus:{manualUpdateStatus},autoUpdatingStatus:{autoUpdatingStatus}");
            // Same gate as OnManualRequestPackege.
            if (CurUpdateAppID != appID || (manualUpdateStatus != ManualUpdateStatus.ManualUpdate_Updating && autoUpdatingStatus != AutoUpdatingStatus.AutoUpdateCompleted && updateProbeStatus == UpdateProbeStatus.None))
            {
                return;
            }

            // Progress during a probe shows the package was not cached and a real download began,
            // so the probe asks the native side to cancel and waits for OnManualRequestCancel;
            // progress that arrives before then is dropped.
            if (updateProbeStatus == UpdateProbeStatus.Probing)
            {
                updateProbeStatus = UpdateProbeStatus.CancelRequested;
                probeCancelRequested = true;
                LogHelper.Info(GetType().Name, $"Update probe received download progress, cancel request, appID:{appID}");
                UpdateBusinessCLRWrapper.GetInstance()?.CancelRequestPackage(appID);
                return;
            }

            if (updateProbeStatus == UpdateProbeStatus.CancelRequested)
            {
                return;
            }

            if (downloadMode != UpdateDownloadMode.Manual && downloadMode != UpdateDownloadMode.Silent)
            {
                LogHelper.Info(GetType().Name, $"Ignore stale package progress, appID:{appID}, downloadMode:{downloadMode}, updateProbeStatus:{updateProbeStatus}");
                return;
            }

            // Silent downloads never post progress.
            if (downloadMode == UpdateDownloadMode.Silent)
            {
                LogHelper.Info(GetType().Name, $"Suppress silent package progress, appID:{appID}");
                return;
            }

            // now and total are divided by 1024*1024 to get MB, and percent is truncated. Example:
            // now 5242880 and total 10485760 give 5.0 MB of 10.0 MB and 50. A zero total gives 0
            // instead of dividing by zero.
            double dbNow = now / (1024.0 * 1024.0);//MB
            double dbTotal = total / (1024.0 * 1024.0);//MB
            int percent = dbTotal > 0 ? (int)((dbNow / dbTotal) * 100) : 0;
            PostUpdateStateToWeb(new JsonObject
            {
                ["type"] = "download_progress",
                ["version"] = updateVersion,
                ["total_mb"] = Math.Round(dbTotal, 1),
                ["now_mb"] = Math.Round(dbNow, 1),
                ["percent"] = percent
            });
        }

        public void OnInstallFinished(int appID, bool status)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},OnInstallFinished() appID:{appID}, status:{status}");
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},CurUpdateAppID: {CurUpdateAppID},manualUpdateStatus:{manualUpdateStatus},autoUpdatingStatus:{autoUpdatingStatus}");
            // Accepted only while a manual update or a completed auto run holds the app, which
            // InstallPackage and a manual download both set up. It posts install_result, then
            // resets without a native cancel request.
            if (CurUpdateAppID != appID || (manualUpdateStatus != ManualUpdateStatus.ManualUpdate_Updating && autoUpdatingStatus != AutoUpdatingStatus.AutoUpdateCompleted))
            {
                return;
            }

            PostUpdateStateToWeb(new JsonObject
            {
                ["type"] = "install_result",
                ["success"] = status,
                ["version"] = updateVersion
            });
            //CancelUpdate会重置AppUpdateState
            CancelUpdate(false);
        }

        public void OnManualRequestCancel(int appID)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},appID:{appID}");
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},CurUpdateAppID: {CurUpdateAppID},manualUpdateStatus:{manualUpdateStatus},autoUpdatingStatus:{autoUpdatingStatus}");
            // Confirms that a request ended; same gate as the other package callbacks.
            if (CurUpdateAppID != appID ||
                (manualUpdateStatus != ManualUpdateStatus.ManualUpdate_Updating &&
                 autoUpdatingStatus != AutoUpdatingStatus.AutoUpdateCompleted &&
                 updateProbeStatus == UpdateProbeStatus.None))
            {
                return;
            }

            // When this service asked for the cancel itself, through probe progress or a
            // RequestPackage switch, a queued download starts, formal before silent. With nothing
            // queued, has_update true is posted again with the stored version and change logs, so
            // the web layer returns to the offer state.
            if (probeCancelRequested || downloadCancelPending)
            {
                probeCancelRequested = false;
                updateProbeStatus = UpdateProbeStatus.None;
                downloadMode = UpdateDownloadMode.None;
                if (pendingFormalDownload)
                {
                    pendingFormalDownload = false;
                    StartManualDownload();
                    return;
                }

                if (pendingSilentDownload)
                {
                    pendingSilentDownload = false;
                    StartSilentDownload();
                    return;
                }

                if (downloadCancelPending)
                {
                    downloadCancelPending = false;
                    PostUpdateStateToWeb(new JsonObject
                    {
                        ["type"] = "check_result",
                        ["has_update"] = true,
                        ["version"] = updateVersion,
                        ["change_logs"] = probeChangeLogs,
                        ["error_code"] = 0,
                        ["error_msg"] = ""
                    });
                    return;
                }

                PostUpdateStateToWeb(new JsonObject
                {
                    ["type"] = "check_result",
                    ["has_update"] = true,
                    ["version"] = updateVersion,
                    ["change_logs"] = probeChangeLogs,
                    ["error_code"] = 0,
                    ["error_msg"] = ""
                });
                return;
            }

            // Any other cancel of an active Manual or Silent download resets the state and sends
            // download_cancelled.
            if (downloadMode != UpdateDownloadMode.Manual && downloadMode != UpdateDownloadMode.Silent)
            {
                LogHelper.Info(GetType().Name, $"Ignore stale package cancel callback, appID:{appID}, downloadMode:{downloadMode}, updateProbeStatus:{updateProbeStatus}");
                return;
            }

            CancelUpdate(false);

            PostUpdateStateToWeb(new JsonObject
            {
                ["type"] = "download_cancelled"
            });
        }

        public void OnConnected()
        {
            LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ",OnConnected() begin");
            
            bool bAutoUpdateAppWifiFlag = LocalSettingsHelper.AutoUpdateAppWifiFlag == 1;
            
        }

        public void OnDisconnected()
        {
            // Clears the server-ready flag that OnServerUpdateReady sets.
            LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ",OnDisconnected() begin,");
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name},CurUpdateAppID: {CurUpdateAppID},manualUpdateStatus:{manualUpdateStatus},autoUpdatingStatus:{autoUpdatingStatus}");
            //设置连接服务端状态//状态默认为false
            NetConnectedDownloadSoftWare.GetInstance().ServerUpdateReadyIpc_ = false;

            // Only acts while an app is being handled, and sends no native cancel request in
            // either branch. In an auto run, CancelUpdate may mark the run completed, and the
            // AutoUpdateStop that follows sets it back to NotStarted so AutoUpdateStart can run
            // again. A manual update is reported as a failed install_result before the reset.
            if (CurUpdateAppID != kInvalidAppID)
            {
                if (autoUpdatingStatus == AutoUpdatingStatus.AutoUpdating)
                {
                    CancelUpdate(false);
                    AutoUpdateStop();
                }
                else
                {
                    PostUpdateStateToWeb(new JsonObject
                    {
                        ["type"] = "install_result",
                        ["success"] = false,
                        ["version"] = updateVersion
                    });
                    CancelUpdate(false);
                }
            }
        }
        public void OnServerUpdateReady()
        {
            // Counterpart of OnDisconnected: marks the server side ready on the
            // NetConnectedDownloadSoftWare singleton.
            LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ",OnServerUpdateReady() begin,");
            NetConnectedDownloadSoftWare.GetInstance().ServerUpdateReadyIpc_ = true;
        }
        private bool GetIgnoreUpdate()
        {
            // Logs, then returns the business wrapper's answer unchanged.
            LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod()?.Name + ",GetIgnoreUpdate() begin,");
            return UpdateBusinessCLRWrapper.GetInstance().GetIgnoreUpdate();
        }
        /// <summary>
        /// Holds the web callback IDs for register_update_state; AddUpdateStateMethodID fills it
        /// and PostUpdateStateToWeb reads it.
        /// </summary>
        private readonly MethodIDManager updateMethodIDManager_ = new MethodIDManager();
    }
}
