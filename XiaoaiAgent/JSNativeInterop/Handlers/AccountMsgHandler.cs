/*
 * Registers seven account-related JS method names on the router and maps each one to a private
 * handler. Most handlers first record the method name and message id with the account service,
 * passing the inverse of msg.Persistent as the last argument. They then call the native account
 * wrapper and post a reply through the web view service. Success is posted as soon as the native
 * call returns without throwing, and a caught exception becomes an error reply with a short
 * message. The two register_ handlers only record the id, one also triggers a status query, and
 * neither posts a reply.
 */
using System;
using System.Reflection;
using System.Text.Json.Nodes;

using XiaoaiAgent.Helper;
using XiaoaiAgent.JSNativeInterop.Defines;
using XiaoaiAgent.Services.UI.Interface;
using XiaoaiAgentCLR;
using RennoRen;

namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    internal class AccountMsgHandler
    {
        /// <summary>
        /// AddMethod assigns by name, so if another handler registers the same method name later,
        /// that handler replaces the one set here.
        /// </summary>
        public AccountMsgHandler(WebMsgRouter router)
        {
            router.AddMethod("request_login_info", OnGetLoginInfo);
            router.AddMethod("request_login", OnLogin);
            router.AddMethod("request_logout", OnLogout);
            router.AddMethod("register_login_changed", OnRegisterLoginChanged);
            router.AddMethod("request_refresh_token", OnRequestRefreshToken);
            router.AddMethod("register_auth_info_changed", OnRegisterAuthInfoChanged);
            router.AddMethod("request_set_auth_config", OnSetAuthconfig);
        }

        private void OnGetLoginInfo(JsMessage msg)
        {
            var logHeader = this.GetType().Name;
            var logMsg = $"-->{MethodBase.GetCurrentMethod()?.Name}, id:{msg.Id}";
            LogHelper.Info(logHeader, logMsg);

            var account_serv = IocHelper.GetService<IAccountService>();
            // The id is recorded before the native call, and msg.Persistent.Value requires
            // Persistent to hold a value.
            account_serv?.AddMethodID(msg.Request.Method, msg.Id, !msg.Persistent.Value);

            // This call is outside any try block, so an exception here leaves the request without
            // a reply.
            AccountBusinessCLRWrapper.GetInstance()
                .HandleGetLoginStatus();

            var webViewService = IocHelper.GetService<IWebViewService>();
            // This overload is called without a data object, unlike SendAccountResponse, which
            // always attaches an empty JSON object.
            webViewService?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msg.Id, (int)ApiReturn.Success));
        }

        private void OnLogin(JsMessage msg)
        {
            var logHeader = this.GetType().Name;
            var logMsg = $"-->{MethodBase.GetCurrentMethod()?.Name}, id:{msg.Id}";
            LogHelper.Info(logHeader, logMsg);

            var account_serv = IocHelper.GetService<IAccountService>();
            account_serv?.AddMethodID(msg.Request.Method, msg.Id, !msg.Persistent.Value);

            try
            {
                // Login is always started with the QR-code way; nothing in the request selects
                // another way.
                AccountBusinessCLRWrapper.GetInstance()
                .HandleLogin(LoginWayWrapper.kQrcode);

                // Success here means only that HandleLogin returned without throwing.
                SendAccountResponse(msg.Id);
            }
            catch (Exception ex)
            {
                logHeader = this.GetType().Name;
                logMsg = $"-->{MethodBase.GetCurrentMethod()?.Name}, failed to request login: {ex}";
                LogHelper.Error(logHeader, logMsg);
                SendAccountResponse(msg.Id, (int)ApiReturn.Error, "failed to request login");
            }
        }

        private void OnLogout(JsMessage msg)
        {
            var logHeader = this.GetType().Name;
            var logMsg = $"-->{MethodBase.GetCurrentMethod()?.Name}, id:{msg.Id}";
            LogHelper.Info(logHeader, logMsg);

            var account_serv = IocHelper.GetService<IAccountService>();
            account_serv?.AddMethodID(msg.Request.Method, msg.Id, !msg.Persistent.Value);

            try
            {
                AccountBusinessCLRWrapper.GetInstance()
                    .HandleLogout();

                SendAccountResponse(msg.Id);
            }
            catch (Exception ex)
            {
                logHeader = this.GetType().Name;
                logMsg = $"-->{MethodBase.GetCurrentMethod()?.Name}, failed to request logout: {ex}";
                LogHelper.Error(logHeader, logMsg);
                SendAccountResponse(msg.Id, (int)ApiReturn.Error, "failed to request logout");
            }
        }

        /// <summary>
        /// Only the id is recorded: no native call is made and no reply is sent.
        /// </summary>
        private void OnRegisterLoginChanged(JsMessage msg)
        {
            var logHeader = this.GetType().Name;
            var logMsg = $"-->{MethodBase.GetCurrentMethod()?.Name}, id:{msg.Id}";
            LogHelper.Info(logHeader, logMsg);

            var account_serv = IocHelper.GetService<IAccountService>();
            account_serv?.AddMethodID(msg.Request.Method, msg.Id, !msg.Persistent.Value);
        }

        private void OnRequestRefreshToken(JsMessage msg)
        {
            var logHeader = this.GetType().Name;
            var logMsg = $"-->{MethodBase.GetCurrentMethod()?.Name}, id:{msg.Id}";
            LogHelper.Info(logHeader, logMsg);

            var account_serv = IocHelper.GetService<IAccountService>();
            account_serv?.AddMethodID(msg.Request.Method, msg.Id, !msg.Persistent.Value);

            try
            {
                AccountBusinessCLRWrapper.GetInstance()
                    .HandleRefreshAuthInfo();

                SendAccountResponse(msg.Id);
            }
            catch (Exception ex)
            {
                logHeader = this.GetType().Name;
                logMsg = $"-->{MethodBase.GetCurrentMethod()?.Name}, failed to request refresh token: {ex}";
                LogHelper.Error(logHeader, logMsg);
                SendAccountResponse(msg.Id, (int)ApiReturn.Error, "failed to request refresh token");
            }
        }

        private void OnRegisterAuthInfoChanged(JsMessage msg)
        {
            var logHeader = this.GetType().Name;
            var logMsg = $"-->{MethodBase.GetCurrentMethod()?.Name}, id:{msg.Id}";
            LogHelper.Info(logHeader, logMsg);

            var account_serv = IocHelper.GetService<IAccountService>();
            account_serv?.AddMethodID(msg.Request.Method, msg.Id, !msg.Persistent.Value);

            // Besides recording the id, it asks the native side for the login status at once; no
            // reply is posted from this handler.
            AccountBusinessCLRWrapper.GetInstance()
                    .HandleGetLoginStatus();
        }

        private void OnSetAuthconfig(JsMessage msg)
        {
            // Params is read before logging so that the null check below can reject the request
            // early.
            var authConfig = msg.Request.Params;

            var logHeader = this.GetType().Name;
            var logMsg = $"-->{MethodBase.GetCurrentMethod()?.Name}, id:{msg.Id}";
            LogHelper.Info(logHeader, logMsg);

            // A missing params object is answered with an error before AddMethodID runs, so this
            // message id is never recorded with the account service.
            if (authConfig == null)
            {
                logHeader = this.GetType().Name;
                logMsg = $"-->{MethodBase.GetCurrentMethod()?.Name}, params is null, id:{msg.Id}";
                LogHelper.Warn(logHeader, logMsg);
                SendAccountResponse(msg.Id, (int)ApiReturn.Error, "auth config params are missing");
                return;
            }

            var account_serv = IocHelper.GetService<IAccountService>();
            account_serv?.AddMethodID(msg.Request.Method, msg.Id, !msg.Persistent.Value);

            try
            {
                // The JS camelCase keys map one-to-one onto the wrapper's snake_case fields, and
                // the last field is a fixed literal that is not read from params.
                AuthConfigWrapper authConfigWrapper = new AuthConfigWrapper
                {
                    client_id = JsonHelper.GetStringByKey(authConfig, "clientId"),
                    client_secret = JsonHelper.GetStringByKey(authConfig, "clientSecret"),
                    service_id = JsonHelper.GetStringByKey(authConfig, "serviceId"),
                    service_redirect_url = JsonHelper.GetStringByKey(authConfig, "serviceRedirectUrl"),
                    auth_req_pt = JsonHelper.GetStringByKey(authConfig, "authReqPt"),
                    refresh_token_redirect_url = JsonHelper.GetStringByKey(authConfig, "refreshTokenRedirectUrl"),

                    xiaomi_note_cloud_server_service_id = "notes.example",
                };

                AccountBusinessCLRWrapper.GetInstance()
                    .HandleSetAuthConfig(authConfigWrapper);

                SendAccountResponse(msg.Id);
            }
            catch (Exception ex)
            {
                logHeader = this.GetType().Name;
                logMsg = $"-->{MethodBase.GetCurrentMethod()?.Name}, failed to set auth config: {ex}";
                LogHelper.Error(logHeader, logMsg);
                SendAccountResponse(msg.Id, (int)ApiReturn.Error, "failed to set auth config");
            }
        }

        /// <summary>
        /// The defaults produce a success reply with an empty message and an empty JSON object as
        /// data; for example, SendAccountResponse(7) posts id 7 with the Success code and the
        /// message "".
        /// </summary>
        private void SendAccountResponse(long msgId, int code = (int)ApiReturn.Success, string message = "")
        {
            var webViewService = IocHelper.GetService<IWebViewService>();
            webViewService?
                .PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(msgId, new JsonObject(), code, message));
        }
    }
}
