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
    // XiaoaiAgent's update jobs against servers on 127.0.0.1: the app update, the web hot-fix, the
    // AI model OTA query; and the account they read.
    public class XiaoaiUpdateTests
    {
        private static JsonNode Data(long id) => XiaoaiHost.Page.Posts.Next(id)["response"]!["data"]!;

        [Fact]
        public void NewerAppVersionIsOfferedAndDownloaded()
        {
            var package = new byte[200_000];
            bool ready = false;
            using var server = new LocalServer(request => !ready ? (404, Array.Empty<byte>())
                : request.Url!.AbsolutePath == "/manifest.json"
                    ? (200, Encoding.UTF8.GetBytes($"{{\"version\":\"9.9.9\",\"change_logs\":\"fixes\",\"url\":\"XiaoaiAgent_Setup.exe\",\"size\":{package.Length}}}"))
                    : (200, package));
            string cache = Path.Combine(Path.GetTempPath(), "XiaoaiAgentUpdate", "40");
            if (Directory.Exists(cache))
            {
                Directory.Delete(cache, true);
            }
            Environment.SetEnvironmentVariable("XIAOAI_UPDATE_MANIFEST_URL", server.Url + "manifest.json");
            long state = XiaoaiHost.Send("register_update_state", new JsonObject(), persistent: true);
            XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_agree_privacy", new JsonObject { ["version"] = "3.1" }));

            // Consent starts the automatic check (once a run): it finds no manifest yet and ends.
            Thread.Sleep(1000);
            ready = true;
            XiaoaiHost.Send("request_settings_app_update", new JsonObject());
            var check = Data(state);
            Assert.True((bool)check["has_update"]!);
            Assert.Equal("9.9.9", (string)check["version"]!);

            XiaoaiHost.Send("request_start_download_update", new JsonObject { ["silent"] = false });
            Assert.Equal("download_progress", (string)Data(state)["type"]!);
            JsonNode result;
            while ((string)(result = Data(state))["type"]! == "download_progress")
            {
            }
            Assert.Equal("download_result", (string)result["type"]!);
            Assert.True((bool)result["success"]!);
            Environment.SetEnvironmentVariable("XIAOAI_UPDATE_MANIFEST_URL", null);
        }

        [Fact]
        public void NewerWebPackageIsDownloadedVerifiedAndUnpackedForSignedInUser()
        {
            // The shipped page beside the program, and a newer one on the server.
            string dist = Path.Combine(AppContext.BaseDirectory, "dist");
            Directory.CreateDirectory(dist);
            File.WriteAllText(Path.Combine(dist, "fe-pkg.json"), "{\"version\":\"1.0.0\"}");
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("dist/index.html").Open()))
            {
                writer.Write("<html>1.2.0</html>");
            }
            byte[] package = zip.ToArray();
            string hash = Convert.ToHexString(SHA256.HashData(package));
            using var server = new LocalServer(request => request.Url!.AbsolutePath == "/version.json"
                ? (200, Encoding.UTF8.GetBytes($"{{\"code\":0,\"data\":{{\"version\":\"1.2.0\",\"url\":\"http://{request.Url.Authority}/web.zip\",\"hash\":\"{hash}\",\"changelog\":\"\"}}}}"))
                : (200, package));
            string localData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string unpacked = localData + "\\MI\\XiaoaiAgent\\OTA\\1.2.0";
            if (Directory.Exists(unpacked))
            {
                Directory.Delete(unpacked, true);
            }
            Environment.SetEnvironmentVariable("XIAOAI_HOTFIX_VERSION_URL", server.Url + "version.json");

            XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_login", new JsonObject()));
            // As App.InitApp: the check runs a minute later, for a signed-in user.
            XiaoaiAgent.Services.UI.Instance.WebHotFixService.GetInstance().Init();

            for (int i = 0; i < 180 && !File.Exists(unpacked + "/dist/index.html"); i++)
            {
                Thread.Sleep(500);
            }
            Assert.Equal("<html>1.2.0</html>", File.ReadAllText(unpacked + "/dist/index.html"));
            Environment.SetEnvironmentVariable("XIAOAI_HOTFIX_VERSION_URL", null);
            File.Delete(Path.Combine(dist, "fe-pkg.json"));
            Directory.Delete(unpacked, true);
            File.Delete(localData + "\\MI\\XiaoaiAgent\\updates\\1.2.0.zip");
        }

        [Fact]
        public async Task ModelUpdateIsFoundByTheOtaQuery()
        {
            string? sign = null;
            using var server = new LocalServer(request =>
            {
                // a form with one field, data: base64 of {body, head{sign, data}}
                string form = new StreamReader(request.InputStream).ReadToEnd();
                string data = Regex.Match(form, "\r\n\r\n([A-Za-z0-9+/=]+)\r\n").Groups[1].Value;
                sign = (string)JsonNode.Parse(Convert.FromBase64String(data))!["head"]!["sign"]!;
                return (200, Encoding.UTF8.GetBytes("{\"modules\":[{\"latestVer\":{\"version\":\"2.0\",\"strategy\":{\"installStrategy\":1,\"installParams\":\"/S\"}," +
                    "\"packages\":[{\"fileSize\":4,\"md5\":\"\",\"mirrors\":[\"http://127.0.0.1/m.exe\"],\"fileName\":\"m.exe\"}]}}]}"));
            });
            Environment.SetEnvironmentVariable("XIAOAI_OTA_REQUEST_URL", server.Url);
            Environment.SetEnvironmentVariable("XIAOAI_OTA_APP_ID", "ota-sign");
            var downloader = new XiaoaiAgent.Services.Business.Instance.UltimateDownloader();

            Assert.True(await downloader.UpgradeExecute(xiaoai::RennoRen.AppConsts.AiSpaceSetUpAppId, ""));
            Assert.Equal("ota-sign", sign);
            Assert.Equal("/S", downloader.GetInstallParamsOfAppId(xiaoai::RennoRen.AppConsts.AiSpaceSetUpAppId));
            Environment.SetEnvironmentVariable("XIAOAI_OTA_REQUEST_URL", null);
            Environment.SetEnvironmentVariable("XIAOAI_OTA_APP_ID", null);
        }

        [Fact]
        public void LogoutIsPushedToTheRegisteredId()
        {
            long registered = XiaoaiHost.Send("register_login_changed", new JsonObject(), persistent: true);
            var config = XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_set_auth_config", new JsonObject { ["clientId"] = "2882303761517" }));
            Assert.Equal(0, (int)config["response"]!["code"]!);

            XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_logout", new JsonObject()));
            while ((int)Data(registered)["is_login"]! != 0)
            {
            }
            XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_login", new JsonObject()));
        }
    }

    // A web server on 127.0.0.1 for one test: each request is answered with handle(request).
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener_ = new();
        public readonly string Url;

        public LocalServer(Func<HttpListenerRequest, (int status, byte[] body)> handle)
        {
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
                        context = await listener_.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    try
                    {
                        var (status, body) = handle(context.Request);
                        context.Response.StatusCode = status;
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body);
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        context.Response.Abort();
                    }
                }
            });
        }

        public void Dispose() => listener_.Close();
    }
}
