extern alias xiaoai;

using System.Collections;
using System.Reflection;
using System.Text.Json.Nodes;
using AISearchCLR;
using XiaoaiAgentCLR;
using XiaoaiAgent = xiaoai::XiaoaiAgent;
using DocCtrl = xiaoai::RennoRen.DocCtrl;
using SearchPage = xiaoai::RennoRen.Services.UI.Interface.IWebViewService;
using XiaoaiIocHelper = xiaoai::RennoRen.Helper.IocHelper;

namespace Program.Tests
{
    public class XiaoaiFrameTests
    {
        /// <summary>
        /// Takes the next post answering id and returns its response.data.
        /// </summary>
        private static JsonNode Data(PagePosts posts, long id) => posts.Next(id)["response"]!["data"]!;

        private static JsonNode Data(long id) => Data(XiaoaiHost.Page.Posts, id);

        /// <summary>
        /// Each call uses a fresh temporary folder holding empty files, so a search sees only the
        /// names given here.
        /// </summary>
        private static string SearchFolder(params string[] names)
        {
            var dir = Directory.CreateTempSubdirectory("agent-search").FullName;
            foreach (var name in names)
            {
                File.WriteAllText(Path.Combine(dir, name), "");
            }
            SearchBusinessCLRWrapper.GetInstance().HandleSearchPathUpdate(false, dir);
            return dir;
        }

        /// <summary>
        /// Flattens every group in file_list into bare file names.
        /// </summary>
        private static IEnumerable<string> FoundNames(JsonNode data) => data["file_list"]!.AsArray()
            .SelectMany(group => group!["files"]!.AsArray()).Select(file => Path.GetFileName((string)file!["file_path"]!));

        [Fact]
        public void MigrationMovesTheDataFolderWithProgressAndACancelIsAnswered()
        {
            var root = Directory.CreateTempSubdirectory("aidata").FullName;
            // Set before migration_prepare, so the KB folder made below is the one that gets
            // moved.
            Environment.SetEnvironmentVariable("XIAOAI_MIGRATION_SOURCE_ROOT", root);
            var source = Directory.CreateDirectory(Path.Combine(root, "KB")).FullName;
            File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(source, "b.txt"), "beta!");
            var target = Directory.CreateTempSubdirectory("aidata-target").FullName;
            // Builds a new array on each call because a JsonNode can have only one parent; reusing
            // one array in a second request would throw.
            var items = () => new JsonArray((int)CsMigrationItemType.KB);

            var prepared = Data(XiaoaiHost.Send("migration_prepare", new JsonObject { ["job_id"] = "j1", ["items"] = items(), ["target_root"] = target }));
            // 10 is the five bytes of "alpha" plus the five of "beta!".
            Assert.Equal(10, (long)prepared["items"]![0]!["size_bytes"]!);
            long start = XiaoaiHost.Send("migration_start", new JsonObject { ["job_id"] = "j1" });
            Assert.Equal((int)CsMigrationStage.COPY, (int)Data(start)["stage"]!);
            // Posts without "success" are progress; the loop stops at the first post that carries
            // it.
            JsonNode result;
            while ((result = Data(start))["success"] == null)
            {
            }

            Assert.True((bool)result["success"]!);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "KB", "a.txt")));
            // Moving removes the source folder.
            Assert.False(Directory.Exists(source));
            var query = Data(XiaoaiHost.Send("migration_query", new JsonObject { ["items"] = items() }));
            // After the move, the item's source path is reported in the target.
            Assert.Equal(Path.Combine(target, "KB"), (string)query["items"]![0]!["source_path"]!);

            // A second job to the original root, canceled before it starts; its final stage is
            // posted to the prepare id.
            long again = XiaoaiHost.Send("migration_prepare", new JsonObject { ["job_id"] = "j2", ["items"] = items(), ["target_root"] = root });
            Assert.Equal(0, (int)Data(again)["status"]!);
            XiaoaiHost.Send("migration_cancel", new JsonObject { ["job_id"] = "j2" });
            Assert.Equal((int)CsMigrationStage.CANCELED, (int)Data(again)["final_stage"]!);
        }

        [Fact]
        public void SearchInTheAgentsSearchFrameIsAnsweredToTheFrame()
        {
            SearchFolder("omega plan.txt", "other.txt");
            var router = new XiaoaiAgent.JSNativeInterop.AISearchWebMsgRouter();
            router.Init();

            // Taken from NextId so the id never collides with ids that Send hands out.
            long id = XiaoaiHost.NextId();
            router.OnMessageReceived(XiaoaiHost.Query(id, "search", new JsonObject { ["text"] = "omega" }));

            // The answer lands in the search frame's posts, not the main page's.
            Assert.Equal(new[] { "omega plan.txt" }, FoundNames(Data(XiaoaiHost.SearchFrame.Posts, id)));
        }

        [Fact]
        public void ShortcutCheckIsAnsweredToTheMainPage()
        {
            long id = XiaoaiHost.Send("check_shortcut_key_conflicts", new JsonObject { ["hot_key_type"] = 0, ["hot_key"] = "Alt+Tab" });

            Assert.False((bool)Data(id)["normal_flag"]!);

            Data(XiaoaiHost.Send("set_ai_search_bar_short_cut_option", new JsonObject { ["hot_key"] = "Ctrl+Alt+K" }));
            Assert.Equal("Ctrl+Alt+K", (string)Data(XiaoaiHost.Send("get_ai_search_bar_short_cut_option", new JsonObject()))["hot_key"]!);
        }

        // What comes back on the MiClaw search topic other than requests.
        private class ClawAnswers : MiClawUICLRWrapper
        {
            public readonly PagePosts Posts = new();

            public void OnClawMessageReceived(string topic, string msg)
            {
                // Only messages that carry an id are kept.
                if (topic == ClawMessageTopic.kXiaoaiSearchTopic && JsonNode.Parse(msg)!["id"] != null)
                {
                    Posts.Add(msg);
                }
            }
        }

        // The agent's container with MiClaw mode's search page service in place of the frame.
        private class MiClawServices(IServiceProvider services, object searchPage) : IServiceProvider
        {
            /// <summary>
            /// Only the search page service is swapped; every other type comes from the original
            /// container.
            /// </summary>
            public object? GetService(Type serviceType) => serviceType == typeof(SearchPage) ? searchPage : services.GetService(serviceType);
        }

        [Fact]
        public void SearchRelayedOverTheMiClawTopicIsAnsweredOnIt()
        {
            SearchFolder("sigma notes.txt", "other.txt");
            // The search page type that MiClaw mode registers, created directly rather than taken
            // from the normal container.
            var type = XiaoaiAgent.ServiceRegistry.Create(true).Single(d => d.ServiceType == typeof(SearchPage)).ImplementationType!;
            var claw = (SearchPage)Activator.CreateInstance(type)!;
            claw.Init();
            var answers = new ClawAnswers();
            MiClawBusinessCLRWrapper.GetInstance().AddMiClawUICLRWrapperPtr(answers);
            // The static Services property is set through reflection, with a null target.
            var services = typeof(XiaoaiIocHelper).GetProperty(nameof(XiaoaiIocHelper.Services))!;
            var normal = XiaoaiIocHelper.Services;
            services.SetValue(null, new MiClawServices(normal, claw));
            try
            {
                long id = XiaoaiHost.NextId();
                MiClawBusinessCLRWrapper.GetInstance().NotifyToClaw(ClawMessageTopic.kXiaoaiSearchTopic,
                    XiaoaiHost.Query(id, "search", new JsonObject { ["text"] = "sigma" }));

                Assert.Equal(new[] { "sigma notes.txt" }, FoundNames(Data(answers.Posts, id)));
            }
            finally
            {
                // Restored even when an assertion fails, so later tests resolve from the normal
                // container.
                services.SetValue(null, normal);
            }
        }

        [Fact]
        public void FinishedScreenCaptureIsPostedToTheRegisteredPage()
        {
            long registered = XiaoaiHost.Send("register_screen_capture", new JsonObject(), persistent: true);
            var capture = XiaoaiAgent.Services.UI.Instance.ScreenCaptureService.GetInstance();
            // Waits up to 10 s for the registration to reach the capture service; finishing
            // earlier would leave no id to post the result to.
            Assert.True(SpinWait.SpinUntil(() => capture.ScreenCaptureReqId == registered, 10000));

            // ScreenCapture.exe's WM_COPYDATA (id 5: the image path), handled on the window's thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(() => capture.OnScreenCaptureFinished(@"C:\Users\me\AppData\Local\Temp\capture_0101.png"));

            var data = Data(registered);
            Assert.Equal(0, (int)data["status"]!);
            // Only the file name is passed on, without its folder.
            Assert.Equal("capture_0101.png", (string)data["path"]!);
        }

        [Fact]
        public void DocumentsGoToTheirOfficeHandlerByExtension()
        {
            // Reads a private field by name, so renaming it breaks this test.
            var handlers = (IDictionary)typeof(DocCtrl.DocCtrlRouter).GetField("dicDocCtrlHandlers_", BindingFlags.NonPublic | BindingFlags.Instance)!
                .GetValue(DocCtrl.DocCtrlRouter.GetInstance())!;
            var expected = new[] { ("a.docx", typeof(DocCtrl.MsWord)), ("b.pptx", typeof(DocCtrl.MsPowerPoint)), ("c.xlsx", typeof(DocCtrl.MsExcel)), ("d.pdf", typeof(DocCtrl.PdfOperate)) };

            foreach (var (file, handler) in expected)
            {
                Assert.IsType(handler, ((DocCtrl.DocHandleInfo)handlers[DocCtrl.DocCtrlRouter.GetDocType(file)]!).pDocOperation);
            }
            // An extension with no handler maps to kInvalid.
            Assert.Equal(DocCtrl.DocType.kInvalid, DocCtrl.DocCtrlRouter.GetDocType("e.txt"));
        }
    }
}
