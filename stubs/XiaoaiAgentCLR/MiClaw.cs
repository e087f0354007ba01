// Stand-in for the MiClaw broker behind XiaoaiAgentCLR.MiClawBusinessCLRWrapper (the link to the
// MiClaw agent): an in-process topic bus.
// Every message sent with NotifyToClaw is delivered, asynchronously and in order, to every
// registered listener as OnClawMessageReceived(topic, message).
using System.Collections.Generic;

namespace XiaoaiAgentCLR
{
    public static class ClawMessageTopic
    {
        public const string kXiaoaiConversationTopic = "xiaoai/conversation";
        public const string kXiaoaiNoteTopic = "xiaoai/note";
        public const string kXiaoaiRagTopic = "xiaoai/rag";
        public const string kXiaoaiRagCommonTopic = "xiaoai/rag/common";
        public const string kXiaoaiSearchTopic = "xiaoai/search";
    }

    public interface MiClawUICLRWrapper
    {
        void OnClawMessageReceived(string topic, string msg);
    }

    public class MiClawBusinessCLRWrapper
    {
        private static readonly MiClawBusinessCLRWrapper instance_ = new();
        private readonly List<MiClawUICLRWrapper> uis_ = new();
        private Task last_delivery_ = Task.CompletedTask;

        public static MiClawBusinessCLRWrapper GetInstance() => instance_;

        public void AddMiClawUICLRWrapperPtr(MiClawUICLRWrapper ui)
        {
            lock (uis_)
            {
                uis_.Add(ui);
            }
        }

        public void NotifyToClaw(string topic, string json)
        {
            lock (uis_)
            {
                var uis = new List<MiClawUICLRWrapper>(uis_);
                last_delivery_ = last_delivery_.ContinueWith(_ => uis.ForEach(ui => ui.OnClawMessageReceived(topic, json)), TaskScheduler.Default);
            }
        }
    }
}
