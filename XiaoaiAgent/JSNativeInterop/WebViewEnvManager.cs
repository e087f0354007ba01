/*
 * Holds one CoreWebView2Environment for the process: the first InitializeAsync call creates it,
 * and later calls return at once without using their arguments.
 */
using Microsoft.Web.WebView2.Core;

namespace XiaoaiAgent.JSNativeInterop
{
    public static class WebViewEnvManager
    {
        /// <summary>
        /// 共享的 CoreWebView2Environment 实例
        /// </summary>
        public static CoreWebView2Environment SharedEnvironment { get; private set; }

        /// <summary>
        /// 初始化共享的 Environment（只初始化一次）
        /// </summary>
        public static async Task InitializeAsync(string userDataFolder, CoreWebView2EnvironmentOptions options)
        {
            if (SharedEnvironment != null)
                return;

            // Passing null as the browser folder makes WebView2 use the installed runtime rather
            // than a bundled one.
            SharedEnvironment = await CoreWebView2Environment.CreateAsync(null, userDataFolder, options);
        }
    }
}
