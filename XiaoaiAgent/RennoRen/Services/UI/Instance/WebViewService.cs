/*
 * Hosts a WebView2 page and serves its native resources. Init applies browser settings, intercepts
 * every http and https request, and navigates to the bundled page or a debug server. Intercepted
 * URIs are sorted by path marker into five routes: executable icons, video preview frames, a file
 * proxy with byte-range support for audio and video, audio durations as JSON, and shell
 * thumbnails. Messages to the page are posted on the WPF dispatcher thread. Unint detaches what
 * Init attached, using the same filter string.
 */
using Microsoft.Web.WebView2.Core;
using System.Text.Json;
using RennoRen.Services.UI.Interface;
using Windows.Storage;
using System.Drawing;
using System.Web;
using Windows.Storage.FileProperties;
using System.Windows;
using Windows.Storage.Streams;
using Newtonsoft.Json.Linq;
using AISearchCLR;
using System.Reflection;
using System.Diagnostics;
using RennoRen.Helper;
using System.Windows.Interop;
using System.Windows.Media;
using System.IO;

namespace RennoRen.Services.UI.Instance
{
    /// <summary>
    /// Base class for all web view based services.
    /// </summary>
    internal class WebViewService : IWebViewService
    {
        #region 类内属性
        /// <summary>
        /// Set by Init and otherwise null. Members that use it null-check it, so calls made before
        /// Init do nothing.
        /// </summary>
        protected CoreWebView2 core_webview2_ = null;
        /// <summary>
        /// The wildcard matches every http and https URI. Unint must pass the same string and
        /// context to remove the filter.
        /// </summary>
        protected readonly string filter_url_ = "http*";
        protected readonly string online_service_url_ = "https://support.example/pc-manager-help";
        protected readonly string online_ai_search_help_url_ = "https://support.example/software/ai-search";
        /// <summary>
        /// The request handler tests these path markers in order with Contains, so a URI holding
        /// more than one marker goes to the earliest branch. The text after the marker's last word
        /// (icon/, preview/, path/, duration/, thumbnail/) is the URL-encoded argument.
        /// </summary>
        protected readonly string GetExeIcon = "/search/res/icon/";
        protected readonly string GetVideoPreview = "/search/video/preview/";
        protected readonly string GetFileProxy = "/search/res/path/";
        protected readonly string GetAudioDuration = "/search/audio/duration/";
        protected readonly string GetThumbnailProxy = "/search/res/thumbnail/";
        protected static string service_token_;
        protected static string user_id_;

        #endregion

        #region 类方法

        /// <summary>
        /// Initialize the web view by enabling/disabling features.
        /// </summary>
        /// <param name="coreWebView2"></param>
        public virtual void Init(CoreWebView2 coreWebView2, CoreWebView2Frame frame)
        {
            // Expects a non-null coreWebView2. The event handlers and the request filter are
            // attached before Navigate, so the first page load is already intercepted.
            LogHelper.Info(LogConsts.AppTag, $"WebViewService, Enter Init.");

            core_webview2_ = coreWebView2;
            // These switches turn off browser shortcuts, the status bar, swipe navigation and
            // zoom, so the page behaves like a fixed application surface.
            core_webview2_.Settings.AreBrowserAcceleratorKeysEnabled = false;
            core_webview2_.Settings.IsStatusBarEnabled = false;
            core_webview2_.Settings.IsSwipeNavigationEnabled = false;
            core_webview2_.Settings.IsPinchZoomEnabled = false;
            core_webview2_.Settings.IsZoomControlEnabled = false;

            core_webview2_.AddWebResourceRequestedFilter(filter_url_, CoreWebView2WebResourceContext.All);

            core_webview2_.WebResourceRequested += OnWebResourceRequested;
            core_webview2_.NewWindowRequested += OnNewWindowRequested;
            core_webview2_.NavigationStarting += OnNavigationStarting;

            // Starts from the folder holding the running executable; the bundled page is found
            // relative to it.
            string path = Process.GetCurrentProcess().MainModule?.FileName!;
            path = Directory.GetParent(path).FullName;
            // In this debug state the page is loaded from a development server instead of the
            // local bundle.
            if (LocalSettingsHelper.WebDebugMark == DebugSwitchState.On)
            {
                path = "http://devserver.example:9988";
                LogHelper.Debug(LogConsts.AppTag, $"WebViewService, WebDebugMark path {path}");
            }
            else
            {
                // This state still loads the local bundle but adds dev tools, context menus and an
                // open dev tools window.
                if (LocalSettingsHelper.WebDebugMark == DebugSwitchState.DevOn)
                {
                    core_webview2_.Settings.AreDevToolsEnabled = true;
                    core_webview2_.Settings.AreDefaultContextMenusEnabled = true;
                    core_webview2_.OpenDevToolsWindow();
                }
                path = string.Format("file:///{0}/{1}", path, "dist-search/index.html");
                LogHelper.Info(LogConsts.AppTag, $"WebViewService, dist path {path}");
            }
            core_webview2_.Navigate(path);

            LogHelper.Info(LogConsts.AppTag, $"WebViewService, Leave Init.");
            LogHelper.Debug(LogConsts.AppTag, $"OTA CheckUpdate _isStartCheckUpdate");
        }

        /// <summary>
        /// Does nothing if Init never ran. It leaves core_webview2_ set, so posting and Reload
        /// still reach the same control afterwards.
        /// </summary>
        public virtual void Unint()
        {
            if (core_webview2_ == null)
            {
                return;
            }

            core_webview2_.WebResourceRequested -= OnWebResourceRequested;
            core_webview2_.NewWindowRequested -= OnNewWindowRequested;
            core_webview2_.NavigationStarting -= OnNavigationStarting;
            core_webview2_.RemoveWebResourceRequestedFilter(filter_url_, CoreWebView2WebResourceContext.All);
        }

        /// <summary>
        /// Post a JSON string message to the communication channel between the native world and the web world.
        /// </summary>
        /// <param name="web_message_as_json"></param>
        /// <returns></returns>
        private bool PostWebMessage(string web_message_as_json)
        {
            // The post is queued on the WPF UI thread with BeginInvoke, which lets callers on any
            // thread use it without waiting.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                core_webview2_?.PostWebMessageAsJson(web_message_as_json);
            }));

            // The method returns true as soon as the post is queued, even if the view is missing
            // and nothing gets posted.
            return true;
        }

        /// <summary>
        /// This is the overridable entry point. PostWebMessageAsJsonToCoreWebView always goes
        /// straight to the shared private poster.
        /// </summary>
        public virtual bool PostWebMessageAsJson(string web_message_as_json)
        {
            return PostWebMessage(web_message_as_json);
        }

        public bool PostWebMessageAsJsonToCoreWebView(string web_message_as_json)
        {
            return PostWebMessage(web_message_as_json);
        }

        public void Reload()
        {
            LogHelper.Info(LogConsts.AppTag, $"WebViewService Reload.");
            core_webview2_?.Reload();
        }

        public virtual void Init()
        {
        }

        /// <summary>
        /// Throws on invalid JSON, on a root that is not an object, or on a missing "data"
        /// property.
        /// </summary>
        public static JsonElement GetDataFromResponse(string response)
        {
            using JsonDocument document = JsonDocument.Parse(response);
            // Clone is needed because the using disposes the document when the method returns; an
            // uncloned element would point into disposed memory.
            return document.RootElement.GetProperty("data").Clone();
        }

        protected void OnRasterizationScaleChanged(CoreWebView2Controller sender, object args)
        {
        }

        protected void OnNewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs args)
        {
            // Only the two help pages open, in the default browser through the shell. Handled is
            // set on both paths, so the web view never opens a window of its own.
            if (args.Uri == online_service_url_ || args.Uri == online_ai_search_help_url_)
            {
                args.Handled = true;

                Process.Start(new ProcessStartInfo
                {
                    FileName = args.Uri,
                    UseShellExecute = true
                });
            }
            else
            {
                args.Handled = true;
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. Any route that awaits takes a
        /// deferral so WebView2 waits for args.Response. Each such route sets deferral to null
        /// after completing it, so the outer catch completes only a deferral that is still held.
        /// </summary>
        protected async void OnWebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            CoreWebView2Deferral? deferral = null;
            try
            {
                string uri = args.Request.Uri;
                LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name}," +
                    $" OnWebResourceRequested() uri: {uri}");

                if (uri.Contains(GetExeIcon))
                {
                    // The +5 skips "icon/". A URI ending in icon/C%3A%5Ca.exe yields C:\a.exe.
                    string exe = HttpUtility.UrlDecode(uri.Substring(uri.LastIndexOf("icon/") + 5));
                    GetExeIconAndSendResourceResponse(args, exe);
                }
                else if (uri.Contains(GetVideoPreview))
                {
                    deferral = args.GetDeferral();

                    // The expected form is …preview/<encoded path>?time=<number>. The offsets 6
                    // and 8 are the lengths of "?time=" and "preview/". For
                    // …preview/a.mp4?time=1500 the path is a.mp4 and the timestamp is 1500.
                    int timeIndex = uri.LastIndexOf("?time=");
                    int pathIndex = uri.LastIndexOf("preview/");
                    // A non-numeric time throws here; the outer catch logs it and completes the
                    // deferral.
                    ulong timestamp = Convert.ToUInt64(uri.Substring(timeIndex + 6));
                    string video_path = HttpUtility.UrlDecode(uri.Substring(pathIndex + 8, timeIndex - pathIndex - 8));
                    MemoryStream memoryStream = await GetVideoPreviewAndSendResourceResponse(args, video_path, timestamp);
                    string headers = $"Content-Type: image/bmp";
                    // The frame from the helper is served as a BMP image with status 200.
                    args.Response = core_webview2_?.Environment.CreateWebResourceResponse(memoryStream, 200, "OK", headers);
                    deferral.Complete();
                    deferral = null;
                }
                else if (uri.Contains(GetFileProxy))
                {
                    deferral = args.GetDeferral();

                    // The +5 skips "path/". The extension is the text after the last dot, so
                    // D:\m\clip.mp4 gives "mp4". A path with no dot is treated as its own
                    // extension.
                    string file_path = HttpUtility.UrlDecode(uri.Substring(uri.LastIndexOf("path/") + 5));
                    string file_ext = file_path.Substring(file_path.LastIndexOf('.') + 1);
                    bool isVideo = AudioVideoSuffix.videoSuffix.Contains(file_ext);
                    bool isAudio = AudioVideoSuffix.audioSuffix.Contains(file_ext);
                    if (isVideo || isAudio)
                    {
                        // For data URIs, missing files and requests without a Range header, the
                        // deferral completes and args.Response stays unset.
                        if (args.Request.Uri.StartsWith("data"))
                        {
                            deferral.Complete();
                            return;
                        }
                        string fileName = System.IO.Path.GetFileName(args.Request.Uri);
                        string filePath = file_path;

                        if (!System.IO.File.Exists(filePath))
                        {
                            LogHelper.Error(LogConsts.AppTag, $"{MethodBase.GetCurrentMethod().Name}, remote MEDIA " + args.Request.Uri + " loading");
                            deferral.Complete();
                            return;
                        }
                        // Only ranged requests get a body here. The media element asks for ranges,
                        // and each reply carries at most one chunk.
                        string rangeInHeader = args.Request.Headers.GetHeader("Range");
                        if (string.IsNullOrEmpty(rangeInHeader))
                        {
                            deferral.Complete();
                            return;
                        }
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(filePath);
                        long allowedFileSize = fileInfo.Length;
                        long fileSize = fileInfo.Length;
                        // Takes the text between '=' and the first '-' as the start offset, so
                        // bytes=1048576- gives 1048576. Any end offset in the header is not used.
                        long rangeStart = Convert.ToInt64(rangeInHeader.Substring(rangeInHeader.IndexOf('=') + 1,
                            rangeInHeader.IndexOf("-") - rangeInHeader.IndexOf('=') - 1));
                        // Caps each reply at 10 MiB (10485760 bytes). The buffer holds whichever
                        // is smaller, that cap or the bytes left after rangeStart.
                        var maxAllowedContentSize = 10 * 1024 * 1024;
                        var bytes = new byte[Math.Min(maxAllowedContentSize, fileInfo.Length - rangeStart)];
                        var memoryStream = new MemoryStream(bytes);
                        // Both branches read once into the buffer. The seek only matters for a
                        // nonzero start.
                        if (rangeStart == 0)
                        {
                            using var _fileStream = System.IO.File.OpenRead(fileInfo.FullName);
                            allowedFileSize = _fileStream.Read(bytes, 0, bytes.Length);
                        }
                        else
                        {
                            using var _fileStream = System.IO.File.OpenRead(fileInfo.FullName);
                            _fileStream.Seek(rangeStart, SeekOrigin.Begin);
                            allowedFileSize = _fileStream.Read(bytes, 0, bytes.Length);
                        }
                        // Read can return fewer bytes than the buffer holds, so the stream is
                        // trimmed to the count actually read and rewound before it is served.
                        memoryStream.SetLength(allowedFileSize);
                        memoryStream.Position = 0;
                        var response = core_webview2_?.Environment.CreateWebResourceResponse(memoryStream, 206, "Partial Content", null);
                        response?.Headers.AppendHeader("accept-ranges", $"bytes");
                        response?.Headers.AppendHeader("access-control-allow-origin", "*");
                        response?.Headers.AppendHeader("content-disposition", $"attachment; filename=\"{fileName}\"");
                        response?.Headers.AppendHeader("content-length", $"{allowedFileSize}");
                        // For a 25 MiB file and start 0, this gives bytes 0-10485759/26214400 and
                        // content-length 10485760.
                        response?.Headers.AppendHeader("content-range", $"bytes {rangeStart}-{rangeStart + allowedFileSize - 1}/{fileSize}");
                        // The content type is fixed per category, video/mp4 or audio/mp3, whatever
                        // the real extension is.
                        if (isVideo)
                        {
                            response?.Headers.AppendHeader("content-type", $"video/mp4");
                        }
                        else if (isAudio)
                        {
                            response?.Headers.AppendHeader("content-type", $"audio/mp3");
                        }
                        args.Response = response;
                    }
                    else
                    {
                        // Other files are streamed whole with the content type that Windows
                        // reports for the file.
                        StorageFile file = await StorageFile.GetFileFromPathAsync(file_path);
                        string headers = $"Content-Type: {file.ContentType}";
                        System.IO.Stream resource_stream = await file.OpenStreamForReadAsync();
                        args.Response = core_webview2_?.Environment.CreateWebResourceResponse(resource_stream, 200, "OK", headers);
                    }
                    deferral.Complete();
                    deferral = null;
                }
                else if (uri.Contains(GetAudioDuration))
                {
                    // The +9 skips "duration/". This route runs without awaiting, so it takes no
                    // deferral here.
                    string audio = HttpUtility.UrlDecode(uri.Substring(uri.LastIndexOf("duration/") + 9));
                    GetAudioDurationAndSendResourceResponse(args, audio);
                }
                else if (uri.Contains(GetThumbnailProxy))
                {
                    deferral = args.GetDeferral();
                    // The inner try makes any failure still produce a 200 image/jpeg response with
                    // no content stream. The finally completes the deferral on every path.
                    try
                    {
                        string file_path = HttpUtility.UrlDecode(uri.Substring(uri.LastIndexOf("thumbnail/") + 10));
                        string file_ext = file_path.Substring(file_path.LastIndexOf('.') + 1);
                        bool isVideo = AudioVideoSuffix.videoSuffix.Contains(file_ext);
                        StorageFile file = await StorageFile.GetFileFromPathAsync(file_path);
                        // Video extensions ask for a video-style thumbnail and every other file a
                        // picture-style one.
                        var thumbnail = await file.GetThumbnailAsync(
                            isVideo ? ThumbnailMode.VideosView : ThumbnailMode.PicturesView);
                        if (thumbnail != null)
                        {
                            string contentType = $"Content-Type: {thumbnail.ContentType}";
                            Stream resource_stream = thumbnail.AsStreamForRead();
                            args.Response = core_webview2_?.Environment.CreateWebResourceResponse(resource_stream, 200, "OK", contentType);
                        }
                        else
                        {
                            string contentType = $"Content-Type: image/jpeg";
                            MemoryStream memoryStream = null;
                            args.Response = core_webview2_?.Environment.CreateWebResourceResponse(memoryStream, 200, "OK", contentType);
                            LogHelper.Error(LogConsts.AppTag, $"{MethodBase.GetCurrentMethod().Name}, thumbnail is null");
                        }
                    }
                    catch (Exception ex)
                    {
                        string contentType = $"Content-Type: image/jpeg";
                        MemoryStream memoryStream = null;
                        args.Response = core_webview2_?.Environment.CreateWebResourceResponse(memoryStream, 200, "OK", contentType);
                        LogHelper.Error(LogConsts.AppTag, $"{MethodBase.GetCurrentMethod().Name}, exeption: {ex.Message}");
                    }
                    finally
                    {
                        deferral.Complete();
                    }
                    // It is nulled only after the finally, so the outer catch cannot complete this
                    // deferral a second time.
                    deferral = null;
                }
            }
            catch (Exception ex)
            {
                // Catches failures in any route, such as a bad offset, a missing file or a failed
                // storage call. It completes the deferral only if one is still held.
                LogHelper.Error(LogConsts.AppTag, $"{MethodBase.GetCurrentMethod().Name}, exeption: {ex.Message}");
                deferral?.Complete();
            }
        }

        protected void OnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            LogHelper.Debug(LogConsts.AppTag, $"OnNavigationStarting");
        }

        /// <summary>
        /// The handler runs until its first await and then returns. True comes back before any
        /// async route has set the response.
        /// </summary>
        public bool ProcessWebResourceRequest(object? sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            OnWebResourceRequested(sender, args);
            return true;
        }

        /// <summary>
        /// Does nothing before Init.
        /// </summary>
        public void SetCoreViewMemoryUsage(CoreWebView2MemoryUsageTargetLevel level)
        {
            if (core_webview2_ != null)
            {
                core_webview2_.MemoryUsageTargetLevel = level;
            }
        }

        protected void GetExeIconAndSendResourceResponse(CoreWebView2WebResourceRequestedEventArgs args, string exePath)
        {
            // Icon 定义在System.Drawing.Common.dll
            using var exeIcon = Icon.ExtractAssociatedIcon(exePath);
            // If no icon is found, this empty stream is still sent as a PNG with status 200.
            MemoryStream memoryStream = new();

            if (exeIcon == null)
            {
            }
            else
            {
                using var iconBitmap = exeIcon.ToBitmap();
                iconBitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                // Rewinding matters because saving leaves the position at the end, and the
                // response would read no bytes.
                memoryStream.Position = 0;
            }

            string headers = $"Content-Type: image/png";
            args.Response = core_webview2_?.Environment.CreateWebResourceResponse(memoryStream, 200, "OK", headers);
            args.GetDeferral().Complete();
        }

        protected async Task<MemoryStream> GetVideoPreviewAndSendResourceResponse(CoreWebView2WebResourceRequestedEventArgs args, string video, ulong timestamp)
        {
            MemoryStream memoryStream = null;

            // The native fetch runs on the thread pool so the calling thread is not blocked while
            // a frame is decoded.
            await Task.Run(() =>
            {
                int type = 0;
                int width = 0;
                int height = 0;
                int rowPitch = 0;
                // The native call returns a pixel buffer and fills in its type, size and row pitch
                // (stride). A zero pointer means no frame, and the method then returns null.
                nint ptr_preview_data = SearchBusinessCLRWrapper.GetInstance().FetchVideoPreview(video, timestamp,
                    ref type, ref width, ref height, ref rowPitch);
                if (ptr_preview_data != IntPtr.Zero)
                {
                    try
                    {
                        memoryStream = new MemoryStream();
                        // The bitmap wraps the native buffer instead of copying it, so the BMP
                        // must be saved before the finally block frees that buffer.
                        using var bitmap = new System.Drawing.Bitmap(width, height, rowPitch,
                            System.Drawing.Imaging.PixelFormat.Format24bppRgb, ptr_preview_data);
                        bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                        memoryStream.Position = 0;
                    }
                    finally
                    {
                        // The type value from the fetch is passed back so the native side can free
                        // the buffer correctly.
                        SearchBusinessCLRWrapper.GetInstance().FreeFetchVideoPreview(ptr_preview_data, type);
                    }
                }
            });

            return memoryStream;
        }

        protected void GetAudioDurationAndSendResourceResponse(CoreWebView2WebResourceRequestedEventArgs args, string audio)
        {
            ulong duration = SearchBusinessCLRWrapper.GetInstance().FetchAudioDuration(audio);
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name}," +
                $" GetAudioDurationAndSendResourceResponse() duration: {duration}");
            // The duration is written as a JSON string, for example {"duration": "12345"}, and
            // sent with status 200.
            string json = "{\"duration\": \"" + duration.ToString() + "\"}";
            MemoryStream memoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json));
            args.Response = core_webview2_?.Environment.CreateWebResourceResponse(
                memoryStream, 200, "OK", "Content-Type: application/json");
            args.GetDeferral().Complete();
        }
        #endregion
    }
}
