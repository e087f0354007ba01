using System.Runtime.CompilerServices;

namespace RennoRen
{
    /// <summary>
    /// 日志：以模块标签写入 NLog（MainHelper.InitLogger 配置并调用 Init）
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Calls made before Init still log, through this named logger. Init replaces it for all
        /// later calls.
        /// </summary>
        private static NLog.Logger logger_ = NLog.LogManager.GetLogger("RennoRen");

        public static void Init(NLog.Logger logger)
        {
            logger_ = logger;
        }

        /// <summary>
        /// func and line are filled in by the compiler at the call site, so callers pass only tag
        /// and msg.
        /// </summary>
        public static void Trace(string tag, string msg, [CallerMemberName] string func = "", [CallerLineNumber] int line = 0)
        {
            logger_.Trace(Format(tag, msg, func, line));
        }

        public static void Debug(string tag, string msg, [CallerMemberName] string func = "", [CallerLineNumber] int line = 0)
        {
            logger_.Debug(Format(tag, msg, func, line));
        }

        public static void Info(string tag, string msg, [CallerMemberName] string func = "", [CallerLineNumber] int line = 0)
        {
            logger_.Info(Format(tag, msg, func, line));
        }

        public static void Warn(string tag, string msg, [CallerMemberName] string func = "", [CallerLineNumber] int line = 0)
        {
            logger_.Warn(Format(tag, msg, func, line));
        }

        public static void Error(string tag, string msg, [CallerMemberName] string func = "", [CallerLineNumber] int line = 0)
        {
            logger_.Error(Format(tag, msg, func, line));
        }

        private static string Format(string tag, string msg, string func, int line)
        {
            return $"[{tag}] [{func}:{line}] {msg}";
        }
    }
}
