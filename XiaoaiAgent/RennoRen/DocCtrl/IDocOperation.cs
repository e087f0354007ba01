/*
 * Declares the contract for driving a document application and the codes its calls return. The
 * steps run from detecting which application is installed and starting it, through opening,
 * closing, saving and searching a document by path, to quitting it. Most operations return a
 * DocOperateStatus, while IsAppInstall returns a DocAppType and InitApp and QuitApp return a bool.
 */
namespace RennoRen.DocCtrl
{
    public enum DocAppType
    {
        DocAppType_Non = 0,
        DocAppType_Office = 1,
        DocAppType_Wps = 2,
        DocAppType_ChromeBrowser = 3,
        DocAppType_EdgeBrowser = 4
    }

    public enum DocOperateStatus
    {
        kFileOperateSuc = 0,
        kDocAppNotInstall = 1,//Office/wps应用未安装
        kFileNotExist = 2,//文件不存在
        kFileNotOfficeType = 3,//提交的预览文档后缀非office的doc/docx/ppt/pptx/xls/xlsx/odt/odx/odp...
        kFileNotOpenedStatus = 4,//Office/wps文件未处于打开状态
        kFileOperateFail = 5,//接口调用失败
        kFileFindKeyWordSuc = 6,//查找复制文字操作完成
        kFileFindKeyWordFail = 7,//查找结果为空
    }

    public enum DocType
    {
        /// <summary>
        /// Because kInvalid is -1, the implicit values after kWord run kExcel 1, kPpt 2 and kPdf 3.
        /// </summary>
        kInvalid = -1,
        kWord = 0,
        kExcel,
        kPpt,
        kPdf
    }

    internal interface IDocOperation
    {
        DocAppType IsAppInstall();
        bool InitApp();
        DocOperateStatus CreateNewDoc(string strFileExtion, string strFolderPath);
        DocOperateStatus OpenSpecificDocByOrder(string strDocFilePath);
        DocOperateStatus CloseSpecificDocByOrder(string strDocFilePath, bool IsSaveChanges);
        DocOperateStatus SaveDoc(string strDocFilePath);
        DocOperateStatus SaveAsOther(string strDocFilePath);
        DocOperateStatus SearchKeyWordInDocument(string strDocFilePath, string strKeyWord, int iStartSearchPoint);
        DocOperateStatus OpenAndJumpToImagePosition(string strDocFilePath, string strImagePosition);
        DocOperateStatus SearchKeyWordInDocWithoutSearchDialog(string strDocFilePath, string strKeyWord, int iStartSearchPoint);
        bool QuitApp();
    }
}
