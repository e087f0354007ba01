using XiaomiNoteCLR;
using XiaoaiAgent.Services.Business.Interface;
using static XiaomiNoteCLR.XiaomiNoteCLRWrapper;
using System.Collections.Generic;

namespace XiaoaiAgent.Services.Business.Instance
{
    /// <summary>
    /// There are no fields and no constructor logic, so any two instances behave the same: both
    /// reach whatever GetInstance() returns at call time.
    /// </summary>
    class XiaomiNoteService : IXiaomiNoteService
    {   
        public void CreateNoteFolder(long msgid, string folderName)
        {
            // No null or empty check on folderName happens here; any validation is left to the
            // wrapper.
            XiaomiNoteCLRWrapper.GetInstance().CreateNoteFolder(msgid, folderName);
        }

        public void CreateNote(long msgId, string strNoteFolderId, string strNoteType, int iColorId)
        {
            // strNoteType and iColorId are forwarded without range checks. The void return means
            // the new note's id never comes back through this call.
            XiaomiNoteCLRWrapper.GetInstance().CreateNote(msgId, strNoteFolderId, strNoteType, iColorId);
        }

        public void GetNoteInfoById(long msgId, string strNoteId)
        {
            // Despite the Get name, this returns nothing, so the note info does not reach the
            // caller through this method.
            XiaomiNoteCLRWrapper.GetInstance().GetNoteInfoById(msgId, strNoteId);
        }

        public void ModifyNoteFolder(long msgId, string strNoteFolderId, string strTag, string strModifiedSubject, string strStickyTime)
        {
            // strStickyTime stays a string at this layer; any parsing of it happens in the
            // wrapper.
            XiaomiNoteCLRWrapper.GetInstance().ModifyNoteFolder(msgId, strNoteFolderId, strTag, strModifiedSubject, strStickyTime);
        }

        public void ModifyNote(long msgId, string strNoteId, string strTag, int iColorId, string strConent, string strNoteFolderId, string strExtraInfo, string strStickyTime, bool bIsUpdateNoteModifyTimeFlag)
        {
            // Five of these nine arguments are adjacent strings, so swapping two of them would
            // still compile. Keep the positional order identical to the wrapper's signature.
            XiaomiNoteCLRWrapper.GetInstance().ModifyNote(msgId, strNoteId, strTag, iColorId, strConent, strNoteFolderId, strExtraInfo, strStickyTime, bIsUpdateNoteModifyTimeFlag);
        }

        public void DeleteNoteItemReq(long msgId, string strNoteOrFolderId, string strTag, bool bPurgeFlag)
        {
            // strNoteOrFolderId lets one call target either a note or a folder. bPurgeFlag passes
            // through untouched.
            XiaomiNoteCLRWrapper.GetInstance().DeleteNoteItemReq(msgId, strNoteOrFolderId, strTag, bPurgeFlag);
        }

        public void SearchKeyStringInNotes(long msgId, string strKeyString, string strBeginTag, int iNoteLimitNum)
        {
            // iNoteLimitNum is not checked here, so a zero or negative limit reaches the wrapper
            // as given.
            XiaomiNoteCLRWrapper.GetInstance().SearchKeyStringInNotes(msgId, strKeyString, strBeginTag, iNoteLimitNum);
        }

        public void RecoverNote(long msgId, string strNoteId)
        {
            XiaomiNoteCLRWrapper.GetInstance().RecoverNote(msgId, strNoteId);
        }

        public void SynNoteDatasByPage(long msgId, string strSyncTag, int iLimit)
        {
            // strSyncTag and iLimit form the paging pair for each page request, the same as in the
            // two methods below. The method name keeps the wrapper's spelling.
            XiaomiNoteCLRWrapper.GetInstance().SynNoteDatasByPage(msgId, strSyncTag, iLimit);
        }

        public void GetAllNoteDatasByPage(long msgId, string strSyncTag, int iLimit)
        {
            // Same paging parameters as SynNoteDatasByPage, forwarded to a separate wrapper entry
            // point.
            XiaomiNoteCLRWrapper.GetInstance().GetAllNoteDatasByPage(msgId, strSyncTag, iLimit);
        }

        public void GetAllDeletedNoteData(long msgId, string strSyncTag, int iLimit)
        {
            // Pages over deleted notes with the same strSyncTag/iLimit pair.
            XiaomiNoteCLRWrapper.GetInstance().GetAllDeletedNoteData(msgId, strSyncTag, iLimit);
        }

        public void GetHistoryVersionsOfSingleNote(long msgId, string strNoteId)
        {
            // Returns nothing; the version list does not come back through this call.
            XiaomiNoteCLRWrapper.GetInstance().GetHistoryVersionsOfSingleNote(msgId, strNoteId);
        }

        public void GetContentOfHistoryVersionOfSingleNote(long msgId, string strNoteId, string strVersion)
        {
            // strVersion is an opaque string at this layer.
            XiaomiNoteCLRWrapper.GetInstance().GetContentOfHistoryVersionOfSingleNote(msgId, strNoteId, strVersion);
        }

        public void RestoreToHistoryVersionOfSingleNote(long msgId, string strNoteId, string strVersion)
        {
            // Takes the same note id and version pair as the content query above.
            XiaomiNoteCLRWrapper.GetInstance().RestoreToHistoryVersionOfSingleNote(msgId, strNoteId, strVersion);
        }

        public void GetAllNotesInfoInOneFolder(long msgId, string strNoteFolderId)
        {
            XiaomiNoteCLRWrapper.GetInstance().GetAllNotesInfoInOneFolder(msgId, strNoteFolderId);
        }

        /****************************************************
         * 作用：汇报当前业务
         * 参数：
         *      msgId： 本次请求消息ID。
         *      business： 当前业务的英文名字
         *      
         * 返回值：无
         * 
         ****************************************************/
        public void ReportCurrentBusiness(long msgId, string business)
        {
            // Forwards only msgId and the business name.
            XiaomiNoteCLRWrapper.GetInstance().ReportCurrentBusiness(msgId, business);
        }

        /****************************************************
         * 作用：汇报当前业务的细节状态
         * 参数：
         *      msgId： 本次请求消息ID。
         *      business： 当前业务的英文名字
         *      businessDetail： 当前业务的细节状态
         * 返回值：无
         *
         ****************************************************/
        public void ReportBusinessState(long msgId, string business, string businessDetail)
        {
            // Adds businessDetail to the same business name used by ReportCurrentBusiness.
            XiaomiNoteCLRWrapper.GetInstance().ReportBusinessState(msgId, business, businessDetail);
        }

        /****************************************************
         * 作用：汇报SearchService窗口的可见性
         * 参数：
         *      msgId： 本次请求消息ID。
         *      visible： 可见标志，true表示可见，false表示不可见
         * 返回值：无
         *
         ****************************************************/
        public void ReportClientVisibility(long msgId, bool visible)
        {
            // The bool is forwarded as is.
            XiaomiNoteCLRWrapper.GetInstance().ReportClientVisibility(msgId, visible);
        }

        /****************************************************
         * 作用：客户端发起的上传一个附件文件
         *      
         * 参数：
         *		strAttachmentFileType： 当前附件的类型，如image, sound, file, video
         *		strAttachmentFileName： 当前附件的显示名。
         *		strAttachmentFilePath： 本地附件文件存储时的真实路径。
         *		lFileSize： 当前附件文件的大小
         *		strFileSha1： 当前附件文件的sha1值
         *		strMimeType： 当前附件的MIME类型，类似 image/png, audio/x-wav, audio/mpeg等等
         *      strFileMd5: 当前附件的Md5值
         *
         * 返回值：无
         *
         ***************************************************/
        public void UploadAttachmentFileAndCompleteNotify(long msgId, string strAttachmentFileType, string strAttachmentFileName,
                            string strAttachmentFilePath, long lFileSize, string strFileSha1, string strMimeType, string strFileMd5)
        {
            // lFileSize is a long, so sizes above the int range pass through intact. Both the
            // SHA-1 and MD5 strings are forwarded unchecked.
            XiaomiNoteCLRWrapper.GetInstance().UploadAttachmentFileAndCompleteNotify(msgId, strAttachmentFileType, strAttachmentFileName,
                strAttachmentFilePath, lFileSize, strFileSha1, strMimeType, strFileMd5);
        }

        /****************************************************
         * 功能：客户端发起的下载一个附件文件
         * 参数：
         *		strAttachmentFileType: 当前附件的类型，如image, sound, file, video
         *		strAttachmentFileId： 需要下载远端文件的fileid
         *		strMimeType： 当前附件的MIME类型，类似 image/png, audio/x-wav, audio/mpeg等等
         ***************************************************/
        public void DownloadAttachmentFile(long msgId, string strAttachmentFileType, string strAttachmentFileId, string strMimeType)
        {
            // The file is named by its remote id, not a local path, unlike the upload call.
            XiaomiNoteCLRWrapper.GetInstance().DownloadAttachmentFile(msgId, strAttachmentFileType, strAttachmentFileId, strMimeType);
        }

        /***************************
         * 功能：获取本地附件的存储文件夹的路径
         * 
         * 返回值：本地附属件临时保存文件夹
         ****************************/
        public string GetLocalAttachmentStorePath(long msgId)
        {
            // The wrapper's string is returned directly with no null or empty handling here.
            return XiaomiNoteCLRWrapper.GetInstance().GetLocalAttachmentStorePath(msgId);
        }

        public void CreateTodoRecord(long msgId, int todoLocalRecordId, string strContent, string strPlainText, int iRemindType, int iRemindRepeatType, long lRemindTime)
        {
            XiaomiNoteCLRWrapper.GetInstance().CreateTodoRecord(msgId, todoLocalRecordId, strContent, strPlainText, iRemindType, iRemindRepeatType, lRemindTime);
        }

        public void ModifyTodoRecord(long msgId, int todoLocalRecordId, string strTodoCloudRecordId, string strPreviousETag, string strEtag, string strContent, string strPlainText, int iRemindType, int iRemindRepeatType, long lRemindTime)
        {
            // strPreviousETag and strEtag are adjacent strings, and so are strContent and
            // strPlainText. A swap would compile silently, so keep the order in step with the
            // wrapper.
            XiaomiNoteCLRWrapper.GetInstance().ModifyTodoRecord(msgId, todoLocalRecordId, strTodoCloudRecordId, strPreviousETag, strEtag, strContent, strPlainText, iRemindType, iRemindRepeatType, lRemindTime);
        }
        public void GetTodoRecord(long msgId, string strTodoCloudRecordId)
        {
            XiaomiNoteCLRWrapper.GetInstance().GetTodoRecord(msgId, strTodoCloudRecordId);
        }

        public void DeleteTodoRecord(long msgId, string strTodoCloudRecordId, string strPreviousETag)
        {
            // Passes the cloud id and strPreviousETag unchanged.
            XiaomiNoteCLRWrapper.GetInstance().DeleteTodoRecord(msgId,  strTodoCloudRecordId, strPreviousETag);
        }

        public void SyncFullTodoRecords(long msgId, string strSyncExtraInfo, string strWaterMark, int iLimitNum)
        {
            // strWaterMark and iLimitNum are forwarded as given. No loop over pages happens here.
            XiaomiNoteCLRWrapper.GetInstance().SyncFullTodoRecords(msgId, strSyncExtraInfo, strWaterMark, iLimitNum);
        }

        public bool SetCloudSyncEnableFlag(long msgId, bool bEnableFlag)
        {
            // The bool comes straight from the wrapper.
            return XiaomiNoteCLRWrapper.GetInstance().SetCloudSyncEnableFlag(msgId, bEnableFlag);
        }

        public bool GetCloudSyncEnableFlag(long msgId)
        {
            // Reads the flag through the wrapper, so this layer holds no cached copy of it.
            return XiaomiNoteCLRWrapper.GetInstance().GetCloudSyncEnableFlag(msgId);
        }

        public void BatchDeleteNotes(long msgId, List<CsNoteItem> itemsList, bool bPurgeFlag)
        {
            // The caller's List is passed by reference, not copied here, so the wrapper receives
            // the same list object.
            XiaomiNoteCLRWrapper.GetInstance().BatchDeleteNotes(msgId, itemsList, bPurgeFlag);
        }

        public void BatchDeleteNoteFolders(long msgId, List<CsNoteItem> itemsList, bool bPurgeFlag)
        {
            // This calls the wrapper's BatchDeleteFolders, a different name from this method.
            // Search the wrapper for that name, not for BatchDeleteNoteFolders.
            XiaomiNoteCLRWrapper.GetInstance().BatchDeleteFolders(msgId, itemsList, bPurgeFlag);
        }

        public void BatchModifyNotes(long msgId, List<CsNoteItem> itemsList, string strActionType, string strActionValue)
        {
            // strActionType and strActionValue apply as one pair to every item in itemsList.
            XiaomiNoteCLRWrapper.GetInstance().BatchModifyNotes(msgId, itemsList, strActionType, strActionValue);
        }

        public void BatchModifyNoteFolders(long msgId, List<CsNoteItem> itemsList, string strActionType, string strActionValue)
        {
            // This forwards to the wrapper's BatchModifyFolders, whose name differs from this
            // method's.
            XiaomiNoteCLRWrapper.GetInstance().BatchModifyFolders(msgId, itemsList, strActionType, strActionValue);
        }

        public void BatchRestoreNotes(long msgId, List<CsNoteItem> itemsList)
        {
            // Unlike the other batch calls, this takes no flag or action arguments.
            XiaomiNoteCLRWrapper.GetInstance().BatchRestoreNotes(msgId, itemsList);
        }

        public void GetCloudSyncProgressStatus(long msgId)
        {
            // Void, so the progress status does not return through this method.
            XiaomiNoteCLRWrapper.GetInstance().GetCloudSyncProgressStatus(msgId);
        }

        public bool GetInitCompleteStatus(long msgId)
        {
            // Returns the wrapper's bool unchanged.
            return XiaomiNoteCLRWrapper.GetInstance().GetInitCompleteStatus(msgId);
        }

        public string GetPasswordOfPrivateNotes(long msgId, string strAccountId)
        {
            // The string comes back from the wrapper with no handling at this layer.
            return XiaomiNoteCLRWrapper.GetInstance().GetPasswordOfPrivateNotes(msgId, strAccountId);
        }

        public bool SetPasswordOfPrivateNotes(long msgId, string strAccountId, string strPassword)
        {
            // strPassword is passed through untouched, and the wrapper's bool is returned.
            return XiaomiNoteCLRWrapper.GetInstance().SetPasswordOfPrivateNotes(msgId, strAccountId, strPassword);
        }

        public bool InputMiE2eesdkCaptcha(long msgId, string strCaptcha)
        {
            // The captcha string is forwarded as is, and the wrapper's bool is returned.
            return XiaomiNoteCLRWrapper.GetInstance().InputMiE2eesdkCaptcha(msgId, strCaptcha);
        }

        public void SendMiE2eesdkCaptcha(long msgId)
        {
            // Takes only msgId.
            XiaomiNoteCLRWrapper.GetInstance().SendMiE2eesdkCaptcha(msgId);
        }

        public void GetE2eeProtectStat(long msgId)
        {
            // Void, so the status it names does not come back through this call.
            XiaomiNoteCLRWrapper.GetInstance().GetE2eeProtectStat(msgId);
        }
    }
}
