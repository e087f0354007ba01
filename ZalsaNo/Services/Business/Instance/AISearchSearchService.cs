/*
 * Specializes the shared search service so that it runs on the WPF UI dispatcher and takes its
 * ClientSourceID from App.SingleMtxDes.
 */
using System.Windows.Threading;
using RennoRen.Services.Business.Instance;

namespace ZalsaNo.Services.Business.Instance
{
    internal class AISearchSearchService : SearchService
    {
        protected override void SetDispatcher()
        {
            dispatcher = App.Current.Dispatcher;
            ClientSourceID = App.SingleMtxDes;
        }
    }
}
