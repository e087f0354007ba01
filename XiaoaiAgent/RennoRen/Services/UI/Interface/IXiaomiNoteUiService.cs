/*
 * Adds to the note UI wrapper six setters, one per notification kind, each taking the long message
 * id for that notification, such as sync progress or init complete.
 */
using XiaomiNoteCLR;

namespace RennoRen.Services.UI.Interface
{
    internal interface IXiaomiNoteUiService: IXiaomiNoteUICLRWrapper, IBaseUIService
    {
        void SetMiE2eesdkStatusMsgId(long id);
        void SetUpdateEntriesMsgId(long id);
        void SetUpdateFoldersMsgId(long id);
        void SetE2eeProtectStateChangedMsgId(long id);
        void SetCloudSyncProgressChangedMsgId(long id);
        void SetInitCompleteNotifyMsgId(long id);
    }
}
