/*
 * Connects a WebView2 frame to a message router and serves local images and media files to the
 * page. Init stores the core view and frame, creates and initialises the router, and subscribes to
 * the frame's messages and navigation completion; Unint detaches the handlers and drops both
 * references. JSON from the page goes to the router, and outgoing JSON is posted to the frame on
 * the WPF dispatcher. ProcessWebResourceRequest hands intercepted requests to
 * OnWebResourceRequested, which turns URIs carrying the image or audio prefix into local file
 * paths and builds responses, including partial content for Range requests.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Reflection;
using System.Windows;
using System.Web;
using RennoRen;
using RennoRen.Helper;
using RennoRen.JSNativeInterop;
using RennoRen.Services.UI.Instance;
using Windows.Storage.Streams;
using System.Windows.Interop;
using System.IO;
using RennoRen.Services.UI.Interface;

namespace XiaoaiAgent.Services.Business.Instance
{
    class RagWebViewService : IRagWebViewService
    {
        /// <summary>
        /// Prefixes are matched with Contains anywhere in the request URI, and the text after
        /// "img/" or "audio/" is taken as a URL-encoded local file path.
        /// </summary>
        protected readonly string GetImage = "/rag/img/";
        protected readonly string GetAudio = "/rag/audio/";
        protected readonly string GetFile = "/rag/file/";


        protected RagWebMsgRouter? web_msg_router_ = null;
        /// <summary>
        /// Read only when a queued post runs on the UI thread, so posts still queued when Unint
        /// runs find it null and are dropped.
        /// </summary>
        private CoreWebView2Frame? frame_;
        /// <summary>
        /// Supplies the Environment used to build responses; once it is null, every response built
        /// from it is null too.
        /// </summary>
        protected CoreWebView2? core_webview2_;
        /// <summary>
        /// Must run before any messages or navigation events are handled; Unint removes exactly
        /// these two handlers from the stored frame.
        /// </summary>
        public void Init(CoreWebView2 core_web_view2, CoreWebView2Frame frame)
        {
            core_webview2_ = core_web_view2;
            web_msg_router_ = new RagWebMsgRouter();
            web_msg_router_.Init();
            frame_ = frame;
            frame_.WebMessageReceived += OnWebMessageReceived;
            frame_.NavigationCompleted += OnNavigationCompleted;
        }

        /// <summary>
        /// Fires on each completed navigation of the frame, including reloads, and each time
        /// reports the view as loaded.
        /// </summary>
        private void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            SyncServiceState();
        }


        /// <summary>
        /// Unsubscribes first, then clears the references in finally, so they are cleared even if
        /// removing a handler throws.
        /// </summary>
        public void Unint()
        {
            try
            {
                if (frame_ != null)
                {
                    frame_.WebMessageReceived -= OnWebMessageReceived;
                    frame_.NavigationCompleted -= OnNavigationCompleted;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, $"RagWebViewService.Unint exception: {ex.Message}");
            }
            finally
            {
                frame_ = null;
                core_webview2_ = null;
            }
        }

        virtual public void Init()
        {
        }

        /// <summary>
        /// WebView2 objects belong to the UI thread, so the post is queued with BeginInvoke rather
        /// than sent directly. The return value is always true and says nothing about delivery.
        /// </summary>
        public bool PostWebMessageAsJson(string web_message_as_json)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        if (frame_ != null)
                        {
                            frame_.PostWebMessageAsJson(web_message_as_json);
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        LogHelper.Error(LogConsts.AppTag, $"RagWebViewService.PostWebMessageAsJson InvalidOperation: {ex.Message}");
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(LogConsts.AppTag, $"RagWebViewService.PostWebMessageAsJson exception: {ex.Message}");
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, $"RagWebViewService.PostWebMessageAsJson BeginInvoke exception: {ex.Message}");
            }
            return true;
        }

        protected void OnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            // The router does not exist until Init runs, so messages arriving before that are
            // dropped by the null-conditional call.
            string? jsonMsg = args.WebMessageAsJson;
            if (jsonMsg is not null)
            {
                web_msg_router_?.OnMessageReceived(jsonMsg);
            }
        }

        private void SyncServiceState()
        {
            // If no UI service is registered, GetService yields null and nothing is reported.
            IocHelper.GetService<IRagUIService>()?.OnSyncWebViewLoadStatus(true);
        }

        /// <summary>
        /// Runs as async void, so callers cannot wait for it. A deferral makes WebView2 wait for
        /// the response until Complete is called, which lets the response be set after the awaits
        /// below.
        /// </summary>
        protected async void OnWebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            // Holds the audio branch's deferral so the outer catch can still complete it if
            // building a media response throws.
            CoreWebView2Deferral? mediaDeferral = null;
            try
            {
                string uri = args.Request.Uri;
                LogHelper.Info($"{GetType().Name}", $"-->{MethodBase.GetCurrentMethod()?.Name}," +
                    $" OnWebResourceRequested() uri: {uri}");

                if (uri.Contains(GetImage))
                {

                    var deferral = args.GetDeferral();
                    try
                    {
                        // Takes the text after the last "img/" and URL-decodes it, e.g.
                        // ".../rag/img/C%3A%5Cp%5Ca.png" becomes "C:\p\a.png".
                        var path = HttpUtility.UrlDecode(uri.Substring(uri.LastIndexOf("img/") + 4));

                        var full_path = path;
                        // A missing file completes the deferral with Response left unset. The
                        // deferral is then nulled so the finally block does not complete it a
                        // second time.
                        if (!File.Exists(full_path))
                        {
                            LogHelper.Debug(LogConsts.AppTag, $"{MethodBase.GetCurrentMethod()?.Name},full_path:{full_path} not exists");
                            deferral.Complete();
                            deferral = null;
                            return;
                        }
                        var imgStorageFile = await Windows.Storage.StorageFile.GetFileFromPathAsync(full_path);

                        var img = await imgStorageFile.OpenStreamForReadAsync();
                        var header = "Content-Type: image/jpeg";
                        // The type is taken from the extension after the last dot, e.g. "a.png"
                        // gives "image/png"; a path with no dot keeps image/jpeg.
                        var index = full_path.LastIndexOf('.');
                        if (index >= 0)
                        {
                            header = $"Content-Type: image/{full_path.Substring(index + 1)}";
                        }
                        args.Response = core_webview2_?.Environment.CreateWebResourceResponse(img, 200, "OK", header);
                        deferral.Complete();
                        deferral = null;
                        full_path = null;
                    }
                    catch (Exception ex)
                    {
                        // On any failure the page gets a 200 response with no content stream. The
                        // deferral is still non-null here, so the finally block completes it.
                        string header = "Content-Type: image/jpeg";
                        MemoryStream? memory_stream = null;
                        args.Response = core_webview2_?.Environment.CreateWebResourceResponse(memory_stream, 200, "OK", header);
                        LogHelper.Error(LogConsts.AppTag, $"{MethodBase.GetCurrentMethod()?.Name}, exeption: {ex.Message}");
                    }
                    finally
                    {
                        if (deferral != null)
                        {
                            deferral.Complete();
                        }
                    }
                    deferral = null;
                }
                else if (uri.Contains(GetAudio))
                {
                    var deferral = args.GetDeferral();
                    mediaDeferral = deferral;

                    var path = HttpUtility.UrlDecode(uri.Substring(uri.LastIndexOf("audio/") + 6));
                    // The suffix is everything after the last dot, e.g. "song.mp3" gives "mp3". An
                    // unlisted suffix falls to the else branch, which only logs and completes the
                    // deferral.
                    string suffix = path.Substring(path.LastIndexOf('.') + 1);
                    if (AudioVideoSuffix.videoSuffix.Contains(suffix) || AudioVideoSuffix.audioSuffix.Contains(suffix))
                    {
                        // A URI starting with "data" gets no response, but the deferral is still
                        // completed below.
                        if (!args.Request.Uri.StartsWith("data"))
                        {
                            string fileName = Path.GetFileName(args.Request.Uri);
                            string pathOrUrl = path;
                            // With a Range header the reply is one chunk of at most 10 MiB
                            // starting at the requested offset. Without one, the whole file is
                            // streamed.
                            string range = args.Request.Headers.GetHeader("Range");
                            if (!string.IsNullOrEmpty(range))
                            {
                                FileInfo fileInfo = new FileInfo(pathOrUrl);
                                long total = fileInfo.Length;
                                //设置每次读取的大小(1024 * 1024 * 10)
                                const int BUFFER = 10485760;
                                long readLength = fileInfo.Length;
                                // Parses the start from "bytes=START-END" and ignores END, e.g.
                                // "bytes=1048576-" gives 1048576. For a 25 MiB file starting at 20
                                // MiB the buffer is 5 MiB; a start past the end makes the size
                                // negative, and the allocation then throws into the outer catch.
                                long start = Convert.ToInt64(range.Substring(range.IndexOf('=') + 1, range.IndexOf("-") - range.IndexOf('=') - 1));
                                byte[] buffer = new byte[Math.Min(BUFFER, fileInfo.Length - start)];
                                var stream = new MemoryStream(buffer);
                                // 设置读取开始(0)位置
                                if (start == 0)
                                {
                                    using FileStream fr = File.OpenRead(fileInfo.FullName);
                                    //可以读取的的总大小
                                    readLength = fr.Read(buffer, 0, buffer.Length);
                                }
                                else
                                {
                                    using FileStream fr = File.OpenRead(fileInfo.FullName);
                                    // Positions the file at the requested offset before reading
                                    // into the buffer.
                                    fr.Seek(start, SeekOrigin.Begin);
                                    readLength = fr.Read(buffer, 0, buffer.Length);
                                }
                                // Read may return fewer bytes than the buffer holds, so the stream
                                // is trimmed to readLength and rewound before WebView2 reads it.
                                stream.SetLength(readLength);
                                stream.Position = 0;
                                var response = core_webview2_?.Environment.CreateWebResourceResponse(stream
                                    , 206, "Partial Content", null);
                                response?.Headers.AppendHeader("accept-ranges", "bytes");
                                response?.Headers.AppendHeader("access-control-allow-origin", "*");
                                response?.Headers.AppendHeader("content-disposition", $@"attachment; filename=""{fileName}""");
                                response?.Headers.AppendHeader("content-length", readLength.ToString());
                                // E.g. start 0 with 10485760 bytes read from a 26214400-byte file
                                // gives "bytes 0-10485759/26214400".
                                response?.Headers.AppendHeader("content-range", $@"bytes {start}-{start + readLength - 1}/{total}");
                                // The type is fixed per category, mp4 for video and mp3 for audio,
                                // whatever the actual suffix.
                                if (AudioVideoSuffix.videoSuffix.Contains(suffix))
                                {
                                    response?.Headers.AppendHeader("content-type", "video/mp4");
                                }
                                else if (AudioVideoSuffix.audioSuffix.Contains(suffix))
                                {
                                    response?.Headers.AppendHeader("content-type", "audio/mp3");
                                }
                                args.Response = response;
                            }
                            else
                            {
                                var full_path = pathOrUrl;
                                // A missing file is only logged and no response is set, though the
                                // deferral is still completed below.
                                if (!File.Exists(full_path))
                                {
                                    LogHelper.Error(LogConsts.AppTag, $"{MethodBase.GetCurrentMethod()?.Name}, remote MEDIA {args.Request.Uri} loading");
                                }
                                else
                                {
                                    var mediaStorageFile = await Windows.Storage.StorageFile.GetFileFromPathAsync(full_path);

                                    var media = await mediaStorageFile.OpenStreamForReadAsync();
                                    // Without a Range request, the Content-Type comes from the
                                    // storage file rather than from the suffix lists.
                                    var header = $"Content-Type: {mediaStorageFile.ContentType}";
                                    args.Response = core_webview2_?.Environment.CreateWebResourceResponse(media, 200, "OK", header);
                                    full_path = null;
                                }
                            }
                        }
                        deferral.Complete();
                        deferral = null;
                    }
                    else
                    {
                        LogHelper.Info($"{GetType().Name}", $"-->{MethodBase.GetCurrentMethod()?.Name}," +
                            $" OnWebResourceRequested() uri: {uri}");
                        deferral.Complete();
                    }
                }
                else if (uri.Contains(GetFile))
                {
                    // File URIs are only logged: no deferral is taken and no response is set.
                    LogHelper.Info($"{GetType().Name}", $"-->{MethodBase.GetCurrentMethod()?.Name}," +
                         $" OnWebResourceRequested() uri: {uri}");
                }
            }
            catch (Exception ex)
            {
                // Only the audio deferral is completed here, because the image branch completes
                // its own in finally.
                LogHelper.Error(LogConsts.AppTag, $"{MethodBase.GetCurrentMethod()?.Name}, exeption: {ex.Message}");
                mediaDeferral?.Complete();
            }
            return;
        }

        /// <summary>
        /// Returns true as soon as the handler reaches its first await; a response set later is
        /// delivered through the deferral.
        /// </summary>
        public bool ProcessWebResourceRequest(object? sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            OnWebResourceRequested(sender, args);
            return true;
        }
    }
}
