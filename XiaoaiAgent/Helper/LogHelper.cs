/*
 * Defines the note sort rule values and an info-logging extension that can be called on any
 * object.
 */
using NLog;
using System.Runtime.CompilerServices;

namespace XiaoaiAgent.Helper
{
    public enum EnumSortRuleOfNotes
    {
        EnumSortRuleOfNotes_ByModifyTime = 0,
        EnumSortRuleOfNotes_ByCreateTime = 1
    }
}

namespace XiaoaiAgent.Helper
{
    public static class LogExtensions
    {
        //以类型名为标签记录日志
        public static void LogInfo(this object source, string msg, [CallerMemberName] string func = "")
        {
            // GetType reads the runtime type, so a subclass logs under its own name, and a null
            // source throws here.
            RennoRen.LogHelper.Info(source.GetType().Name, msg, func);
        }
    }
}
