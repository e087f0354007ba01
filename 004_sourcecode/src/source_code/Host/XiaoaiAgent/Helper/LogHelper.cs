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
