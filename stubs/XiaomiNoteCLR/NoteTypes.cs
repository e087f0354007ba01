// Stand-in for the types of XiaomiNoteCLR, the maker's notes engine (not part of this repository):
// the callback interface the notes UI service implements and the item of the batch requests.
// The engine itself is in XiaomiNoteCLRWrapper.cs.
namespace XiaomiNoteCLR
{
    public class CsNoteItem
    {
        public string note_or_folder_id;
        public string tag;
    }

    // Every answer is a JSON string: {"id": <msgId>, "response": {"code", "msg", "message", "data"}};
    // pushes (OnInitComplete, OnUpdateEntries, OnUpdateFolders) carry {"code", "msg", "message", "data"}.
    public interface IXiaomiNoteUICLRWrapper
    {
        void OnCreateNote(string response);
        void OnCreateNoteFolder(string response);
        void OnDeleteOneNoteOrFolder(string response);
        void OnGetAllNotesInfoInOneFolder(string response);
        void OnGetBriefInfoOfAllDeletedNotesAndFolders(string response);
        void OnGetBriefInfoOfAllNotesAndFolders(string response);
        void OnGetContentOfOneHistoryVersionOfSingleNote(string response);
        void OnGetHistoryVersionsOfSingleNote(string response);
        void OnInitComplete(string response);
        void OnModifyNoteFolderInfo(string response);
        void OnModifyNoteInfo(string response);
        void OnRestoreOneNote(string response);
        void OnRestoreToHistoryVersionOfSingleNote(string response);
        void OnSearchKeyStringInNotes(string response);
        void OnSingleNoteInfoRes(string response);
        void OnUpdateEntries(string response);
        void OnUpdateFolders(string response);
        void OnUploadAttachmentFile(string response);
        void OnDownloadAttachmentFile(string response);
        void OnBatchDeleteNotes(string response);
        void OnBatchRestoreNotes(string response);
        void OnBatchModifyNotes(string response);
        void OnBatchDeleteFolders(string response);
        void OnBatchModifyFolders(string response);
        void OnGetCloudSyncProgressStatus(string response);
        void OnCloudSyncProgressChangedRes(string response);
        void OnTodoRecordsUpdated(string response);
        void OnTodoRecordRes(string response);
        void OnAllTodoRecordsRes(string response);
        void OnGetE2eeProtectStateRes(string response);
        void OnE2eeProtectStateChangedRes(string response);
        void OnVerificationRequired(string response);
        void OnVerifyCaptchaRes(string response);
    }
}
