/*
 * Declares the data shapes shared by callers and callbacks: two callback interfaces (migration
 * results and login outcome), enums for migration items, migration stages, app-info keys and
 * extraction states, and plain structs for archive extraction progress and search match points and
 * highlights. The file holds only declarations, so any flow between these types lives in code that
 * uses them.
 */
using System.Runtime.CompilerServices;

// AISearchCLR
namespace AISearchCLR {
    /// <summary>
    /// Each of the four callbacks takes its own result type, so an implementer must handle prepare,
    /// progress, final result and query separately.
    /// </summary>
    public interface IMigrationUICLRWrapper {
        void OnMigrationPrepareResult(CsMigrationPrepareRes res);
        void OnMigrationProgress(CsMigrationProgressRes res);
        void OnMigrationResult(CsMigrationResultRes res);
        void OnMigrationQueryResult(CsMigrationQueryRes res);
    }

    public enum CsMigrationItemType : int
    {
        UNKNOWN,
        M_SEARCH,
        M_LLM,
        M_VLM,
        M_SPACE,
        SID,
        KB,
    }

    /// <summary>
    /// No explicit values, so members number 0 to 9 in declared order; a default CsMigrationStage
    /// is UNKNOWN.
    /// </summary>
    public enum CsMigrationStage : int
    {
        UNKNOWN,
        PRECHECK,
        QUIESCE,
        COPY,
        APPLY,
        DELETE_OLD,
        ROLLBACK,
        DONE,
        FAILED,
        CANCELED,
    }

    public interface AccountUICLRWrapper {
        void OnLoginSuccess();
        void OnLoginFailed();
    }
}

// AppInfoParam
namespace AISearchCLR {
    public enum AppInfoParam : int
    {
        kAppId,
        kDisplayName,
        kInstallPath,
        kName,
        kUpdateVersion,
        kVersion,
    }
}

namespace AISearchCLR {
    public struct ExtraZipFileInfo {
        public ExtractState state;
        public ulong total_bytes;
        public ulong process_bytes;
        public string path;
    }
    /// <summary>
    /// Only kUnknown and kFail are negative, so a value of 0 or more is one of kStart to kDone.
    /// </summary>
    public enum ExtractState : int
    {
        kStart,
        kProgress,
        kSignleDone,
        kDone,
        kUnknown = -1,
        kFail = -2,
    }
}

namespace AISearchCLR {
    public struct DocHighlight {
        public ulong Index;
        public string HLFileContent;
        public float Distance;
        public float BMResult;
        public string Position;
        public string OriImg;
    }
}

namespace AISearchCLR {
    public struct MatchPointsSearchParam {
        public long query_id;
        public ulong file_id;
        public string key_word;
        public ulong file_type;
        public bool fetch_all;
        public ulong current_page;
        public ulong page_size;
        public string file_uid;
    }
    public struct MatchPoint {
        public ulong start_point;
        public ulong end_point;
    }
}

namespace AISearchCLR {
    public struct MediaHighlight {
        public ulong Index;
        public string HLFileContent;
        public float Distance;
        public float BMResult;
        public ulong StartPoint;
        public ulong EndPoint;
    }
    /// <summary>
    /// Struct fields default to null, so each List is null until assigned.
    /// </summary>
    public struct MatchPointsSearchRes {
        public long query_id;
        public ulong file_id;
        public string file_uid;
        public System.Collections.Generic.List<MediaHighlight> MediaHighlights;
        public System.Collections.Generic.List<DocHighlight> DocHighlights;
        public System.Collections.Generic.List<ZipHighlight> ZipHighlights;
    }
}
