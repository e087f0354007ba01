extern alias xiaoai;

using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Web.WebView2.Core;
using XiaoaiAgent = xiaoai::XiaoaiAgent;
using XiaoaiIocHelper = xiaoai::RennoRen.Helper.IocHelper;

namespace Program.Tests
{
    // XiaoaiAgent's main page: what the program would post to its WebView2 control.
    internal class XiaoaiPage : XiaoaiAgent.Services.UI.Interface.IWebViewService
    {
        public readonly PagePosts Posts = new();

        public void Init()
        {
        }

        public void Init(CoreWebView2 core_web_view2)
        {
        }

        public void Unint()
        {
        }

        /// <summary>
        /// Records the message; the return value is Posts.Add's.
        /// </summary>
        public bool PostWebMessageAsJson(string web_message_as_json) => Posts.Add(web_message_as_json);

        public void Reload()
        {
        }

        public void GoHome()
        {
        }

        public void SetDropState(long msgid, bool is_drop, List<string> fileList)
        {
        }
    }

    // A frame of the main page (ai-search, ai-knowledge, mi-note): what its service would post to it.
    internal class XiaoaiFrame : xiaoai::RennoRen.Services.UI.Interface.IWebViewService,
        xiaoai::RennoRen.Services.UI.Interface.IRagWebViewService, XiaoaiAgent.Services.UI.Interface.INoteWebViewService
    {
        public readonly PagePosts Posts = new();

        public void Init()
        {
        }

        public void Init(CoreWebView2 core_web_view2, CoreWebView2Frame frame = null)
        {
        }

        public void Unint()
        {
        }

        public void Uninit()
        {
        }

        public bool PostWebMessageAsJson(string web_message_as_json) => Posts.Add(web_message_as_json);

        // The frame's service posts to the main page's CoreWebView2 this way.
        public bool PostWebMessageAsJsonToCoreWebView(string web_message_as_json) => XiaoaiHost.Page.Posts.Add(web_message_as_json);

        public void Reload()
        {
        }

        public bool ProcessWebResourceRequest(object sender, CoreWebView2WebResourceRequestedEventArgs args) => false;

        public void SetCoreViewMemoryUsage(CoreWebView2MemoryUsageTargetLevel level)
        {
        }
    }

    // The UI thread's context: posted work runs in order on the dispatcher, as on the window's thread.
    internal class UiThreadContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state)
        {
            // Posted work, including continuations after an await, runs in order on the
            // dispatcher's single worker.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(() => d(state));
        }
    }

    // XiaoaiAgent's XiaoaiSearchService with the dispatcher that runs here instead of App.Current's.
    internal class XiaoaiSearchService : xiaoai::RennoRen.Services.Business.Instance.SearchService
    {
        protected override void SetDispatcher()
        {
            // Replaces the base method, so both fields are set here.
            dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            ClientSourceID = "MTX_XiaoaiAgentClient";
        }
    }

    // XiaoaiAgent's container as App.InitApp builds it (normal mode), the page captured, and its router.
    internal static class XiaoaiHost
    {
        public static readonly UiThreadContext UiThread = new();
        public static readonly XiaoaiPage Page = new();
        public static readonly XiaoaiFrame SearchFrame = new();
        public static readonly XiaoaiFrame RagFrame = new();
        public static readonly XiaoaiFrame NoteFrame = new();
        /// <summary>
        /// Static fields initialize in textual order, so Page and the frames exist before Start
        /// registers them. Declaring Router above them would register nulls.
        /// </summary>
        public static readonly XiaoaiAgent.JSNativeInterop.WebMsgRouter Router = Start();
        /// <summary>
        /// NextId increments before returning, so the first id handed out is 5001.
        /// </summary>
        private static long nextId_ = 5000;

        private static XiaoaiAgent.JSNativeInterop.WebMsgRouter Start()
        {
            // The running application (no WPF here: an App whose start did not run), and the
            // account the sign-in stand-in signs in.
            System.Windows.Application.Current = (System.Windows.Application)RuntimeHelpers.GetUninitializedObject(typeof(XiaoaiAgent.App));
            Environment.SetEnvironmentVariable("STUB_ACCOUNT", "10001");
            // The roots are fresh temporary folders, so every run starts with empty data.
            Environment.SetEnvironmentVariable("XIAOAI_RAG_ROOT", Directory.CreateTempSubdirectory("xiaoai-rag-").FullName);
            Environment.SetEnvironmentVariable("XIAOAI_NOTES_ROOT", Directory.CreateTempSubdirectory("xiaoai-notes-").FullName);
            var services = XiaoaiAgent.ServiceRegistry.Create(false);
            // Replace removes the first registration of the service type and adds this one, so
            // whatever the program posts to its pages ends up in Posts.
            services.Replace(ServiceDescriptor.Singleton<XiaoaiAgent.Services.UI.Interface.IWebViewService>(Page));
            services.Replace(ServiceDescriptor.Singleton<xiaoai::RennoRen.Services.UI.Interface.IWebViewService>(SearchFrame));
            services.Replace(ServiceDescriptor.Singleton<xiaoai::RennoRen.Services.UI.Interface.IRagWebViewService>(RagFrame));
            services.Replace(ServiceDescriptor.Singleton<XiaoaiAgent.Services.UI.Interface.INoteWebViewService>(NoteFrame));
            // The search service type defined above, with the dispatcher that runs here.
            services.Replace(ServiceDescriptor.Singleton<xiaoai::RennoRen.Services.Business.Interface.ISearchService, XiaoaiSearchService>());
            XiaoaiIocHelper.Init(services);
            var router = new XiaoaiAgent.JSNativeInterop.WebMsgRouter();
            router.Init();
            return router;
        }

        // A web message as the page or a frame sends it: {mode, data:{id, persistent, request}}.
        public static string Query(long id, string method, JsonObject parameters, bool persistent = false)
        {
            // Example: Query(5001, "search", {text:"omega"}) gives
            // {"mode":0,"data":{"id":5001,"persistent":false,"request":{"method":"search","params":{"text":"omega"}}}}.
            // parameters becomes a child here, so the caller must not reuse it in another request.
            return new JsonObject
            {
                ["mode"] = 0,
                ["data"] = new JsonObject
                {
                    ["id"] = id, ["persistent"] = persistent,
                    ["request"] = new JsonObject { ["method"] = method, ["params"] = parameters },
                },
            }.ToJsonString();
        }

        /// <summary>
        /// Thread-safe, so ids stay unique when tests run in parallel.
        /// </summary>
        public static long NextId() => Interlocked.Increment(ref nextId_);

        // Sends a web message as the page does ({mode, data:{id, persistent, request}}) and returns its id.
        public static long Send(string method, JsonObject parameters, bool persistent = false)
        {
            long id = NextId();
            // The context is set on the calling thread each time, because tests may run on
            // different threads; without it, continuations after an await would not go through the
            // dispatcher.
            SynchronizationContext.SetSynchronizationContext(UiThread);
            Router.OnMessageReceived(Query(id, method, parameters, persistent));
            // Returns before any answer arrives; callers read the answer from Posts by this id.
            return id;
        }
    }
}
