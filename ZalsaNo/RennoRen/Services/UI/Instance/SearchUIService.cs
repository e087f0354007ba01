/*
 * Turns callbacks from the native search layer into JSON messages for the web view. Init registers
 * the instance with the search business wrapper, and the handlers below then take search results,
 * match points, index counts, shortcut checks and zip extraction states. Each handler maps the
 * native structs onto the JS-side types and wraps them with GenerateJsResponseJsonText under a
 * query or registration id. It then posts the text through the IWebViewService resolved from
 * IocHelper. The index-count reply answers under a stored id, so SetRegisterIndexFilesCountID has
 * to run before counts arrive.
 */
using AISearchCLR;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Text.Json.Nodes;
using RennoRen.Helper;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.Services.Business.Interface;
using RennoRen.Services.UI.Interface;
using static RennoRen.Helper.JsonHelper;
using static System.Reflection.MethodBase;

namespace RennoRen.Services.UI.Instance
{
    public class SearchUIService : ISearchUIService, SearchUICLRWrapper, IBaseUIService
    {

        public event Action<SearchRes> OnSearchResultEvent;

        public void Init()
        {
            // Hands this instance to the search business singleton as its UI, which is how search
            // responses are routed back to the handlers below.
            SearchBusinessCLRWrapper.GetInstance().SetCSUI(this);
        }

        /// <summary>
        /// Id under which AI index file counts are reported. It stays 0 until
        /// SetRegisterIndexFilesCountID stores a value.
        /// </summary>
        private long register_index_files_count_id_ = 0; // 注册搜索计数ID

        /// <summary>
        /// Copies one native search hit into the web-side shape. The file id becomes a string, and
        /// file_type, drive_type, match_with and best_match_point are cast to int, so the JSON
        /// carries numbers.
        /// </summary>
        private JSFileInfo GenerateJSFileInfo(SearchFile file)
        {
            LogHelper.Info(GetType().Name, $"-->{GetCurrentMethod().Name}," +
              $"GenerateJSFileInfo() file_path: {file.file_path}, time_stamp: {file.time_stamp}");

            JSFileInfo item = new()
            {
                FileID = file.file_id.ToString(),
                FileUID = file.file_uid,
                FilePath = file.file_path,
                FileNameWithHighlight = file.file_name_with_highlight,
                FileContentWithHighlight = file.file_content_with_highlight,
                FileSize = file.file_size,
                FileType = (int)file.file_type,
                DriveType = (int)file.drive_type,
                Content = file.content,
                ExtraData = file.extra_data,
                TimeStamp = file.time_stamp,
                MatchWith = (int)file.match_with,
                BestMatchPoint = (int)file.best_match_point
            };

            return item;
        }

        public void OnSearchResponse(SearchRes res)
        {
            LogHelper.Info(GetType().Name, $"-->{GetCurrentMethod().Name}," +
                $" status: {res.status}, query_id: {res.query_id}, target: {res.search_target}");

            string jsonText;

            // The target decides the payload layout. 1 answers an all-files search grouped by
            // type, and 2 answers one page of a single-type search. Any other value still replies
            // under the query id, with an empty data object.
            switch (res.search_target)
            {
                case 1: // 全部文件
                    {
                        JsonArray bestMatchFileList = [];

                        var bestFileInfo = res.best_match_file;

                        // The best match is optional. An empty or null file_path counts as none,
                        // so best_match stays an empty array instead of holding a blank entry.
                        if (!string.IsNullOrEmpty(bestFileInfo.file_path))
                        {
                            bestMatchFileList.Add(GenerateJSFileInfo(bestFileInfo));
                        }

                        // 处理首次检索结果
                        JsonArray typeFilesList = [];

                        var searchFilesCluster = res.type_match_files;
                        // Each cluster becomes one entry holding its numeric file type and its
                        // converted files, kept in the order the native result lists them.
                        foreach (var fileCluster in searchFilesCluster)
                        {
                            JsTypeFiles typeFiles = new()
                            {
                                FileType = (int)fileCluster.file_type
                            };

                            JsonArray files = [];
                            foreach (var file in fileCluster.files)
                            {
                                files.Add(GenerateJSFileInfo(file));
                            }

                            typeFiles.TypeFiles = files;
                            typeFilesList.Add(typeFiles);
                        }

                        var data = new JsonObject
                        {
                            ["extra_data"] = res.extra_data,
                            ["best_match"] = bestMatchFileList,
                            ["file_list"] = typeFilesList
                        };

                        jsonText = GenerateJsResponseJsonText(res.query_id, data);
                    }
                    break;

                case 2: // 单一类型文件
                    {
                        JsonArray fileList = [];

                        var files = res.type_files;

                        foreach (var file in files)
                        {
                            fileList.Add(GenerateJSFileInfo(file));
                        }

                        // Unlike the all-files reply, this one passes current_page, page_size and
                        // search_end straight through from the native result.
                        var data = new JsonObject
                        {
                            ["extra_data"] = res.extra_data,
                            ["current_page"] = res.current_page,
                            ["page_size"] = res.page_size,
                            ["search_end"] = res.search_end,
                            ["file_list"] = fileList
                        };

                        jsonText = GenerateJsResponseJsonText(res.query_id, data);
                    }
                    break;

                default:
                    jsonText = GenerateJsResponseJsonText(res.query_id , new JsonObject()); 
                    break;
            }

            // If there is no service provider or no IWebViewService is registered, the reply is
            // dropped without an error.
            var webViewService = IocHelper.Services?.GetService<IWebViewService>();
            webViewService?.PostWebMessageAsJson(jsonText);
        }

        public virtual void OnServiceStatus(SearchServiceStatus status)
        {
            LogHelper.Info(GetType().Name, $"-->{GetCurrentMethod().Name}," +
             $" status: {status}");

            // Only records the status in the shared MainHelper.SearchModelStatus; nothing is
            // posted to the web view here.
            MainHelper.SearchModelStatus = status;
        }       
        public void ReturnSearchErrorResponse(long lQueryId, SearchError searchErr)
        {
            LogHelper.Info(GetType().Name, $"-->{GetCurrentMethod().Name}," +
                $"query_id: {lQueryId}");

            // Uses the same keys as a search reply, with empty extra_data and file_list, and adds
            // search_error as the numeric error code.
            JsonArray fileList = [];

            var data = new JsonObject
            {
                ["extra_data"] = "",
                ["file_list"] = fileList,
                ["search_error"] = (int)searchErr
            };

            string jsonText = GenerateJsResponseJsonText(lQueryId, data);

            var webViewService = IocHelper.Services?.GetService<IWebViewService>();
            webViewService?.PostWebMessageAsJson(jsonText);
        }

        public void SetRegisterIndexFilesCountID(long id)
        {
            register_index_files_count_id_ = id;
        }

        public void OnAiIndexFilesCount(int count)
        {
            LogHelper.Info(GetType().Name, $"-->{GetCurrentMethod().Name},count:{count}");
            JsonObject data = new()
            {
                { "count", count }
            };
            var webService = IocHelper.Services?.GetService<IWebViewService>();
            // Sent under the stored registration id rather than a per-request id, so every count
            // update shares that one id.
            webService?.PostWebMessageAsJson(GenerateJsResponseJsonText(register_index_files_count_id_, data));
        }
        public void OnCheckShortCutKeyResult(long query_id, bool bNormalFlag)
        {
            LogHelper.Info(GetType().Name, $"-->{GetCurrentMethod().Name},query_id={query_id},bNormalFlag:{bNormalFlag}");
            // normal_flag carries the shortcut check result back under the caller's query_id.
            JsonObject data = new()
            {
                { "normal_flag", bNormalFlag }
            };
            var webService = IocHelper.Services?.GetService<IWebViewService>();
            webService?.PostWebMessageAsJson(GenerateJsResponseJsonText(query_id, data));
        }

        public void OnMatchPointsResult(MatchPointsSearchRes res)
        {
            LogHelper.Info(GetType().Name, $"-->{GetCurrentMethod().Name},file_index:{res.file_id}");
            // Media and zip points both go into match_points, while document points are split into
            // separate image and text arrays.
            JsonArray matchPointArray = [], jsImgMatchPointArray = [], jsTxtMatchPointArray = [];
            if (res.MediaHighlights != null && res.MediaHighlights.Count > 0)
            {
                // Merge state for media spans without text. hsStart is where the current merged
                // span began, hsOldEnd is its furthest end, and start and end both 0 means no span
                // is open yet.
                var hsOldStart = 0UL;
                var hsOldEnd = 0UL;
                var hsStart = 0UL;

                foreach (var item in res.MediaHighlights)
                {
                    JSMediaMatchPoint mediaPoint = new();
                    var itemStart = item.StartPoint;
                    var itemEnd = item.EndPoint;
                    var content = item.HLFileContent;
                    // Spans that carry highlighted text are sent as they are and take no part in
                    // merging.
                    if(content != string.Empty)
                    {
                        mediaPoint.StartPoint = itemStart;
                        mediaPoint.EndPoint = itemEnd;
                        mediaPoint.FileContentHighlight = content;
                        matchPointArray.Add(mediaPoint);
                        continue;
                    }
                    // Example: spans (1000,2000), (5000,7000) and (20000,21000) open a span at
                    // 1000 and extend it to 7000, because 5000 < 2000+6000. The third start,
                    // 20000, is not below 13000, so [1000,7000] is emitted and a new span opens at
                    // 20000.
                    if (hsOldEnd == 0 && hsOldStart == 0)
                    {
                        hsOldStart = item.StartPoint;
                        hsOldEnd = item.EndPoint;
                        hsStart = item.StartPoint;
                    }

                    else if(itemStart < hsOldEnd + 6000)
                    {
                        // A span starting less than 6000 past the current end joins it. Math.Max
                        // keeps the end from shrinking when the span lies inside the merged one.
                        hsOldStart = itemStart;
                        hsOldEnd = Math.Max(hsOldEnd, itemEnd);
                    }
                    else
                    {
                        // The gap is too large, so the merged span is closed from its first start
                        // to its furthest end, and a new span starts at this item.
                        mediaPoint.StartPoint = hsStart;
                        mediaPoint.EndPoint = hsOldEnd;
                        matchPointArray.Add(mediaPoint);
                        hsOldStart = itemStart;
                        hsOldEnd = itemEnd;
                        hsStart = itemStart;
                    }
                }
                // Emits the last open span, which the loop itself never flushes. If no text-less
                // span was seen, hsOldEnd is still 0 and nothing is added.
                if (hsOldEnd != 0)
                {
                    JSMediaMatchPoint mediaPoint = new();
                    mediaPoint.StartPoint = hsStart;
                    mediaPoint.EndPoint = hsOldEnd;
                    matchPointArray.Add(mediaPoint);
                }

            }

            if (res.DocHighlights != null && res.DocHighlights.Count > 0)
            {
                foreach (var item in res.DocHighlights)
                {
                    // A highlight with non-empty image bytes goes to img_match_points, and any
                    // other goes to txt_match_points with its highlighted text.
                    if (item.OriImg != null && item.OriImg.Length > 0)
                    {
                        JSDocImgMatchPoint jsImgMP = new();
                        jsImgMP.Position = item.Position;
                        jsImgMP.OriImg = item.OriImg;
                        jsImgMatchPointArray.Add(jsImgMP);
                    }
                    else
                    {
                        JSDocTxtMatchPoint jsTxtMP = new();
                        jsTxtMP.Position = item.Position;
                        jsTxtMP.FileContentHighlight = item.HLFileContent;
                        jsTxtMatchPointArray.Add(jsTxtMP);
                    }
                }
            }

            if (res.ZipHighlights != null && res.ZipHighlights.Count > 0)
            {
                foreach (var item in res.ZipHighlights)
                {
                    // Each zip entry is described by the inner file's index, name, size and
                    // modification time.
                    JSZipMatchPoint jsZipMP = new();
                    jsZipMP.ZipInnerFileIndex = item.ZipInnerFileIndex;
                    jsZipMP.ZipInnerFileName = item.ZipInnerFileName;
                    jsZipMP.ZipInnerFileSize = item.ZipInnerFileSize;
                    jsZipMP.ZipInnerFileMTime = item.ZipInnerFileMTime;
                    matchPointArray.Add(jsZipMP);
                }
            }

            var data = new JsonObject
            {
                ["file_id"] = res.file_id,
                ["file_uid"] = res.file_uid,
                ["match_points"] = matchPointArray,
                ["img_match_points"] = jsImgMatchPointArray,
                ["txt_match_points"] = jsTxtMatchPointArray
                
            };

            var jsonText = GenerateJsResponseJsonText(res.query_id, data);

            var webViewService = IocHelper.Services?.GetService<IWebViewService>();
            webViewService?.PostWebMessageAsJson(jsonText);
        }

        //压缩包解压回调
        public void OnExtraZipFile(ExtraZipFileInfo info)
        {
            LogHelper.Info(GetType().Name, $"-->{GetCurrentMethod().Name},state:{info.state},path:{info.path}");

            // Only kDone acts. The start, single-done, failure and unknown states are only logged
            // above.
            switch (info.state)
            {
                case ExtractState.kUnknown:
                case ExtractState.kStart:
                case ExtractState.kFail:
                case ExtractState.kSignleDone:
                    {
                        break;
                    }
                case ExtractState.kDone:
                    {
                        string path = info.path;
                        var fileoperaterService = IocHelper.Services?.GetService<IFileOperatorService>();
                        // Opens the extracted path. If IFileOperatorService is not registered,
                        // nothing happens.
                        fileoperaterService?.Open(path);
                        break;
                    }
                default: break;

            }

        }
    }
}
