extern alias xiaoai;

using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using XiaoaiAgent = xiaoai::XiaoaiAgent;

namespace Program.Tests
{
    // XiaoaiAgent's update jobs against servers on 127.0.0.1: the app update, the web hot-fix (for a
    // signed-in account), the offline AI model download; and the account sign-in they read.
    public class XiaoaiUpdateTests
    {
        private static JsonNode Data(long id) => XiaoaiHost.Page.Posts.Next(id)["response"]!["data"]!;

        [Fact]
        public void NewerAppVersionIsOfferedAndDownloaded()
        {
            var package = new byte[200_000];
            bool ready = false;
            int packages = 0;
            using var held = new ManualResetEventSlim();
            // Until ready, every request gets 404. After that, package requests 1 and 3 are
            // answered at once. Requests 2 and 4 wait on held for up to 30 s and then get 503.
            using var server = new LocalServer(request => !ready ? (404, Array.Empty<byte>())
                : request.Url!.AbsolutePath == "/manifest.json"
                    ? (200, Encoding.UTF8.GetBytes($"{{\"version\":\"9.9.9\",\"change_logs\":\"fixes\",\"url\":\"XiaoaiAgent_Setup.exe\",\"size\":{package.Length}}}"))
                    // The download after each probe is held until the test lets it go.
                    : (Interlocked.Increment(ref packages) is not (2 or 4) || held.Wait(30_000) ? 200 : 503, package));
            // Removes what an earlier run left in this folder, so nothing from it is found there.
            string cache = Path.Combine(Path.GetTempPath(), "XiaoaiAgentUpdate", "40");
            if (Directory.Exists(cache))
            {
                Directory.Delete(cache, true);
            }
            // Cleared again at the end of the test.
            Environment.SetEnvironmentVariable("XIAOAI_UPDATE_MANIFEST_URL", server.Url + "manifest.json");
            // Update states arrive as posts on this id; each Data(state) takes the next one.
            long state = XiaoaiHost.Send("register_update_state", new JsonObject(), persistent: true);
            XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_agree_privacy", new JsonObject { ["version"] = "3.1" }));

            // Consent starts the automatic check (once a run): it finds no manifest yet and ends.
            Thread.Sleep(1000);
            // Set after a second, so the automatic check has already met 404.
            ready = true;
            // The check's result comes back on the registered id, not on this request's.
            XiaoaiHost.Send("request_settings_app_update", new JsonObject());
            Assert.True((bool)Data(state)["has_update"]!);

            // A download cancelled while the server holds the package is confirmed to the page.
            XiaoaiHost.Send("request_start_download_update", new JsonObject { ["silent"] = false });
            // Gives the download time to reach the held request before it is cancelled.
            Thread.Sleep(500);
            XiaoaiHost.Send("request_cancel_download_update", new JsonObject());
            Assert.Equal("download_cancelled", (string)Data(state)["type"]!);

            XiaoaiHost.Send("request_settings_app_update", new JsonObject());
            var check = Data(state);
            Assert.True((bool)check["has_update"]!);
            Assert.Equal("9.9.9", (string)check["version"]!);

            // The download asked for while a silent one is held takes its place.
            XiaoaiHost.Send("request_start_download_update", new JsonObject { ["silent"] = true });
            Thread.Sleep(500);
            XiaoaiHost.Send("request_start_download_update", new JsonObject { ["silent"] = false });
            // The first post after the second start is already progress.
            Assert.Equal("download_progress", (string)Data(state)["type"]!);
            JsonNode result;
            // Skips every progress post until a post of another type arrives.
            while ((string)(result = Data(state))["type"]! == "download_progress")
            {
            }
            Assert.Equal("download_result", (string)result["type"]!);
            Assert.True((bool)result["success"]!);
            // Releases requests still waiting on held rather than leaving them to wait out the 30
            // s.
            held.Set();
            Environment.SetEnvironmentVariable("XIAOAI_UPDATE_MANIFEST_URL", null);
        }

        [Fact]
        public void NewerWebPackageIsUnpackedAndLoadedAtTheNextStart()
        {
            // The shipped page beside the program, and a newer one on the server.
            string dist = Path.Combine(AppContext.BaseDirectory, "dist");
            Directory.CreateDirectory(dist);
            // Shipped version 1.0.0 is older than the 1.2.0 served.
            File.WriteAllText(Path.Combine(dist, "fe-pkg.json"), "{\"version\":\"1.0.0\"}");
            // The font installed beside the program, which the served page needs.
            string font = Path.Combine(AppContext.BaseDirectory, @"Assets\font", "MiSansVF.ttf");
            Directory.CreateDirectory(Path.GetDirectoryName(font)!);
            // Contents "font" are checked to arrive unchanged in the unpacked page.
            File.WriteAllText(font, "font");
            var zip = new MemoryStream();
            // leaveOpen keeps zip readable. The archive must be disposed before ToArray so its
            // directory is written.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("dist/index.html").Open()))
            {
                writer.Write("<html>1.2.0</html>");
            }
            byte[] package = zip.ToArray();
            // Convert.ToHexString gives upper-case hex, and the server sends it as is.
            string hash = Convert.ToHexString(SHA256.HashData(package));
            // version.json points at web.zip on the same host and port; every other path gets the
            // package.
            using var server = new LocalServer(request => request.Url!.AbsolutePath == "/version.json"
                ? (200, Encoding.UTF8.GetBytes($"{{\"code\":0,\"data\":{{\"version\":\"1.2.0\",\"url\":\"http://{request.Url.Authority}/web.zip\",\"hash\":\"{hash}\",\"changelog\":\"\"}}}}"))
                : (200, package));
            // Cleared so leftovers from an earlier run cannot satisfy the wait below.
            string unpacked = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MI\\XiaoaiAgent\\OTA\\1.2.0";
            if (Directory.Exists(unpacked))
            {
                Directory.Delete(unpacked, true);
            }
            const string hotfixKey = @"Software\MI\XiaoaiAgent\Hotfix";
            XiaoaiAgent.Helper.LocalSettingsHelper.WriteValue(hotfixKey, "WebHotfixVersionUrl", server.Url + "version.json");
            // Signs in first, because the hot-fix is only for a signed-in account.
            XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_login", new JsonObject()));

            // As App.InitApp: the check runs a minute later, for a signed-in user.
            var hotfix = XiaoaiAgent.Services.UI.Instance.WebHotFixService.GetInstance();
            hotfix.Init();
            string servedFont = Path.Combine(unpacked + "/dist", @"Assets\font", "MiSansVF.ttf");
            // Up to 180 × 500 ms = 90 s, past the check's one-minute delay. It stops once the
            // version is recorded and the font is in place.
            for (int i = 0; i < 180 && (XiaoaiAgent.Helper.LocalSettingsHelper.ReadValueWithDefault(hotfixKey, "WebHotfixVersion", "") != "1.2.0" || !File.Exists(servedFont)); i++)
            {
                Thread.Sleep(500);
            }

            Assert.True(hotfix.UseUpdatePackage());
            Assert.Equal(unpacked + "/dist", hotfix.GetWebResDir());
            Assert.Equal("<html>1.2.0</html>", File.ReadAllText(unpacked + "/dist/index.html"));
            Assert.Equal("font", File.ReadAllText(servedFont));
            File.Delete(Path.Combine(dist, "fe-pkg.json"));
            Directory.Delete(unpacked, true);
        }

        [Fact]
        public void OfflineModelPackageIsDownloadedInRangesAndVerified()
        {
            var package = Encoding.UTF8.GetBytes("offline model package");
            string md5 = Convert.ToHexString(MD5.HashData(package));
            using var server = new LocalServer(request =>
            {
                // POST is the OTA query; every other request is a package download.
                if (request.HttpMethod == "POST")
                {
                    // The OTA query, a form field "data": base64 of {body{modules[{moduleName}]}, head{sign}}.
                    string form = new StreamReader(request.InputStream).ReadToEnd();
                    // The base64 value sits between the part's blank line and its closing CRLF.
                    var query = JsonNode.Parse(Convert.FromBase64String(Regex.Match(form, "\r\n\r\n([A-Za-z0-9+/=]+)\r\n").Groups[1].Value))!;
                    // Modules are listed only for this module name and the sign written below; any
                    // other query gets an empty list.
                    bool space = (string)query["body"]!["modules"]![0]!["moduleName"]! == xiaoai::RennoRen.AppConsts.AiSpaceSetUpAppId
                        && (string)query["head"]!["sign"]! == "ota-sign";
                    return (200, Encoding.UTF8.GetBytes(!space ? "{\"modules\":[]}"
                        : "{\"modules\":[{\"latestVer\":{\"version\":\"2.0\",\"strategy\":{\"installStrategy\":1,\"installParams\":\"/S\"}," +
                          $"\"packages\":[{{\"fileSize\":{package.Length},\"md5\":\"{md5}\",\"mirrors\":[\"http://{request.Url!.Authority}/space.exe\"],\"fileName\":\"space.exe\"}}]}}}}]}}"));
                }
                // Range ends are inclusive, hence the +1. "bytes=0-9" gives the first 10 bytes
                // with status 206.
                var range = Regex.Match(request.Headers["Range"] ?? "", @"bytes=(\d+)-(\d+)");
                return range.Success
                    ? (206, package[int.Parse(range.Groups[1].Value)..(int.Parse(range.Groups[2].Value) + 1)])
                    : (200, package);
            });
            using var failing = new LocalServer(_ => (500, Array.Empty<byte>()));
            string path = XiaoaiAgent.Helper.LocalSettingsHelper.s_registerPathOfXiaoaiAgent;
            // The first attempt goes to a server that answers 500 to everything.
            XiaoaiAgent.Helper.LocalSettingsHelper.WriteValue(path, "ota_request_url", failing.Url);
            XiaoaiAgent.Helper.LocalSettingsHelper.WriteValue(path, "ota_app_id", "ota-sign");
            // Where the downloader keeps its progress and renames the checked package (its own path forms).
            string temp = Path.GetTempPath() + @"MI\AIModelSpaceTMPX\";
            // Removes progress and a package from an earlier run so the download starts from
            // nothing.
            File.Delete(temp + "download.meta");
            File.Delete(temp + @"\AIModelSpace_Setup.exe");

            // Download states arrive as posts on this id; each Data(registered) takes the next
            // one.
            long registered = XiaoaiHost.Send("register_download_offline_large_model", new JsonObject(), persistent: true);
            XiaoaiHost.Send("request_start_or_pause_download_offline_large_model", new JsonObject { ["start_or_pause_flag"] = 1 });

            // A failed update check ends the download (3) as a network failure (-1), not as "no update needed".
            JsonNode state;
            // Skips started (0) and downloading (1) states until the download ends.
            while ((int)(state = Data(registered))["status"]! is 0 or 1)
            {
            }
            Assert.Equal(3, (int)state["status"]!);
            Assert.Equal(-1, (int)state["error_code"]!);

            // The second start goes to the working server.
            XiaoaiAgent.Helper.LocalSettingsHelper.WriteValue(path, "ota_request_url", server.Url);
            XiaoaiHost.Send("request_start_or_pause_download_offline_large_model", new JsonObject { ["start_or_pause_flag"] = 1 });

            // Started (0), downloading (1) with percents, then installing (4) once the package is checked.
            while ((int)(state = Data(registered))["status"]! is 0 or 1)
            {
            }
            Assert.Equal(4, (int)state["status"]!);
            Assert.Equal(0, (int)state["error_code"]!);
            Assert.Equal(package, File.ReadAllBytes(temp + @"\AIModelSpace_Setup.exe"));
            File.Delete(temp + @"\AIModelSpace_Setup.exe");
        }

        [Fact]
        public void SignOutAndSignInArePushedToTheRegisteredId()
        {
            long registered = XiaoaiHost.Send("register_login_changed", new JsonObject(), persistent: true);
            var config = XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_set_auth_config", new JsonObject { ["clientId"] = "2882303761517" }));
            Assert.Equal(0, (int)config["response"]!["code"]!);

            XiaoaiHost.Send("request_logout", new JsonObject());
            // Earlier states may still be queued, so posts are skipped until one shows signed out.
            while ((int)Data(registered)["is_login"]! != 0)
            {
            }
            XiaoaiHost.Send("request_login", new JsonObject());
            JsonNode login;
            while ((int)(login = Data(registered))["is_login"]! != 1)
            {
            }
            Assert.Equal("10001", (string)login["user_id"]!);
            // The service logs the account masked: an id no longer than the kept head and tail is masked whole.
            Assert.Equal("*****", xiaoai::StringMasking.Mask("10001", 3, 2, '*'));
        }
    }

    // A web server on 127.0.0.1 for one test: each request is answered with handle(request).
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener_ = new();
        public readonly string Url;

        public LocalServer(Func<HttpListenerRequest, (int status, byte[] body)> handle)
        {
            // Port 0 makes the system pick a free loopback port, which the listener then takes.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener_.Prefixes.Add(Url);
            listener_.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        // Throws once Dispose closes the listener, which ends this loop.
                        context = await listener_.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // Each request on its own, so that a held one does not hold the next.
                    _ = Task.Run(() =>
                    {
                        try
                        {
                            var (status, body) = handle(context.Request);
                            context.Response.StatusCode = status;
                            // The length is set before writing, and for HEAD too, where no body
                            // follows.
                            context.Response.ContentLength64 = body.Length;
                            if (context.Request.HttpMethod != "HEAD")
                            {
                                context.Response.OutputStream.Write(body);
                            }
                            context.Response.Close();
                        }
                        catch (Exception)
                        {
                            // Resets the connection when the handler throws or the reply cannot be
                            // sent.
                            context.Response.Abort();
                        }
                    });
                }
            });
        }

        public void Dispose() => listener_.Close();
    }
}
