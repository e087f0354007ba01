/*
 * Hosts the app's main web UI in a WebView2 control and bridges it to native code. Init applies
 * settings, hooks the control's events, resolves the search, knowledge-base and note sub-services,
 * and then loads either a local debug server or the bundled home page. Page messages go to a
 * WebMsgRouter, and native replies go back through PostWebMessageAsJson on the UI dispatcher.
 * Intercepted resource requests are answered from local image folders or TTS data, or handed to
 * the search and knowledge-base sub-services, each of which attaches to its own named frame when
 * that frame is created. Unint undoes the hooks that Init set up and drops the sub-services.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using XiaoaiAgent.Helper;
using XiaoaiAgent.Services.UI.Interface;
using RennoRen;
using RennoRen.Helper;

using Windows.Storage;
using System.Web;
using Windows.Devices.PointOfService;
using static System.Net.Mime.MediaTypeNames;
using System.Diagnostics;
using XiaoaiAgent.JSNativeInterop;
using RennoRen.Services.UI.Interface;
using AivsInteractionClrWrapper;

namespace XiaoaiAgent.Services.UI.Instance
{
    internal class WebViewService : XiaoaiAgent.Services.UI.Interface.IWebViewService

    {
        // webview中响应AI搜索的frame tag
        private const string SearchFrameTag = "ai-search";
        // webview中响应AI KnowledgeBase的frame tag
        private const string RagFrameTag = "ai-knowledge";
        // webview中响应笔记的frame tag
        private const string NoteFrameTag = "mi-note";

        /// <summary>
        /// WebView2 filter pattern: custom-scheme requests whose URI begins with "mi" reach
        /// OnWebResourceRequested.
        /// </summary>
        private readonly string filter_url_ = "mi*";
        /// <summary>
        /// Matches both http and https URIs, so search and knowledge-base requests are also routed
        /// to OnWebResourceRequested.
        /// </summary>
        private readonly string search_filter_url_ = "http*";

        /// <summary>
        /// Created in Init; it receives every JSON web message the page posts.
        /// </summary>
        private WebMsgRouter? web_msg_router_ = null;

        /// <summary>
        /// Null until Init and again after Unint, which is why most members use ?. on it.
        /// </summary>
        private CoreWebView2? core_webview2_ = null;

        private static string? service_token_;
        private static string? user_id_;

        // 和webview相关的各类service处理逻辑，主要用于设置frame相关处理，页面切换相关处理，页面渲染&登录相关处理
        private RennoRen.Services.UI.Interface.IWebViewService? searchViewService_ = null;
        /// <summary>
        /// The three sub-services stay unattached until OnFrameCreated sees a frame with the
        /// matching name.
        /// </summary>
        private IRagWebViewService? ragWebViewService_ = null;
        private INoteWebViewService? noteWebViewService_ = null;
        /// <summary>
        /// A new-window request for exactly this URI is swallowed by OnNewWindowRequested.
        /// </summary>
        private readonly string online_service_url_ = "https://chat.support.example/page/index/v2?tag=cn&token=<SERVICE_TOKEN>&groupId=P0&closedshow=1";
        /// <summary>
        /// Ensures the main-window state handlers are added only once, although NavigationCompleted
        /// fires on every navigation and reload.
        /// </summary>
        private bool firstRegister_ = true;

        /// <summary>
        /// Receives the dropped-file state and the URIs from new-window requests.
        /// </summary>
        private DragDropFileHandler drag_drop_file_handler_ = new DragDropFileHandler();
        public void Init()
        {

        }
        /// <summary>
        /// Must run on the UI thread with an initialized CoreWebView2, because every setting and
        /// event hookup here touches the control directly.
        /// </summary>
        public void Init(CoreWebView2 coreWebView2)
        {
            RennoRen.LogHelper.Info(LogConsts.AppTag, "WebViewService, Enter Init.");
            web_msg_router_ = new WebMsgRouter();
            web_msg_router_.Init();

            core_webview2_ = coreWebView2;
            // Turning off browser keys, the status bar, swipe and zoom makes the page behave like
            // an app surface rather than a browser tab.
            core_webview2_.Settings.AreBrowserAcceleratorKeysEnabled = false;
            core_webview2_.Settings.IsStatusBarEnabled = false;
            core_webview2_.Settings.IsSwipeNavigationEnabled = false;
            core_webview2_.Settings.IsPinchZoomEnabled = false;
            core_webview2_.Settings.IsZoomControlEnabled = false;
            core_webview2_.WebMessageReceived += OnWebMessageReceived;
            // Without a matching filter, WebResourceRequested is not raised for a request, so both
            // patterns are needed for the interception below.
            core_webview2_.AddWebResourceRequestedFilter(filter_url_, CoreWebView2WebResourceContext.All, CoreWebView2WebResourceRequestSourceKinds.All);
            core_webview2_.AddWebResourceRequestedFilter(search_filter_url_, CoreWebView2WebResourceContext.All, CoreWebView2WebResourceRequestSourceKinds.All);
            core_webview2_.WebResourceRequested += OnWebResourceRequested;
            core_webview2_.NewWindowRequested += OnNewWindowRequested;
            core_webview2_.NavigationStarting += OnNavigationStarting;
            core_webview2_.NavigationCompleted += OnNavigationCompleted;
            core_webview2_.FrameCreated += OnFrameCreated;

            // 初始化AI搜索，AI知识库，笔记的自定义的service类
            searchViewService_ = IocHelper.GetService<RennoRen.Services.UI.Interface.IWebViewService>();
            ragWebViewService_ = IocHelper.GetService<IRagWebViewService>();
            noteWebViewService_ = IocHelper.GetService<INoteWebViewService>();

            // 设置web页面的加载模式，devel模式用远端debug编译好的页面，dist模式用本地release编译页面
            if (LocalSettingsHelper.WebDebugMark == DebugSwitchState.RemoteDist)
            {
                // In this branch dev tools and context menus stay enabled, and the early return
                // skips GoHome, so the page comes only from the local dev server.
                var dist_path = "http://localhost:8888";
                RennoRen.LogHelper.Info(LogConsts.AppTag, "WebViewService,Init(),debug remote dist path " + dist_path);
                core_webview2_.Navigate(dist_path);
                return;
            }
            else if (LocalSettingsHelper.WebDebugMark == DebugSwitchState.LocalDist)
            {
                // Local debug mode falls through to GoHome with dev tools and menus still enabled.
                RennoRen.LogHelper.Info(LogConsts.AppTag, "WebViewService,Init(),debug local dist");

            }
            else
            {
                // release 配置下，禁止webview控件默认菜单及客户端api浏览器下的菜单
                core_webview2_.Settings.AreDevToolsEnabled = false;
                core_webview2_.Settings.AreDefaultContextMenusEnabled = false;
            }
            // Reached by LocalDist and release modes only.
            GoHome();
            RennoRen.LogHelper.Info(LogConsts.AppTag, "WebViewService, Leave Init.");
        }
        /// <summary>
        /// Safe to call before Init or twice, because the null check returns at once when
        /// core_webview2_ is unset.
        /// </summary>
        public void Unint()
        {
            if (core_webview2_ == null)
                return;
            // 取消webview的事件响应
            core_webview2_.WebMessageReceived -= OnWebMessageReceived;
            core_webview2_.WebResourceRequested -= OnWebResourceRequested;
            core_webview2_.NewWindowRequested -= OnNewWindowRequested;
            core_webview2_.NavigationStarting -= OnNavigationStarting;
            core_webview2_.NavigationCompleted -= OnNavigationCompleted;
            core_webview2_.FrameCreated -= OnFrameCreated;
            core_webview2_.RemoveWebResourceRequestedFilter(filter_url_, CoreWebView2WebResourceContext.All, CoreWebView2WebResourceRequestSourceKinds.All);
            core_webview2_.RemoveWebResourceRequestedFilter(search_filter_url_, CoreWebView2WebResourceContext.All, CoreWebView2WebResourceRequestSourceKinds.All);

            // Each sub-service is torn down in its own try block, so an exception in one still
            // lets the others and the field reset run.
            try
            {
                searchViewService_?.Unint();
            }
            catch (System.Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "WebViewService.Unint, searchViewService_.Unint exception: " + ex.Message);
            }

            try
            {
                ragWebViewService_?.Unint();
            }
            catch (System.Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "WebViewService.Unint, ragWebViewService_.Unint exception: " + ex.Message);
            }

            try
            {
                noteWebViewService_?.Uninit();
            }
            catch (System.Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "WebViewService.Unint, ragWebViewService_.Unint exception: " + ex.Message);
            }


            searchViewService_ = null;
            ragWebViewService_ = null;
            noteWebViewService_ = null;
            core_webview2_ = null;
        }

        /// <summary>
        /// Posting is queued on the WPF dispatcher because WebView2 must be used from its UI
        /// thread; the true result only means the post was queued, not that the page got it.
        /// </summary>
        public bool PostWebMessageAsJson(string web_message_as_json)
        {
            App.Current.Dispatcher.BeginInvoke(() =>
            {
                core_webview2_?.PostWebMessageAsJson(web_message_as_json);
            });
            return true;
        }
        public void SetDropState(long msgid, bool is_drop, List<string> fileList)
        {

            // Only records the drag state in the handler, keyed by msgid.
            drag_drop_file_handler_?.SetIsDragging(is_drop, msgid, fileList);
        }
        public void Reload()
        {
            RennoRen.LogHelper.Info(LogConsts.AppTag, "WebViewService Reload.");
            core_webview2_?.Reload();
        }
        /// <summary>
        /// Prefers the hot-fix resource folder; if updates are off or that folder has no
        /// index.html, it falls back to the dist folder next to the running executable.
        /// </summary>
        public void GoHome()
        {
            string web_res_dir = WebHotFixService.GetInstance().GetWebResDir();
            if (!WebHotFixService.GetInstance().UseUpdate || !System.IO.File.Exists(web_res_dir + "/index.html"))
            {
                var exePath = Process.GetCurrentProcess().MainModule?.FileName!;
                web_res_dir = Directory.GetParent(exePath).FullName + "/dist";
            }

            var dist_path = string.Format("file:///" + web_res_dir + "/index.html");
            LogHelper.Info(LogConsts.AppTag, "WebViewService,GoHome(),release vsersion,dist path " + dist_path);
            core_webview2_?.Navigate(dist_path);
        }
        /// <summary>
        /// The element is cloned because the JsonDocument is disposed when the method returns; a
        /// missing "data" property throws KeyNotFoundException and invalid JSON throws
        /// JsonException.
        /// </summary>
        public static JsonElement GetDataFromResponse(string response)
        {
            using JsonDocument doc = JsonDocument.Parse(response);
            JsonElement root = doc.RootElement;
            JsonElement data = root.GetProperty("data");
            return data.Clone();
        }

        /// <summary>
        /// Every new-window request is marked handled, so the control never opens a popup window.
        /// </summary>
        private void OnNewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs args)
        {
            if (args.Uri == online_service_url_)
            {
                args.Handled = true;
                return;
            }

            // Any other URI is passed to the drag-drop handler to be sent to the page.
            drag_drop_file_handler_?.SendFilePathsToWebView(args.Uri);
            args.Handled = true;
        }
        private void OnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            var web_message_as_json = args.WebMessageAsJson;
            if (web_message_as_json != null)
            {
                web_msg_router_?.OnMessageReceived(web_message_as_json);
            }
        }
        /// <summary>
        /// Runs as async void, so the try block must catch every error; a request that took a
        /// deferral must have it completed on every path, or it never gets a response.
        /// </summary>
        private async void OnWebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            CoreWebView2Deferral? deferral = null;
            try
            {
                // The branches are tried in order using substring tests, so a URI containing
                // several of the markers is served by the first one that matches.
                var uri = args.Request.Uri;
                var localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (uri.Contains("/cache/img/"))
                {
                    // The deferral keeps the request open across the awaits below until Complete
                    // is called.
                    deferral = args.GetDeferral();
                    var pDir = $@"{localFolder}\MI\XiaoaiAgent\Cache\Img";
                    StorageFile file;
                    Stream resMs;

                    // The file name is everything after the last "img/"; for example,
                    // .../cache/img/a%20b.png gives a%20b.png, which is URL-decoded to "a b.png".
                    var lastIndex = uri.LastIndexOf("img/");
                    var fileName = uri.Substring(lastIndex + 4);

                    var full_path = Path.GetFullPath($@"{pDir}\" + HttpUtility.UrlDecode(fileName));
                    // Paths that resolve outside the cache folder, such as ones containing ..\, or
                    // files that do not exist, complete with no response set.
                    if (!IsUnderDirectory(pDir, full_path) || !File.Exists(full_path))
                    {
                        LogHelper.Debug(LogConsts.AppTag, MethodBase.GetCurrentMethod()!.Name + ",full_path:" + full_path + " not exists");
                        deferral.Complete();
                        return;
                    }

                    file = await StorageFile.GetFileFromPathAsync(full_path);
                    resMs = await file.OpenStreamForReadAsync();
                    // value of Response object shall be set to an instance that was been created by the CreateWebResourceResponse
                    string contentStr = "Content-Type: image/jpeg";
                    // The MIME subtype comes from the text after the last dot: photo.png gives
                    // image/png, and a path with no dot keeps image/jpeg.
                    var dotIndex = full_path.LastIndexOf('.');
                    if (dotIndex >= 0)
                        contentStr = "Content-Type: image/" + full_path.Substring(dotIndex + 1);

                    args.Response = core_webview2_?.Environment.CreateWebResourceResponse(resMs, 200, "OK", contentStr);
                    deferral.Complete();
                }
                else if (uri.Contains("/screencapture/img/"))
                {
                    // Follows the same path rules as the image cache, but always answers with
                    // image/png.
                    deferral = args.GetDeferral();
                    var pDir = $@"{localFolder}\MI\XiaoaiAgent\ScreenCapture";
                    var lastIndex = uri.LastIndexOf("img/");
                    var fileName = uri.Substring(lastIndex + 4);

                    var full_path = Path.GetFullPath($@"{pDir}\" + HttpUtility.UrlDecode(fileName));
                    if (!IsUnderDirectory(pDir, full_path) || !File.Exists(full_path))
                    {
                        LogHelper.Debug(LogConsts.AppTag, MethodBase.GetCurrentMethod()!.Name + ",screencapture full_path:" + full_path + " not exists");
                        deferral.Complete();
                        return;
                    }

                    StorageFile file = await StorageFile.GetFileFromPathAsync(full_path);
                    Stream resMs = await file.OpenStreamForReadAsync();
                    // value of Response object shall be set to an instance that was been created by the CreateWebResourceResponse
                    string contentStr = "Content-Type: image/png";
                    args.Response = core_webview2_?.Environment.CreateWebResourceResponse(resMs, 200, "OK", contentStr);
                    deferral.Complete();
                }
                else if (uri.Contains("/tts/path/"))
                {
                    deferral = args.GetDeferral();
                    // Everything after the last "path/" is passed as the key to the native
                    // wrapper, which returns the audio data as a MemoryStream.
                    var lastIndex = uri.LastIndexOf("path/");
                    var fileName = uri.Substring(lastIndex + 5);
                    MemoryStream resMs = AivsInteractionBusinessCLRWrapper.GetInstance().HandGetTtsDataByUrl(fileName);
                    string contentStr = "Content-Type: video/mpeg";
                    args.Response = core_webview2_?.Environment.CreateWebResourceResponse(resMs, 200, "OK", contentStr);
                    deferral.Complete();
                }
                else if (uri.Contains("http://search"))
                {
                    // No deferral is taken here; the search service builds the response for these
                    // requests itself.
                    searchViewService_?.ProcessWebResourceRequest(sender, args);
                }
                else if (uri.Contains("http://rag"))
                {
                    ragWebViewService_?.ProcessWebResourceRequest(sender, args);
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, MethodBase.GetCurrentMethod()!.Name + ", exeption: " + e.Message);
                // Completes the deferral only if one was taken before the failure; for delegated
                // requests it is still null.
                deferral?.Complete();
            }

        }

        /// <summary>
        /// The base path gets exactly one trailing separator, so C:\Img matches C:\Img\a.png but
        /// not C:\Img2\a.png; the comparison ignores case.
        /// </summary>
        private static bool IsUnderDirectory(string baseDir, string fullPath)
        {
            var baseFull = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(fullPath).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        private void OnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            LogHelper.Debug(LogConsts.AppTag, "OnNavigationStarting");
        }

        private void GetExeIconAndSendResourceResponse(CoreWebView2WebResourceRequestedEventArgs args, string exePath)
        {
        }

        /// <summary>
        /// Runs after every navigation, including Reload and GoHome.
        /// </summary>
        private void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            bool isLegal = Helper.MainHelper.GetInstance().IsLegal;
            // If MainHelper does not report the app as legal, the main window is hidden but the
            // rest of the method still runs.
            if (!isLegal)
            {
                // Hide the window
                App.Current.MainWindow!.Hide();
            }
            LogHelper.Debug(LogConsts.AppTag, "OnNavigationCompleted");
            if (firstRegister_)
            {
                RegisterWindowStateChange();
                firstRegister_ = false;
            }

            //命令行导航
            if (XiaoaiAgent.Helper.MainHelper.GetInstance().Args.NavigatePage != -1)
            {
                RennoRen.LogHelper.Info("[WebViewService]", $"NavigatePage = {XiaoaiAgent.Helper.MainHelper.GetInstance().Args.NavigatePage}");
                XiaoaiAgent.Helper.MainHelper.SendNavigatePageMsg(XiaoaiAgent.Helper.MainHelper.GetInstance().Args.NavigatePage.ToString());
            }
        }
        /// <summary>
        /// The frame name must equal a tag exactly, case included; frames with other names get no
        /// service.
        /// </summary>
        private void OnFrameCreated(object? sender, CoreWebView2FrameCreatedEventArgs args)
        {
            if (String.Compare(args.Frame.Name, SearchFrameTag) == 0)
            {
                // Each sub-service gets both the control and its frame, so a frame created again
                // after a reload gets Init again.
                searchViewService_?.Init(core_webview2_!, args.Frame);
            }
            else if (String.Compare(args.Frame.Name, RagFrameTag) == 0)
            {
                ragWebViewService_?.Init(core_webview2_!, args.Frame);
            }
            else if (String.Compare(args.Frame.Name, NoteFrameTag) == 0)
            {
                noteWebViewService_?.Init(core_webview2_!, args.Frame);
            }


        }
        /// <summary>
        /// Lowers WebView2 memory use while the main window is minimized or hidden and restores it
        /// when the window is shown again.
        /// </summary>
        private void RegisterWindowStateChange()
        {
            App.Current.MainWindow!.StateChanged += (object? o, EventArgs? e) =>
                {
                    // Minimized selects Low; any other window state selects Normal.
                    core_webview2_?.MemoryUsageTargetLevel = (App.Current.MainWindow.WindowState == WindowState.Minimized) ? CoreWebView2MemoryUsageTargetLevel.Low : CoreWebView2MemoryUsageTargetLevel.Normal;
                    LogHelper.Debug(LogConsts.AppTag, $"MainWindow.StateChanged MemoryUsageTargetLevel={core_webview2_?.MemoryUsageTargetLevel}");
                };
            App.Current.MainWindow!.IsVisibleChanged += (object? o, System.Windows.DependencyPropertyChangedEventArgs e) =>
                {
                    // This handler also runs on visibility changes, so whichever of the two events
                    // fires last sets the level.
                    core_webview2_?.MemoryUsageTargetLevel = App.Current.MainWindow.IsVisible ? CoreWebView2MemoryUsageTargetLevel.Normal : CoreWebView2MemoryUsageTargetLevel.Low;
                    LogHelper.Debug(LogConsts.AppTag, $"MainWindow.IsVisibleChanged MemoryUsageTargetLevel={core_webview2_?.MemoryUsageTargetLevel}");
                };
        }
    }
}
