/*
 * Defines the fixed method names that web pages put in a request's Method field, grouped by
 * feature, plus a set of process-wide registration ids. The routers in this namespace compare an
 * incoming Method against literal strings equal to some of these values, so the two must stay
 * textually identical. RegisterID holds static ids named after several register_* subscriptions,
 * and each starts at -1 until other code assigns it.
 */
namespace RennoRen.JSNativeInterop.Defines
{
    /// <summary>
    /// Each member is a public const string, so C# copies its value into every referencing assembly
    /// at build time. A changed value takes effect there only after a rebuild, and the page must
    /// then send the new text, because routing compares raw strings, not member names.
    /// </summary>
    public class JsMethodDefine
    {
        //windows window operation define
        public const string kWindowMinimize = "window_minimize";
        /// <summary>
        /// Of the window group, only window_jump (CommonMsgHandler) and register_session_notify
        /// (ServiceStateMsgHandler) appear in SearchWebMsgRouter's lists. The others match no entry
        /// in either router, which then logs that HandleJsRequestMessage failed.
        /// </summary>
        public const string kWindowClose = "window_close";
        public const string kWindowMaximize = "window_maximize";
        public const string kSetWindowActiveStatus = "set_window_active";
        public const string kRegisterIntent = "register_intent";
        public const string kRegisterSessionNotify = "register_session_notify";
        public const string kWindowResize = "window_resize";
        public const string kWindowJump = "window_jump";

        //login
        public const string kGetLoginInfo = "request_login_info";
        /// <summary>
        /// The login and privacy names are likewise absent from both routers' lists.
        /// </summary>
        public const string kRequestLogin = "request_login";
        public const string kRequestLogout = "request_logout";
        public const string kRegisterLoginChanged = "register_login_changed";

        //privacy
        public const string kRequestIsClientAgreePrivacy = "request_is_client_agree_privacy";
        public const string kRequestAgreePrivacy = "request_agree_privacy";
        public const string kRequestCancelPrivacy = "request_cancel_privacy";
        public const string kRequestWithdrawPrivacy = "request_withdraw_privacy";

        //local search
        public const string kSearch = "search";
        /// <summary>
        /// The values from search through get_filecontent_matchpoints are exactly the seven that
        /// SearchWebMsgRouter.Init gives SearchMsgHandler. A new search name must also be added to
        /// that literal list, or requests carrying it find no handler.
        /// </summary>
        public const string kClearHistory = "clear_history";
        public const string kRemoveRecord = "remove_record";
        public const string kGetSearchHistroy = "get_search_history";
        public const string kTargetSearch = "search_by_file_type";
        public const string kRegisterIndexFilesCount = "register_indexing_files_count";
        public const string kGetMatchPoints = "get_filecontent_matchpoints";

        //local file operation
        public const string kOpenFile = "open_file";
        /// <summary>
        /// Together with open_file above, these fifteen values equal FileOperationMsgHandler's
        /// list. Routing uses the value, not the member name: kOpenFolder is matched as
        /// open_file_folder, so a page sending open_folder would not reach this handler.
        /// </summary>
        public const string kOpenFileWith = "open_file_with";
        public const string kRunExeAsAdministrator = "run_exe_as_administrator";
        public const string kOpenFolder = "open_file_folder";
        public const string kCopyToClipboard = "copy_to_clipboard";
        public const string kOpenFileProperty = "open_file_property";
        public const string kSaveAs = "save_as";
        public const string kGetAudioVideoDuration = "get_audio_video_duration";
        public const string kCopyFilePathToClipboard = "copy_file_path_to_clipboard";
        public const string kCheckFileExist = "check_file_exist";
        public const string kStartLocalDrag = "start_local_drag";
        public const string kOpenDocHighlightText = "open_doc_highlight_text";
        public const string kOpenDocJumpImage = "open_doc_jump_image";
        public const string kOpenZipHighlight = "open_zip_highlight";
        public const string kOpenZipFile = "open_zip_file";

        //ai search service
        public const string kRegisterAIServiceStateChange = "register_aiservice_state_change";
        /// <summary>
        /// Together with register_session_notify, these two route to the ServiceStateMsgHandler
        /// that SearchWebMsgRouter builds with the argument false.
        /// </summary>
        public const string kRepairAIService = "repair_aiservice";

        //settings
        public const string kFeedback = "feedback";
        /// <summary>
        /// In SearchWebMsgRouter, CommonMsgHandler's list is made up of feedback and
        /// open_pcmanager_setting, plus track_event, request_get_device_info and the four status
        /// names below. XiaomiNoteWebMsgRouter accepts only track_event from this set.
        /// </summary>
        public const string kOpenPcmanagerSetting = "open_pcmanager_setting";

        //trace
        public const string kRequestTrackEvent = "track_event";

        //other devices
        public const string kRequestGetDeviceInfo = "request_get_device_info";

        //设置显示本地模型是否可用
        public const string kRegisterGetOfflineLargeModelStatus = "register_get_offline_large_model_status";

        //设置AISearch功能开关
        public const string kRegisterAiSearchSwitchStatus = "register_aisearch_switch_status";

        //请求AISearch插件是否加载完成
        public const string kRequestAiSearchModelStatus = "request_aisearch_model_status";

        //AISearch重磅体验-笔记开关状态监听
        public const string kRegisterAiSearchNoteSwitchStatus = "register_aisearch_note_switch_status";

        //RAG
        //remote device
        public const string kRegisterDevicesList = "register_devices_list";
        /// <summary>
        /// From register_devices_list down to migration_query, no value occurs in the lists of
        /// SearchWebMsgRouter or XiaomiNoteWebMsgRouter, so those routers find no handler for such
        /// requests.
        /// </summary>
        public const string kConnectDevice = "connect_device";
        public const string kDisconnectDevice = "disconnect_device";
        public const string kRegisterSearchStatus = "register_search_status";

        //knowledgebase
        public const string kCreateKnowledgebase = "rag_create_knowledgebase";
        public const string kDeleteKnowledgebase = "rag_delete_knowledgebase";
        public const string kRenameKnowledgebase = "rag_rename_knowledgebase";
        public const string kGetKnowledgebaseList = "rag_get_knowledgebase_list";

        //knowledgebase file operation
        public const string kSelectFile = "rag_select_file";
        public const string kAddFileToKnowledgebase = "rag_add_file_to_knowledgebase";
        public const string kAddUrlToKnowledgebase = "rag_add_url_to_knowledgebase";
        public const string kPauseFileParsing = "rag_pause_file_paser";
        public const string kStartFileParsing = "rag_start_file_paser";
        public const string kFileDuplicateNameKnowledgebase = "rag_file_duplicate_name_knowledgebase";
        public const string kDeleteFileFromKnowledgebase = "rag_delete_file_from_knowledgebase";
        public const string kCopyFileToOtherKnowledgebase = "rag_copy_file_to_other_knowledgebase";
        public const string kMoveFileToOtherKnowledgebase = "rag_move_file_to_other_knowledgebase";
        public const string kRenameFileFromKnowledgebase = "rag_rename_file_from_knowledgebase";
        public const string kGetFileList = "rag_get_file_list";
        public const string kOpenDocFile = "rag_open_file";
        /// <summary>
        /// The text matched for this member is rag_get_kbdata_count; callers compare the value,
        /// whatever the member name suggests.
        /// </summary>
        public const string kGetKbDataSize = "rag_get_kbdata_count";

        public const string kRetryStartService = "rag_retry_startservice";
        public const string kSubmitQuestion = "rag_submit_ai_question";
        public const string kCopyRespond = "rag_copy_respond";
        public const string kDeleteSession = "rag_delete_session";
        public const string kGetSessionContext = "rag_get_session_context";
        public const string kCreateNewSession = "rag_create_new_session";
        public const string kStopSession = "rag_stop_session";
        public const string kDeleteAllSession = "rag_delete_all_session";
        public const string kQuesInputNotify = "rag_ques_input_notify";

        /// <summary>
        /// This value is dotted rather than snake_case like the method names around it, and nothing
        /// in this class ties it to them.
        /// </summary>
        public const string kRagCommon = "xiaoai.rag.common";
        //Setting
        //常规设置
        public const string kSettingAutomaticStartup = "setting_automatic_startup";
        public const string kSettingTheme = "setting_theme";
        public const string kSettingSearchHotkey = "setting_search_hotkey";
        public const string kSettingEnableSearchHotkey = "setting_enable_search_hotkey";
        public const string kSettingsettingKeywordSearch = "setting_keyword_search";
        public const string kSettingAisearchFlag = "setting_aisearch_flag";
        public const string kSettingSearchScope = "setting_search_scope";
        public const string kSettingCreateIndex = "setting_create_index";
        public const string kSettingOpenType = "setting_open_type";
        //关于设置
        public const string kSettingViewUpdateLog = "setting_view_update_log";
        public const string kSettingViewFilingInformation = "setting_view_filing_information";
        public const string kSettingViewHelp = "setting_view_help";
        public const string kSettingServiceFeedback = "setting_service_feedback";
        //APP升级
        public const string kRequestAppCheckUpdate = "request_app_check_update";
        public const string kRequestAppDownLoad = "request_app_download";
        public const string kRequestAppCancelDownLoad = "request_app_cancel_download";
        public const string kRequestGetAppVersion = "request_get_app_version";
        public const string kRequestSetAutoUpdateAppWifiFlag = "request_set_auto_update_app_wifi_flag";
        public const string kRequestGetAutoUpdateAppWifiFlag = "request_get_auto_update_app_wifi_flag";
        //用户反馈
        public const string kRequestFeedback = "request_feedback";

        //数据迁移
        public const string kMigrationPrepare = "migration_prepare";
        public const string kMigrationStart = "migration_start";
        public const string kMigrationCancel = "migration_cancel";
        public const string kMigrationQuery = "migration_query";
    }

    /// <summary>
    /// Holds only public static fields, so every value is shared across the process and read
    /// through the type name. The empty constructor sets nothing, so creating an instance changes
    /// no id.
    /// </summary>
    public class RegisterID
    {
        public RegisterID()
        {

        }
        /// <summary>
        /// Each field starts at -1 and nothing in this file assigns it, so -1 is what a reader sees
        /// until some registration stores an id.
        /// </summary>
        public static long RegisterIntentId = -1;
        public static long RegisterSessionNotifyId = -1;
        public static long RegisterWindowsVisibleNotifyId = -1;
        public static long RegisterGetOfflineLargeModelStatusId = -1;
        public static long RegisterAiSearchSwitchStatusId = -1;
        public static long RegisterAiModelStatusId = -1;
        public static long RegisterAiSearchNoteSwitchStatusId = -1;
    }
}
