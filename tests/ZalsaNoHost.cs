using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using RennoRen.Helper;
using RennoRen.Services.Business.Instance;
using RennoRen.Services.Business.Interface;
using RennoRen.Services.UI.Instance;
using RennoRen.Services.UI.Interface;
using ZalsaNo.JSNativeInterop;
using ZalsaNo.Services.UI.Instance;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    internal static class LinuxHost
    {
        /// <summary>
        /// Runs once when the test assembly loads, before any test. It gives user data a new temp
        /// folder each run.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTempAppData()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("appdata").FullName);
        }
    }

    // What a program posts to its page, taken off by request id.
    internal class PagePosts
    {
        private readonly List<JsonObject> posted_ = new();

        public bool Add(string json)
        {
            lock (posted_)
            {
                posted_.Add(JsonNode.Parse(json)!.AsObject());
                // Wakes every waiter, since each one waits for its own id.
                Monitor.PulseAll(posted_);
            }
            return true;
        }

        // The next message posted to the page for the request id.
        public JsonObject Next(long id)
        {
            lock (posted_)
            {
                // One 10 s deadline across all wake-ups, not 10 s per wake-up.
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (true)
                {
                    // The earliest post for the id, so one id's posts are taken in order.
                    var message = posted_.FirstOrDefault(m => (long)m["id"]! == id);
                    if (message != null)
                    {
                        posted_.Remove(message);
                        return message;
                    }
                    var left = deadline - DateTime.UtcNow;
                    // Monitor.Wait releases the lock while waiting and returns false once the time
                    // left runs out.
                    if (left <= TimeSpan.Zero || !Monitor.Wait(posted_, left))
                    {
                        throw new TimeoutException($"nothing posted for id {id}");
                    }
                }
            }
        }
    }

    // ZalsaNo's page: what the program would post to the WebView2 control.
    internal class PageCapture : IWebViewService
    {
        private readonly PagePosts posts_ = new();

        public void Init()
        {
        }

        public void Init(CoreWebView2 core_web_view2, CoreWebView2Frame frame = null)
        {
        }

        public void Unint()
        {
        }

        public bool PostWebMessageAsJson(string web_message_as_json) => posts_.Add(web_message_as_json);

        public bool PostWebMessageAsJsonToCoreWebView(string web_message_as_json) => PostWebMessageAsJson(web_message_as_json);

        public void Reload()
        {
        }

        /// <summary>
        /// Handles no resource request.
        /// </summary>
        public bool ProcessWebResourceRequest(object sender, CoreWebView2WebResourceRequestedEventArgs args) => false;

        public void SetCoreViewMemoryUsage(CoreWebView2MemoryUsageTargetLevel level)
        {
        }

        public JsonObject Next(long id) => posts_.Next(id);
    }

    // ZalsaNo's AISearchSearchService with the dispatcher that runs here instead of App.Current's.
    internal class ZalsaNoSearchService : SearchService
    {
        protected override void SetDispatcher()
        {
            dispatcher = Dispatcher.CurrentDispatcher;
            ClientSourceID = "MTX_ZalsaNo";
        }
    }

    // ZalsaNo's container as App.InitApp builds it, the page captured, and its web-message router.
    internal static class ZalsaNoHost
    {
        public static readonly PageCapture Page = new();
        /// <summary>
        /// Declared after Page: static fields initialize in order, and Start registers Page.
        /// </summary>
        public static readonly AISearchWebMsgRouter Router = Start();
        private static long nextId_ = 1000;

        private static AISearchWebMsgRouter Start()
        {
            var serviceCollection = new ServiceCollection();
            serviceCollection.AddSingleton<IFileOperatorService, FileOperatorService>();
            serviceCollection.AddSingleton<ISearchService, ZalsaNoSearchService>();
            // The same Page instance, so the program's posts land where the tests read them.
            serviceCollection.AddSingleton<IWebViewService>(Page);
            serviceCollection.AddSingleton<ISeviceStateService, SeviceStateService>();
            serviceCollection.AddSingleton<ISearchUIService, SearchUIService>();
            serviceCollection.AddSingleton<AccountService, AccountService>();
            serviceCollection.AddSingleton<IDistSearchService, DistSearchService>();
            IocHelper.Init(serviceCollection);

            var router = new AISearchWebMsgRouter();
            router.Init();
            return router;
        }

        // Sends a web message as the page does and returns its id.
        public static long Send(string method, JsonObject parameters)
        {
            // Increment returns the new value, so the first id is 1001.
            long id = Interlocked.Increment(ref nextId_);
            var query = new JsonObject
            {
                ["mode"] = 0,
                ["data"] = new JsonObject { ["id"] = id, ["request"] = new JsonObject { ["method"] = method, ["params"] = parameters } },
            };
            // A plain SynchronizationContext, so continuations the router posts to the current
            // context run on the thread pool.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            Router.OnMessageReceived(query.ToJsonString());
            return id;
        }
    }
}
