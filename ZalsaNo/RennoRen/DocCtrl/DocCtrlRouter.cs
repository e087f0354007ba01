/*
 * Maps a file path to a document kind by its extension and hands out the matching document
 * handler, starting that handler's application only until one start succeeds. A lazily built
 * singleton fills the handler table in its constructor. GetDocHandler resolves the kind through
 * the static extension table and returns a handler already marked as started; otherwise it goes
 * through DocHandleInitApp, which starts the application under a shared lock and records whether
 * that worked. A failed start leaves the flag false, so a later request tries again.
 * ReleaseOfficeAppsComObject acts only on Excel, and only once Excel has started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace RennoRen.DocCtrl
{
    #region Initialize the specified docType
    /// <summary>
    /// 文档控制器路由，根据dwType调用相应的DocOperate系列方法
    /// </summary>
    class DocCtrlRouter
    {
        #region Private members
        /// <summary>
        /// Lazy with its default mode builds the router once even if several threads ask at the
        /// same time, so Init runs only once.
        /// </summary>
        private static Lazy<DocCtrlRouter> instance_ = new Lazy<DocCtrlRouter>(() => new DocCtrlRouter());
        // dicDocTypeFileExtent: 文档类型与文档名后缀的对应表
        private static Dictionary<DocType, ArrayList> dicDocTypeFileExtent_ = new Dictionary<DocType, ArrayList>()
        {
            //Word系列
            {DocType.kWord, new ArrayList(){".doc", ".docx"}},
            //PowerPoint系列
            {DocType.kPpt, new ArrayList(){".ppt", ".pptx"}},
            //Excel系列
            {DocType.kExcel, new ArrayList(){".xlsx", ".xls", ".csv"}},
            //pdf类
            {DocType.kPdf, new ArrayList(){".pdf" }},
        };
        // dicDocCtrlHandlers_: 各办公软件ICtrlDoc派生类对象及初始化标志get
        private Dictionary<DocType, DocHandleInfo> dicDocCtrlHandlers_ = new Dictionary<DocType, DocHandleInfo>();
        // lock_object_: 如发生冲突，出于安全性的考虑，被lock住的内容只允许其中一个通过
        private static readonly object lock_object_ = new object();
        #endregion
        #region basic functions
        /// <summary>
        /// 构造函数
        /// </summary>
        private DocCtrlRouter()
        {
            // Init uses Dictionary.Add, which throws on a key that is already present, so the
            // handler table can be filled only here.
            Init();
        }
        /// <summary>
        /// 单件模式，返回操作文档对象句柄。
        /// </summary>
        /// <returns></returns>
        public static DocCtrlRouter GetInstance() 
        { 
            return instance_.Value; 
        }
        #endregion
        #region operate the application
        /// <summary>
        /// 初始化操作的文档类型
        /// </summary>
        public void Init()
        {
            dicDocCtrlHandlers_.Add(DocType.kWord, new DocHandleInfo() { pDocOperation = MsWord.GetInstance(), bInitNormalFlag = false });
            dicDocCtrlHandlers_.Add(DocType.kPpt, new DocHandleInfo() { pDocOperation = MsPowerPoint.GetInstance(), bInitNormalFlag = false });
            dicDocCtrlHandlers_.Add(DocType.kExcel, new DocHandleInfo() { pDocOperation = MsExcel.GetInstance(), bInitNormalFlag = false });
            dicDocCtrlHandlers_.Add(DocType.kPdf, new DocHandleInfo() { pDocOperation = PdfOperate.GetInstance(), bInitNormalFlag = false });
        }

        /// <summary>
        /// 根据文件路径获得文件类型
        /// </summary>
        /// <param name="strFilePath">文件路径</param>
        /// <returns></returns>
        public static DocType GetDocType(string strFilePath)
        {
            // 取后缀名
            string strFileExtension = Path.GetExtension(strFilePath);

            // 调用GetDocTypeByFileExtension获得文档类型
            return GetDocTypeByFileExtension(strFileExtension);
        }
        /// <summary>
        /// 根据文件后缀名获得文档类型
        /// </summary>
        /// <param name="strFileExtension">文件后缀</param>
        /// <remarks>
        /// 一般由主程序通过dicDocTypeFileExtent变量调用获得
        /// </remarks>
        /// <returns></returns>
        public static DocType GetDocTypeByFileExtension(string strFileExtension)
        {
            // 初始化nDocType = kInvalid
            DocType  eDocType = DocType.kInvalid;
            // 字母小写化后进行比较，函数返回该值
            string strFileExtensionLower = strFileExtension.ToLower();
            // Each extension appears under only one type, so the first match is the only match.
            // For example, ".XLSX" becomes ".xlsx" and yields kExcel.
            foreach (KeyValuePair<DocType, ArrayList> kv in dicDocTypeFileExtent_)
            {
                if (kv.Value.Contains(strFileExtensionLower))
                {
                    eDocType = kv.Key;
                    break;
                }
            }
            // An extension not in the table, such as ".txt", leaves kInvalid. GetDocHandler then
            // returns null because the handler table has no kInvalid entry.
            return eDocType;
        }
        #endregion
        #region handle office app
        /// <summary>
        /// 根据nDocType返回对应的ICtrlDoc派生类对象，并初始化该类对象
        /// </summary>
        /// <param name="strFilePath">文件路径</param>
        /// <returns></returns>
        public IDocOperation GetDocHandler(string strFilePath)
        {
            // This stays null for unknown types and for applications whose InitApp reports
            // failure, so callers must check for null.
            IDocOperation pResultDocOperation = null;
            // 此将文件操作作为一种类型
            DocType eDocType = GetDocType(strFilePath);
            // 如果该初始化类在handle中，则分别调用其InitApp()成员函数
            // 如果nInitFlag失败，返回null
            if (dicDocCtrlHandlers_.ContainsKey(eDocType))
            {
                // 如果已经初始化过，直接返回即可
                if (dicDocCtrlHandlers_[eDocType].bInitNormalFlag)
                {
                    // This fast path reads the flag without the lock; DocHandleInitApp checks the
                    // flag again under the lock before starting anything.
                    pResultDocOperation = dicDocCtrlHandlers_[eDocType].pDocOperation;
                }
                // 否则启动应用进行初始化
                else if (DocHandleInitApp(eDocType))
                {
                    pResultDocOperation = dicDocCtrlHandlers_[eDocType].pDocOperation;
                }
            }
            return pResultDocOperation;
        }

        /// <summary>
        /// 根据给定的docType值调用对应文档操作类的InitApp()方法
        /// </summary>
        /// <param name="eDocType"></param>
        /// <returns></returns>
        public bool DocHandleInitApp(DocType eDocType)
        {
            bool bInitOk = false;
            // Types without a handler return false without taking the lock.
            if (dicDocCtrlHandlers_.ContainsKey(eDocType))
            {
                //如果发生冲突，在lock()之外的后续进程将被挂起，等待lock()内的进程执行完
                //之后再唤起后续进程
                lock (lock_object_)
                {
                    // 不与锁外层镜像度量
                    if (!dicDocCtrlHandlers_[eDocType].bInitNormalFlag)
                    {
                        // The check and the start happen inside one lock shared by all four types,
                        // so concurrent callers cannot start the same application twice, and a
                        // second type waits while the first one starts.
                        bInitOk = dicDocCtrlHandlers_[eDocType].pDocOperation.InitApp();
                        // Writing through the indexer changes the stored entry because
                        // DocHandleInfo is assigned through a property here, so it is a class. A
                        // false result lets the next request retry InitApp.
                        dicDocCtrlHandlers_[eDocType].bInitNormalFlag = bInitOk;
                    }
                    else
                    {
                        //如果已经初始化过，则直接返回
                        bInitOk = true;
                    }
                }
            }
            return bInitOk;
        }
        /// <summary>
        /// 释放所有Office程序的Com对象
        /// </summary>
        public void ReleaseOfficeAppsComObject()
        {
            // The Word, PowerPoint and PDF handlers are left untouched here.
            LogHelper.Info(this.GetType().Name, "DocCtrlRouter()  ReleaseOfficeAppsComObject", "ReleaseOfficeAppsComObject");
            //为什么分开判断:
            //Excel关闭后需要调用ReleaeeAppComObject函数，没有态问题，其他3个应用在关闭时存在最小化状态还有弹框需要用户手动确认的问题
            if (dicDocCtrlHandlers_[DocType.kExcel].bInitNormalFlag)
            {
                // The flag check skips the release when Excel was never started or its start
                // failed.
                MsExcel.GetInstance().ReleaeeAppComObject();
            }
        }
        #endregion
    }
    #endregion
}
