/*
 * Defines note export result codes, the categories of messages from the web page, and the
 * interface a handler implements to receive each JsMessage.
 */
using RennoRen.JSNativeInterop.Defines;

namespace RennoRen.JSNativeInterop.Handlers
{
    internal enum NoteExportResult
    {
        /// <summary>
        /// Success is 0 and every failure is negative, so a result below zero means the export did
        /// not succeed.
        /// </summary>
        NoteExportResult_Success = 0,
        NoteExportResult_SrcFileNotExist = -1,//源笔记zip文件不存在
        NoteExportResult_DestFileAlreadyExist = -2,//目标笔记文件存在，不允许覆盖
        NoteExportResult_ExportTypeNotSupport = -3,//不支持的文件导出类型
        NoteExportResult_InvalidExt = -4,//无效文件后缀
        NoteExportResult_UnzipFail = -5,//zip文件解压失败
        NoteExportResult_ZipNotContainKeyFile = -6,//zip中没有笔记关键json文件
        NoteExportResult_Error = -7,
    }

    //网页消息类型
    public enum WebMsgType
    {
        WindowsStatus = 0,
        Search,
        FileOperation,
        AppSetting
    }

    public interface WebMsgHandler
    {
        void OnMessageReceived(JsMessage msg);
    }
}
