using System.Diagnostics;
using System.Reflection;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using RennoRen;
using RennoRen.DocCtrl;
using XiaoaiAgent.Player;
using XiaoaiAgent.Services.UI.Instance;
using XiaoaiAgent.Services.UI.Interface;
using IWebViewService = XiaoaiAgent.Services.UI.Interface.IWebViewService;

namespace XiaoaiAgent
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Typed access to the running application; the cast throws if Application.Current is not
        /// an App.
        /// </summary>
        public static new App Current => (App)Application.Current;

        /// <summary>
        /// The mutex name is also passed to AISearchCLRWrapper.Init, so renaming it changes both
        /// the single-instance lock and that initialisation.
        /// </summary>
        public static string SingleMtxDes = "MTX_XiaoaiAgentClient";
        private Mutex _singleMtx;

        private MainWindow _mainWindow;

        private readonly MainHelper main_helper_ = MainHelper.GetInstance();

        private App()
        {
            // The logger is set up before the handlers are attached so startup and unhandled
            // exceptions can be logged.
            MainHelper.InitLogger();
            this.Startup += OnAppStartup;
            this.Exit += OnAppExit;
            // Dispatcher exceptions are only logged; e.Handled stays false, so WPF still treats
            // them as unhandled.
            this.DispatcherUnhandledException += (s, e) =>
            {
                LogHelper.Error(LogConsts.AppTag, $"DispatcherUnhandledException, exception: {e.Exception}");
            };
        }

        private void OnAppStartup(object sender, StartupEventArgs e)
        {
            LogHelper.Info(LogConsts.AppTag, $"OnAppStartup, version: {Assembly.GetExecutingAssembly().GetName().Version}");
            // Arguments are parsed before the instance check, but a second instance forwards the
            // raw e.Args rather than the parsed values.
            main_helper_.ProcessCommandLine(e.Args);

            // initiallyOwned is true, so the first instance holds the mutex until Restart releases
            // it or the process exits.
            _singleMtx = new Mutex(true, SingleMtxDes, out bool isNewInstance);
            if (!isNewInstance)
            {
                LogHelper.Info(LogConsts.AppTag, "OnSecondAppStartup, forward arguments and quit.");
                // A second instance sends its arguments, joined by spaces, to the window titled
                // kMainWindowTitle and exits without calling InitApp.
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
            // The page is notified before players, COM objects and WebView services are torn down,
            // because the notice still needs the web view.
            IocHelper.GetService<ICommonService>()?.PostMsgToWeb("register_app_exit");
            PlayerManager.Instance.Abort();
            //释放Office应用的COM对象
            DocCtrlRouter.GetInstance().ReleaseOfficeAppsComObject();
            IocHelper.GetService<IWebViewService>()?.Unint();
            IocHelper.GetService<RennoRen.Services.UI.Interface.IWebViewService>()?.Unint();
            _singleMtx?.Dispose();
        }

        /// <summary>
        /// 初始化服务
        /// </summary>
        public void InitApp()
        {
            // The IoC container must exist before any GetService call; the --miclaw flag selects
            // which registry is built.
            IocHelper.Init(ServiceRegistry.Create(main_helper_.Args.MiClaw));

            AISearchCLR.AISearchCLRWrapper.GetInstance().Init(SingleMtxDes);
            RennoRen.Helper.SystemEventsHelper.Init();
            WebHotFixService.GetInstance().Init();
            // Auto-update starts only once privacy authorisation for kMiService is granted.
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
            // Releasing the mutex before launching lets the new process see itself as the first
            // instance. A mutex can only be released by its owning thread, so Restart must run on
            // the startup thread.
            _singleMtx?.ReleaseMutex();
            _singleMtx?.Dispose();
            _singleMtx = null;
            // If the module path cannot be read, the app shuts down without relaunching.
            if (exePath != null)
            {
                Process.Start(new ProcessStartInfo(exePath) { UseShellExecute = true });
            }
            Shutdown();
        }
    }
}
