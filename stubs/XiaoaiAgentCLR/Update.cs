// Stand-in for the update client behind XiaoaiAgentCLR.UpdateBusinessCLRWrapper (the maker's update
// service is not part of this repository): a small working replacement. The update manifest is read
// from the URL in the environment setting XIAOAI_UPDATE_MANIFEST_URL, a JSON object
//   {"version":"1.2.3","change_logs":"...","can_skip":true,"url":"setup.exe","size":12345}
// ("url" may be relative to the manifest; "size" is optional and, when given, checks the download).
// The package is downloaded into the temp folder (XiaoaiAgentUpdate\<appId>\<version>\) with progress;
// an already complete package is reported at once without progress. Installing starts the downloaded
// installer. No setting, an unreachable manifest or a bad manifest reports OnManualCheckTimeout.
// GetIgnoreUpdate is true only when the environment setting XIAOAI_UPDATE_IGNORE is "1" or "true".
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;

namespace XiaoaiAgentCLR
{
    public interface UpdateUICLRWrapper
    {
        void OnAutoInstallUpdate(int appID, string version, string change_logs, bool can_skip);
        void OnManualCheckUpdate(int appID, string version, string change_logs, bool can_skip);
        void OnManualCheckTimeout(int appID);
        void OnManualRequestPackege(int appID, bool result);
        void OnManualRequestPackegeProcess(int appID, double total, double now);
        void OnInstallFinished(int appID, bool status);
        void OnManualRequestCancel(int appID);
        void OnConnected();
        void OnDisconnected();
        void OnServerUpdateReady();
    }

    public class UpdateBusinessCLRWrapper
    {
        private class UpdateManifest
        {
            public string version;
            public string change_logs;
            public bool can_skip;
            public Uri url;
            public long size;
            public string package_path;
        }

        private static readonly UpdateBusinessCLRWrapper instance_ = new();
        private static readonly HttpClient http_ = new() { Timeout = TimeSpan.FromSeconds(30) };
        private readonly object lock_ = new();
        private readonly List<UpdateUICLRWrapper> uis_ = new();
        private readonly Dictionary<int, UpdateManifest> manifests_ = new();
        private readonly Dictionary<int, CancellationTokenSource> downloads_ = new();

        public static UpdateBusinessCLRWrapper GetInstance() => instance_;

        // The client runs in this process, so it is connected and ready as soon as a UI registers.
        public void SetCSUI(UpdateUICLRWrapper ui)
        {
            lock (lock_)
            {
                uis_.Add(ui);
            }
            Task.Run(() =>
            {
                ui.OnConnected();
                ui.OnServerUpdateReady();
            });
        }

        public void CheckUpdateInfo(int appId)
        {
            Task.Run(async () =>
            {
                UpdateManifest manifest = await FetchManifestAsync(appId);
                if (manifest == null)
                {
                    Each(ui => ui.OnManualCheckTimeout(appId));
                    return;
                }
                lock (lock_)
                {
                    manifests_[appId] = manifest;
                }
                Each(ui => ui.OnManualCheckUpdate(appId, manifest.version, manifest.change_logs, manifest.can_skip));
            });
        }

        public void RequestPackege(int appId)
        {
            UpdateManifest manifest;
            var cts = new CancellationTokenSource();
            lock (lock_)
            {
                manifests_.TryGetValue(appId, out manifest);
                if (manifest != null)
                {
                    downloads_[appId] = cts;
                }
            }
            if (manifest == null)
            {
                Task.Run(() => Each(ui => ui.OnManualRequestPackege(appId, false)));
                return;
            }
            Task.Run(() => DownloadAsync(appId, manifest, cts));
        }

        public void CancelRequestPackage(int appId)
        {
            lock (lock_)
            {
                if (downloads_.Remove(appId, out CancellationTokenSource cts))
                {
                    cts.Cancel();
                }
            }
            // The transfer is stopped; the caller hears of it before this returns.
            Each(ui => ui.OnManualRequestCancel(appId));
        }

        public void InstallPackege(int appId)
        {
            Task.Run(() =>
            {
                UpdateManifest manifest;
                lock (lock_)
                {
                    manifests_.TryGetValue(appId, out manifest);
                }
                bool started = false;
                if (manifest != null && IsComplete(manifest))
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo(manifest.package_path) { UseShellExecute = true })?.Dispose();
                        started = true;
                    }
                    catch (Exception)
                    {
                    }
                }
                Each(ui => ui.OnInstallFinished(appId, started));
            });
        }

        public bool GetIgnoreUpdate()
        {
            string value = Environment.GetEnvironmentVariable("XIAOAI_UPDATE_IGNORE") ?? "";
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        private static async Task<UpdateManifest> FetchManifestAsync(int appId)
        {
            string manifestUrl = Environment.GetEnvironmentVariable("XIAOAI_UPDATE_MANIFEST_URL");
            if (string.IsNullOrEmpty(manifestUrl))
            {
                return null;
            }
            try
            {
                var baseUri = new Uri(manifestUrl);
                using JsonDocument doc = JsonDocument.Parse(await http_.GetStringAsync(baseUri));
                JsonElement root = doc.RootElement;
                string version = root.GetProperty("version").GetString();
                if (!Version.TryParse(version, out _))
                {
                    return null;
                }
                var url = new Uri(baseUri, root.GetProperty("url").GetString());
                string fileName = Path.GetFileName(url.LocalPath);
                return new UpdateManifest
                {
                    version = version,
                    change_logs = root.TryGetProperty("change_logs", out JsonElement logs) ? logs.GetString() : "",
                    can_skip = root.TryGetProperty("can_skip", out JsonElement skip) && skip.GetBoolean(),
                    url = url,
                    size = root.TryGetProperty("size", out JsonElement size) ? size.GetInt64() : 0,
                    package_path = Path.Combine(Path.GetTempPath(), "XiaoaiAgentUpdate", appId.ToString(), version,
                        string.IsNullOrEmpty(fileName) ? "setup.exe" : fileName),
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool IsComplete(UpdateManifest manifest)
        {
            var file = new FileInfo(manifest.package_path);
            return file.Exists && (manifest.size <= 0 || file.Length == manifest.size);
        }

        private async Task DownloadAsync(int appId, UpdateManifest manifest, CancellationTokenSource cts)
        {
            bool ok = false;
            string partPath = manifest.package_path + "." + Guid.NewGuid().ToString("N") + ".part";
            try
            {
                if (!IsComplete(manifest))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(manifest.package_path));
                    using HttpResponseMessage response = await http_.GetAsync(manifest.url, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                    response.EnsureSuccessStatusCode();
                    long total = response.Content.Headers.ContentLength ?? manifest.size;
                    long step = Math.Max(total / 100, 1);
                    long now = 0;
                    long reported = 0;
                    await using (Stream input = await response.Content.ReadAsStreamAsync(cts.Token))
                    await using (FileStream output = File.Create(partPath))
                    {
                        var buffer = new byte[81920];
                        int read;
                        while ((read = await input.ReadAsync(buffer, cts.Token)) > 0)
                        {
                            await output.WriteAsync(buffer.AsMemory(0, read), cts.Token);
                            now += read;
                            if (now - reported >= step || now == total)
                            {
                                reported = now;
                                Each(ui => ui.OnManualRequestPackegeProcess(appId, total, reported));
                            }
                        }
                    }
                    cts.Token.ThrowIfCancellationRequested();
                    File.Move(partPath, manifest.package_path, true);
                }
                ok = IsComplete(manifest);
            }
            catch (Exception)
            {
                ok = false;
            }
            finally
            {
                if (File.Exists(partPath))
                {
                    File.Delete(partPath);
                }
            }

            bool cancelled;
            lock (lock_)
            {
                cancelled = cts.IsCancellationRequested;
                if (downloads_.TryGetValue(appId, out CancellationTokenSource current) && current == cts)
                {
                    downloads_.Remove(appId);
                }
            }
            // A cancelled download was answered by CancelRequestPackage.
            if (!cancelled)
            {
                Each(ui => ui.OnManualRequestPackege(appId, ok));
            }
        }

        private void Each(Action<UpdateUICLRWrapper> call)
        {
            List<UpdateUICLRWrapper> uis;
            lock (lock_)
            {
                uis = new List<UpdateUICLRWrapper>(uis_);
            }
            uis.ForEach(call);
        }
    }
}
