/*
 * Shared definitions for driving document applications: which file kind, which program opens it,
 * and the status codes that the IDocOperation methods return. Implementations first report which
 * application is installed and initialize it, then create, open, close, save, search or jump
 * within documents. Each of these returns a DocOperateStatus, and QuitApp ends the application
 * process.
 */
namespace RennoRen.DocCtrl
{
    public enum DocType
    {
        /// <summary>
        /// kInvalid marks an unknown kind; the real kinds count from 0.
        /// </summary>
        kInvalid = -1,
        kWord = 0,
        kExcel = 1,
        kPpt = 2,
        kPdf = 3,
    }

    /// <summary>
    /// Office and WPS open documents in their own programs; the two browser values name the
    /// browsers that, per the close method's comment, can close a single tab.
    /// </summary>
    public enum DocAppType
    {
        /// <summary>
        /// Zero is the result when no supported application is found.
        /// </summary>
        DocAppType_Non = 0,
        DocAppType_Office = 1,
        DocAppType_Wps = 2,
        DocAppType_ChromeBrowser = 3,
        DocAppType_EdgeBrowser = 4,

    };


    /*
    * 描述：文档操作目前支持的状态
    */
    public enum DocOperateStatus
    {
        /// <summary>
        /// Zero is the one success code for plain operations; keyword searches report their own
        /// success, 6.
        /// </summary>
        kFileOperateSuc = 0,  //文档操作成功

        kDocAppNotInstall = 1, //该类型文档对应的app没安装

        kFileNotExist = 2,  //未找到该文档
        kFileNotOfficeType = 3, //文档类型非office类文档

        kFileNotOpenedStatus = 4,//文档处于非打开状态

        kFileOperateFail = 5, //文档操作失败

        /// <summary>
        /// Search methods report 6 or 7 rather than the general 0 or 5.
        /// </summary>
        kFileFindKeyWordSuc = 6,//查找关键词成功

        kFileFindKeyWordFail = 7,//查找关键词失败
    }

    //文档操作基类接口 
    internal interface IDocOperation
    {
        //描述：创建和App的连接
        //返回值：返回得到的APP类型
        DocAppType IsAppInstall();

        /*
        * 描述：初始化文档处理模块，如获取操作APP指针，按需申请文档读取权限，打开状态栏等
        * 返回值： true
        *         false
        */
        bool InitApp();

        /*
        * 描述：创建新的文档
        * @strDocType创建文档的类型{doc,xls,ppt}
        * @strDocPath 创建的文档所在的文件夹路径,含“.”
        */
        DocOperateStatus CreateNewDoc(string strFileExtion, string strFolderPath);

        /*
        * 描述：按顺序打开指定docuement文件
        * @strDocFilePath正在操作的文档的路径及文档名
        */
        DocOperateStatus OpenSpecificDocByOrder(string strDocFilePath);

        /*
          * 描述：按顺序关闭指定deocuement文件
          * @strDocFilePath正在操作的文档的路径及文档名
          * @IsSaveChanges是否保存修改；目前office、wps的close行为等价于quit；只有chrom、edge才能实现为关闭标签页
        */
        DocOperateStatus CloseSpecificDocByOrder(string strDocFilePath, bool IsSaveChanges);


        /*
        * 描述：保存文件
        * @strDocFilePath:文件路径
        */
        DocOperateStatus SaveDoc(string strDocFilePath);



        /*
        * 描述：文档另存为
        * @strDocType: 当前操作文档的类型 strDocPath：文档所在路径 strDocName:文档名
        */
        DocOperateStatus SaveAsOther(string strDocFilePath);

        /*
         * 描述：搜索关键字
         * @strDocPath: 当前操作文档的路径 strDocName:文档名 strKeyWord:关键词
         * @iStartSearchPoint：开始搜索的坐标
        */
        DocOperateStatus SearchKeyWordInDocument(string strDocFilePath, string strKeyWord, int iStartSearchPoint);


        /*
         * 描述：打开文档并定位到图片位置
         * @strDocFilePath: 当前操作文档的路径 strDocName:文档名 strImagePosition 图片的标示
        */
        DocOperateStatus OpenAndJumpToImagePosition(string strDocFilePath, string strImagePosition);

        /*
         * 描述：搜索关键字
         * @strDocPath:当前操作文档的路径 strDocName:文档名 strKeyWord:关键词
         * @iStartSearchPoint：开始搜索的坐标
         * 不打开搜索对话框
        */
        DocOperateStatus SearchKeyWordInDocWithoutSearchDialog(string strDocFilePath, string strKeyWord, int iStartSearchPoint);

        /*
        * @描述：退出APP进程
        */
        bool QuitApp();

    }

}
