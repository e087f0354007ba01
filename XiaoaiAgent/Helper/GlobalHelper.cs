using RennoRen;

namespace XiaoaiAgent.Helper
{
    public static class GlobalHelper
    {
        //隐私协议所属的应用ID（小爱主程序）
        public static readonly int XiaomiAIAgentAppId = (int)AppConsts.AppID;
    }
}
