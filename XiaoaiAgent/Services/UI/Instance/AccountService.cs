/*
 * Receives login, logout and auth-change callbacks from the native account layer and keeps the
 * login flag and current account in static properties. It reports each change to the web page
 * through the WebView service, sending one message for every query id registered under
 * "register_login_changed" or "register_auth_info_changed". Init must run first, since it hands
 * this instance to the business wrapper as the callback target. When the logged-in account
 * changes, the new id also goes to the RAG wrapper and the account's note switch goes to the
 * search service.
 */
using System.Text.Json.Nodes;
using AISearchCLR;
using AIRagCLR;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using XiaoaiAgent.Helper;
using XiaoaiAgent.Services.UI.Interface;
using XiaoaiAgentCLR;
using RennoRen;
using RennoRen.Helper;
using XiaomiNoteCLR;
using static AISearchCLR.SearchBusinessCLRWrapper;
using AccountUICLRWrapper = XiaoaiAgentCLR.AccountUICLRWrapper;
using AccountBusinessCLRWrapper = XiaoaiAgentCLR.AccountBusinessCLRWrapper;

namespace XiaoaiAgent.Services.UI.Instance
{
    class AccountService : IAccountService, AccountUICLRWrapper, IBaseUIService
    {
        /// <summary>
        /// Until this runs, the business wrapper holds no reference to this object, so none of the
        /// account callbacks below can be delivered here.
        /// </summary>
        void RennoRen.Services.UI.Interface.IBaseUIService.Init()
        {


            // 设置 C# 回调指针
            AccountBusinessCLRWrapper.GetInstance().SetAccountUICLRWrapperPtr(this);


        }
        private static readonly object lock_object_ = new object();

        /// <summary>
        /// Set true only in OnLoginSuccess and false on login failure and logout; auth changes
        /// leave it as it is.
        /// </summary>
        public static bool IsLogin { get; private set; } = false;

        /// <summary>
        /// Shared across instances; AccountID is compared on login success to detect an account
        /// switch and is reset to "" on logout.
        /// </summary>
        public static AccountInfo AccountInfo { get; private set; } = new AccountInfo();
        /// <summary>
        /// Maps a JS method name to the query ids the page registered, so a later push can be
        /// addressed as a reply to each of them.
        /// </summary>
        private JSNativeInterop.MethodIDManager methodIDManager_ = new JSNativeInterop.MethodIDManager();//storage js -- c# method call query id
        /// <summary>
        /// The query_id given here becomes the response id in the messages built by the Post
        /// methods below.
        /// </summary>
        public void AddMethodID(string method,long query_id,bool is_request)
        {
            methodIDManager_.AddMethodID(method, query_id,is_request);
        }
        void AccountUICLRWrapper.OnLoginFailed()
        {
            LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()!.Name}", "OnLoginFailed");
            IsLogin = false;

            // Queued on the UI thread because the window may only be touched there;
            // AccountInfo.AccountID is left unchanged.
            App.Current.Dispatcher.BeginInvoke(() =>
            {
                MainWindow? main_window = App.Current.MainWindow as MainWindow;
                main_window?.ResetWindowPos(true);
            });


            // Sends logged-out state with both flags 0 and empty user fields.
            PostAccountInfoToWeb(false, false, "", "", "");
        }

        private void SendCurAccountAiSearchNoteSwitchToAiService(string account_id)
        {
            if (!MainHelper.JudgeIsShowXiaomiNote())
                return;//暂时没下发小米笔记开关，不需要查询开关映射值！
            // Falls back to 1 when nothing is stored under this account's own settings path.
            int iAiSearchNoteSwitchFlag = LocalSettingsHelper.ReadValueWithDefault<int>(LocalSettingsHelper.s_registerPathOfXiaoaiAgent + "\\" + account_id, LocalSettingsHelper.kRegKeyAiSearchNoteSwitch, 1);
            LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod().Name}, account_id: {StringMasking.Mask(account_id, 3, 2, '*')}, iAiSearchNoteSwitchFlag: {iAiSearchNoteSwitchFlag} ", "SendCurAccountAiSearchNoteSwitchToAiService");

            SearchBusinessCLRWrapper.GetInstance().HandleAiSearchNoteSwitchUpdate(account_id, iAiSearchNoteSwitchFlag);
        }
        void AccountUICLRWrapper.OnLoginSuccess(string account_id, string name, string avatar_path)
        {
            LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()!.Name}, account_id: {StringMasking.Mask(account_id, 3, 2, '*')}, name: {StringMasking.MaskName(name)}, avatar_path: {StringMasking.Mask(avatar_path, 3, 2, '*')}", "OnLoginSuccess");




            IsLogin = true;

            // Runs only on an account change, so a repeated success for the same id skips the RAG
            // and switch updates but still notifies the page.
            if (AccountInfo.AccountID != account_id)
            {
                AccountInfo.AccountID = account_id;
                RagBusinessCLRWrapper.GetInstance().SetAccoundId(account_id, true);
                SendCurAccountAiSearchNoteSwitchToAiService(account_id);

            }

            // Both is_login and cookies_valid go to the page as 1.
            PostAccountInfoToWeb(true, true, account_id, name, avatar_path);

        }
        void AccountUICLRWrapper.OnAuthInfoChanged(string access_token, string refresh_token, string scope, string mac_key, string mac_algorithm, string open_id, string device_id, long expires_in)
        {
            LogHelper.Trace(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()!.Name + ", access_token: " +
                StringMasking.Mask(access_token, 3, 2, '*'), "OnAuthInfoChanged");

            // Only the access token is kept; the other fields are just forwarded to the page.
            AccountInfo.AccessToken = access_token;
            PostAuthInfoToWeb(access_token, refresh_token, scope, mac_key, mac_algorithm, open_id, device_id, expires_in);
        }



        private void PostAccountInfoToWeb(bool is_login, bool cookies_valid, string account_id, string name, string avatar_path)
        {

            // BeginInvoke queues the work and returns, so the callback finishes before the page is
            // notified, and the registered ids are read when the queued work runs.
            App.Current.Dispatcher.BeginInvoke(() =>
            {
                // If no ids are registered for this name, no message is sent.
                var queryIds = methodIDManager_.GetIDsForMethod("register_login_changed");
                foreach (long id in queryIds)
                {
                    LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()!.Name}, query id,{id},account_id: {StringMasking.Mask(account_id, 3, 2, '*')}, name: {StringMasking.MaskName(name)}, " +
                        $"avatar_path: {StringMasking.Mask(avatar_path, 3, 2, '*')}", "PostAccountInfoToWeb");
                    JsonObject json = new();
                    // The page receives the booleans as 1 or 0, not as JSON true/false.
                    json.Add("is_login", is_login ? 1 : 0);
                    json.Add("cookies_valid", cookies_valid ? 1 : 0);
                    json.Add("user_id", account_id);
                    json.Add("user_name", name);
                    json.Add("user_icon", avatar_path);
                    // Wraps the payload with the query id so the page can match it to its
                    // registration.
                    string? responseJson = JsonHelper.GenerateJsResponseJsonText(id, json);
                    // If the WebView service cannot be resolved, the message is dropped without
                    // error.
                    IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
                }
            });



        }
        private void PostAuthInfoToWeb(string access_token, string refresh_token, string scope, string mac_key, string mac_algorithm, string open_id, string device_id, long expires_in)
        {
            App.Current.Dispatcher.BeginInvoke(() =>
            {
                // Each registered id gets the same token set in its own message.
                var queryIds = methodIDManager_.GetIDsForMethod("register_auth_info_changed");
                foreach (long id in queryIds)
                {
                    JsonObject json = new();
                    json.Add("access_token", access_token);
                    json.Add("refresh_token", refresh_token);
                    json.Add("scope", scope);
                    json.Add("mac_key", mac_key);
                    json.Add("mac_algorithm", mac_algorithm);
                    json.Add("open_id", open_id);
                    json.Add("device_id", device_id);
                    json.Add("expires_in", expires_in);
                    string? responseJson = JsonHelper.GenerateJsResponseJsonText(id, json);
                    IocHelper.GetService<IWebViewService>()?.PostWebMessageAsJson(responseJson);
                }
            });

        }
        void AccountUICLRWrapper.OnLogout()
        {
            LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()!.Name}", "OnLogout");
            IsLogin = false;
            // The old id must be passed with false before it is cleared on the next line, or the
            // RAG wrapper would receive an empty id.
            RagBusinessCLRWrapper.GetInstance().SetAccoundId(AccountInfo.AccountID, false);
            AccountInfo.AccountID = "";

            PostAccountInfoToWeb(false, false, "", "", "");
        }

        /// <summary>
        /// Only logs the pending account; neither state nor the page is changed.
        /// </summary>
        void AccountUICLRWrapper.OnAccountToBeConfirmed(string account_id, string name, string avatar_path)
        {
            LogHelper.Debug(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()!.Name}, account_id: {StringMasking.Mask(account_id, 3, 2, '*')}, name: {StringMasking.MaskName(name)}, avatar_path: {StringMasking.Mask(avatar_path, 3, 2, '*')}", "OnAccountToBeConfirmed");

        }

        /// <summary>
        /// Only logs; no state changes.
        /// </summary>
        void AccountUICLRWrapper.OnLoginExpose()
        {
            LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()!.Name}", "OnLoginExpose");

        }

        /// <summary>
        /// Returns the string unchanged when it is null, empty or at most twice lengthToReplace
        /// long, e.g. length 6 with lengthToReplace 3.
        /// </summary>
        public static string ReplaceMiddleWithStars(string str, int lengthToReplace)
        {
            // 字符串为空或长度不足替换长度的两倍时，直接返回原字符串  
            if (string.IsNullOrEmpty(str) ||    str.Length <= lengthToReplace * 2)
            {
                return str;
            }

            // 计算中间位置开始和结束的索引  
            int middleIndex = str.Length / 2;
            // With "abcdefghij" and 3: middleIndex 5, part1 is Substring(0, 5 - 1) = "abcd", part2
            // is Substring(7) = "hij", giving "abcd***hij".
            string part1 = str.Substring(0, middleIndex - lengthToReplace / 2);
            string part2 = str.Substring(part1.Length + lengthToReplace);

            // 生成由n个星号组成的字符串  
            string stars = new string('*', lengthToReplace);

            // 拼接最终的结果  
            return part1 + stars + part2;
        }
    }

}
