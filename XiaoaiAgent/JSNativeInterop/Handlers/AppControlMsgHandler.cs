/*
 * Registers five web-page request names on the router and handles each one by calling native
 * app-control, device and shell helpers. For the check, operate, screen-lock and PPT requests, it
 * posts a JSON reply through the web view service, built with
 * JsonHelper.GenerateJsResponseJsonText and tagged with msg.Id. The app-check and app-operate
 * handlers follow one pattern: read the "apps" array, drop empty entries, call the controller once
 * per name, and return one entry per name in request order. Opening the AI space posts no reply
 * and starts a process instead.
 */
using NativeApiWrapper.Native;
using PCSettingClrWrapper;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using XiaoaiAgent.Helper;
using XiaoaiAgent.JSNativeInterop.Defines;
using XiaoaiAgent.Services.UI.Interface;
using RennoRen;
using NativeApiWrapper;
using AppControlClrWrapper;

namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    /// <summary>
    /// api进程通讯消息
    /// </summary>
    internal class AppControlMsgHandler
    {
        /// <summary>
        /// Binds each request method name to its handler on the given router. The instance keeps no
        /// fields, so no state carries over between messages.
        /// </summary>
        public AppControlMsgHandler(WebMsgRouter router)
        {
            router.AddMethod("request_ins_check_app", OnRequestCheckAppExist);
            router.AddMethod("request_ins_execute_ppt_skill", OnExecutePptSkill);
            router.AddMethod("request_ins_check_screen_unlocked", OnCheckScreenUnlocked);
            router.AddMethod("request_ins_operate_app", OnRequestOperateApp);
            router.AddMethod("request_open_ai_space", OnRequestOpenAISpace);
        }

        /// <summary>
        /// app检查
        /// </summary>
        /// <param name="msg"></param>
        private void OnRequestCheckAppExist(JsMessage msg)
        {
            // Only non-empty names are kept. An entry whose string form is empty is skipped, and a
            // missing "apps" key leaves the list empty, so the reply then carries an empty
            // app_check_list.
            IList<string> list_app = new List<string>();
            if (msg.Request.Params.TryGetPropertyValue("apps", out var value))
            {
                // AsArray requires "apps" to be a JSON array; any other kind of value makes it
                // throw before a reply is built.
                foreach (var json in value.AsArray())
                {
                    if (json.ToString().Length > 0)
                    {
                        list_app.Add(json.ToString());
                    }
                }
            }
            var jArray = new JsonArray();
            foreach (var strAppName in list_app)
            {
                //调用api interface
                var iResult = AppControlController.GetInstance().CheckAppExist(strAppName);
                // The integer from CheckAppExist goes to the page as-is in exist_flag, with no
                // mapping done here.
                this.LogInfo($"-->{MethodBase.GetCurrentMethod()?.Name},this appName:{strAppName},iResult:{iResult}");
                var JAppCheckInfo = new AppCheck()
                {
                    AppName = strAppName,
                    ExistFlag = iResult,
                };
                // Entries follow the request order. For example, apps ["a","","b"] yields two
                // entries, for a and then b.
                jArray.Add(JAppCheckInfo);
            }
            var response = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject()
            {
                ["app_check_list"] = jArray
            });
            // If no IWebViewService is registered, the null-conditional call drops the reply
            // without any error.
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(response);
        }



        /// <summary>
        /// app 操作
        /// </summary>
        /// <param name="msg"></param>
        private void OnRequestOperateApp(JsMessage msg)
        {
            string operation = JsonHelper.GetStringByKey(msg.Request.Params, "operation");
            this.LogInfo($"-->{MethodBase.GetCurrentMethod()?.Name}, cur strOperation:{operation} ");
            IList<string> list_app = new List<string>();
            if (msg.Request.Params.TryGetPropertyValue("apps", out var value))
            {
                foreach (var json in value.AsArray())
                {
                    if (json.ToString().Length > 0)
                    {
                        list_app.Add(json.ToString());
                    }
                }

            }
            // iResult is declared outside the loop and is only assigned for the open and close
            // operations. For any other operation, every entry reports 0, while the app names are
            // still echoed back.
            var iResult = default(int);
            var jArray = new JsonArray();
            foreach (var strAppName in list_app)
            {

                // operation is compared by exact string equality against the two constants, so any
                // other spelling falls through without calling the controller.
                if (operation == OperateAppActionConsts.OperateAppActionOpen)
                {
                    iResult = AppControlController.GetInstance().OpenApp(strAppName);
                }
                else if (operation == OperateAppActionConsts.OperateAppActionClose)
                {
                    iResult = AppControlController.GetInstance().CloseApp(strAppName);
                }
                this.LogInfo($"-->{MethodBase.GetCurrentMethod()?.Name},this strAppName:{strAppName},iResult:{iResult}");
                var JAppInfo = new AppOperate()
                {
                    AppName = strAppName,
                    OperateStatus = iResult
                };
                jArray.Add(JAppInfo);
            }
            var response = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject()
            {
                ["app_operate_list"] = jArray
            });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(response);
        }

        /// <summary>
        /// 打开AI智能空间
        /// </summary>
        /// <param name="msg"></param>
        private void OnRequestOpenAISpace(JsMessage msg)
        {
            // Without Params the request is ignored. No branch of this handler posts a reply to
            // the page.
            if (msg.Request?.Params != null)
            {
                // page is read as an int and is later passed as the --intent argument when the app
                // is launched.
                var index = JsonHelper.GetValueByKey<int>(msg.Request?.Params, "page");
                // When the AI space app is not installed, the device model from
                // PCSettingController is appended to a fixed web address, and the result is opened
                // through the shell.
                if (!NativeApiWrapper.BusinessHelper.IsExistApp(AppConsts.AISpaceAppID))
                {
                    LogHelper.Info("[AppControlMsgHandler]", "AISpaceAppID,kPCMgrNotInstalled", "OnRequestOpenAISpace");
                    var productModel = ((DeviceInfoStruct)PCSettingController.GetInstance().GetDeviceInfo()).pc_model;
                    string strRoate = "https://www.vendor.example/service/notebook/drivers\\" + productModel;
                    // A failure to start the browser is only logged, and the exception does not
                    // leave the handler.
                    try
                    {
                        var processStartInfo = new ProcessStartInfo
                        {
                            FileName = strRoate,
                            UseShellExecute = true
                        };
                        Process.Start(processStartInfo);
                    }
                    catch
                    {
                        LogHelper.Info(LogConsts.AppTag, "OnRequestOpenAISpace(),Open Web fail", "OnRequestOpenAISpace");
                    }
                }
                else
                {
                    // The executable path is the installed app's install path plus AISpace.exe. If
                    // that file is absent, the handler logs and returns without starting anything.
                    var path = NativeApiWrapper.BusinessHelper.GetAppInfo(AppConsts.AISpaceAppID, AISearchCLR.AppInfoParam.kInstallPath);
                    path += "\\AISpace.exe";
                    if (!Path.Exists(path))
                    {
                        LogHelper.Info("[AppControlMsgHandler]", $",path:{path} not exists", "OnRequestOpenAISpace");
                        return;
                    }
                    // Example: page 2 produces the argument --intent="2".
                    var strParam = $"--intent=\"{index}\"";
                    var processStartInfo = new ProcessStartInfo
                    {
                        FileName = path,
                        UseShellExecute = true,
                        Arguments = strParam
                    };
                    Process.Start(processStartInfo);
                }
            }
        }


        /// <summary>
        /// 检查锁屏状态
        /// </summary>
        /// <param name="msg"></param>
        private void OnCheckScreenUnlocked(JsMessage msg)
        {
            // The reply's value is whatever IsScreenLocked returns, placed under the key value
            // without conversion.
            var iResult = AppControlController.GetInstance().IsScreenLocked();
            var response = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject()
            {
                ["value"] = iResult
            });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(response);
        }


        /// <summary>
        /// 执行ppt
        /// </summary>
        /// <param name="msg"></param>
        private void OnExecutePptSkill(JsMessage msg)
        {
            // Success (0) is the default, so an intent that matches neither start nor close
            // replies with 0 without calling the controller.
            PptOperateRessult iResult = PptOperateRessult.PptOperateRessult_Success;
            var strIntent = JsonHelper.GetStringByKey(msg.Request.Params, "intent");
            if (strIntent == PptActionConsts.PptActionStartPpt)
            {
                var strFilePath = JsonHelper.GetStringByKey(msg.Request.Params, "ppt_file_path");
                // A missing file short-circuits to NotExist (-2) before the controller is called.
                if (File.Exists(strFilePath))
                {
                    // The controller's int is cast to the enum. Values outside the three named
                    // members still pass through unchanged, because the reply casts back to int.
                    iResult = (PptOperateRessult)AppControlController.GetInstance().OpenPPTFile(strFilePath);
                }
                else
                {
                    iResult = PptOperateRessult.PptOperateRessult_NotExist;
                }
            }
            else if (strIntent == PptActionConsts.PptActionClosePpt)
            {
                iResult = (PptOperateRessult)AppControlController.GetInstance().ClosePPT();
            }
            var response = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject()
            {
                ["value"] = (int)iResult
            });
            IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(response);
        }

        /// <summary>
        /// Shape of one app-check entry. The JsonPropertyName attributes give the snake_case keys
        /// used in app_check_list.
        /// </summary>
        public class AppCheck
        {
            /// <summary>
            /// APP存在的状态
            /// </summary>
            [JsonPropertyName("exist_flag")]
            public int ExistFlag { get; set; }
            /// <summary>
            /// APP名称
            /// </summary>
            [JsonPropertyName("app_name")]
            public string AppName { get; set; } = string.Empty;
        }

        /// <summary>
        /// Same shape as AppCheck, with operate_status in place of exist_flag, used for
        /// app_operate_list entries.
        /// </summary>
        private class AppOperate
        {
            /// <summary>
            /// APP执行状态
            /// </summary>
            [JsonPropertyName("operate_status")]
            public int OperateStatus { get; set; }

            [JsonPropertyName("app_name")]
            public string AppName { get; set; } = string.Empty;
        }

        /// <summary>
        /// Result codes for the PPT request. The reply sends the numeric value, so a missing file
        /// arrives at the page as -2.
        /// </summary>
        private enum PptOperateRessult
        {
            PptOperateRessult__NotInstall = -1, //没有安装
            PptOperateRessult_Success =  0, //成功
            PptOperateRessult_NotExist = -2, //文件不存在
        }
    }
}
