/*
 * Subclasses SearchService so its dispatcher is the WPF application's current Dispatcher and its
 * ClientSourceID names this agent client.
 */
using System.Windows;
using RennoRen.Services.Business.Instance;

namespace XiaoaiAgent.Services.Business.Instance
{
    class XiaoaiSearchService : SearchService
    {
        #region 子类接口实现
        protected override void SetDispatcher()
        {
            dispatcher = App.Current.Dispatcher;

            ClientSourceID = "MTX_XiaoaiAgentClient";
        }
        #endregion
    }
}
