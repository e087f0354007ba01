/*
 * Declares the note back-end contract, covering folders, notes, search, history versions,
 * attachments, to-do records, batch edits, cloud sync and private-note protection. Every method
 * takes an Int64 msgId first. Most return void; only the attachment path, the cloud-sync flag get
 * and set, init status, the password get and set, and captcha input return a string or bool.
 */
using System;
using System.Collections.Generic;
using XiaomiNoteCLR;

namespace XiaoaiAgent.Services.Business.Interface
{
    internal interface IXiaomiNoteService
    {
        #region 基础操作
        void CreateNoteFolder(Int64 msgId, string folderName);
        void CreateNote(Int64 msgId, string strNoteFolderId, string strNoteType, int iColorId);
        void GetNoteInfoById(Int64 msgId, string strNoteId);
        void ModifyNoteFolder(Int64 msgId, string strNoteFolderId, string strTag, string strModifiedSubject, string strStickyTime);
        void ModifyNote(Int64 msgId, string strNoteId, string strTag, int iColorId, string strConent, string strNoteFolderId, string strExtraInfo, string strStickyTime, bool bIsUpdateNoteModifyTimeFlag);
        /// <summary>
        /// One id serves for either a note or a folder here, while the batch deletes below take
        /// separate note and folder lists; both forms carry the same purge flag.
        /// </summary>
        void DeleteNoteItemReq(Int64 msgId, string strNoteOrFolderId, string strTag, bool bPurgeFlag);
        void SearchKeyStringInNotes(Int64 msgId, string strKeyString, string strBeginTag, int iNoteLimitNum);
        void RecoverNote(Int64 msgId, string strNoteId);
        /// <summary>
        /// These three paged reads share the same pair of parameters, a sync tag and a limit.
        /// </summary>
        void SynNoteDatasByPage(Int64 msgId, string strSyncTag, int iLimit);
        void GetAllNoteDatasByPage(Int64 msgId, string strSyncTag, int iLimit);
        void GetAllDeletedNoteData(Int64 msgId, string strSyncTag, int iLimit);
        void GetHistoryVersionsOfSingleNote(Int64 msgId, string strNoteId);
        /// <summary>
        /// Content and restore add a version string on top of the note id that the history listing
        /// above takes.
        /// </summary>
        void GetContentOfHistoryVersionOfSingleNote(Int64 msgId, string strNoteId, string strVersion);
        void RestoreToHistoryVersionOfSingleNote(Int64 msgId, string strNoteId, string strVersion);
        void GetAllNotesInfoInOneFolder(Int64 msgId, string strNoteFolderId);
        void ReportClientVisibility(Int64 msgId, bool visible);
        void ReportCurrentBusiness(Int64 msgId, string business);
        void ReportBusinessState(Int64 msgId, string business, string businessDetail);
        
        /// <summary>
        /// The upload carries the file's size, mime type and both a SHA1 and an MD5 of the file,
        /// together with its path.
        /// </summary>
        void UploadAttachmentFileAndCompleteNotify(Int64 msgId, string strAttachmentFileType, string strAttachmentFileName, string strAttachmentFilePath, long lFileSize, string strFileSha1, string strMimeType, string strFileMd5);
        void DownloadAttachmentFile(Int64 msgId, string strAttachmentFileType, string strAttachmentFileId, string strMimeType);
        string GetLocalAttachmentStorePath(Int64 msgId);

        /// <summary>
        /// A new to-do is named by its local int id only. Modify takes both the local and cloud ids
        /// plus the previous and new ETags. Get and delete use the cloud id alone, and delete also
        /// takes the previous ETag.
        /// </summary>
        void CreateTodoRecord(Int64 msgId, int todoLocalRecordId, string strContent, string strPlainText, int iRemindType, int iRemindRepeatType, Int64 lRemindTime);
        void ModifyTodoRecord(Int64 msgId, int todoLocalRecordId, string strTodoCloudRecordId, string strPreviousETag, string strEtag, string strContent, string strPlainText, int iRemindType, int iRemindRepeatType, Int64 lRemindTime);
        void GetTodoRecord(Int64 msgId, string strTodoCloudRecordId);
        void DeleteTodoRecord(Int64 msgId, string strTodoCloudRecordId, string strPreviousETag);
        void SyncFullTodoRecords(Int64 msgId, string strSyncExtraInfo, string strWaterMark, int iLimitNum);
        bool GetCloudSyncEnableFlag(Int64 msgId);
        bool SetCloudSyncEnableFlag(Int64 msgId, bool bEnableFlag);
        void BatchDeleteNotes(Int64 msgId, List<CsNoteItem> itemsList, bool bPurgeFlag);
        void BatchDeleteNoteFolders(Int64 msgId, List<CsNoteItem> itemsList, bool bPurgeFlag);
        /// <summary>
        /// One action type and value pair applies to the whole list, for notes here and for folders
        /// in the next call.
        /// </summary>
        void BatchModifyNotes(Int64 msgId, List<CsNoteItem> itemsList, string strActionType, string strActionValue);
        void BatchModifyNoteFolders(Int64 msgId, List<CsNoteItem> itemsList, string strActionType, string strActionValue);
        void BatchRestoreNotes(Int64 msgId, List<CsNoteItem> itemsList);

        void GetCloudSyncProgressStatus(Int64 msgId);
        bool GetInitCompleteStatus(Int64 msgId);
        /// <summary>
        /// The password getter and setter key on an account id in addition to msgId.
        /// </summary>
        string GetPasswordOfPrivateNotes(Int64 msgId, string strAccountId);
        bool SetPasswordOfPrivateNotes(Int64 msgId, string strAccountId, string strPassword);
        bool InputMiE2eesdkCaptcha(Int64 msgId, string strCaptcha);
        void SendMiE2eesdkCaptcha(Int64 msgId);
        void GetE2eeProtectStat(Int64 msgId);
        #endregion
    }
}
