/*
 * Hosts the search web UI in a WebView2 control. On load it creates the WebView2 environment once,
 * gives the ready core object to IWebViewService, and sets the window title. It then asks for the
 * login status, gives the control keyboard focus, starts the main window's hook manager and shows
 * the window.
 */
using AISearchCLR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using System;
using System.Windows.Controls;
using ZalsaNo.Helper;
using RennoRen;
using RennoRen.Helper;
using RennoRen.Services.UI.Interface;

namespace ZalsaNo.Pages
{
    /// <summary>
    /// WebContainerPage.xaml 的交互逻辑
    /// </summary>
    public partial class WebContainerPage : Page
    {
        /// <summary>
        /// Set only after the environment, the core object and the service init have all completed.
        /// </summary>
        private bool _isWebViewInited = false;

        public WebContainerPage()
        {
            InitializeComponent();
            Loaded += Page_Loaded;
        }

        /// <summary>
        /// These steps run after the await, so focus, hooks and showing happen only once the web
        /// view is ready.
        /// </summary>
        private async void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            await InitializeWebView2Async();

            MemoryCracker.ForceShrinkWsSize();
            //AHK窗口激活后，无法给予webview2文本输入焦点，需要通过C#代码手动赋予
            WV2.Focus();

            //init window hook manager
            (App.Current.MainWindow as MainWindow)?.InitWindowHookMgr();

            AISearchMainHelper.ShowMainWindow();
        }

        public async System.Threading.Tasks.Task InitializeWebView2Async()
        {
            // The page can load more than once; the flag keeps later loads from creating a second
            // environment.
            if (_isWebViewInited)
                return;

            // Browser data is kept per user under LocalApplicationData\MI\<SearchAppName>.
            var webview2DataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MI" + "\\" + AppConsts.SearchAppName;
            // Turns on the WebView2 feature that lets page regions act as window drag areas.
            var args = "--enable-features=\"msWebView2EnableDraggableRegions\"";

            var options = new CoreWebView2EnvironmentOptions(null, null, null, false, null)
            { AdditionalBrowserArguments = args };


            var core_webview_env = await CoreWebView2Environment.CreateAsync(null, webview2DataFolder, options);

            // CoreWebView2 object is not available on construction of the CoreWebView2 Control.
            await WV2.EnsureCoreWebView2Async(core_webview_env);

            // The service is given the core object only after EnsureCoreWebView2Async, because
            // CoreWebView2 is null before then.
            IocHelper.Services?.GetService<IWebViewService>()?.Init(WV2.CoreWebView2);
            App.Current.MainWindow.Title = AISearchMainHelper.GetMainWindowTitle();
            _isWebViewInited = true;
            AccountBusinessCLRWrapper.GetInstance().HandleGetLoginStatus();
        }
    }
}
