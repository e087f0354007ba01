using RennoRen;

namespace XiaoaiAgent.Helper
{
    public static class GlobalHelper
    {
        //隐私协议所属的应用ID（小爱主程序）
        public static readonly int BratelixAIAgentAppId = (int)AppConsts.AppID;
        public static readonly int XiaomiAIAgentAppId = BratelixAIAgentAppId;
    }
}
