using RennoRen;
using XiaoaiAgent.Services.UI.Instance;
using XiaoaiAgentCLR;

namespace XiaoaiAgent.Helper
{
    /// <summary>
    /// 网络恢复后重新检查小爱主程序的更新，有新版本时继续静默下载
    /// </summary>
    public class NetConnectedDownloadSoftWare
    {
        private static readonly NetConnectedDownloadSoftWare instance_ = new();

        //网络恢复后发起的检查进行中：检查结果交给本类而非页面
        public bool checking = false;

        //与升级服务端的连接已就绪
        public bool ServerUpdateReadyIpc_ = false;

        public static NetConnectedDownloadSoftWare GetInstance()
        {
            return instance_;
        }

        public void HandelNetConnectedDownloadModel()
        {
            LogHelper.Info(LogConsts.AppTag, $"HandelNetConnectedDownloadModel(), ServerUpdateReadyIpc_:{ServerUpdateReadyIpc_}, checking:{checking}");
            // Nothing happens before the update IPC is ready, and repeated network events start at
            // most one check at a time.
            if (!ServerUpdateReadyIpc_ || checking)
            {
                return;
            }
            checking = true;
            // The check runs off the calling thread. Its result comes back through OnCheckResult,
            // which clears checking.
            Task.Run(() => UpdateBusinessCLRWrapper.GetInstance().CheckUpdateInfo(UpdateService.kXiaoaiAgentAppId));
        }

        public void OnCheckResult(int appID, string version, bool hasUpdate)
        {
            LogHelper.Info(LogConsts.AppTag, $"NetConnectedDownloadSoftWare OnCheckResult(), appID:{appID}, version:{version}, hasUpdate:{hasUpdate}");
            // The flag is cleared before acting, so a later network event can check again even if
            // starting the update throws.
            checking = false;
            if (hasUpdate)
            {
                IocHelper.GetService<UpdateService>()?.AutoUpdateStart();
            }
        }
    }
}
