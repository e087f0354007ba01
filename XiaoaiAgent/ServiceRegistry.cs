using Microsoft.Extensions.DependencyInjection;
using RennoRen.Services.Business.Instance;
using RennoRen.Services.UI.Instance;
using XiaoaiAgent.Services.Business.Instance;
using XiaoaiAgent.Services.UI.Instance;
using XiaoaiAgent.Services.UI.Interface;
using IWebViewService = XiaoaiAgent.Services.UI.Interface.IWebViewService;

namespace XiaoaiAgent
{
    internal static class ServiceRegistry
    {
        /// <summary>
        /// 小爱主程序的服务：普通模式页面在本进程的 WebView2 中，MiClaw 模式经 MiClaw 主题转发
        /// </summary>
        public static ServiceCollection Create(bool miClaw)
        {
            // Returned unbuilt, so the caller can add more registrations before building the
            // provider.
            var serviceCollection = new ServiceCollection();
            // Only the four page-facing web view services differ by mode. Everything registered
            // after this branch is shared by both modes, so a service added to one branch must
            // also be added to the other.
            if (miClaw)
            {
                serviceCollection.AddSingleton<IWebViewService, ClawBrokerWebViewService>();
                // There are two different IWebViewService interfaces. The XiaoaiAgent one is
                // aliased at the top of the file. The RennoRen one serves the shared search page.
                serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.IWebViewService, ClawSearchWebViewService>();
                serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.IRagWebViewService, ClawRagWebViewService>();
                serviceCollection.AddSingleton<INoteWebViewService, ClawNoteWebViewService>();
            }
            else
            {
                serviceCollection.AddSingleton<IWebViewService, XiaoaiAgent.Services.UI.Instance.WebViewService>();
                serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.IWebViewService, SearchWebViewService>();
                serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.IRagWebViewService, RagWebViewService>();
                serviceCollection.AddSingleton<INoteWebViewService, NoteWebViewService>();
            }
            // Two SeviceStateService types are registered, one per interface namespace; they are
            // separate singletons.
            serviceCollection.AddSingleton<IServiceStateService, XiaoaiAgent.Services.UI.Instance.SeviceStateService>();
            serviceCollection.AddSingleton<IAccountService, AccountService>();
            serviceCollection.AddSingleton<IAivsInteractionService, AivsInteractionService>();
            serviceCollection.AddSingleton<ICommonService, CommonService>();
            serviceCollection.AddSingleton<ILocationService, LocationService>();
            serviceCollection.AddSingleton<IInfoCheckerService, InfoCheckerService>();
            // Registered by concrete type, so it must be resolved as UpdateService, not through an
            // interface.
            serviceCollection.AddSingleton<UpdateService, UpdateService>();
            serviceCollection.AddSingleton<XiaoaiAgent.Services.Business.Interface.IXiaomiNoteService, XiaomiNoteService>();
            serviceCollection.AddSingleton<XiaoaiAgent.Services.Business.Interface.IMigrationService, MigrationService>();
            serviceCollection.AddSingleton<XiaoaiAgent.Services.Business.Interface.IRagService, RagService>();
            serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.IRagUIService, RagUIService>();
            serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.IXiaomiNoteUiService, XiaomiNoteUiService>();
            // AI 搜索页面（共用的 RennoRen 服务）
            serviceCollection.AddSingleton<RennoRen.Services.Business.Interface.ISearchService, XiaoaiSearchService>();
            serviceCollection.AddSingleton<RennoRen.Services.Business.Interface.IFileOperatorService, FileOperatorService>();
            serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.ISearchUIService, SearchUIService>();
            serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.ISeviceStateService, RennoRen.Services.UI.Instance.SeviceStateService>();
            serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.IDistSearchService, DistSearchService>();
            return serviceCollection;
        }
    }
}
