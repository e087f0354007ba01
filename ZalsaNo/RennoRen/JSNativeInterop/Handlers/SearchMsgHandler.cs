/*
 * Routes search-related web messages to ISearchService and ISearchUIService, both resolved from
 * IocHelper.Services on every call. OnMessageReceived compares Request.Method with JsMethodDefine
 * constants and runs at most one private handler. Each handler reads string values out of
 * Request.Params by key (text, device_id, file_type, page fields), builds a SearchParam or
 * MatchPointsSearchParam, and passes the message Id along as query_id. When a service cannot be
 * resolved, the handler logs and does nothing else, and no reply is sent from here.
 */
using System;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.Helper;
using RennoRen.Services.Business.Interface;
using RennoRen.Services.UI.Interface;
using AISearchCLR;

namespace RennoRen.JSNativeInterop.Handlers
{
    /// <summary>
    /// Stateless apart from the inherited base: every value a handler needs comes from the message
    /// or from the container.
    /// </summary>
    class SearchMsgHandler : WebMsgHandler
    {
        /// <summary>
        /// A null Request makes every comparison false, so null requests and unknown methods fall
        /// through with no action. ClearHistory and RemoveRecord receive only the request, which is
        /// non-null once its method has matched.
        /// </summary>
        public void OnMessageReceived(JsMessage msg)
        {
            if (msg.Request?.Method == JsMethodDefine.kSearch)
                OnSearch(msg);
            else if (msg.Request?.Method == JsMethodDefine.kGetSearchHistroy)
                OnGetSearchHistory(msg);
            else if (msg.Request?.Method == JsMethodDefine.kClearHistory)
                OnClearHistory(msg.Request);
            else if (msg.Request?.Method == JsMethodDefine.kRemoveRecord)
                OnRemoveRecord(msg.Request);
            else if (msg.Request?.Method == JsMethodDefine.kTargetSearch)
                OnTargetSearch(msg);
            else if (msg.Request?.Method == JsMethodDefine.kRegisterIndexFilesCount)
                OnRegisterIndexFilesCountChange(msg);
            else if (msg.Request?.Method == JsMethodDefine.kGetMatchPoints)
                OnGetMatchPoints(msg);
        }

        /// <summary>
        /// Only key_word, extra_data and device_id come from the page. File type, drive type, page
        /// 1, page size 50 and search_target 1 are fixed here, and search_target 1 separates this
        /// plain search from OnTargetSearch.
        /// </summary>
        private void OnSearch(JsMessage msg)
        {
            LogHelper.Info(this.GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name, "OnSearch");

            if (msg.Request == null)
            {
                LogHelper.Error(this.GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", msg.Request is null");
                return;
            }

            string key_word = "";
            string extra_data = "";
            // The returned bool is not used here; if text is missing or null, both values stay ""
            // and the search still runs.
            GetKeyWordAndExtraData(msg.Request, ref key_word, ref extra_data);
            // Resolved before the parameters are built, so when the service is absent the
            // parameters are still built and logged but no search starts.
            var searchService = IocHelper.Services?.GetService<ISearchService>();
            SearchParam searchParam = new SearchParam();
            searchParam.query_id = msg.Id;
            searchParam.key_word = key_word;
            searchParam.file_type = 1;
            searchParam.drive_type = 1;
            searchParam.current_page = 1;
            searchParam.page_size = 50;
            searchParam.extra_data = extra_data;
            searchParam.search_target = 1;
            searchParam.device_id = GetDeviceId(msg.Request);

            LogHelper.Info(this.GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name +
                $",query_id: {searchParam.query_id}, key_word: {searchParam.key_word}, device_id: {searchParam.device_id}" + $",extra_data:{searchParam.extra_data}");

            if (searchService != null)
                searchService.OnSearch(searchParam);
        }

        /// <summary>
        /// Uses GetKeyWord, so unlike the search paths the whole text goes through, condition part
        /// included, and the keyword is null when text is absent.
        /// </summary>
        private void OnGetMatchPoints(JsMessage msg)
        {
            LogHelper.Info(this.GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name, "OnGetMatchPoints");

            if (msg.Request == null)
            {
                LogHelper.Error(this.GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", msg.Request is null");
                return;
            }
            string key_word = GetKeyWord(msg.Request);
            string file_id = GetSubNode(msg.Request, "file_id");
            string file_type = GetSubNode(msg.Request, "file_type");
            string file_uid = GetSubNode(msg.Request,"file_uid");
            MatchPointsSearchParam param = new MatchPointsSearchParam();
            param.query_id = msg.Id;
            param.key_word = key_word;
            // An absent or empty value becomes 0, and "12" becomes 12; a value that is not a
            // number throws FormatException, and a negative one throws OverflowException from
            // Convert.ToUInt64.
            param.file_type = string.IsNullOrEmpty(file_type) ? 0 : Convert.ToUInt64(file_type);
            param.file_id = string.IsNullOrEmpty(file_id) ? 0 : Convert.ToUInt64(file_id);
            param.file_uid = file_uid;
            LogHelper.Info(this.GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name +
                $",query_id: {param.query_id}, key_word: {param.key_word}");

            // The null-conditional chain skips the call when either the container or the service
            // is missing.
            IocHelper.Services?.GetService<ISearchService>()?.SearchMatchPoints(param);
        }

        /// <summary>
        /// Same as OnSearch, except that file type and paging come from params. Convert.ToUInt64
        /// turns a missing (null) value into 0 but throws on "", so an absent page_size yields 0
        /// while an empty one throws before any search starts.
        /// </summary>
        private void OnTargetSearch(JsMessage msg)
        {
            LogHelper.Info(this.GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name, "OnTargetSearch");

            if (msg.Request == null)
            {
                LogHelper.Error(this.GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", msg.Request is null");
                return;
            }
            string key_word = "";
            string extra_data = "";
            GetKeyWordAndExtraData(msg.Request, ref key_word, ref extra_data);
            string file_type = GetSubNode(msg.Request, "file_type");
            string current_page = GetSubNode(msg.Request, "current_page");
            string page_size = GetSubNode(msg.Request, "page_size");
            var searchService = IocHelper.Services?.GetService<ISearchService>();

            SearchParam searchParam = new SearchParam();
            searchParam.query_id = msg.Id;
            searchParam.key_word = key_word;
            searchParam.file_type = Convert.ToUInt64(file_type);
            // With current_page "2" and page_size "20", the service receives page 2 with 20 items
            // per page.
            searchParam.current_page = Convert.ToUInt64(current_page);
            searchParam.page_size = Convert.ToUInt64(page_size);
            searchParam.drive_type = 1;
            searchParam.extra_data = extra_data;
            // Search target 2 marks this path as the file-type search; OnSearch uses 1.
            searchParam.search_target = 2;
            searchParam.device_id = GetDeviceId(msg.Request);
            LogHelper.Info(this.GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name +
                $",query_id: {searchParam.query_id}, key_word: {searchParam.key_word}, device_id: {searchParam.device_id}" + $",extra_data:{searchParam.extra_data}");

            if (searchService != null)
                searchService.OnSearch(searchParam);
        }

        /// <summary>
        /// msg.Request may be null here, and GetDeviceId then returns null, so the history is
        /// requested with a null device id.
        /// </summary>
        private void OnGetSearchHistory(JsMessage msg)
        {
            LogHelper.Info(this.GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name, "OnGetSearchHistory");
            string device_id = GetDeviceId(msg.Request);
            ISearchService? searchService = IocHelper.Services?.GetService<ISearchService>();
            if (searchService != null) searchService.OnGetSearchHistories(msg.Id,device_id);
        }

        private void OnClearHistory(JsRequest request)
        {
            LogHelper.Info(this.GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name, "OnClearHistory");
            string device_id = GetDeviceId(request);
            ISearchService? searchService = IocHelper.Services?.GetService<ISearchService>();
            if (searchService != null) searchService.ClearSearchHistory(device_id);
        }

        /// <summary>
        /// A missing or empty text returns before the service is resolved, so nothing is removed
        /// and nothing more is logged.
        /// </summary>
        private void OnRemoveRecord(JsRequest request)
         {
            LogHelper.Info(this.GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name, "OnRemoveRecord");
            string device_id = GetDeviceId(request);
            string key_word = GetKeyWord(request);
            if (string.IsNullOrEmpty(key_word)) return;
            ISearchService? searchService = IocHelper.Services?.GetService<ISearchService>();
            LogHelper.Info(this.GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", key_word: " + key_word);
            if (searchService != null) searchService.RemoveRecord(key_word, device_id);
        }


        /// <summary>
        /// Returns null both when the text key is absent and when its value is JSON null. For a
        /// JSON string, ToString gives the bare text without quotes; for an object or array it
        /// gives JSON text.
        /// </summary>
        private static string GetKeyWord(JsRequest request)
        {
            if (request?.Params != null && request.Params.TryGetPropertyValue("text", out JsonNode node))
            {
                return node?.ToString();
            }
            return null;
        }

        /// <summary>
        /// Splits text at the first occurrence of "condition": the keyword is everything up to
        /// three characters before it, and the extra data starts two characters before it. For
        /// example, with cat {"condition":1} the match is at 6, so the keyword is cat, the space at
        /// 3 is dropped and the extra data is {"condition":1}. If the match is at 0 to 2, both
        /// outputs stay "". The result is false only when text is present and JSON null.
        /// </summary>
        private static bool GetKeyWordAndExtraData(JsRequest request, ref string strKeyWord, ref string strExtraData)
        {
            strKeyWord = "";
            strExtraData = "";
            bool bRet = true;
            if (request?.Params != null && request.Params.TryGetPropertyValue("text", out JsonNode node))
            {
                if (node == null)
                {
                    bRet = false;
                }
                else
                {
                    string text = node.ToString();
                    int conditionIndex = text.IndexOf("condition");
                    if (conditionIndex == -1)
                    {
                        strKeyWord = text;
                    }
                    else if (conditionIndex >= 3)
                    {
                        strKeyWord = text.Substring(0, conditionIndex - 3);
                        strExtraData = text.Substring(conditionIndex - 2);
                        LogHelper.Info(LogConsts.AppTag, "GetKeyWordAndExtraData() ,strKeyWord=" + strKeyWord + ",strExtraData=" + strExtraData);
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// Generic form of GetKeyWord and GetDeviceId for any key: null when the key is absent or
        /// its value is JSON null, otherwise the node's text.
        /// </summary>
        private static string GetSubNode(JsRequest request, string subNode)
        {
            if (request?.Params != null && request.Params.TryGetPropertyValue(subNode, out JsonNode node))
            {
                return node?.ToString();
            }
            return null;
        }

        /// <summary>
        /// Stores the message id with ISearchUIService so that later index-count updates can use
        /// it; no reply is sent here.
        /// </summary>
        public void OnRegisterIndexFilesCountChange(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name},msg.Id:{msg.Id}");
            ISearchUIService? stateService = IocHelper.Services?.GetService<ISearchUIService>();
            stateService?.SetRegisterIndexFilesCountID(msg.Id);
        }

        /// <summary>
        /// A numeric device_id is returned as its text, for example 7 becomes "7"; an absent key or
        /// a null request gives null.
        /// </summary>
        private static string GetDeviceId(JsRequest request)
         {
            if (request?.Params != null && request.Params.TryGetPropertyValue("device_id", out JsonNode node))
            {
                return node?.ToString();
            }
            return null;
        }
    }
}
