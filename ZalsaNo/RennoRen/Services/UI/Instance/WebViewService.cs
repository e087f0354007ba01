/*
 * Hosts the WebView2 page and answers certain of its web requests from local data. Init sets the
 * browser options, registers a request filter and three event handlers, and then navigates either
 * to a bundled index.html next to the executable or to a debug server; Unint removes those
 * registrations. OnWebResourceRequested matches each intercepted URI against five path markers and
 * builds the response locally: a program icon as PNG, a video frame as BMP, a local file (served
 * in byte ranges for audio and video), an audio duration as JSON, or a shell thumbnail. Messages
 * to the page are queued on the UI dispatcher.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;
using RennoRen.Helper;
using RennoRen.Services.Business.Instance;
using RennoRen.Services.UI.Interface;

namespace RennoRen.Services.UI.Instance
{
    internal class WebViewService : IWebViewService
    {
        /// <summary>
        /// Set by Init; the other members use a null check or ?. so they do nothing before Init.
        /// </summary>
        protected CoreWebView2 core_webview2_;

        protected static string service_token_;
        protected static string user_id_; 

        /// <summary>
        /// Wildcard matching any URI that starts with "http", so both http and https requests from
        /// every resource context reach OnWebResourceRequested.
        /// </summary>
        protected readonly string filter_url_ = "http*";
        /// <summary>
        /// Only this URL and the next one may leave the app; OnNewWindowRequested opens them in the
        /// default browser.
        /// </summary>
        protected readonly string online_service_url_ = @"https://pc.vendor.example/pc-manager-help";
        protected readonly string online_ai_search_help_url_ = @"https://pc.vendor.example/software/ai-search";

        /// <summary>
        /// Markers found anywhere in a request URI by substring search; the URL-encoded text after
        /// the marker's last segment is the payload, usually a local file path.
        /// </summary>
        protected readonly string GetExeIcon = @"/search/res/icon/";
        protected readonly string GetVideoPreview = @"/search/video/preview/";
        protected readonly string GetFileProxy = @"/search/res/path/";
        protected readonly string GetAudioDuration = @"/search/audio/duration/";
        protected readonly string GetThumbnailProxy = @"/search/res/thumbnail/";

        public virtual void Init(CoreWebView2 coreWebView2, CoreWebView2Frame frame)
        {
            LogHelper.Info(LogConsts.AppTag, "WebViewService, Enter Init.");
            core_webview2_ = coreWebView2;  
            // Turns off browser shortcut keys, the status bar, swipe navigation and zooming so the
            // page acts as part of the application UI.
            core_webview2_.Settings.AreBrowserAcceleratorKeysEnabled = false;
            core_webview2_.Settings.IsStatusBarEnabled = false;
            core_webview2_.Settings.IsSwipeNavigationEnabled = false;
            core_webview2_.Settings.IsPinchZoomEnabled = false;
            core_webview2_.Settings.IsZoomControlEnabled = false;
            // The filter decides which requests raise WebResourceRequested; without it the handler
            // below would never be called.
            core_webview2_.AddWebResourceRequestedFilter(filter_url_, CoreWebView2WebResourceContext.All);
            core_webview2_.WebResourceRequested += OnWebResourceRequested;
            core_webview2_.NewWindowRequested += OnNewWindowRequested;
            core_webview2_.NavigationStarting += OnNavigationStarting;
            // Full path of the running executable; its parent directory is the application folder
            // that holds dist-search.
            string program_directory = Process.GetCurrentProcess().MainModule?.FileName!;
            program_directory = Directory.GetParent(program_directory)!.FullName;
            // On loads the page from the debug server, DevOn loads the local build with dev tools
            // and context menus enabled, and any other value loads only the local build.
            if (LocalSettingsHelper.WebDebugMark == DebugSwitchState.On)
            {
                program_directory = @"http://aisearch.example:9988";
                LogHelper.Debug(LogConsts.AppTag, "WebViewService, WebDebugMark path " + program_directory);
            }
            else
            {
                if (LocalSettingsHelper.WebDebugMark == DebugSwitchState.DevOn)
                {
                    core_webview2_.Settings.AreDevToolsEnabled = true;
                    core_webview2_.Settings.AreDefaultContextMenusEnabled = true;
                    core_webview2_.OpenDevToolsWindow();
                }
                program_directory = $@"file:///{program_directory}/dist-search/index.html";
                LogHelper.Info(LogConsts.AppTag, "WebViewService, dist path " + program_directory);
            }
            core_webview2_.Navigate(program_directory);
            LogHelper.Info(LogConsts.AppTag, "WebViewService, Leave Init.");
            LogHelper.Debug(LogConsts.AppTag, "OTA CheckUpdate _isStartCheckUpdate");
        }

        /// <summary>
        /// Reverses Init's registrations, but the field is not cleared, so later posts and reloads
        /// still reach the view.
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

        private bool PostWebMessage(string web_message_as_json)
        {
            // BeginInvoke queues the call on the UI thread, which CoreWebView2 needs, and returns
            // at once, so true means the message was queued, not that it was delivered.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                core_webview2_?.PostWebMessageAsJson(web_message_as_json);
            });
            return true;
        }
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
            LogHelper.Info(LogConsts.AppTag, "WebViewService Reload."); 
            core_webview2_?.Reload();
        }

        public virtual void Init() { }

        /// <summary>
        /// Clone is needed because the JsonDocument is disposed when the method returns; an element
        /// taken straight from it would no longer be valid. Input without a "data" property throws.
        /// </summary>
        public static JsonElement GetDataFromResponse(string response)
        {
            using JsonDocument document = JsonDocument.Parse(response);
            return document.RootElement.GetProperty("data").Clone();
        }

        protected void OnRasterizationScaleChanged(CoreWebView2Controller sender, object args)
        {
        }

        /// <summary>
        /// Every new-window request is marked handled, so WebView2 never opens a window of its own;
        /// only the two help URLs are passed to the shell.
        /// </summary>
        protected void OnNewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs args)
        {
            if (args.Uri == online_service_url_ 
                || args.Uri == online_ai_search_help_url_)
            {
                args.Handled = true;
                Process.Start(new ProcessStartInfo
                {
                    FileName = args.Uri,
                    UseShellExecute = true,
                });
            }
            else
            { 
                args.Handled = true;  
            }
        }

        /// <summary>
        /// async void handler. Branches that await take a deferral so WebView2 waits for
        /// args.Response until Complete is called. Any exception is logged and the deferral, if one
        /// was taken, is completed so the request does not stay pending. A URI matching no marker
        /// gets no response and loads normally.
        /// </summary>
        protected async void OnWebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            CoreWebView2Deferral? deferral = null;
            try
			{
                var uri = args.Request.Uri;
                LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()!.Name}," +
                    $" OnWebResourceRequested() uri: {uri}");

                if (uri.Contains(GetExeIcon))
                {
                    // The text after the last "icon/" (5 characters) is the path; for example
                    // ".../search/res/icon/C%3A%5Ca.exe" becomes "C:\a.exe".
                    string path = System.Web.HttpUtility.UrlDecode(uri.Substring(uri.LastIndexOf("icon/") + 5));
                    GetExeIconAndSendResourceResponse(args, path);
                }
                else if (uri.Contains(GetVideoPreview))
                {
                    deferral = args.GetDeferral();

                    // Expected shape is ...preview/<encoded path>?time=<number>. The path lies
                    // between "preview/" (8 characters) and "?time=" (6 characters), so
                    // ".../preview/C%3A%5Cv.mp4?time=5000" gives "C:\v.mp4" and frame time 5000.
                    int timeIndex = uri.LastIndexOf("?time=");
                    int previewIndex = uri.LastIndexOf("preview/");
                    ulong frametime = Convert.ToUInt64(uri.Substring(timeIndex + 6));
                    string videopath = System.Web.HttpUtility.UrlDecode(uri.Substring(previewIndex + 8, (timeIndex - previewIndex - 8)));

                    var memoryStream = await GetVideoPreviewAndSendResourceResponse(args, videopath, frametime);

                    // The stream is null when the native call returned no frame.
                    string header = "Content-Type: image/bmp";
                    args.Response = core_webview2_?.Environment.CreateWebResourceResponse(memoryStream, 200, "OK", header);
                    deferral.Complete();
                }
                else if (uri.Contains(GetFileProxy)) //使用http加载视频目前认为影响比较大，绝大多数是为了播放器音量；所以，只在解析视频时启用
                {
                    deferral = args.GetDeferral();

                    string path = System.Web.HttpUtility.UrlDecode(uri.Substring(uri.LastIndexOf("path/") + 5));

                    string ext = path.Substring(path.LastIndexOf('.') + 1);
                    bool isVideo = AudioVideoSuffix.videoSuffix.Contains(ext);
                    bool isAudio = AudioVideoSuffix.audioSuffix.Contains(ext);

                    // Audio and video get a response only when the file exists and the request
                    // carries a Range header; otherwise args.Response stays unset and the deferral
                    // is still completed below.
                    if (isVideo || isAudio)
                    {
                        //本地媒体
                        //前端播放结果有的时候，会加载data,此时不需要进行修改;
                        //在页面快速切换时，拿不到uri，所以增加容错
                        if (!args.Request.Uri.StartsWith("data"))
                        {
                            var filename = System.IO.Path.GetFileName(args.Request.Uri);
                            var filePath = path;
                            if (!System.IO.File.Exists(filePath))
                            {
                                LogHelper.Error(LogConsts.AppTag, $"{System.Reflection.MethodBase.GetCurrentMethod()!.Name}, remote MEDIA {args.Request.Uri} loading");
                            }
                            else
                            {
                                var range = args.Request.Headers.GetHeader("Range");
                                if (!string.IsNullOrEmpty(range))
                                {
                                    var fileInfo = new FileInfo(filePath);
                                    long totalLength = fileInfo.Length;
                                    var bodyLength = fileInfo.Length;
                                    // Start is the number between '=' and '-', and any end value
                                    // is ignored; "bytes=1048576-" gives 1048576.
                                    long start = Convert.ToInt64(range.Substring(range.IndexOf('=') + 1, range.IndexOf("-") - range.IndexOf('=') - 1));
                                    int defaultRangeSize = 10 * 1024 * 1024;
                                    // Each response holds at most 10 MiB from start; for a 25 MiB
                                    // file requested from 20 MiB, the buffer is 5 MiB.
                                    var responseBytes = new byte[Math.Min(defaultRangeSize, fileInfo.Length - start)];
                                    var responseBuffer = new MemoryStream(responseBytes);

                                    if (start == 0)
                                    {
                                        using FileStream fileStream = File.OpenRead(fileInfo.FullName);
                                        // Read may return fewer bytes than the buffer holds;
                                        // bodyLength keeps the count actually read.
                                        bodyLength = fileStream.Read(responseBytes, 0, responseBytes.Length);
                                    }
                                    else
                                    {
                                        using FileStream fileStream = File.OpenRead(fileInfo.FullName);
                                        fileStream.Seek(start, SeekOrigin.Begin);
                                        bodyLength = fileStream.Read(responseBytes, 0, responseBytes.Length);
                                    }

                                    // Trims the stream to the bytes read and rewinds it so
                                    // WebView2 reads from the first byte.
                                    responseBuffer.SetLength(bodyLength);
                                    responseBuffer.Position = 0;
                                    var response = core_webview2_?.Environment.CreateWebResourceResponse(responseBuffer, 206, "Partial Content", null);
                                    response?.Headers.AppendHeader("accept-ranges", "bytes");
                                    response?.Headers.AppendHeader("access-control-allow-origin", "*");
                                    response?.Headers.AppendHeader("content-disposition", $"attachment; filename=\"{filename}\"");
                                    response?.Headers.AppendHeader("content-length", bodyLength.ToString());
                                    // The end is inclusive; reading 10 MiB from 0 of a
                                    // 26214400-byte file gives "bytes 0-10485759/26214400".
                                    response?.Headers.AppendHeader("content-range", $"bytes {start}-{start + bodyLength - 1}/{totalLength}");
                                    // The content type depends only on the audio or video
                                    // category, not on the actual extension.
                                    if (isVideo)
                                    {
                                        response?.Headers.AppendHeader("content-type", "video/mp4");
                                    }
                                    else if (isAudio)
                                    {
                                        response?.Headers.AppendHeader("content-type", "audio/mp3");
                                    }

                                    args.Response = response;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other files are streamed whole with the content type Windows reports; a
                        // missing file throws into the outer catch, which completes the deferral.
                        var file = await StorageFile.GetFileFromPathAsync(path);
                        var header = "Content-Type: " + file.ContentType;
                        var stream = await file.OpenStreamForReadAsync();
                        args.Response = core_webview2_?.Environment.CreateWebResourceResponse(stream, 200, "OK", header);
                    }
                    deferral.Complete();
                }
                else if (uri.Contains(GetAudioDuration))
                {
                    // The text after the last "duration/" (9 characters) is the path.
                    string rawPath = System.Web.HttpUtility.UrlDecode(uri.Substring(uri.LastIndexOf("duration/") + 9));
                    GetAudioDurationAndSendResourceResponse(args, rawPath);
                }
                else if (uri.Contains(GetThumbnailProxy)) //使用http加载视频文件
                {
                    // This branch has its own try/finally, so a failure produces an empty
                    // image/jpeg response instead of reaching the outer catch, and the deferral is
                    // always completed.
                    deferral = args.GetDeferral();
                    try
                    {
                        string path = System.Web.HttpUtility.UrlDecode(uri.Substring(uri.LastIndexOf("thumbnail/") + 10));//这里要裁剪后才是数据
                        string ext = path.Substring(path.LastIndexOf('.') + 1);
                        bool isVideo = AudioVideoSuffix.videoSuffix.Contains(ext);
                        var file = await StorageFile.GetFileFromPathAsync(path);
                        // Videos use VideosView; every other extension uses PicturesView.
                        var mode = isVideo ? ThumbnailMode.VideosView : ThumbnailMode.PicturesView; //视频用VideosView，其他用PicturesView
                        var thunbnail = await file.GetThumbnailAsync(mode);
                        if (thunbnail != null)
                        {
                            var header = "Content-Type: " + thunbnail.ContentType;
                            var stream = thunbnail.AsStreamForRead();
                            args.Response = core_webview2_?.Environment.CreateWebResourceResponse(stream, 200, "OK", header);
                        }
                        else
                        {
                            // With no thumbnail, a 200 response with no content stream is
                            // returned.
                            string header = "Content-Type: image/jpeg";
                            MemoryStream? stream = null;
                            args.Response = core_webview2_?.Environment.CreateWebResourceResponse(stream, 200, "OK", header);
                            LogHelper.Error(LogConsts.AppTag, $"{System.Reflection.MethodBase.GetCurrentMethod()!.Name}, thumbnail is null");
                        }
                    }
                    catch (Exception e)
                    {
                        string header = "Content-Type: image/jpeg";
                        MemoryStream? stream = null;
                        args.Response = core_webview2_?.Environment.CreateWebResourceResponse(stream, 200, "OK", header);
                        LogHelper.Error(LogConsts.AppTag, $"{System.Reflection.MethodBase.GetCurrentMethod()!.Name}, exeption: {e.Message}");
                    }
                    finally { deferral.Complete(); }
                    
                } 
            }
            catch (Exception exception)
            {
                LogHelper.Error(LogConsts.AppTag, $"{System.Reflection.MethodBase.GetCurrentMethod()!.Name}, exeption: {exception.Message}");
                deferral?.Complete();
            }
        }

        protected void OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            LogHelper.Debug(LogConsts.AppTag, "OnNavigationStarting");
        }

        /// <summary>
        /// 方案优化，非 lazy 加载，在WebViewService已分配，可能提前加载入CoreWebView2，给其他程序使用
        /// 建议在最后使用时，才进行和CoreWebView2的绑定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public bool ProcessWebResourceRequest(object sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            OnWebResourceRequested(sender, args);
            return true;
        }

        /// <summary>
        /// Does nothing before Init.
        /// </summary>
        public void SetCoreViewMemoryUsage(CoreWebView2MemoryUsageTargetLevel level)
        {
            if (null != core_webview2_)
            {
                core_webview2_.MemoryUsageTargetLevel = level;
            }
        }

        /// <summary>
        /// Runs synchronously in the handler. If no icon is found, an empty stream labelled PNG is
        /// sent. A missing path throws into the caller's catch.
        /// </summary>
        protected void GetExeIconAndSendResourceResponse(CoreWebView2WebResourceRequestedEventArgs args, string exePath)
        {
            using var icon = System.Drawing.Icon.ExtractAssociatedIcon(exePath);
            var memoryStream = new System.IO.MemoryStream();
            if (icon != null)
            {
                using var iconBitmap = icon.ToBitmap();
                iconBitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                memoryStream.Position = 0;
            }

            var head = "Content-Type: image/png";
            args.Response = core_webview2_?.Environment.CreateWebResourceResponse(memoryStream, 200, "OK", head);
            args.GetDeferral().Complete();
        }

        /// <summary>
        /// The native call runs on the thread pool, and the result is null when it returns a zero
        /// pointer. The Bitmap constructor that takes a pointer uses that memory without copying
        /// it, so Save must finish before FreeFetchVideoPreview; the finally block frees the memory
        /// even when Save fails.
        /// </summary>
        protected async Task<MemoryStream?> GetVideoPreviewAndSendResourceResponse(CoreWebView2WebResourceRequestedEventArgs args, string video, ulong timestamp)
        {
            MemoryStream? memoryStream = null;
            await Task.Run(() =>
            {
                // The native call fills in length, size and stride by reference; the pixels are
                // read as 24-bit RGB rows.
                int width = 0, height = 0, stride = 0, length = 0;
                var nativeBuffer = AISearchCLR.SearchBusinessCLRWrapper.GetInstance().FetchVideoPreview(video, timestamp, ref length, ref width, ref height, ref stride);
                if (nativeBuffer != IntPtr.Zero)
                {
                    try
                    {
                        memoryStream = new MemoryStream();
                        using var preview_bitmap = new System.Drawing.Bitmap(width, height, stride, System.Drawing.Imaging.PixelFormat.Format24bppRgb, nativeBuffer);
                        preview_bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                        memoryStream.Position = 0;
                    }
                    finally
                    {
                        AISearchCLR.SearchBusinessCLRWrapper.GetInstance().FreeFetchVideoPreview(nativeBuffer, length);
                    }
                }
            });
            return memoryStream;
        }

        protected void GetAudioDurationAndSendResourceResponse(CoreWebView2WebResourceRequestedEventArgs args, string audio)
        {
            var audioDuration = AISearchCLR.SearchBusinessCLRWrapper.GetInstance().FetchAudioDuration(audio);
            LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()!.Name}," +
                $" GetAudioDurationAndSendResourceResponse() duration: {audioDuration}");
            // The duration is sent as a JSON string; a duration of 12345 gives {"duration":
            // "12345"}.
            var rawData = "{\"duration\": \"" + audioDuration.ToString() + "\"}";
            var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(rawData));
            args.Response = core_webview2_?.Environment.CreateWebResourceResponse(memoryStream, 200, "OK", "Content-Type: application/json");
            args.GetDeferral().Complete();
        }
    }
}
