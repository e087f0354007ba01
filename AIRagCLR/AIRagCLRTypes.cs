/*
 * Declares the data exchanged with a retrieval-augmented question-answering layer: request and
 * response structs, enums for operation kinds and statuses, and a callback interface for receiving
 * results. Every struct carries a long msgid next to its payload. Most requests have a matching
 * response struct. Requests name the knowledge base, session or question through string ids. The
 * interface methods take either those response structs or plain status values.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace AIRagCLR
{
    /// <summary>
    /// Because this is a struct, copying it copies the citations reference, not the list, so both
    /// copies share one list. In a default instance the strings and list are null and status is 0,
    /// which reads as QS_PENDING.
    /// </summary>
    public struct CSAnswerRes {
        public long msgid;
        public string id;
        public string ans_id;
        public string session_id;
        public string ans_content;
        public CSQuestionStatus status;
        public List<CSCitationsInfo> citations;
        public long timestamp;
    }

    public struct CSCopyRespondReq {
        public long msgid;
        public string id;
        public string copyText;
        public int type;
    }

    /// <summary>
    /// The code and message pair is the result shape that the copy, stop, submit and
    /// session-operator responses all share.
    /// </summary>
    public struct CSCopyRespondRes {
        public long msgid;
        public int code;
        public string message;
    }

    public struct CSGetKbDataSizeReq {
        public long msgid;
        public List<string> kbids;
    }

    public struct CSGetKbDataSizeRes {
        public long msgid;
        public List<KbCount> kbDataSize;
    }

    public struct CSPauseKnowledgebaseReq {
        public long msgid;
        public string id;
        public bool pause;
    }

    /// <summary>
    /// Unlike the code/message responses, this one reports its outcome through an ErrorInfo and
    /// echoes the knowledge base id.
    /// </summary>
    public struct CSPauseKnowledgebaseRes {
        public long msgid;
        public ErrorInfo errorinfo;
        public string id;
    }

    /// <summary>
    /// Every member has an explicit int value, so reordering members keeps their numbers, while a
    /// newly added member must be given its own unused value.
    /// </summary>
    public enum CSQuestionStatus : int {
        QS_PENDING = 0,
        QS_SEARCHING = 1,
        QS_STREAMING = 2,
        QS_COMPLETED = 3,
        QS_ERROR = 4,
        QS_CHECKERROR = 5,
        QS_NOFUND = 6,
        QS_NETWORKFAIL = 7,
        QS_SEARCHCOMPLETED = 8,
        QS_LIMITERROR = 9,
        QS_ERROR_LM_LOW_DISK_SPACE = 10,
        QS_ERROR_LM_MODEL_NOT_GOOD = 11,
        QS_ERROR_LM_INFER_FAIL_EXIT = 12,
        QS_WAIT_EMBED_REGEN_BLOB = 13,
        QS_EMBED_LOADED = 14,
        QS_WAIT_LM_REGEN_BLOB = 15,
        QS_LM_LOADED = 16,
    }

    /// <summary>
    /// pageindex and pagesize page the results, and opttype selects the action. A
    /// default-constructed request has opttype 0, which is OT_ADD, so an unset request reads as an
    /// add.
    /// </summary>
    public struct CSRagOperationReq {
        public long msgid;
        public int pageindex;
        public int pagesize;
        public OperationType opttype;
        public List<KBInfo> kbinfo;
        public string srckbid;
    }

    /// <summary>
    /// Returns pageindex and opttype alongside kbinfo, so a handler can tell which page and action
    /// a result belongs to.
    /// </summary>
    public struct CSRagOperationRes {
        public long msgid;
        public int pageindex;
        public ErrorInfo errorinfo;
        public OperationType opttype;
        public List<KBInfo> kbinfo;
    }

    public struct CSRagSessionOperatorReq {
        public long msgid;
        public SessionOperatorType optType;
        public string id;
        public string sessionId;
        public int pageindex;
        public int pagesize;
    }

    public struct CSRagSessionOperatorRes {
        public long msgid;
        public int code;
        public string message;
        public string sessionContext;
        public SessionOperatorType optType;
    }

    public enum CSServiceStatus : int {
        SS_DBLOADCOMPLETED = 0,
        SS_POSTSERVICESFAILED = 1,
    }

    public struct CSStopSessionReq {
        public long msgid;
        public string id;
    }

    public struct CSStopSessionRes {
        public long msgid;
        public int code;
        public string message;
    }

    /// <summary>
    /// A default-constructed request has submit_type 0, which is ST_FIRST, so callers that skip
    /// this field submit as a first attempt.
    /// </summary>
    public struct CSSubmitAiQuestionReq {
        public long msgid;
        public string id;
        public bool isThinking;
        public string queryWord;
        public string sessionId;
        public string queId;
        public string ansId;
        public CSSubmitType submit_type;
    }

    public struct CSSubmitAiQuestionRes {
        public long msgid;
        public int code;
        public string message;
    }

    public enum CSSubmitType : int {
        ST_FIRST = 0,
        ST_RE = 1,
        ST_WARMUP = 2,
    }

    public enum FileType : int {
        FT_FILE = 0,
        FT_URL = 1,
        FT_BASE = 2,
        FT_TEMPORARYFILE = 3,
    }

    /// <summary>
    /// Each method takes a struct by value, so an implementation gets its own copy of the scalar
    /// fields but shares any lists the structs hold.
    /// </summary>
    public interface IRagUICLRWrapper {
        void OnRagOperation(CSRagOperationRes res);
        void OnRagParseStatus(CSPauseKnowledgebaseRes res);
        void OnSyncParseStatus(string kbid);
        void OnSubmitAiQuestion(CSSubmitAiQuestionRes res);
        void OnCopyRespond(CSCopyRespondRes res);
        void OnSessionOperator(CSRagSessionOperatorRes res);
        void OnStopSession(CSStopSessionRes res);
        void OnAnswerMsg(CSAnswerRes res);
        void OnSyncServiceStatus(CSServiceStatus status);
        /// <summary>
        /// The MarshalAs U1 attribute marshals this bool as a single byte instead of the default
        /// four-byte Win32 BOOL. The same applies to the next method.
        /// </summary>
        void OnSyncAccountStatus([MarshalAs(UnmanagedType.U1)] bool status);
        void OnSyncWebViewLoadStatus([MarshalAs(UnmanagedType.U1)] bool status);
        void OnGetKbDataSize(CSGetKbDataSizeRes res);
    }

    public enum OperationType : int {
        OT_ADD = 0,
        OT_RENAME = 1,
        OT_DELETE = 2,
        OT_QUERY = 3,
        OT_COPY = 4,
        OT_MOVE = 5,
        OT_REPLACE = 6,
        OT_SAVEALL = 7,
        OT_DELETEALL = 8,
        OT_COPYALL = 9,
        OT_MOVEALL = 10,
        OT_DELETEHITFILE = 11,
        OT_AUTHLEVEL = 12,
        OT_QUERYCOUNT = 13,
    }

    public enum ParseStatus : int {
        PS_PARSING = 0,
        PS_SUCCESS = 1,
        PS_FAILED = 2,
        PS_FILE_INVALID = 3,
        PS_PAUSE = 4,
        PS_SOURCEINVALID = 5,
        PS_SIZEINVALID = 6,
        PS_TYPEINVALID = 7,
        PS_CONTENTINVALID = 8,
        PS_WAITING = 9,
    }

    /// <summary>
    /// Both the session request and the session response use this type in their optType field.
    /// </summary>
    public enum SessionOperatorType : int {
        SOT_CREATE_NEW_SESSION = 0,
        SOT_READ_SESSIONS = 1,
        SOT_DEL_SPECIFIED_SESSION = 2,
        SOT_DEL_ALL_SESSIONS = 3,
        SOT_READ_SINGLE_SESSION = 4,
        SOT_RENAME_SESSION = 5,
    }
}
