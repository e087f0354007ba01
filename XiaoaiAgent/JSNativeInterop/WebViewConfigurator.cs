/*
 * An extension method that prepares a WPF WebView2 and navigates it. It checks its arguments and
 * creates a per-user data folder under LocalApplicationData. It then initializes the shared
 * environment with draggable-region and autoplay flags, binds the control to that environment,
 * turns off context menus, dev tools, zoom and the status bar, and navigates. The environment is
 * created only once, so the folder and options passed on later calls have no effect.
 */
using Microsoft.Web.WebView2.Wpf;
using RennoRen;

namespace XiaoaiAgent.JSNativeInterop
{
    public static class WebViewConfigurator
    {
        public static async Task ConfigureAndLoadAsync(this WebView2 webView, string url)
        {
            if (webView == null) throw new ArgumentNullException(nameof(webView));
            if (string.IsNullOrEmpty(url)) throw new ArgumentNullException(nameof(url));

            string userDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Vendor\" + AppConsts.AppName;

            // CreateDirectory does nothing when the folder already exists, so repeated calls are
            // harmless.
            Directory.CreateDirectory(userDataFolder);

            // The draggable-regions feature lets the page mark areas that drag the window, and the
            // autoplay policy lets media start without a user gesture.
            var args = "--enable-features=\"msWebView2EnableDraggableRegions\" --autoplay-policy=no-user-gesture-required";
            var options = new Microsoft.Web.WebView2.Core.CoreWebView2EnvironmentOptions()
            {
                AdditionalBrowserArguments= args                
            };

            // 使用共享的 Environment
            await WebViewEnvManager.InitializeAsync(userDataFolder, options);

            // 确保 WebView2 使用共享 Environment
            await webView.EnsureCoreWebView2Async(WebViewEnvManager.SharedEnvironment);

            // 配置安全设置
            var settings = webView.CoreWebView2.Settings;
            // Non-client region support works with the draggable-regions flag above so that page
            // regions can act as the window's title bar.
            settings.IsNonClientRegionSupportEnabled = true;
            settings.AreDefaultContextMenusEnabled = false;
            settings.IsStatusBarEnabled = false;
            settings.AreDevToolsEnabled = false;
            settings.IsZoomControlEnabled = false;
            settings.IsPinchZoomEnabled = false;

            // 加载页面
            webView.CoreWebView2.Navigate(url);
        }
    }
}
