/*
 * String names of every request method the web page can send, grouped by feature: window, auth,
 * search, file operations, AI service, devices, knowledge base and sessions, settings, updates and
 * migration. Handlers compare JsRequest.Method against these values with ordinal equality, so a
 * value must match the page's string exactly, case included. Only the value string travels on the
 * wire, and several identifiers differ in wording from their values.
 */
namespace RennoRen.JSNativeInterop.Defines
{
    /// <summary>
    /// Every member is const, so its value is inlined into each assembly that uses it, and callers
    /// must be rebuilt if a value changes.
    /// </summary>
    public class JsMethodDefine
    {
        //window
        public const string kWindowMinimize = "window_minimize";
        /// <summary>
        /// Only the value string matters to the page; the identifier can be renamed without
        /// affecting the protocol.
        /// </summary>
        public const string kWindowClose = "window_close";
        public const string kWindowMaximize = "window_maximize";
        /// <summary>
        /// The identifier says status, but the value sent is set_window_active.
        /// </summary>
        public const string kSetWindowActiveStatus = "set_window_active";
        public const string kRegisterIntent = "register_intent";
        /// <summary>
        /// ServiceStateMsgHandler handles this name by storing the message id with the
        /// service-state service and then calling SystemEventsHelper.Init.
        /// </summary>
        public const string kRegisterSessionNotify = "register_session_notify";

        //window management
        public const string kWindowResize = "window_resize";
        public const string kWindowJump = "window_jump";

        // auth
        public const string kGetLoginInfo = "request_login_info";
        /// <summary>
        /// The auth group covers login queries and the privacy-consent flow: asking whether consent
        /// exists, and agreeing, cancelling or withdrawing it.
        /// </summary>
        public const string kRequestLogin = "request_login";
        public const string kRequestLogout = "request_logout";
        public const string kRegisterLoginChanged = "register_login_changed";
        public const string kRequestIsClientAgreePrivacy = "request_is_client_agree_privacy";
        public const string kRequestAgreePrivacy = "request_agree_privacy";
        public const string kRequestCancelPrivacy = "request_cancel_privacy";
        public const string kRequestWithdrawPrivacy = "request_withdraw_privacy";
        //search method
        public const string kSearch = "search";
        public const string kClearHistory = "clear_history";
        public const string kRemoveRecord = "remove_record";
        /// <summary>
        /// SearchMsgHandler refers to this constant by this exact identifier, so renaming it means
        /// editing the handler too.
        /// </summary>
        public const string kGetSearchHistroy = "get_search_history";
        /// <summary>
        /// Routed to OnTargetSearch, which reads file_type, current_page and page_size from params
        /// and sets search_target 2.
        /// </summary>
        public const string kTargetSearch = "search_by_file_type";
        /// <summary>
        /// Handled by storing the message id with ISearchUIService rather than by answering
        /// immediately.
        /// </summary>
        public const string kRegisterIndexFilesCount = "register_indexing_files_count";
        /// <summary>
        /// Routed to OnGetMatchPoints, which reads text, file_id, file_type and file_uid from
        /// params.
        /// </summary>
        public const string kGetMatchPoints = "get_filecontent_matchpoints";

        //file operation
        public const string kOpenFile = "open_file";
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
        /// <summary>
        /// These four file-opening names cover highlighted document text, document images and zip
        /// contents, the same kinds of hit that the match-point structs in Defines.cs describe.
        /// </summary>
        public const string kOpenDocHighlightText = "open_doc_highlight_text";
        public const string kOpenDocJumpImage = "open_doc_jump_image";
        public const string kOpenZipHighlight = "open_zip_highlight";
        public const string kOpenZipFile = "open_zip_file";

        // aiservice
        public const string kRegisterAIServiceStateChange = "register_aiservice_state_change";
        /// <summary>
        /// Forwarded straight to the native service checker's HandleRepairService.
        /// </summary>
        public const string kRepairAIService = "repair_aiservice";
        public const string kFeedback = "feedback";
        public const string kOpenPcmanagerSetting = "open_pcmanager_setting";
        public const string kRequestTrackEvent = "track_event";


        public const string kRequestGetDeviceInfo = "request_get_device_info";

        /// <summary>
        /// These registration names follow the same naming pattern as the id fields in RegisterID.
        /// </summary>
        public const string kRegisterGetOfflineLargeModelStatus = "register_get_offline_large_model_status";
        public const string kRegisterAiSearchSwitchStatus = "register_aisearch_switch_status";
        public const string kRequestAiSearchModelStatus = "request_aisearch_model_status";
        public const string kRegisterAiSearchNoteSwitchStatus = "register_aisearch_note_switch_status";

        //device 桌搜设备管理
        public const string kRegisterDevicesList = "register_devices_list";
        public const string kConnectDevice = "connect_device";
        public const string kDisconnectDevice = "disconnect_device";
        /// <summary>
        /// nas设备增量索引完成通知
        /// </summary>
        public const string kRegisterSearchStatus = "register_search_status";

        /// <summary>
        /// Knowledge-base and session names all carry the rag_ prefix; where identifier and value
        /// differ in wording, as with kGetKbDataSize and rag_get_kbdata_count, only the value is
        /// matched.
        /// </summary>
        public const string kCreateKnowledgebase = "rag_create_knowledgebase";
        public const string kDeleteKnowledgebase = "rag_delete_knowledgebase";
        public const string kRenameKnowledgebase = "rag_rename_knowledgebase";
        public const string kGetKnowledgebaseList = "rag_get_knowledgebase_list";
        public const string kSelectFile = "rag_select_file";
        public const string kAddFileToKnowledgebase = "rag_add_file_to_knowledgebase";
        public const string kAddUrlToKnowledgebase = "rag_add_url_to_knowledgebase";
        /// <summary>
        /// The value strings here are the wire contract and must be kept exactly as written.
        /// </summary>
        public const string kPauseFileParsing = "rag_pause_file_paser";
        public const string kStartFileParsing = "rag_start_file_paser";
        public const string kFileDuplicateNameKnowledgebase = "rag_file_duplicate_name_knowledgebase";
        public const string kDeleteFileFromKnowledgebase = "rag_delete_file_from_knowledgebase";
        public const string kCopyFileToOtherKnowledgebase = "rag_copy_file_to_other_knowledgebase";
        public const string kMoveFileToOtherKnowledgebase = "rag_move_file_to_other_knowledgebase";
        public const string kRenameFileFromKnowledgebase = "rag_rename_file_from_knowledgebase";
        public const string kGetFileList = "rag_get_file_list";
        public const string kOpenDocFile = "rag_open_file";
        public const string kGetKbDataSize = "rag_get_kbdata_count";

        public const string kRetryStartService = "rag_retry_startservice";

        /// <summary>
        /// Session group: submitting a question, copying a reply, and creating, stopping or
        /// deleting sessions.
        /// </summary>
        public const string kSubmitQuestion = "rag_submit_ai_question";
        public const string kCopyRespond = "rag_copy_respond";
        public const string kDeleteSession = "rag_delete_session";
        public const string kGetSessionContext = "rag_get_session_context";
        public const string kCreateNewSession = "rag_create_new_session";
        public const string kStopSession = "rag_stop_session";
        public const string kDeleteAllSession = "rag_delete_all_session";

        public const string kQuesInputNotify = "rag_ques_input_notify";

        /// <summary>
        /// A dotted value, unlike the snake_case names around it; any comparison against it must
        /// use this exact string.
        /// </summary>
        public const string kRagCommon = "elteria.rag.common";

        //设置
        //setting.ejs
        //页面初始化
        public const string kSettingAutomaticStartup = "setting_automatic_startup";     //开机启动
        public const string kSettingTheme = "setting_theme";                            //自动设置主题
        public const string kSettingSearchHotkey = "setting_search_hotkey";
        public const string kSettingEnableSearchHotkey = "setting_enable_search_hotkey";
        public const string kSettingsettingKeywordSearch = "setting_keyword_search";    //是否关键词检索     	1:关键词检索 0:非关键词联想
        public const string kSettingAisearchFlag = "setting_aisearch_flag";             //ai检索开关
         //advanced-setting页面
        public const string kSettingSearchScope = "setting_search_scope";               //搜索设置 msg.request.mehod=setting_search_scope
        /// <summary>
        /// Settings pages send these names, grouped by the page they come from.
        /// </summary>
        public const string kSettingCreateIndex = "setting_create_index";
        public const string kSettingOpenType = "setting_open_type";                     //选择打开方式

        //advanced-other-setting
        public const string kSettingViewUpdateLog = "setting_view_update_log";          //查看更新日志
        public const string kSettingViewFilingInformation = "setting_view_filing_information";  //查看备案号
        public const string kSettingViewHelp = "setting_view_help";                   //查看帮助文档

        //feedback.ejs
        public const string kSettingServiceFeedback = "setting_service_feedback";

        //about_us.ejs
        public const string kRequestAppCheckUpdate = "request_app_check_update";
        public const string kRequestAppDownLoad = "request_app_download";
        public const string kRequestAppCancelDownLoad = "request_app_cancel_download";
        public const string kRequestGetAppVersion = "request_get_app_version";
        public const string kRequestSetAutoUpdateAppWifiFlag = "request_set_auto_update_app_wifi_flag";
        public const string kRequestGetAutoUpdateAppWifiFlag = "request_get_auto_update_app_wifi_flag";
        public const string kRequestFeedback = "request_feedback";

        /// <summary>
        /// Data migration runs as prepare, start, cancel and query requests.
        /// </summary>
        public const string kMigrationPrepare = "migration_prepare";
        public const string kMigrationStart = "migration_start";
        public const string kMigrationCancel = "migration_cancel";
        public const string kMigrationQuery = "migration_query";

    }
}
