/*
 * Hosts a WebView2 control in a WPF page and initializes it once on load with a shared browser
 * environment, then hands the core view to a registered web view service. The _isWebViewInited
 * flag gates re-initialization, focusing, and a height nudge applied each time the main window is
 * shown.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using XiaoaiAgent.Helper;
using XiaoaiAgent.JSNativeInterop;
using XiaoaiAgent.Services.UI.Interface;
using RennoRen;

namespace XiaoaiAgent.Pages
{
    public partial class MainPage : Page
    {
        /// <summary>
        /// Set only after environment, core view and service setup all complete, so an exception
        /// part way leaves it false and a later call retries.
        /// </summary>
        private bool _isWebViewInited;

        public MainPage()
        {
            InitializeComponent();
            Loaded += Page_Loaded;
            App.Current.MainWindow.IsVisibleChanged += MainWindow_IsVisibleChanged;
        }

        private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (App.Current.MainWindow.IsVisible && _isWebViewInited)
            {
                (App.Current.MainWindow as MainWindow)?.ResetWindowPos(false);
                double height = App.Current.MainWindow.ActualHeight;
                // Growing the height by one pixel and restoring it at Background priority forces a
                // resize pass, e.g. 600 becomes 601, then 600 after pending dispatcher work.
                App.Current.MainWindow.Height = height + 1d;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    App.Current.MainWindow.Height = height;
                }), DispatcherPriority.Background);
            }
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            await InitializeWebView2Async();
            RennoRen.Helper.MemoryCracker.ForceShrinkWsSize();
            WV2.Focus();
        }

        public async Task InitializeWebView2Async()
        {
            if (_isWebViewInited)
            {
                return;
            }
            string userDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MI\\" + AppConsts.AppName;
            // Enables draggable regions and lets media autoplay without a user gesture.
            string arguments = "--enable-features=\"msWebView2EnableDraggableRegions\" --autoplay-policy=no-user-gesture-required";
            var options = new CoreWebView2EnvironmentOptions(null, null, null, false, null)
            {
                AdditionalBrowserArguments = arguments
            };
            // The environment must exist before EnsureCoreWebView2Async attaches this control to
            // it.
            await WebViewEnvManager.InitializeAsync(userDataFolder, options);
            await WV2.EnsureCoreWebView2Async(WebViewEnvManager.SharedEnvironment);
            IocHelper.Services?.GetService<IWebViewService>()?.Init(WV2.CoreWebView2);
            _isWebViewInited = true;
        }

        public void FocusWebView()
        {
            if (_isWebViewInited && WV2 != null)
            {
                WV2.Focus();
            }
        }
    }
}
