/*
 * Checks for and installs newer builds of the web front-end bundle that the UI loads, and decides
 * at startup which copy of that bundle to serve. At startup Init calls UseUpdatePackage, which
 * compares a version stored in the current user's registry with the installed bundle's
 * fe-pkg.json. When a newer extracted bundle exists, it points current_web_res_dir_ at that
 * bundle, and GetWebResDir hands the directory to callers. One minute later, for a logged-in user,
 * ProcessUpdate fetches the remote version info, downloads and hash-checks the zip, extracts it
 * under LocalApplicationData and records its version in the registry. A new bundle is only picked
 * up by a later UseUpdatePackage call, because the update path never changes current_web_res_dir_.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http;
using Microsoft.Win32;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Diagnostics;

using XiaoaiAgent.Services.UI.Interface;
using XiaoaiAgent.Helper;
using XiaoaiAgentCLR;
using AivsInteractionClrWrapper;

using RennoRen;
using System.Reflection;
using System.Security.Cryptography;

namespace XiaoaiAgent.Services.UI.Instance
{
    /// <summary>
    /// Process-wide singleton reached through GetInstance; the mutable state below is shared by the
    /// startup directory check and the delayed background update.
    /// </summary>
    class WebHotFixService
    {
        // 创建该类的静态实例
        private static readonly Lazy<WebHotFixService> instance_ = new Lazy<WebHotFixService>(() => { return new WebHotFixService(); });
        /// <summary>
        /// Lazy&lt;T&gt; with its default constructor arguments builds the instance once, even when
        /// several threads call this at the same time.
        /// </summary>
        public static WebHotFixService GetInstance() => instance_.Value;

        /// <summary>
        /// Directory holding the bundle currently in use; it is empty until UseUpdatePackage runs,
        /// which first sets it to the install's dist folder and may then swap it for an OTA folder.
        /// </summary>
        private string current_web_res_dir_ = string.Empty;

        /// <summary>
        /// Remote version, URL, hash and changelog from the last RequestVersionInfo call; they are
        /// reset to empty strings at the start of every request and read by IsNeedUpdate and
        /// ProcessUpdate.
        /// </summary>
        private HotfixInfo? remote_web_package_info_;

        // 自动检查及更新包是否启用
        public bool UseUpdate { get; private set; }

        /// <summary>
        /// Must be called before GetWebResDir is relied on, because the directory choice happens
        /// synchronously here; the update check is only scheduled, and Init returns without waiting
        /// for it.
        /// </summary>
        public void Init()
        {
            UseUpdate = UseUpdatePackage();
            // The async lambda runs once, one minute after Init, on a thread-pool thread; nothing
            // observes the returned task, so the try/catch inside is what gets update failures
            // logged.
            Task.Delay(TimeSpan.FromMinutes(1)).ContinueWith(async _ =>
            {
                // Login is checked only at this single moment; a user who logs in later does not
                // trigger an update from this code.
                if (!AccountService.IsLogin)
                {
                    LogHelper.Info(GetType().Name, "[hotfix_service] User not logged in, skipping update process.");
                    return;
                }

                try
                {
                    // Exceptions that the update steps do not handle themselves end up in the
                    // catch below, for example a Version.Parse failure in IsNeedUpdate or a
                    // directory creation error in CopyAssetsToWebDir.
                    await ProcessUpdate();
                }
                catch (Exception ex)
                {
                    LogHelper.Error(GetType().Name, $"[hotfix_service] Exception during update process: {ex.Message}");
                }
            });
        }

        // 检查注册表中的应用版本号及更新包中的版本，确定是否使用更新包
        public bool UseUpdatePackage()
        {
            // Any exception lands in the catch and yields false, leaving the install's dist folder
            // selected; this includes Version.Parse rejecting a malformed or empty version string.
            try
            {
                // 程序所在目录（由 dotnet 宿主运行时 MainModule 是 dotnet，而非本程序）
                current_web_res_dir_ = Path.Combine(AppContext.BaseDirectory, "dist");

                // The key is only opened for reading here; a missing key skips the comparison and
                // the method returns false.
                using var registryKey = Registry.CurrentUser.OpenSubKey(@"Software\MI\XiaoaiAgent\Hotfix");
                if (registryKey is not null)
                {
                    var web_package_vertion = registryKey.GetValue("WebHotfixVersion");
                    if (web_package_vertion is not null && !string.IsNullOrEmpty(web_package_vertion.ToString()))
                    {
                        // current_web_res_dir_ was just set to the install's dist folder, so this
                        // reads the version shipped with the application, not the version of a
                        // previously applied hotfix.
                        var localVersion = GetLocalWebPackageVersionFromFile();
                        // Example: registry 1.2.3 against installed 1.2.0 compares part by part,
                        // so the result is true; if both are 1.2.0 the result is false and the
                        // installed bundle is kept. Version.Parse needs two to four numeric parts,
                        // so a value like "1" throws.
                        var bBigerThinInstalled = Version.Parse(web_package_vertion.ToString()!) > Version.Parse(localVersion);

                        LogHelper.Info(GetType().Name, $"[hotfix_service] " +
                            $"Registry WebCurrentVersion:{web_package_vertion.ToString()}, " +
                            $"Local web version:{localVersion}, " +
                            $"Bigger than installed:{bBigerThinInstalled}");

                        // Matches the layout ProcessUpdate creates: it extracts to OTA\<version>
                        // and copies assets into that folder's dist subfolder, so index.html is
                        // expected directly inside dist. Windows accepts the mixed slashes.
                        string index_dir = $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\\MI\\XiaoaiAgent\\OTA\\{web_package_vertion.ToString()!}/dist";
                        string index_file = index_dir + "/index.html";

                        // Both conditions are required: an extracted bundle that is not newer than
                        // the installed one, or a newer version with no index.html on disk, leaves
                        // the installed bundle in use.
                        if (File.Exists(index_file) & bBigerThinInstalled)
                        {
                            current_web_res_dir_ = index_dir;
                            LogHelper.Info(GetType().Name, "[hotfix_service] Update directory contains front-end package & bigger than installed version." + $"index_file:{index_file}");
                            return true;
                        }
                        else
                        {
                            LogHelper.Info(GetType().Name, $"[hotfix_service] Update directory does not contain front-end package.");
                        }
                    }
                    else
                    {
                        LogHelper.Info(GetType().Name, $"[hotfix_service] Registry key 'WebCurrentVersion' does not exist or is empty.");
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType().Name, "UseUpdatePackage exception: " + ex.Message);
            }
            return false;
        }

        // 获取当前使用的 web 资源目录
        public string GetWebResDir()
        {
            // Every call writes a log line, including the internal call from
            // GetLocalWebPackageVersionFromFile.
            LogHelper.Info(GetType().Name, $"[hotfix_service] Current web resource directory: {current_web_res_dir_}");
            return current_web_res_dir_;
        }

        /// <summary>
        /// Returns the "version" string from fe-pkg.json in the current web directory, or an empty
        /// string when the property is missing, null or unreadable; callers pass the result to
        /// Version.Parse, which throws on an empty string.
        /// </summary>
        private string GetLocalWebPackageVersionFromFile()
        {
            // After UseUpdatePackage has switched to an OTA bundle, this is the hotfix directory,
            // so IsNeedUpdate compares the remote version against the bundle actually in use.
            string webDir = GetWebResDir();
            string packageJsonPath = webDir + "/fe-pkg.json";

            if (string.IsNullOrEmpty(webDir) || !File.Exists(packageJsonPath))
            {
                // Falls back to the install's dist folder when the current directory has no
                // fe-pkg.json; if that file is missing too, ReadAllText throws
                // FileNotFoundException and the first catch returns an empty string.
                packageJsonPath = Path.Combine(AppContext.BaseDirectory, "dist") + "/fe-pkg.json";
                LogHelper.Warn(GetType().Name, $"[hotfix_service] Web resource directory is empty or package.json file does not exist. Using default path:{packageJsonPath}");
            }

            try
            {
                var json = File.ReadAllText(packageJsonPath);
                using var jsonDoc = JsonDocument.Parse(json);

                if (jsonDoc.RootElement.TryGetProperty("version", out var version))
                {
                    return version.GetString() ?? string.Empty;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (FileNotFoundException) //File not found, log and return an empty string.
            {
                LogHelper.Error(GetType().Name, $"[hotfix_service] File not found: {packageJsonPath}");
                return string.Empty;
            }
            catch (JsonException ex)
            {
                LogHelper.Error(GetType().Name, $"[hotfix_service] JSON parse error: {ex.Message}");
                return string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType().Name, $"[hotfix_service] Unknown error: {ex.Message}");
                return string.Empty;
            }
        }

        // 获取客户端版本
        private string GetLocalClientVersion()
        {
            // Sent to the server as the x-app-version-code header and logged in IsNeedUpdate; it
            // plays no part in the version comparison itself.
            string clientVersion = LocalSettingsHelper.XiaoaiAgentVersion;
            LogHelper.Info(GetType().Name, $"[hotfix_service] Local client version: {clientVersion}");
            return clientVersion;
        }

        // 支持直接返回测试版本地址（先检查注册表设置）
        private string GetVersionUrl()
        {
            // 先检查是否压在注册表中配置了使用测试服务器
            using var registryKey = Registry.CurrentUser.OpenSubKey(@"Software\MI\XiaoaiAgent\Hotfix");
            // Precedence: an explicit WebHotfixVersionUrl value wins, then the test flag, then the
            // production address; with no key at all the production address is used.
            if (registryKey is not null)
            {
                var web_version_url = registryKey.GetValue("WebHotfixVersionUrl");
                if (web_version_url is not null && !string.IsNullOrEmpty(web_version_url.ToString()))
                {
                    LogHelper.Info(GetType().Name, $"[hotfix_service] Using version info URL from registry: {web_version_url}");
                    return web_version_url.ToString()!;
                }

                var web_test_flag = registryKey.GetValue("WebHotfixVersionForTest");
                // Only the exact string "1" selects the test server; values such as "true" or "0"
                // fall through to production.
                if (web_test_flag is not null && !string.IsNullOrEmpty(web_test_flag.ToString()) && web_test_flag.ToString() == "1")
                {
                    LogHelper.Info(GetType().Name, $"[hotfix_service] Using test version info URL.");
                    return @"https://preview.sidekick.example/h5/ai-pc-sidekick-fe/version.json";
                }
            }

            // 默认返回正式地址
            LogHelper.Info(GetType().Name, "[hotfix_service] Using production version info URL.");
            return @"https://sidekick.example/h5/ai-pc-sidekick-fe/version.json";
        }

        // 从服务器获获取版本及更新包信息
        private async Task<bool> RequestVersionInfo()
        {
            // Cleared before the request so a failed call cannot leave values from an earlier
            // response behind; the fields stay empty on every failure path.
            remote_web_package_info_ = new HotfixInfo()
            {
                Version = string.Empty,
                Url = string.Empty,
                Hash = string.Empty,
                Changelog = string.Empty
            };

            try
            {
                // The client is created and disposed on each call; x-app-name is set here, and the
                // other headers are added once the token and IDs are known.
                using var httpClient = new HttpClient
                {
                    DefaultRequestHeaders = {
                        { "x-app-name", "pcxiaoai" }
                    }
                };

                // 获取客户端版本与 deviceId
                var localClientVersion = GetLocalClientVersion();
                var deviceId = AccountBusinessCLRWrapper.GetInstance().GetAuthInfoDeviceID();

                // 请求头需要添加 Authorization
                var oauthToken = AivsInteractionBusinessCLRWrapper.GetInstance().getAuthorization();
                // The same token is sent twice: as a Bearer Authorization header and as the
                // x-oauth-token header.
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", oauthToken);

                httpClient.DefaultRequestHeaders.Add("x-app-version-code", localClientVersion);
                httpClient.DefaultRequestHeaders.Add("x-device-id", deviceId);
                httpClient.DefaultRequestHeaders.Add("x-oauth-token", oauthToken);

                // 执行 GET 请求
                using var response = await httpClient.GetAsync(GetVersionUrl());
                // A non-success status throws HttpRequestException, which the first catch turns
                // into false.
                response.EnsureSuccessStatusCode();

                // 获取 JSON 响应内容
                string jsonContent = await response.Content.ReadAsStringAsync();
                LogHelper.Info(GetType().Name, "[hotfix_service] jsonContent " + jsonContent);
                // Parsing the raw text first makes malformed JSON throw JsonException, which the
                // matching catch turns into false.
                using var jsonDoc = JsonDocument.Parse(jsonContent);

                var versionInfo = JsonSerializer.Deserialize<HotfixResponse>(jsonContent);
                // A response counts as valid only when it deserializes and its Code is 0; any
                // other code is treated as a failed request.
                if (versionInfo is not null && versionInfo.Code == 0)
                {
                    remote_web_package_info_!.Version = versionInfo.Data.Version;
                    remote_web_package_info_!.Url = versionInfo.Data.Url;
                    remote_web_package_info_!.Hash = versionInfo.Data.Hash;
                    remote_web_package_info_!.Changelog = versionInfo.Data.Changelog;
                    LogHelper.Info(GetType().Name, "[hotfix_service] Version info parsed successfully.");
                }
                else
                {
                    LogHelper.Warn(GetType().Name, "[hotfix_service] API request failed or returned unexpected data.");
                    return false;
                }

                return true;
            }
            catch (HttpRequestException e)
            {
                LogHelper.Warn(GetType().Name, "[hotfix_service] HTTP Request Error: " + e.Message);
                return false;
            }
            catch (JsonException e)
            {
                LogHelper.Warn(GetType().Name, "[hotfix_service] JSON Parse Error: " + e.Message);
                return false;
            }
            catch (Exception e)
            {
                LogHelper.Warn(GetType().Name, "[hotfix_service] Unknown Error: " + e.Message);
                return false;
            }
        }

        // 检测版本是否需要更新
        private bool IsNeedUpdate()
        {
            // Guards against a call before any RequestVersionInfo; ProcessUpdate calls this only
            // after a successful request.
            if (remote_web_package_info_ is null)
            {
                LogHelper.Warn(GetType().Name, "[hotfix_service] Web version info is null.");
                return false;
            }

            // Changelog may be empty, but version, URL and hash are all needed by the download and
            // verification steps that follow.
            if (string.IsNullOrEmpty(remote_web_package_info_.Version) ||
                string.IsNullOrEmpty(remote_web_package_info_.Url) ||
                string.IsNullOrEmpty(remote_web_package_info_.Hash))
            {
                LogHelper.Warn(GetType().Name, "[hotfix_service] Web version info is incomplete.");
                return false;
            }

            var local_client_version = GetLocalClientVersion();
            var local_web_version = GetLocalWebPackageVersionFromFile();
            // Example: remote 2.0.1 against local 2.0.0 gives true; equal versions or a lower
            // remote version give false, so a lower server version is never applied. An empty
            // local version makes Version.Parse throw out of this method.
            var remote_bigger_than_local = Version.Parse(remote_web_package_info_.Version) > Version.Parse(local_web_version);

            // 记录版本信息用于调试
            LogHelper.Info(GetType().Name, $"[hotfix_service] " +
                $"Local client version: {local_client_version}, " +
                $"Local web version: {local_web_version}, " +
                $"Remote web version: {remote_web_package_info_.Version}, " +
                $"Bigger than local web: {remote_bigger_than_local}");

            if (remote_bigger_than_local)
            {
                LogHelper.Info(GetType().Name, "[hotfix_service] Update is needed.");
                return true;
            }

            LogHelper.Info(GetType().Name, "[hotfix_service] No update needed.");
            return false;
        }

        // 下载更新包并保存到本地
        private async Task<bool> DownloadPackage(string url, string path)
        {
            // Invalid arguments return false without touching the network or the disk.
            if (string.IsNullOrEmpty(url))
            {
                LogHelper.Warn(GetType().Name, "[hotfix_service] Download URL is empty.");
                return false;
            }

            if (string.IsNullOrEmpty(path))
            {
                LogHelper.Warn(GetType().Name, "[hotfix_service] Save path is empty.");
                return false;
            }

            try
            {
                // Creates the parent folder when it is absent; in ProcessUpdate that folder is the
                // updates directory.
                var directory = Path.GetDirectoryName(path);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory!);
                    LogHelper.Info(GetType().Name, "[hotfix_service] Created directory: " + directory);
                }

                // 临时文件路径，用于确保下载完整性
                string tempPath = path + ".temp";
                // Data is written to path.temp and renamed to path only after the whole body is
                // read, so path never holds a partial download; the rename overwrites an existing
                // file of the same name.
                LogHelper.Info(GetType().Name, "[hotfix_service] Downloading package from server to " + path + ",tempPath:" + tempPath);

                using (var client = new HttpClient())
                {
                    // A timeout surfaces as an OperationCanceledException-derived exception, which
                    // is handled by that catch.
                    client.Timeout = TimeSpan.FromMinutes(10); // 设置超时

                    // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                    // streamed in 8 KB chunks instead of being buffered whole in memory.
                    using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                    {
                        response.EnsureSuccessStatusCode(); // 确保请求成功

                        // 获取文件大小
                        var contentLength = response.Content.Headers.ContentLength;
                        // ContentLength is null when the server sends no length; "Unknown" is then
                        // logged, and the progress block below never runs.
                        LogHelper.Info(GetType().Name, "[hotfix_service] File size: " + (contentLength?.ToString("N0") ?? "Unknown") + " bytes");

                        using (var httpStream = await response.Content.ReadAsStreamAsync())
                        {
                            // FileMode.Create truncates a temp file left by an earlier interrupted
                            // run; FileShare.None blocks other opens of the file during the
                            // download.
                            using (var fileStream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: 8192, true))
                            {
                                var buffer = new byte[8192]; // 缓冲区大小
                                long totalBytesRead = 0;
                                int bytesRead;
                                DateTime lastUpdateTime = DateTime.Now;

                                // ReadAsync returning 0 marks the end of the body.
                                while ((bytesRead = await httpStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                                {
                                    await fileStream.WriteAsync(buffer, 0, bytesRead);
                                    totalBytesRead += bytesRead;

                                    // 每0.5秒更新一次下载进度
                                    if (contentLength.HasValue && (DateTime.Now - lastUpdateTime > TimeSpan.FromMilliseconds(500) ||
                                        totalBytesRead == contentLength.Value))
                                    {
                                        // Progress is logged at most about every 500 ms, plus once
                                        // when the byte count reaches the declared length; for
                                        // example, 1,048,576 of 4,194,304 bytes prints 25.00%.
                                        double progress = (double)totalBytesRead / contentLength.Value * 100;
                                        LogHelper.Info(GetType().Name, $"[hotfix_service] Download progress: {progress:N2}% ({totalBytesRead:N0}/{contentLength.Value:N0} bytes)");
                                        lastUpdateTime = DateTime.Now;
                                    }
                                }
                            }
                        }
                    }
                }

                // 移动临时文件到目标路径
                File.Move(tempPath, path, overwrite: true);
                LogHelper.Info(GetType().Name, "[hotfix_service] Download completed successfully. File saved to: " + path);
                return true;
            }
            catch (WebException e)
            {
                LogHelper.Error(GetType().Name, "[hotfix_service] 网络错误: " + e.Message);
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = e.Response as HttpWebResponse;
                    LogHelper.Error(GetType().Name, $"[hotfix_service] HTTP状态码: {(int?)response?.StatusCode} {response?.StatusCode}");
                }
                return false;
            }
            catch (OperationCanceledException e)
            {
                LogHelper.Error(GetType().Name, "[hotfix_service] Canceld or Timeout: " + e.Message);
                return false;
            }
            catch (IOException e)
            {
                LogHelper.Error(GetType().Name, "[hotfix_service] IO Error: " + e.Message);
                return false;
            }
            catch (UnauthorizedAccessException e)
            {
                LogHelper.Error(GetType().Name, "[hotfix_service] Access Error: " + e.Message);
                return false;
            }
            catch (Exception e)
            {
                LogHelper.Error(GetType().Name, "[hotfix_service] Unkonwn Error: " + e.Message);
                return false;
            }
            finally
            {
                // 清理临时文件（如果存在）
                try
                {
                    // Runs on every exit. After a successful move the temp file no longer exists,
                    // so this only removes leftovers from a failed or cancelled download; errors
                    // are swallowed so they cannot replace the method's return value.
                    string tempPath = path + ".temp";
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }
                }
                catch { /* 忽略清理错误 */ }
            }
        }

        // 更新注册表中的版本号为即将更新的 web package 版本号
        private void UpdateWebPackageCurrentVersion(string version)
        {
            // CreateSubKey opens the key or creates it, so the first update on a machine also
            // succeeds; UseUpdatePackage reads this WebHotfixVersion value on its next run.
            using var registryKey = Registry.CurrentUser.CreateSubKey(@"Software\MI\XiaoaiAgent\Hotfix");
            if (registryKey is not null)
            {
                registryKey.SetValue("WebHotfixVersion", version);

                LogHelper.Info(GetType().Name, "[hotfix_service] Updated WebCurrentVersion to: " + version);
            }
            else
            {
                LogHelper.Error(GetType().Name, "[hotfix_service] Failed to open or create registry key.");
            }
        }

        // 从本地已安装的 Service.dll 相同目录下拷贝字体文件到 webDir 下
        private void CopyAssetsToWebDir(string webDir)
        {
            // 源文件路径：当前 Service.dll 的目录下的 Assets\font\MiSansVF.ttf
            string sourceFontPath = System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty,
                @"Assets\font",
                "MiSansVF.ttf");

            // A missing source font is only logged; ProcessUpdate still reports success.
            if (!File.Exists(sourceFontPath))
            {
                LogHelper.Error(GetType().Name, $"[hotfix_service] MiSansVF.ttf font file does not exist: {sourceFontPath}");
                return;
            }

            // Relative Assets\font path under the new bundle's dist folder, mirroring the layout
            // next to the running assembly.
            string targetDir = System.IO.Path.Combine(webDir, @"Assets\font");
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
                LogHelper.Info(GetType().Name, $"[hotfix_service] Created target directory: {targetDir}");
            }

            string targetFilePath = System.IO.Path.Combine(targetDir, "MiSansVF.ttf");

            try
            {
                // Overwrites a copy from an earlier run; the directory creation above sits outside
                // this try, so its failures propagate out of ProcessUpdate.
                File.Copy(sourceFontPath, targetFilePath, true);
                LogHelper.Info(GetType().Name, $"[hotfix_service] Successfully copied font file to: {targetFilePath}");
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType().Name, $"[hotfix_service] Failed to copy font file: {ex.Message}");
            }
        }

        // 统一处理更新流程
        private async Task<bool> ProcessUpdate()
        {
            LogHelper.Info(GetType().Name, "[hotfix_service] Starting web package update process...");

            // Each step must succeed before the next one runs; a failure in the steps before the
            // registry write returns false and leaves the registry untouched, so the next launch
            // keeps the current bundle.
            if (!await RequestVersionInfo())
            {
                LogHelper.Error(GetType().Name, "[hotfix_service] Failed to request version info.");
                return false;
            }

            if (!IsNeedUpdate())
            {
                LogHelper.Info(GetType().Name, "[hotfix_service] No update needed.");
                return false;
            }

            // The zip is named after the remote version, for example 2.0.1.zip under the updates
            // folder.
            string downloadPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MI\\XiaoaiAgent\\updates\\" + $"{remote_web_package_info_!.Version}.zip";

            if (!await DownloadPackage(remote_web_package_info_!.Url, downloadPath))
            {
                LogHelper.Error(GetType().Name, "[hotfix_service] Failed to download package.");
                return false;
            }

            // Checked before extraction, so a download whose hash does not match is never unpacked
            // or recorded as installed.
            if (!MainHelper.VerifyPackageHash(downloadPath, remote_web_package_info_!.Hash))
            {
                LogHelper.Error(GetType().Name, "[hotfix_service] Package hash verification failed.");
                return false;
            }

            // Extracts to OTA\<version>, the folder in which UseUpdatePackage later looks for
            // dist/index.html.
            string extractedPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MI\\XiaoaiAgent\\OTA\\" + remote_web_package_info_!.Version;
            if (!MainHelper.UnzipPackage(downloadPath, extractedPath))
            {
                LogHelper.Error(GetType().Name, "[hotfix_service] Failed to unzip package.");
                return false;
            }

            // Recorded only after a successful unzip, so the registry names a version only after
            // this run has extracted its files.
            UpdateWebPackageCurrentVersion(remote_web_package_info_.Version);

            // Same dist folder that UseUpdatePackage probes; the font copy happens after the
            // registry write, and a missing font does not undo that write.
            CopyAssetsToWebDir(extractedPath + "/dist");

            // 应用成功后立即清理下载的 zip 包
            if (File.Exists(downloadPath))
            {
                // Deleted only on the success path; the extracted folder is what stays on disk for
                // use.
                File.Delete(downloadPath);
                LogHelper.Info(GetType().Name, "[hotfix_service] Deleted downloaded package: " + downloadPath);
            }

            LogHelper.Info(GetType().Name, "[hotfix_service] Web package update process completed successfully.");
            return true;
        }
    }
}
