extern alias xiaoai;

using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json.Nodes;

namespace Program.Tests
{
    public class XiaoaiPageTests
    {
        /// <summary>
        /// Answers on the main page's posts only; frame answers go elsewhere.
        /// </summary>
        private static JsonNode Data(long id) => XiaoaiHost.Page.Posts.Next(id)["response"]!["data"]!;

        [Fact]
        public void PrivacyConsentIsKeptPerVersionUntilWithdrawn()
        {
            var v1 = new JsonObject { ["version"] = "3.1" };
            // Each request gets a clone because a JsonNode can belong to only one parent; v1
            // itself is never attached.
            Assert.True((bool)Data(XiaoaiHost.Send("request_agree_privacy", v1.DeepClone().AsObject()))["agree_res"]!);
            Assert.True((bool)Data(XiaoaiHost.Send("request_is_client_agree_privacy", v1.DeepClone().AsObject()))["is_client_agree_privacy"]!);
            // Consent given for one version says nothing about another.
            Assert.False((bool)Data(XiaoaiHost.Send("request_is_client_agree_privacy", new JsonObject { ["version"] = "3.2" }))["is_client_agree_privacy"]!);

            // The withdraw's answer is read first, so the following check goes out only after the
            // withdraw was answered.
            XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_withdraw_privacy", v1.DeepClone().AsObject()));
            Assert.False((bool)Data(XiaoaiHost.Send("request_is_client_agree_privacy", v1.DeepClone().AsObject()))["is_client_agree_privacy"]!);
        }

        [Fact]
        public void BrightnessSetIsReadBack()
        {
            XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_set_brightness", new JsonObject { ["value"] = 37 }));

            Assert.Equal(37, (int)Data(XiaoaiHost.Send("request_get_brightness", new JsonObject()))["value"]!);
        }

        [Fact]
        public void DelayedPowerActionRunsAfterItsDelay()
        {
            // The PC settings stand-in logs the power action it is asked for.
            var log = new StringWriter();
            var device = new TextWriterTraceListener(log);
            // Trace.Listeners is shared by the whole process, so the listener is removed in
            // finally.
            Trace.Listeners.Add(device);
            try
            {
                XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_ins_power", new JsonObject { ["intent"] = "SHUTDOWN", ["delay"] = 1 }));
                // With a 1 s delay, nothing is logged yet when the request is answered.
                Assert.DoesNotContain("PCShutdown", log.ToString());

                // Polls for up to 100 × 50 ms = 5 s.
                for (int i = 0; i < 100 && !log.ToString().Contains("PCShutdown"); i++)
                {
                    Thread.Sleep(50);
                }
                Assert.Contains("PCShutdown", log.ToString());
            }
            finally
            {
                Trace.Listeners.Remove(device);
            }
        }

        [Fact]
        public void MediaPlaybackRequestIsAnswered()
        {
            // PlayerManager plays through Windows.Media, which does not run here: the request is
            // followed through the router and the handler with an intent that leaves the player alone.
            Assert.Equal(0, (int)Data(XiaoaiHost.Send("request_ins_playback_controller_operater", new JsonObject { ["intent"] = "" }))["status"]!);
        }

        [Fact]
        public void FailedIntegrityCheckHidesTheWindowWhenThePageLoads()
        {
            // Reading Router runs the host's start, so the services exist before one is looked up.
            _ = XiaoaiHost.Router;
            var window = new System.Windows.Window();
            System.Windows.Application.Current.MainWindow = window;
            try
            {
                // The integrity check calls back the service that registered itself at start.
                xiaoai::RennoRen.Helper.IocHelper.GetService<xiaoai::XiaoaiAgent.Services.UI.Interface.IInfoCheckerService>().OnFail();

                // WebView2 reports the page loaded; the window-state hooks added on the first load need WPF.
                var web = new xiaoai::XiaoaiAgent.Services.UI.Instance.WebViewService();
                // Marked as not the first load, so the window-state hooks are skipped.
                web.GetType().GetField("firstRegister_", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(web, false);
                // Called with a null sender and null event args.
                web.GetType().GetMethod("OnNavigationCompleted", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(web, new object[] { null, null });

                Assert.False(window.IsVisible);
            }
            finally
            {
                // MainHelper is one shared instance; the flag is set back to true for the tests
                // that follow.
                xiaoai::XiaoaiAgent.Helper.MainHelper.GetInstance().IsLegal = true;
            }
        }

        [Fact]
        public void RefreshedTokensArePushedToTheRegisteredId()
        {
            // Persistent, so the registration keeps receiving pushes after its first answer.
            long registered = XiaoaiHost.Send("register_auth_info_changed", new JsonObject(), persistent: true);

            XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_refresh_token", new JsonObject()));

            Assert.False(string.IsNullOrEmpty((string)Data(registered)["access_token"]!));
        }

        [Fact]
        public void VoiceRequestIsAnsweredWithAnInstructionToTheRegisteredId()
        {
            long registered = XiaoaiHost.Send("register_aivs_instruction_update", new JsonObject(), persistent: true);

            Assert.Equal(1, (int)Data(XiaoaiHost.Send("request_post_aivs_request_nlp", new JsonObject { ["query"] = "打开设置" }))["status"]!);

            var instruction = JsonNode.Parse((string)Data(registered)["instruction"]!)!;
            Assert.Equal("打开设置", (string)instruction["payload"]!["text"]!);
        }

        [Fact]
        public void AiServiceStateIsPushedToTheRegisteredId()
        {
            // The first post to this id carries the current state, the second the state after the
            // repair request.
            long registered = XiaoaiHost.Send("register_service_state_changed", new JsonObject());

            Assert.Equal(1, (int)Data(registered)["status"]!);
            XiaoaiHost.Send("request_repair_service", new JsonObject());
            Assert.Equal(1, (int)Data(registered)["status"]!);
        }

        [Fact]
        public void PageAskedForOnTheCommandLineIsPushedToTheRegisteredId()
        {
            long registered = XiaoaiHost.Send("register_navigate_page", new JsonObject(), persistent: true);

            // MainWindow's WM_COPYDATA from a second start with --nav=4.
            xiaoai::RennoRen.Helper.IocHelper.GetService<xiaoai::XiaoaiAgent.Services.UI.Interface.ICommonService>()
                .PostNavigateMsgToWeb(xiaoai::XiaoaiAgent.Services.UI.Instance.CommonService.WebPage.RagPage);

            // RagPage is sent to the page as 4.
            Assert.Equal(4, (int)Data(registered)["page"]!);
        }

        [Fact]
        public void ScreenLockIsPushedToTheRegisteredId()
        {
            long registered = XiaoaiHost.Send("register_session_notify", new JsonObject());
            XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_get_network_status", new JsonObject()));

            xiaoai::RennoRen.Helper.SystemEventsHelper.OnSessionNotifyChange(true);

            Assert.True((bool)Data(registered)["lock_flag"]!);
        }

        [Fact]
        public void VoiceWakeupSettingIsReadBack()
        {
            XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_set_voice_wakeup", new JsonObject { ["open_voice_wake_up"] = true }));

            Assert.True((bool)Data(XiaoaiHost.Send("request_get_voice_wakeup", new JsonObject()))["voice_wake_up"]!);
        }

        [Fact]
        public void AiSearchIsShownOnlyOnTheListedModels()
        {
            var model = AISearchCLR.BusinessHelper.GetInstance().GetPcModel();
            // The expected flag follows this machine's model, so the test holds whether or not the
            // model is listed.
            bool listed = xiaoai::RennoRen.AppConsts.PcModelListSupportAISearch.Contains(model);

            Assert.Equal(listed ? 1 : 0, (int)Data(XiaoaiHost.Send("request_judge_is_show_ai_search", new JsonObject()))["show_flag"]!);
        }

        [Fact]
        public void DeviceLocationIsAnsweredToTheRequest()
        {
            long id = XiaoaiHost.Send("request_get_device_location", new JsonObject());

            Assert.NotNull(Data(id)["status"]);
        }

        [Fact]
        public void SavedImageIsWhereTheCacheIsServedFrom()
        {
            // The tick count in the name keeps earlier runs' files from satisfying the wait.
            string name = $"img{Environment.TickCount64}.png";
            XiaoaiHost.Send("request_save_img", new JsonObject { ["img_encode"] = Convert.ToBase64String(new byte[] { 1, 2, 3 }), ["id"] = name });

            // WebViewService serves /cache/img/ from %LOCALAPPDATA%\MI\XiaoaiAgent\Cache\Img.
            string served = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\MI\XiaoaiAgent\Cache\Img" + @"\" + name;
            // Polls for up to 5 s, since saving happens after the request is answered.
            for (int i = 0; i < 100 && !File.Exists(served); i++)
            {
                Thread.Sleep(50);
            }
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(served));

            // An id with a folder part is saved under its name, in the cache folder.
            XiaoaiHost.Send("request_save_img", new JsonObject { ["img_encode"] = Convert.ToBase64String(new byte[] { 4 }), ["id"] = "other/" + name });
            // The same file is overwritten; its length drops from 3 bytes to 1 once that happens.
            for (int i = 0; i < 100 && File.ReadAllBytes(served).Length != 1; i++)
            {
                Thread.Sleep(50);
            }
            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(served));
        }

        [Fact]
        public void AppCheckFindsTheAppsThatExist()
        {
            // "dotnet" is expected to exist on the machine running the tests; the other name is
            // expected not to.
            long id = XiaoaiHost.Send("request_ins_check_app", new JsonObject { ["apps"] = new JsonArray("dotnet", "no-such-app-xyz") });

            var checks = Data(id)["app_check_list"]!.AsArray();
            Assert.Equal(1, (int)checks[0]!["exist_flag"]!);
            Assert.Equal(0, (int)checks[1]!["exist_flag"]!);
        }

        [Fact]
        public void FileSearchIsHandedToTheSearchBar()
        {
            // The search bar installed beside the agent, as the installer records it: here a script that keeps its arguments.
            var dir = Directory.CreateTempSubdirectory("install").FullName;
            var exe = dir + @"\ZalsaNo.exe";
            var argsFile = Path.Combine(dir, "args.txt");
            File.WriteAllText(exe, $"#!/bin/sh\nprintf '%s\\n' \"$@\" > '{argsFile}'\n");
            // Without the execute bit, the script cannot be started.
            File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // Written to the in-memory registry defined with these tests, where the program looks
            // up the install folder.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\MI\AppInfo\40").SetValue("kInstallPath", dir);

            XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_ins_ai_search", new JsonObject { ["payload"] = new JsonObject { ["name"] = "report" } }));

            for (int i = 0; i < 100 && !File.Exists(argsFile); i++)
            {
                Thread.Sleep(50);
            }
            // The redirect creates the file before printf writes to it, so the test waits briefly
            // before reading.
            Thread.Sleep(100);
            // One argument: the payload as JSON after "--search_file=".
            Assert.Equal("--search_file={\"name\":\"report\"}", File.ReadAllText(argsFile).Trim());
        }

        [Fact]
        public void NetworkStatusIsTheMachines()
        {
            long id = XiaoaiHost.Send("request_get_network_status", new JsonObject());

            // The expected status follows the machine's actual network state.
            Assert.Equal(NetworkInterface.GetIsNetworkAvailable() ? 1 : 0, (int)Data(id)["status"]!);
        }
    }
}
