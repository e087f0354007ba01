/*
 * Starts the WPF app as a single instance and routes each launch by its command line. The
 * constructor sets up logging and hooks the startup, exit and unhandled-exception events.
 * OnAppStartup parses the arguments, then tries to claim a named mutex. A later instance never
 * registers services: it either exits silently (service activation) or forwards its search query
 * or a show-window request to the running instance, then shuts down. The first instance registers
 * its singleton services, starts the native wrapper and system-event helper, and opens MainWindow
 * in cold-boot or normal mode.
 */
using AISearchCLR;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using RennoRen;
using RennoRen.Helper;
using RennoRen.Services.Business.Instance;
using RennoRen.Services.Business.Interface;
using RennoRen.Services.UI.Instance;
using RennoRen.Services.UI.Interface;
using RennoRen.DocCtrl;
using ZalsaNo.Helper;
using ZalsaNo.Services.Business.Instance;
using ZalsaNo.Services.UI.Instance;

namespace ZalsaNo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Hides Application.Current with a typed cast; the cast throws InvalidCastException if the
        /// running Application is not this App.
        /// </summary>
        public static new App Current => (App)Application.Current;

        /// <summary>
        /// The same name drives the single-instance check in OnAppStartup and is passed to
        /// AISearchCLRWrapper.Init in InitApp.
        /// </summary>
        public static string SingleMtxDes = "MTX_ZalsaNo";
        /// <summary>
        /// Kept in a field so the mutex stays reachable and its name stays claimed for as long as
        /// the process runs.
        /// </summary>
        private Mutex _singleMtx;

        private MainWindow _mainWindow;

        MainHelper main_helper_ = MainHelper.GetInstance();

        private App()
        {
            MainHelper.InitLogger();
            this.Startup += OnAppStartup;
            this.Exit += OnAppExit;
            // Only logs the exception; e.Handled is not set, so WPF still treats it as unhandled.
            this.DispatcherUnhandledException += (s, e) =>
            {
                LogHelper.Error(LogConsts.AppTag, $"DispatcherUnhandledException, exception: {e.Exception}");
            };
        }

        private void OnAppStartup(object sender, StartupEventArgs e)
        {
            LogHelper.Info(LogConsts.AppTag, $"OnAppStartup, version: {Assembly.GetExecutingAssembly().GetName().Version}");
            // Cleared before parsing, so a query is present only if this launch's arguments
            // supplied one.
            main_helper_.Args.SearchQuery = string.Empty;
            main_helper_.ProcessCommandLine(e.Args);

            // With initiallyOwned true, isNewInstance is false when another process already
            // created a mutex with this name.
            _singleMtx = new Mutex(true, SingleMtxDes, out bool isNewInstance);
            if (!isNewInstance)
            {
                // A second launch made only for service activation exits without sending anything
                // to the running instance.
                if (main_helper_.Args.ActivateService)
                {
                    Current.Shutdown();
                    return;
                }

                OnSecondStart();
                return;
            }

            // Only the first instance reaches this point, so only it registers services and starts
            // the native wrapper.
            InitApp();

            // Startup is tracked only when positive; 0 or a negative value records no event.
            if (main_helper_.Args.Startup > 0)
            {
                MainHelper.TrackEventOfStartupOfAiSearchBar(main_helper_.Args.Startup);
            }

            if (main_helper_.Args.ActivateService)
            {
                // Activation launch opens the window with SetColdBoot(true) and returns, so
                // OnFirstStart is skipped.
                OnColdBoot();
                return;
            }

            OnFirstStart();
        }

        private void OnAppExit(object sender, ExitEventArgs e)
        {
            // The Office COM objects are released before Kill, because Kill ends the process at
            // once and nothing placed after it would run.
            LogHelper.Info(LogConsts.AppTag, "OnAppExit");
            //释放Office应用的COM对象
            DocCtrlRouter.GetInstance().ReleaseOfficeAppsComObject();
            //强制结束当前进程
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// 初始化服务
        /// </summary>
        public void InitApp()
        {
            // Each service is registered as a singleton, so every resolve through IocHelper
            // returns the same instance.
            var serviceCollection = new ServiceCollection();
            serviceCollection.AddSingleton<IFileOperatorService, FileOperatorService>();
            serviceCollection.AddSingleton<ISearchService, AISearchSearchService>();
            serviceCollection.AddSingleton<IWebViewService, AISearchWebViewService>();
            serviceCollection.AddSingleton<ISeviceStateService, SeviceStateService>();
            serviceCollection.AddSingleton<ISearchUIService, SearchUIService>();
            serviceCollection.AddSingleton<AccountService, AccountService>();
            serviceCollection.AddSingleton<IDistSearchService, DistSearchService>();

            IocHelper.Init(serviceCollection);

            // Gets the same mutex name that OnAppStartup uses for the single-instance check.
            AISearchCLRWrapper.GetInstance().Init(SingleMtxDes);
            SystemEventsHelper.Init();
        }

        private void OnColdBoot()
        {
            LogHelper.Debug(LogConsts.AppTag, "OnColdAppStartup,hide window.");
            _mainWindow = new MainWindow();
            _mainWindow.SetColdBoot(true);
            _mainWindow.Show();
        }

        private void OnFirstStart()
        {
            LogHelper.Info(LogConsts.AppTag, "OnFirstAppStartup, show window.");
            _mainWindow = new MainWindow();
            _mainWindow.SetColdBoot(false);
            _mainWindow.Show();
        }

        private void OnSecondStart()
        {
            LogHelper.Info(LogConsts.AppTag, "OnSecondAppStartup, quit on singleton.");
            // A non-empty query from this launch goes to the running instance as a search,
            // otherwise it is asked to show its window; in both cases this process then exits.
            if (!string.IsNullOrEmpty(main_helper_.Args.SearchQuery))
            {
                AISearchMainHelper.SendNLSearchMsg(main_helper_.Args.SearchQuery);
                main_helper_.Args.SearchQuery = string.Empty;
            }
            else
            {
                AISearchMainHelper.SendShowWindowMsg("show_window");
            }

            Application.Current.Shutdown();
        }
    }
}
