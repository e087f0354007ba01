using System.Diagnostics;
using System.Reflection;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using RennoRen;
using RennoRen.Services.Business.Instance;
using RennoRen.Services.UI.Instance;
using XiaoaiAgent.Player;
using XiaoaiAgent.Services.Business.Instance;
using XiaoaiAgent.Services.UI.Instance;
using XiaoaiAgent.Services.UI.Interface;
using PelsaFen.Services.Business.Instance;
using PelsaFen.Services.UI.Instance;
using IWebViewService = XiaoaiAgent.Services.UI.Interface.IWebViewService;

namespace XiaoaiAgent
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static new App Current => (App)Application.Current;

        public static string SingleMtxDes = "MTX_XiaoaiAgentClient";
        private Mutex _singleMtx;

        private MainWindow _mainWindow;

        private readonly MainHelper main_helper_ = MainHelper.GetInstance();

        private App()
        {
            MainHelper.InitLogger();
            this.Startup += OnAppStartup;
            this.Exit += OnAppExit;
            this.DispatcherUnhandledException += (s, e) =>
            {
                LogHelper.Error(LogConsts.AppTag, $"DispatcherUnhandledException, exception: {e.Exception}");
            };
        }

        private void OnAppStartup(object sender, StartupEventArgs e)
        {
            LogHelper.Info(LogConsts.AppTag, $"OnAppStartup, version: {Assembly.GetExecutingAssembly().GetName().Version}");
            main_helper_.ProcessCommandLine(e.Args);

            _singleMtx = new Mutex(true, SingleMtxDes, out bool isNewInstance);
            if (!isNewInstance)
            {
                LogHelper.Info(LogConsts.AppTag, "OnSecondAppStartup, forward arguments and quit.");
                MainHelper.SendMsgToWindow(string.Join(" ", e.Args), MainHelper.kCopyDataSecondStartMsgID, MainHelper.kMainWindowTitle);
                Shutdown();
                return;
            }

            InitApp();
            _mainWindow = new MainWindow();
            _mainWindow.Show();
        }

        private void OnAppExit(object sender, ExitEventArgs e)
        {
            LogHelper.Info(LogConsts.AppTag, "OnAppExit");
            IocHelper.GetService<ICommonService>()?.PostMsgToWeb("register_app_exit");
            PlayerManager.Instance.Abort();
            IocHelper.GetService<IWebViewService>()?.Unint();
            IocHelper.GetService<RennoRen.Services.UI.Interface.IWebViewService>()?.Unint();
            _singleMtx?.Dispose();
        }

        /// <summary>
        /// 初始化服务：普通模式页面在本进程的 WebView2 中，MiClaw 模式经 MiClaw 主题转发
        /// </summary>
        public void InitApp()
        {
            var serviceCollection = new ServiceCollection();
            if (main_helper_.Args.MiClaw)
            {
                serviceCollection.AddSingleton<IWebViewService, ClawBrokerWebViewService>();
                serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.IWebViewService, ClawSearchWebViewService>();
                serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.IRagWebViewService, ClawRagWebViewService>();
                serviceCollection.AddSingleton<INoteWebViewService, ClawNoteWebViewService>();
            }
            else
            {
                serviceCollection.AddSingleton<IWebViewService, XiaoaiAgent.Services.UI.Instance.WebViewService>();
                serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.IWebViewService, SearchWebViewService>();
                serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.IRagWebViewService, RagWebViewService>();
            }
            serviceCollection.AddSingleton<IServiceStateService, XiaoaiAgent.Services.UI.Instance.SeviceStateService>();
            serviceCollection.AddSingleton<IBrivaTroService, BrivaTroService>();
            serviceCollection.AddSingleton<IAivsInteractionService, AivsInteractionService>();
            serviceCollection.AddSingleton<ICommonService, CommonService>();
            serviceCollection.AddSingleton<ILocationService, LocationService>();
            serviceCollection.AddSingleton<IInfoCheckerService, InfoCheckerService>();
            serviceCollection.AddSingleton<UpdateService, UpdateService>();
            serviceCollection.AddSingleton<XiaoaiAgent.Services.Business.Interface.IBratelixNoteService, BratelixNoteService>();
            serviceCollection.AddSingleton<XiaoaiAgent.Services.Business.Interface.IMigrationService, MigrationService>();
            serviceCollection.AddSingleton<XiaoaiAgent.Services.Business.Interface.IRagService, RagService>();
            serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.IRagUIService, RagUIService>();
            serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.IBratelixNoteUiService, BratelixNoteUiService>();
            // AI 搜索页面（共用的 RennoRen 服务）
            serviceCollection.AddSingleton<RennoRen.Services.Business.Interface.ISearchService, XiaoaiSearchService>();
            serviceCollection.AddSingleton<RennoRen.Services.Business.Interface.IFileOperatorService, FileOperatorService>();
            serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.ISearchUIService, SearchUIService>();
            serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.ISeviceStateService, RennoRen.Services.UI.Instance.SeviceStateService>();
            serviceCollection.AddSingleton<RennoRen.Services.UI.Interface.IDistSearchService, DistSearchService>();

            IocHelper.Init(serviceCollection);

            AISearchCLR.AISearchCLRWrapper.GetInstance().Init(SingleMtxDes);
            RennoRen.Helper.SystemEventsHelper.Init();
            WebHotFixService.GetInstance().Init();
            if (PrivacyClrWrapper.PrivacyController.GetInstance().IsAuthorizated(UpdateService.kMiService, string.Empty))
            {
                IocHelper.GetService<UpdateService>()?.AutoUpdateStart();
            }
        }

        //重启：释放单实例锁后启动新进程再退出
        public void Restart()
        {
            LogHelper.Info(LogConsts.AppTag, "Restart");
            var exePath = Process.GetCurrentProcess().MainModule?.FileName;
            _singleMtx?.ReleaseMutex();
            _singleMtx?.Dispose();
            _singleMtx = null;
            if (exePath != null)
            {
                Process.Start(new ProcessStartInfo(exePath) { UseShellExecute = true });
            }
            Shutdown();
        }
    }
}
