/*
 * Keeps a per-device history of search keywords in memory and on disk, and forwards search
 * requests and settings changes to SearchBusinessCLRWrapper. Historys_ holds one LinkedList per
 * device id, newest keyword first, at most 100 entries; blank device ids map to local_pc. Every
 * add, remove or clear rewrites the whole map as indented JSON. The constructor loads the file,
 * converting a one-keyword-per-line file to JSON, and then calls SetDispatcher. Forwarding methods
 * queue work on dispatcher with BeginInvoke; the base SetDispatcher leaves it null, so a derived
 * class has to assign it.
 */
using AISearchCLR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Threading;
using System.Xml.Linq;
using RennoRen.Helper;
using RennoRen.JSNativeInterop;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.JSNativeInterop.Handlers;
using RennoRen.Services.Business.Interface;
using RennoRen.Services.UI.Interface;
using COPYDATASTRUCT = WindowAttributeWrapper.ParameterTypes.COPYDATASTRUCT;

namespace RennoRen.Services.Business.Instance
{
    internal class SearchService : ISearchService
    {
        //保存历史上限：100
        static readonly int MAX_SEARCH_HISTORY_NUM = 100;
        static readonly string STR_DEFAULT_HISTORY_FILE_NAME = "SearchHistory.txt";
        static readonly string LOCAL_PC_DEVICE_ID = "local_pc";

        /// <summary>
        /// Key is the device id; each list runs newest first. The whole map is replaced when a JSON
        /// history file is loaded.
        /// </summary>
        private Dictionary<string, LinkedList<String>> Historys_ = new();

        /// <summary>
        /// Null until an override of SetDispatcher assigns it; every BeginInvoke below depends on
        /// it.
        /// </summary>
        protected Dispatcher? dispatcher;

        /// <summary>
        /// Copied onto each SearchParam as source_id inside the queued work, so the value present
        /// when the work runs is used, not the value at the OnSearch call.
        /// </summary>
        protected string ClientSourceID;

        /// <summary>
        /// Histories load before SetDispatcher runs. Because SetDispatcher is virtual and called
        /// here, a derived override runs before the body of the derived constructor.
        /// </summary>
        public SearchService()
        {
            LoadSearchHistories();
            SetDispatcher();
        }

        protected virtual void SetDispatcher()
        {
        }

        /// <summary>
        /// Returns false only when use_default_path is 0 and custom_path is empty or names a
        /// missing directory. The default path (flag 1, or the setting absent) always counts as
        /// existing; flag 0 with an empty custom_path gives false.
        /// </summary>
        private bool JudgeCurSearchFolderExist()
        {
            bool bSearchFolderExistFlag = true;
            int iUseDefaultPathFlag = LocalSettingsHelper.ReadValueWithDefault(LocalSettingsHelper.s_registerPath, "use_default_path", 1);
            string strCustomPath = LocalSettingsHelper.ReadValueWithDefault(LocalSettingsHelper.s_registerPath, "custom_path", "");
            if (iUseDefaultPathFlag == 0)
            {
                if (strCustomPath.Length > 0)
                {
                    if (!Directory.Exists(strCustomPath))
                    {
                        bSearchFolderExistFlag = false;
                    }
                }
                else
                {
                    bSearchFolderExistFlag = false;
                }
            }
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}," +
                $"iUseDefaultPathFlag: {iUseDefaultPathFlag}, strCustomPath: {strCustomPath}" +
                $",bSearchFolderExistFlag:{bSearchFolderExistFlag} ");
            return bSearchFolderExistFlag;
        }

        /// <summary>
        /// An empty keyword returns before anything else, so it is neither recorded nor searched.
        /// History is updated and saved on the calling thread, while the search itself is queued on
        /// the dispatcher.
        /// </summary>
        public void OnSearch(SearchParam param)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, key_word:{param.key_word},extra_data={param.extra_data}");
            //搜索词为空
            if (param.key_word.Length <= 0)
            {
                return;
            }

            //更新历史
            AddSearchHistory(param.key_word, param.device_id);
            dispatcher.BeginInvoke(() =>
            {
                param.source_id = ClientSourceID;
                SearchBusinessCLRWrapper.GetInstance().Search(param);
            });
        }

        /// <summary>
        /// Same empty-keyword guard, but match-point lookups are not added to history.
        /// </summary>
        public void SearchMatchPoints(MatchPointsSearchParam param)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, key_word:{param.key_word}");
            //空
            if (param.key_word.Length <= 0)
            {
                return;
            }
            dispatcher.BeginInvoke(() =>
            {
                SearchBusinessCLRWrapper.GetInstance().GetMatchPoints(param);
            });
        }

        /// <summary>
        /// lParam points to a COPYDATASTRUCT whose lpData holds a numeric string; "1" selects the
        /// default path, and any other number selects the custom one. The custom path is read from
        /// settings now, on the calling thread, so the value captured is the one present when the
        /// message arrives. Non-numeric text makes Convert.ToInt32 throw before anything is queued.
        /// </summary>
        public void OnSearchPathUpdate(nint lParam)
        {
            COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
            string strPathInfo = Marshal.PtrToStringAuto(cds.lpData);
            int iUseDefaultFolderPathFlag = Convert.ToInt32(strPathInfo);
            bool bUseDefaultPathFlag = iUseDefaultFolderPathFlag == 1;

            String strCustomPath = LocalSettingsHelper.ReadValueWithDefault(LocalSettingsHelper.s_registerPath, "custom_path", "");
            LogHelper.Debug(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name}, " +
                $"iUseDefaultFolderPathFlag: {iUseDefaultFolderPathFlag},strCustomPath:{strCustomPath} ");
            dispatcher.BeginInvoke(() =>
            {
                SearchBusinessCLRWrapper.GetInstance().HandleSearchPathUpdate(bUseDefaultPathFlag, strCustomPath);
            });
        }

        /// <summary>
        /// Same COPYDATASTRUCT payload as OnSearchPathUpdate; the parsed integer is passed on
        /// unchanged.
        /// </summary>
        public void OnAiSearchSwitchUpdate(nint lParam)
        {
            COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
            string strAiSearchTotalOpenFlag = Marshal.PtrToStringAuto(cds.lpData);
            int iAiSearchTotalOpenFlag = Convert.ToInt32(strAiSearchTotalOpenFlag);

            LogHelper.Debug(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name}, " +
                $"iAiSearchTotalOpenFlag: {iAiSearchTotalOpenFlag} ");
            dispatcher.BeginInvoke(() =>
            {
                SearchBusinessCLRWrapper.GetInstance().HandleAiSearchSwitchUpdate(iAiSearchTotalOpenFlag);
            });
        }


        /// <summary>
        /// The option integer comes from the payload, and custom_ai_index_path is read from
        /// settings when the message arrives, before queuing.
        /// </summary>
        public void OnAiIndexPathUpdate(nint lParam)
        {
            COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
            string strAiIndexPathOption = Marshal.PtrToStringAuto(cds.lpData);
            int iAiIndexPathOption = Convert.ToInt32(strAiIndexPathOption);

            String strCustomAiIndexPath = LocalSettingsHelper.ReadValueWithDefault(LocalSettingsHelper.s_registerPath, "custom_ai_index_path", "");
            LogHelper.Debug(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name}, " +
                $"iAiIndexPathOption: {iAiIndexPathOption},strCustomAiIndexPath:{strCustomAiIndexPath} ");
            dispatcher.BeginInvoke(() =>
            {
                SearchBusinessCLRWrapper.GetInstance().HandleAiIndexPathUpdate(iAiIndexPathOption, strCustomAiIndexPath);
            });
        }

        /// <summary>
        /// The integer option is passed through with no range check.
        /// </summary>
        public void OnTimeOfCreateIndexUpdate(nint lParam)
        {
            COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
            string strTimeOfCreateIndexOption = Marshal.PtrToStringAuto(cds.lpData);
            int iTimeOfCreateIndexOption = Convert.ToInt32(strTimeOfCreateIndexOption);

            LogHelper.Debug(GetType().Name, $"-->{MethodBase.GetCurrentMethod().Name}, " +
                $"iTimeOfCreateIndexOption: {iTimeOfCreateIndexOption} ");
            dispatcher.BeginInvoke(() =>
            {
                SearchBusinessCLRWrapper.GetInstance().HandleTimeOfCreateIndexUpdate(iTimeOfCreateIndexOption);
            });
        }

        /// <summary>
        /// A missing file leaves the map empty. A JSON file replaces Historys_ entirely; any other
        /// file is treated as the line format, loaded into local_pc and at once written back as
        /// JSON, so the conversion happens once. Any exception is logged and leaves the history as
        /// it was, including a JSON file whose shape does not fit the map.
        /// </summary>
        private void LoadSearchHistories()
        {
            try
            {
                if (!File.Exists(HistoryFilePath()))
                {
                    return;
                }
                if (IsJson(HistoryFilePath()))
                {
                    using (StreamReader sr = new StreamReader(HistoryFilePath(), Encoding.Default))
                    {
                        string json = sr.ReadToEnd();
                        Historys_ = JsonSerializer.Deserialize<Dictionary<string, LinkedList<String>>>(json)!;
                    }
                }
                else
                {
                    LoadLocalPCSearchHistories();
                    //重新保存
                    SaveSearchHistoryToFile();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType().Name, $"LoadSearchHistories exception: {ex}");
            }
        }

        /// <summary>
        /// Keeps the first 100 non-empty lines in file order, adding each at the end; lines are not
        /// deduplicated here. A file with only blank lines creates no local_pc entry.
        /// </summary>
        private void LoadLocalPCSearchHistories()
        {
            using (StreamReader sr = new StreamReader(HistoryFilePath(), Encoding.Default))
            {
                string line = "";
                int count = 0;

                while ((line = sr.ReadLine()) != null)
                {
                    if (line.Length > 0)
                    {
                        count++;
                        if (!Historys_.ContainsKey(LOCAL_PC_DEVICE_ID))
                        {
                            Historys_[LOCAL_PC_DEVICE_ID] = new LinkedList<String>();
                        }
                        Historys_[LOCAL_PC_DEVICE_ID].AddLast(line);

                        if (count >= MAX_SEARCH_HISTORY_NUM)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads and parses the whole file just to test it, and any well-formed JSON returns true,
        /// even an array. An empty file fails to parse and returns false, so it takes the
        /// line-format path and is rewritten as {}.
        /// </summary>
        private bool IsJson(string filePath)
        {
            try
            {
                // 尝试将文件内容解析为 JSON
                var jsonContent = File.ReadAllText(filePath);
                using var document = JsonDocument.Parse(jsonContent);
                return true; // 成功解析则返回 true，表示是 JSON 格式
            }
            catch (JsonException)
            {
                return false; // 捕获到异常则返回 false，表示不是有效的 JSON 格式
            }
            catch (Exception ex)
            {
                // 处理文件读取异常等
                LogHelper.Error(GetType().Name, "Error checking JSON format: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Replies with {"device_id": id, "record": [...]}, newest first. A device with no history
        /// gets an empty array, not an error. The reply carries the normalized id, so a blank
        /// request id comes back as local_pc.
        /// </summary>
        public void OnGetSearchHistories(long query_id, string device_id)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, query_id:{query_id}");
            String currentDeviceId = GetCurrentDeviceID(device_id);

            var historysArray = new JsonArray();
            if (Historys_.ContainsKey(currentDeviceId))
            {
                foreach (String keyword in Historys_[currentDeviceId])
                {
                    historysArray.Add(keyword);
                }
            }
            JsonObject jsonObject = new JsonObject() {
                ["device_id"] = currentDeviceId,
                ["record"] = historysArray
            };

            string sendMessageJSON = JsonHelper.GenerateJsResponseJsonText(query_id, jsonObject,0);
            IWebViewService? webViewService = IocHelper.Services?.GetService<IWebViewService>();
            if (webViewService != null)
            {
                webViewService.PostWebMessageAsJson(sendMessageJSON);
            }
        }

        /// <summary>
        /// Moves an existing keyword to the front instead of duplicating it; the comparison is
        /// exact and case-sensitive. For example, [b, a, c] plus a gives [a, b, c].
        /// </summary>
        public void AddSearchHistory(String keyword, string device_id)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, keyword:{keyword}, device_id:{device_id}");
            String currentDeviceId = GetCurrentDeviceID(device_id);

            if (!Historys_.ContainsKey(currentDeviceId))
            {
                Historys_[currentDeviceId] = new LinkedList<String>();
            }
            if (Historys_[currentDeviceId].Contains(keyword))
            {
                LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, keyword:{keyword} already exists,remove it");
                Historys_[currentDeviceId].Remove(keyword);
            }
            Historys_[currentDeviceId].AddFirst(keyword);
            // Each add inserts at most one entry, so dropping the single oldest entry is enough to
            // keep the 100 limit; the 101st entry goes.
            if (Historys_[currentDeviceId].Count > MAX_SEARCH_HISTORY_NUM)
            {
                LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, keyword:{keyword} exceed the maximum size of 100");
                Historys_[currentDeviceId].RemoveLast();
            }

            //保存到本地
            SaveSearchHistoryToFile();
        }

        /// <summary>
        /// The device's list is emptied but its key is kept, so the saved file still lists the
        /// device with an empty array. The file is rewritten only if it already exists.
        /// </summary>
        public void ClearSearchHistory(string device_id)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, device_id:{device_id}");
            String currentDeviceId = GetCurrentDeviceID(device_id);

            // 清空当前搜索历史记录
            if (Historys_.ContainsKey(currentDeviceId))
            {
                Historys_[currentDeviceId].Clear();
            }

            // 同时清空本地搜索历史文件
            if (File.Exists(HistoryFilePath()))
            {
                SaveSearchHistoryToFile();
            }
        }

        /// <summary>
        /// Only the first matching entry is removed, and the file is rewritten even when the
        /// keyword was not found.
        /// </summary>
        public void RemoveRecord(String keyword, string device_id)
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}, keyword:{keyword}, device_id:{device_id}");
            String currentDeviceId = GetCurrentDeviceID(device_id);

            if (Historys_.ContainsKey(currentDeviceId) && Historys_[currentDeviceId].Contains(keyword))
            {
                Historys_[currentDeviceId].Remove(keyword);
            }

            //更新到本地文件
            SaveSearchHistoryToFile();
        }

        /// <summary>
        /// Each call checks for the folder under LocalApplicationData and creates it if needed, so
        /// callers never meet a missing directory; the file itself may still be absent.
        /// </summary>
        private string HistoryFilePath()
        {
            String strParentFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MI\\" + AppConsts.AppName + "\\SearchHistory";
            //如果目录不存在，则创建之
            if (!Directory.Exists(strParentFolder))
            {
                Directory.CreateDirectory(strParentFolder);
            }
            return strParentFolder + "\\" + STR_DEFAULT_HISTORY_FILE_NAME;
        }

        /// <summary>
        /// Null, empty and whitespace-only ids all map to local_pc.
        /// </summary>
        private string GetCurrentDeviceID(string device_id)
        {
            if (string.IsNullOrWhiteSpace(device_id))
            {
                return LOCAL_PC_DEVICE_ID;
            }
            return device_id;
        }

        /// <summary>
        /// Serializes the full map, not just the changed device, and overwrites the file.
        /// Exceptions are not caught here and reach the caller.
        /// </summary>
        private void SaveSearchHistoryToFile()
        {
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}");
            //序列化成json文件
            var serializeOptions = new JsonSerializerOptions
            {
                WriteIndented = true
            };
            string json = JsonSerializer.Serialize(Historys_, serializeOptions);

            using (StreamWriter sw = new StreamWriter(HistoryFilePath(), false, Encoding.Default))
            {
                sw.WriteLine(json);
            }
        }

        /// <summary>
        /// Pushes a search intent to the page without a request from it, addressed to the id stored
        /// in RegisterID.RegisterIntentId. msg is itself a JSON string, so keyword cat is sent as
        /// "{\"name\":\"cat\"}" inside data. The response is serialized straight from JsResponse
        /// rather than through JsonHelper.
        /// </summary>
        public void SearchForceByPass(string keyword)
        {
            //注册端回见正常信息
            JsonObject data = new JsonObject
            {
                ["intent"] = (int)IntentEnum.kOpenAISearchAndSearch,
                ["msg"] = new JsonObject { ["name"] = keyword }.ToJsonString()
            };
            JsResponseContext jsSuccessResponseContext = new JsResponseContext
            {
                Code = 0,
                Data = data,
                Message = ""
            };

            JsResponse jsMsg = new JsResponse
            {
                Id = RegisterID.RegisterIntentId,
                Status = 0,
                Response = jsSuccessResponseContext
            };

            string sendMessageJSON = JsonSerializer.Serialize(jsMsg);
            LogHelper.Info(GetType().Name, $"-->{MethodBase.GetCurrentMethod()?.Name}," +
                $"Post-SearchForceByPass:" + sendMessageJSON);
            IWebViewService? webViewService = IocHelper.Services?.GetService<IWebViewService>();
            if (webViewService != null)
            {
                webViewService.PostWebMessageAsJson(sendMessageJSON);
            }
        }
    }
}
