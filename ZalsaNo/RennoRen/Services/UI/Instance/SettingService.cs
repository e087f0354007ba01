/*
 * Hosts a WebView2 settings page and serves local files and media data to it by intercepting its
 * http requests. Init tunes the browser settings, registers a filter and event handlers, then
 * navigates to a local page. OnWebResourceRequested picks a handler by path segment: exe icon,
 * video preview frame, file or media proxy with byte ranges, audio duration as JSON, or thumbnail.
 * Every response is built through core_webview2_, so Init must run first, and Unint detaches what
 * Init attached. PostWebMessageAsJson pushes JSON from any thread onto the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings;
using System.Text.Json;
using System.Text.Unicode;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using AISearchCLR;
using Windows.Storage;
using Microsoft.Web.WebView2.Core;
using ZalsaNo;
using RennoRen.Helper;
using RennoRen.Services.UI.Interface;
using Windows.Storage.FileProperties;

namespace RennoRen.Services.UI.Instance
{
    internal class SettingService : ISettingService
    {
        /// <summary>
        /// Set by Init and read by every response builder through ?., so before Init each response
        /// would be null.
        /// </summary>
        protected CoreWebView2? core_webview2_; 
        protected static string? service_token_ = null;
        protected static string? user_id_ = null;

        /// <summary>
        /// The wildcard matches any URI starting with http, https included, so every page request
        /// reaches OnWebResourceRequested; Unint must remove the same string and context.
        /// </summary>
        protected readonly string filter_url_ = "http*";
        protected readonly string online_service_url_ = "https://support.example/pc-manager-help";
        protected readonly string online_ai_search_help_url_ = "https://support.example/software/ai-search";

        /// <summary>
        /// Route markers tested with Contains in OnWebResourceRequested; the text after the route's
        /// last segment is a URL-encoded local path.
        /// </summary>
        protected readonly string GetExeIcon = "/search/res/icon/";
        protected readonly string GetVideoPreview = "/search/video/preview/";
        protected readonly string GetFileProxy = "/search/res/path/";
        protected readonly string GetAudioDuration = "/search/audio/duration/";
        protected readonly string GetThumbnailProxy = "/search/res/thumbnail/";
        // 存储批量拖放的所有文件
        private readonly List<string> allDroppedFiles_ = new List<string>();
        // 防抖定时器
        private readonly DispatcherTimer batchTimer_ =  new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(300) // 300毫秒内的文件视为同一批次
        };

        /// <summary>
        /// Static, so the flag set through IsDropFile is shared by every instance.
        /// </summary>
        private static bool is_drag_file_ = false;
        
        /// <summary>
        /// Handlers and the filter are attached before Navigate, so requests made by the first page
        /// load are already intercepted.
        /// </summary>
        public virtual void Init(CoreWebView2 coreWebView2)
        {
            LogHelper.Info(LogConsts.AppTag, $"SettingService, Enter Init.");
            core_webview2_ = coreWebView2;
            
            core_webview2_.Settings.AreBrowserAcceleratorKeysEnabled = false;
            core_webview2_.Settings.IsStatusBarEnabled = false;
            core_webview2_.Settings.IsSwipeNavigationEnabled = false;
            core_webview2_.Settings.IsPinchZoomEnabled = false;
            core_webview2_.Settings.IsZoomControlEnabled = false;
            core_webview2_.AddWebResourceRequestedFilter(filter_url_, CoreWebView2WebResourceContext.All);
            core_webview2_.WebResourceRequested += OnWebResourceRequested;
            core_webview2_.NewWindowRequested += OnNewWindowRequested;
            core_webview2_.NavigationStarting += OnNavigationStarting;
            
            // The page is loaded relative to the folder holding the running executable.
            string? curr_path = Process.GetCurrentProcess().MainModule?.FileName;
            curr_path = Directory.GetParent(curr_path).FullName;
            LocalSettingsHelper.WebDebugMark = DebugSwitchState.Off;
            if (LocalSettingsHelper.WebDebugMark == DebugSwitchState.On) {
                curr_path = @"http://localhost:9988";
                LogHelper.Debug(LogConsts.AppTag, $"SettingService, WebDebugMark path {curr_path}");
            }
            else {
                curr_path = string.Format("file:///" + curr_path + "/dist/setting.html");
                LogHelper.Info(LogConsts.AppTag, $"SettingService, dist path {curr_path}");
            }

            core_webview2_.Navigate(curr_path);

            LogHelper.Info(LogConsts.AppTag, $"SettingService, Leave Init.");
        }

        public virtual void IsDropFile(bool bDrag)
        {
            is_drag_file_ = bDrag;
        }

        /// <summary>
        /// Reverses Init's subscriptions and filter; returns early if Init never ran, and leaves
        /// core_webview2_ set.
        /// </summary>
        public virtual void Unint()
        {
            if (null == core_webview2_)
            {
                return;
            }

            core_webview2_.WebResourceRequested -= OnWebResourceRequested;
            core_webview2_.NewWindowRequested -= OnNewWindowRequested;
            core_webview2_.NavigationStarting -= OnNavigationStarting;
            core_webview2_.RemoveWebResourceRequestedFilter(filter_url_, CoreWebView2WebResourceContext.All);
        }

        /// <summary>
        /// BeginInvoke only queues the post on the UI thread, so this returns true before delivery
        /// and whether or not a WebView exists.
        /// </summary>
        public bool PostWebMessageAsJson(string web_message_as_json) {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { core_webview2_?.PostWebMessageAsJson(web_message_as_json); }));
            return true;
        }
        
        public void Reload() {
            LogHelper.Info(LogConsts.AppTag, $"SettingService Reload.");
            core_webview2_?.Reload();
        }
        /// <summary>
        /// Returns the root's "data" property; Clone is needed because the document is disposed
        /// when the method ends. A missing "data" key makes GetProperty throw KeyNotFoundException.
        /// </summary>
        public static JsonElement GetDataFromResponse(string response)
        {
            JsonDocumentOptions op = new();

            using JsonDocument document = JsonDocument.Parse(response, op);

            return document.RootElement.GetProperty("data").Clone();
        }

        protected void OnRasterizationScaleChanged(CoreWebView2Controller sender, object args)
        {
        }

        protected void OnNewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs args)
        {
            // Only the two help addresses open, in the default browser via shell execute; every
            // other new-window request is also marked handled, so the page never gets a popup
            // window.
            if (args.Uri == online_service_url_ || args.Uri == online_ai_search_help_url_)
            {
                args.Handled = true;
                ProcessStartInfo psInfo = new ProcessStartInfo()
                {
                    FileName = args.Uri,
                    UseShellExecute = true
                };
                Process.Start(psInfo);
            }
            else
            {
                args.Handled = true;
            }
        }

        /// <summary>
        /// async void handler: a deferral keeps the request open across awaits. Each branch nulls
        /// its deferral after completing it so the outer catch does not complete it a second time.
        /// </summary>
        protected async void OnWebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            CoreWebView2Deferral? deferral = null;
            try
            {
                string uri = args.Request.Uri; 
                LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()!.Name}," +
                    $" OnWebResourceRequested() uri: {uri}");
                if (uri.Contains(GetExeIcon))
                {
                    // The +5 skips "icon/"; for .../search/res/icon/C%3A%5Capp.exe the decoded
                    // path is C:\app.exe.
                    string exePath = HttpUtility.UrlDecode(uri.Substring(uri.LastIndexOf("icon/")+5));
                    GetExeIconAndSendResourceResponse(args, exePath);
                }
                else if (uri.Contains(GetVideoPreview)) {
                    deferral = args.GetDeferral();
                    // For .../search/video/preview/C%3A%5Cv.mp4?time=1500 the timestamp is 1500
                    // and the path is the text between "preview/" and "?time=", decoded to
                    // C:\v.mp4. A non-numeric time makes ToUInt64 throw into the outer catch.
                    int timeIndex = uri.LastIndexOf("?time=");
                    int startIndex = uri.LastIndexOf("preview/");
                    ulong timestamp = Convert.ToUInt64(uri.Substring(timeIndex + 6));
                    string video_path = HttpUtility.UrlDecode(uri.Substring(startIndex + 8, timeIndex - startIndex - 8));
                    MemoryStream? memoryStream = await GetVideoPreviewAndSendResourceResponse(args, video_path, timestamp);
                    string headertest = @"Content-Type: image/bmp";
                    // memoryStream is null when the native fetch returned no frame, giving a 200
                    // with no body.
                    args.Response = core_webview2_?.Environment.CreateWebResourceResponse(memoryStream, 200, "OK", headertest);
                    deferral.Complete();
                    deferral = null;
                } else if (uri.Contains(GetFileProxy))
                {
                    deferral = args.GetDeferral();
                    string path = HttpUtility.UrlDecode(uri.Substring(uri.LastIndexOf("path/") + 5));
                    // Suffix is the text after the last dot; a path with no dot gives LastIndexOf
                    // -1, so the whole path becomes the suffix and matches neither list.
                    string suffix = path.Substring(path.LastIndexOf('.') + 1);
                    bool is_video = AudioVideoSuffix.videoSuffix.Contains(suffix);
                    bool is_audio = AudioVideoSuffix.audioSuffix.Contains(suffix);
                    if (is_video || is_audio) {
                        if (!args.Request.Uri.StartsWith("data")) {
                            // 兼容一下谷歌浏览器的mp3视频错误播放风险
                            long fileSize = 0, contentLength = 0, startRange = 0;
                            string fileName = "";
                            // 10 << 20 is 10,485,760 bytes, the most one range response returns.
                            int limitSize = 10 << 20;
                            fileName = System.IO.Path.GetFileName(args.Request.Uri);
                            string filePath = path;// 当前播放文件
                            // A missing file is only logged; args.Response is left unset.
                            if (!File.Exists(filePath)) {
                                LogHelper.Error(LogConsts.AppTag, $"{MethodBase.GetCurrentMethod()!.Name}, remote MEDIA " + args.Request.Uri + " loading");
                            } else {
                                string value = args.Request.Headers.GetHeader("Range");
                                // Media requests without a Range header also leave args.Response
                                // unset.
                                if (!String.IsNullOrEmpty(value)) {
                                    FileInfo fileInfo = new(filePath);
                                    fileSize = fileInfo.Length;
                                    contentLength = fileInfo.Length;
                                    // Reads only the start of a "bytes=START-END" header. For
                                    // "bytes=1048576-", '=' is at 5 and '-' at 13, so Substring(6,
                                    // 7) gives 1048576.
                                    startRange = Convert.ToInt64(value.Substring(value.IndexOf('=') + 1, value.IndexOf("-") - value.IndexOf('=') - 1));
                                    // The buffer holds min(10 MiB, bytes left): a 25 MiB file read
                                    // from 20 MiB gets a 5 MiB buffer. A start past the end gives
                                    // a negative size, which throws into the outer catch.
                                    byte[] byteArray = new byte[Math.Min(limitSize, fileInfo.Length - startRange)];
                                    var memoryStream = new MemoryStream(byteArray);
                                    // The branches differ only in the Seek; a start of 0 needs
                                    // none.
                                    if (startRange == 0) {
                                        using FileStream iStream = File.OpenRead(fileInfo.FullName);
                                        contentLength = iStream.Read(byteArray, 0, byteArray.Length);
                                    } else {
                                        using FileStream iStream = File.OpenRead(fileInfo.FullName);
                                        iStream.Seek(startRange, SeekOrigin.Begin);
                                        contentLength = iStream.Read(byteArray, 0, byteArray.Length);
                                    }
                                    // Read can return fewer bytes than the buffer, so the stream
                                    // is trimmed to what was read and rewound before WebView2
                                    // reads it.
                                    memoryStream.SetLength(contentLength);
                                    memoryStream.Position = 0;
                                    var webResourceResponse = core_webview2_?.Environment.CreateWebResourceResponse(memoryStream, 206, "Partial Content", null);
                                    webResourceResponse?.Headers.AppendHeader("accept-ranges", "bytes");
                                    webResourceResponse?.Headers.AppendHeader("access-control-allow-origin", "*");
                                    webResourceResponse?.Headers.AppendHeader("content-disposition", "attachment; filename=\"" + fileName + "\"");
                                    webResourceResponse?.Headers.AppendHeader("content-length", contentLength.ToString());
                                    // Reading 10,485,760 bytes from 0 of a 25,000,000-byte file
                                    // gives "bytes 0-10485759/25000000".
                                    webResourceResponse?.Headers.AppendHeader("content-range", $"bytes {startRange}-{startRange + contentLength - 1}/{fileSize}");
                                    if (is_video) {
                                        // The type is fixed per kind, video/mp4 or audio/mp3,
                                        // whatever the actual extension.
                                        webResourceResponse?.Headers.AppendHeader("content-type", "video/mp4");
                                    } else if (is_audio) {
                                        webResourceResponse?.Headers.AppendHeader("content-type", "audio/mp3");
                                    }
                                    args.Response = webResourceResponse;
                                }
                            }
                        }
                    } else
                    {
                        // Other files are opened as StorageFile, and the content type the system
                        // reports for the file is used as the header.
                        StorageFile file = await StorageFile.GetFileFromPathAsync(path);
                        string headertest = "Content-Type: " + file.ContentType;
                        var filestream = await file.OpenStreamForReadAsync();
                        args.Response = core_webview2_?.Environment.CreateWebResourceResponse(filestream, 200, "OK", headertest);
                    }
                    deferral.Complete();
                    deferral = null;
                } else if (uri.Contains(GetAudioDuration)) {
                    // The +9 skips "duration/"; no deferral is taken here because the helper
                    // completes its own.
                    string audio = HttpUtility.UrlDecode(uri.Substring(uri.LastIndexOf("duration/") + 9));
                    GetAudioDurationAndSendResourceResponse(args, audio);
                } else if (uri.Contains(GetThumbnailProxy)) {
                    // The inner try/finally completes the deferral on every path, so a failure
                    // here still answers with an empty image/jpeg 200.
                    deferral = args.GetDeferral();
                    try {
                        string path = HttpUtility.UrlDecode(uri.Substring(uri.LastIndexOf("thumbnail/") + 10));
                        string suffix = path.Substring(path.LastIndexOf('.') + 1);
                        bool is_video = AudioVideoSuffix.videoSuffix.Contains(suffix);
                        StorageFile file = await StorageFile.GetFileFromPathAsync(path);
                        // Video files use the videos-view thumbnail; every other suffix uses the
                        // pictures view.
                        ThumbnailMode thumbnailMode = is_video ? ThumbnailMode.VideosView : ThumbnailMode.PicturesView;
                        StorageItemThumbnail thumb = await file.GetThumbnailAsync(thumbnailMode);
                        if (thumb != null) {
                            string contentType = "Content-Type: " + thumb.ContentType;
                            var stream = thumb.AsStreamForRead();
                            args.Response = core_webview2_?.Environment.CreateWebResourceResponse(stream, 200, "OK", contentType);
                        } else {
                            string headertest = @"Content-Type: image/jpeg";
                            // A null stream yields a 200 with an empty body.
                            MemoryStream memoryStream = null; 
                            args.Response = core_webview2_?.Environment.CreateWebResourceResponse(memoryStream, 200, "OK", headertest);
                            LogHelper.Error(LogConsts.AppTag, $"{MethodBase.GetCurrentMethod()!.Name}, thumbnail is null");
                        }
                    } catch (Exception ex) {
                        string headertest = @"Content-Type: image/jpeg";
                        MemoryStream memoryStream = null; 
                        args.Response = core_webview2_?.Environment.CreateWebResourceResponse(memoryStream, 200, "OK", headertest);
                        LogHelper.Error(LogConsts.AppTag, $"{MethodBase.GetCurrentMethod()!.Name}, exeption: {ex.Message}");
                    } finally {
                        deferral.Complete();
                    }
                    deferral = null;
                }
            }
            catch (Exception e)
            {
                // Logs and completes any deferral still open; args.Response keeps whatever value
                // it had when the exception was thrown.
                LogHelper.Error(LogConsts.AppTag, $"{MethodBase.GetCurrentMethod()!.Name}, exeption: {e.Message}");
                deferral?.Complete();
            }
        }

        protected void OnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            LogHelper.Debug(LogConsts.AppTag, $"OnNavigationStarting");
        }

        /// <summary>
        /// ExtractAssociatedIcon returns the icon the shell associates with the file; it is
        /// re-encoded as PNG. When it returns null the stream stays empty and the page still gets a
        /// 200 image/png.
        /// </summary>
        protected void GetExeIconAndSendResourceResponse(CoreWebView2WebResourceRequestedEventArgs args, string exePath)
        {
            using var icon = System.Drawing.Icon.ExtractAssociatedIcon(exePath);
            var stream = new MemoryStream();
            if (icon != null)
            {
                using var iconBitmap = icon.ToBitmap();
                iconBitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
            }
            string headertest = @"Content-Type: image/png";
            args.Response = core_webview2_?.Environment.CreateWebResourceResponse(stream, 200, "OK", headertest);
            args.GetDeferral().Complete();
        }

        /// <summary>
        /// Runs the native fetch on the thread pool so the UI thread is not blocked; returns null
        /// when the native call yields IntPtr.Zero.
        /// </summary>
        protected async Task<MemoryStream?> GetVideoPreviewAndSendResourceResponse(CoreWebView2WebResourceRequestedEventArgs args, string video, UInt64 timestamp) { 
            MemoryStream? memoryStream = null;
            await Task.Run(() => { 
                int length = 0, width = 0, height = 0, stride = 0;
                IntPtr nativeBuffer = SearchBusinessCLRWrapper.GetInstance().FetchVideoPreview(video, timestamp, ref length, ref width, ref height, ref stride);
                if (nativeBuffer != IntPtr.Zero) {
                    try {
                        // The Bitmap wraps the native 24bpp buffer at the given stride, so it must
                        // be saved to BMP before the finally frees that buffer; the buffer is
                        // freed even if Save throws.
                        memoryStream = new MemoryStream();
                        using System.Drawing.Bitmap preview = new System.Drawing.Bitmap(width, height, stride, System.Drawing.Imaging.PixelFormat.Format24bppRgb, nativeBuffer);
                        preview.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                        memoryStream.Position = 0;
                    } finally {
                        SearchBusinessCLRWrapper.GetInstance().FreeFetchVideoPreview(nativeBuffer, length);
                    }
                }
            });
            return memoryStream;
        }

        /// <summary>
        /// Answers synchronously with a JSON body holding the native duration as a string.
        /// </summary>
        protected void GetAudioDurationAndSendResourceResponse(CoreWebView2WebResourceRequestedEventArgs args, string audio) { 
            UInt64 duration = SearchBusinessCLRWrapper.GetInstance().FetchAudioDuration(audio);
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()!.Name}," +
                $" GetAudioDurationAndSendResourceResponse() duration: {duration}");
            // Doubled braces are literal braces in the interpolated string; a duration of 215
            // yields {"duration": "215"}.
            var durationJson = $"{{\"duration\": \"{duration}\"}}";
            var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(durationJson));
            args.Response = core_webview2_?.Environment.CreateWebResourceResponse(memoryStream, 200, "OK", "Content-Type: application/json"); 
            args.GetDeferral().Complete();
        }

    }
}
