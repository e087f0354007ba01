/*
 * Starts a file search on request from the web page. Both registered request names lead to one
 * handler, which checks that the request carries a payload and turns it into a command-line
 * argument. It then launches the search executable from the app's install directory through the
 * shell and replies with a SearchRes code. With SupportSearch fixed to SupportSearchFileCmd, the
 * payload is passed as compact JSON in --search_file.
 */
using System;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;
using System.Diagnostics;
using RennoRen;
using NativeApiWrapper;
using XiaoaiAgent.JSNativeInterop;
using XiaoaiAgent.JSNativeInterop.Defines;
using XiaoaiAgent.Services.UI.Instance;
using XiaoaiAgent.Helper;
using XiaoaiAgent.Services.UI.Interface;

namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    internal class SearchMsgHandler
    {
        /// <summary>
        /// Values are sent to the page as the integer "res"; only kSuccceed and kUnknown are sent
        /// by this class.
        /// </summary>
        enum SearchRes
        {
            kSuccceed = 0,//成功
            kPCMgrNotSupport = 1,//不支持电脑管家版本，旧版本
            kPCMgrNotInstalled = 2,//未安装电脑管家
            kUnknown = 3//未知错误
        };

        /// <summary>
        /// Chooses which command-line form OnRequestInsSearchFile builds.
        /// </summary>
        enum SearchSupportType
        {
            NotSupport = 0,
            SupportNlSearchCmd = 1,//NlSearch命令行参数
            SupportSearchFileCmd = 2,//search_file命令行参数
        }
        public SearchMsgHandler(WebMsgRouter router)
        {
            router.AddMethod("request_ins_search_file", OnRequestInsSearchFile);

            // AI search requests take the same path as file search requests.
            router.AddMethod("request_ins_ai_search", OnRequestInsSearchFile);
        }

        void OnRequestInsSearchFile(JsMessage msg)
        {
            var supportSearch = SupportSearch(msg);
            
            LogHelper.Info(LogConsts.Search, $"OnRequestInsSearchFile, SupportSearch: {supportSearch}",nameof(OnRequestInsSearchFile));
            // Returns without any reply to the page.
            if (supportSearch == SearchSupportType.NotSupport)
                return;

            // A missing request, missing Params or missing payload key is answered with kUnknown
            // and nothing is launched.
            if (!IsFileSearchMsgValid(msg))
            {
                LogHelper.Info(LogConsts.Search, $"OnRequestInsSearchFile query is null",nameof(OnRequestInsSearchFile));
                SendMsgToWeb(msg.Id, SearchRes.kUnknown);
                return;
            }

            // Stays empty if the keyword branch finds no keyword, and the process is then started
            // without arguments.
            string strArguments = string.Empty;
            if (supportSearch == SearchSupportType.SupportNlSearchCmd)
            {
                string keyword = "";
                // GetKeyword prefers payload.name over payload.query.
                if (GetKeyword(msg, out keyword))
                {
                    strArguments = string.Format("--nl_search=\"{0}\"", EscapeArgument(keyword));
                }
            }
            else
            {
                //将Payload的内容取出来处理下，去掉所有空字符， 然后转为字符串
                string payload = msg.Request.Params["payload"]?.ToString();
                // Whitespace inside string values is removed too. Example: {"query": "a b"}
                // serializes indented, then becomes {"query":"ab"}, and after escaping the
                // argument is --search_file="{\"query\":\"ab\"}".
                payload = Regex.Replace(payload, @"\s+", "");
                payload = EscapeArgument(payload);

                strArguments = string.Format("--search_file=\"{0}\"", payload);
            }

            string path = GetSearchExePath();
            LogHelper.Info(LogConsts.Search, "OnRequestInsSearchFile(),path:" + path + ",strArguments:" + strArguments,nameof(OnRequestInsSearchFile));
            // Success is reported once Process.Start returns, not when the search itself finishes.
            StartSearchProcess(path, strArguments);

            SendMsgToWeb(msg.Id, SearchRes.kSuccceed);
        }

        /// <summary>
        /// 转义命令行参数中的引号和引号前的反斜杠
        /// </summary>
        static string EscapeArgument(string value)
        {
            // Null becomes "", and an empty string is returned unchanged.
            if (string.IsNullOrEmpty(value))
                return value ?? "";
            // Each quote gets a backslash, and any backslashes just before it are doubled so they
            // stay literal. Example: a\"b becomes a\\\"b, and plain a"b becomes a\"b.
            value = Regex.Replace(value, @"(\\*)""", "$1$1\\\"");
            // Trailing backslashes are doubled so they don't escape the closing quote added around
            // the argument. Example: C:\dir\ becomes C:\dir\\.
            return Regex.Replace(value, @"(\\+)$", "$1$1");
        }

        /// <summary>
        /// Wraps the code as {"res": n} in a response for message id and posts it through the web
        /// view service, if that service is registered.
        /// </summary>
        void SendMsgToWeb(long id, SearchRes res)
        {
            JsonObject jsonObject = new JsonObject();
            jsonObject.Add("res", (int)res);
            string jsonRes = JsonHelper.GenerateJsResponseJsonText(id, jsonObject);
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(jsonRes);
        }


        /// <summary>
        /// Returns true only with a non-empty name or query; an exception while reading the payload
        /// is logged and yields false with keyword "".
        /// </summary>
        bool GetKeyword(JsMessage msg, out string keyword)
        {
            keyword = "";
            try
            {
                msg.Request.Params.TryGetPropertyValue("payload", out var payload_node);
                if (payload_node == null)
                {
                    LogHelper.Warn(LogConsts.Search, $"GetKeyword msg.Request.Params.TryGetPropertyValue payload node == null,return;");
                    return false;
                }
                else
                {
                    // Both keys absent counts as failure; keys present but empty are handled by
                    // the checks below.
                    if (payload_node["name"] == null && payload_node["query"] == null)
                    {
                        LogHelper.Warn(LogConsts.Search, $"GetKeyword msg.Request.Params.TryGetPropertyValue name && query == null,return;");
                        return false;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(payload_node["name"]?.ToString()))
                        {
                            LogHelper.Warn(LogConsts.Search, $"GetKeyword name not empty");
                            keyword = payload_node["name"]?.ToString();
                        }
                        else if (!string.IsNullOrEmpty(payload_node["query"]?.ToString()))
                        {
                            LogHelper.Warn(LogConsts.Search, $"GetKeyword name empty,use query");
                            keyword = payload_node["query"]?.ToString();
                        }
                        else
                        {
                            LogHelper.Warn(LogConsts.Search, $"GetKeyword name && query empty");
                            return false;
                        }

                        LogHelper.Info(LogConsts.Search, "GetKeyword keyword:" + keyword);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Info(LogConsts.Search, $"GetKeyword ex:{e}");
            }

            return false;
        }

        string GetSearchExePath()
        {
            // Joins the install path reported by BusinessHelper with the executable name using a
            // backslash.
            return BusinessHelper.GetAppInfo(AppConsts.AppID, AISearchCLR.AppInfoParam.kInstallPath, false) + @"\" + "ZalsaNo.exe";
        }

        /// <summary>
        /// 当前固定使用search_file命令行参数
        /// </summary>
        /// <returns></returns>
        SearchSupportType SupportSearch(JsMessage msg)
        {
            LogHelper.Info(LogConsts.Search, $"SupportSearch()");
            // The msg argument does not affect the result.
            return SearchSupportType.SupportSearchFileCmd;
        }

        /// <summary>
        /// Only checks that the payload key exists; its content is not inspected.
        /// </summary>
        bool IsFileSearchMsgValid(JsMessage msg)
        {
            if (msg.Request == null || msg.Request.Params == null)
            {
                LogHelper.Info(LogConsts.Search, $"IsFileSearchMsgValid msg == null || msg.Request == null || msg.Request.Params == null");
                return false;
            }
            else
            {
                msg.Request.Params.TryGetPropertyValue("payload", out var payload_node);
                if (payload_node == null)
                {
                    LogHelper.Info(LogConsts.Search, $"GetKeyword msg.Request.Params.TryGetPropertyValue payload node == null,return;");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 启动查询进程
        /// </summary>
        /// <param name="path"></param>
        /// <param name="args"></param>
        void StartSearchProcess(string path, string args)
        {
            LogHelper.Info(LogConsts.Search, "StartSearchProcess(),path:" + path + ",args:" + args);
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = path,
                UseShellExecute = true,
                Arguments = args,
            };
            // UseShellExecute lets the shell resolve and start the executable; the returned
            // Process is not kept or awaited.
            Process.Start(startInfo);
        }
    }
}
