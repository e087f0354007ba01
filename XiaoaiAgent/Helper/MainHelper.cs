using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;
using NLog.Config;
using NLog.Targets;
using RennoRen;

namespace XiaoaiAgent.Helper
{
    /// <summary>
    /// 命令行参数
    /// </summary>
    public class XiaoaiCommandArgs
    {
        /// <summary>
        /// These are the defaults when a flag is absent. NavigatePage -1 means no page was given.
        /// </summary>
        public bool Wakeup = false;
        public int KeyboardWakeup = (int)WakeupKind.None;
        public bool LaunchScreenCapture = false;
        public int NavigatePage = -1;
        public bool MiClaw = false;
    }

    /// <summary>
    /// 小爱主程序的辅助：命令行、合法性、窗口消息、升级包校验与解压（其余见 RennoRen.Helper.MainHelper）
    /// </summary>
    public class MainHelper : RennoRen.Helper.MainHelper
    {
        public static readonly string kMainWindowTitle = AppConsts.AppName;
        public static readonly int kCopyDataSecondStartMsgID = 1;
        public static readonly int kCopyDataNavigatePageMsgID = 4;

        /// <summary>
        /// Lazy creates exactly one instance, even when first accessed from several threads.
        /// </summary>
        private static readonly Lazy<MainHelper> instance_ = new(() => new MainHelper());

        /// <summary>
        /// This hides the base Args. Code that reaches it through a RennoRen.Helper.MainHelper
        /// reference sees the base field instead.
        /// </summary>
        public new XiaoaiCommandArgs Args = new();

        //完整性校验结果
        public bool IsLegal { get; set; } = true;

        public static new MainHelper GetInstance()
        {
            return instance_.Value;
        }

        public static new void InitLogger()
        {
            var config = new LoggingConfiguration();
            // The folder is CommonApplicationData\MI\<AppName>\Log, which is shared by all users.
            var logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MI", AppConsts.AppName, "Log");
            var logFile = new FileTarget("logfile")
            {
                Layout = "${longdate} [${threadid}] ${level:uppercase=true} ${message} ${exception:format=tostring}",
                FileName = Path.Combine(logDir, "xiaoai_agent_log.txt"),
                MaxArchiveFiles = 10,
                ArchiveAboveSize = 2097152,
            };
            // Debug through Fatal are written; Trace is dropped.
            config.AddRule(NLog.LogLevel.Debug, NLog.LogLevel.Fatal, logFile);
            NLog.LogManager.Configuration = config;
            LogHelper.Init(NLog.LogManager.GetCurrentClassLogger());
        }

        // --wakeup, --keyboard_wakeup=<0|1|2>, --screen_capture, --nav=<page>, --miclaw
        public void ProcessCommandLine(string[] args)
        {
            foreach (var arg in args)
            {
                // Any number of leading dashes is stripped, and the split keeps any further '=' in
                // the value. For example, --nav="3" gives ["nav", "\"3\""] and then the value 3.
                // Unknown names are ignored, and a repeated flag overwrites the earlier one.
                var parts = arg.TrimStart('-').Split('=', 2);
                var value = parts.Length > 1 ? parts[1].Trim('"') : "";
                switch (parts[0])
                {
                    case "wakeup":
                        Args.Wakeup = true;
                        break;
                    case "keyboard_wakeup":
                        // A missing or non-numeric value means KeyboardOn. A numeric value is
                        // stored as-is, without a range check.
                        Args.KeyboardWakeup = int.TryParse(value, out var kind) ? kind : (int)WakeupKind.KeyboardOn;
                        break;
                    case "screen_capture":
                        Args.LaunchScreenCapture = true;
                        break;
                    case "nav":
                        // A non-numeric page falls back to -1.
                        Args.NavigatePage = int.TryParse(value, out var page) ? page : -1;
                        break;
                    case "miclaw":
                        Args.MiClaw = true;
                        break;
                }
            }
        }

        public static void ShowMainWindow()
        {
            // Invoke blocks until the UI thread has run the action. The cast throws if MainWindow
            // is not a MainWindow.
            App.Current.Dispatcher.Invoke(() => ((MainWindow)App.Current.MainWindow).ResetWindowPos(true));
        }

        public static void SetMainForeground()
        {
            App.Current.Dispatcher.Invoke(() => ((MainWindow)App.Current.MainWindow).ForceActivate());
        }

        //发给主窗口：跳转到页面
        public static void SendNavigatePageMsg(string page)
        {
            SendMsgToWindow(page, kCopyDataNavigatePageMsgID, kMainWindowTitle);
        }

        //校验包的哈希（MD5 或 SHA256，十六进制，不区分大小写）
        public static bool VerifyPackageHash(string filePath, string hash)
        {
            // A missing file or empty hash gives false rather than an exception.
            if (!File.Exists(filePath) || string.IsNullOrEmpty(hash))
            {
                return false;
            }
            using var stream = File.OpenRead(filePath);
            // The algorithm is chosen by length: 32 hex characters means MD5, anything else
            // SHA256. A hash that is neither 32 nor 64 characters never matches. ToHexString
            // returns uppercase, hence the case-insensitive compare.
            byte[] digest = hash.Length == 32 ? MD5.HashData(stream) : SHA256.HashData(stream);
            return string.Equals(Convert.ToHexString(digest), hash, StringComparison.OrdinalIgnoreCase);
        }

        public static bool UnzipPackage(string zipPath, string destFolder)
        {
            try
            {
                // Existing files are overwritten. Any exception returns false, and files extracted
                // before the failure are left in place.
                ZipFile.ExtractToDirectory(zipPath, destFolder, true);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, $"UnzipPackage({zipPath}) failed: {ex.Message}");
                return false;
            }
        }
    }
}
