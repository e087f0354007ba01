/*
 * Drives a spreadsheet application over COM, using Microsoft Excel through its typed interop
 * classes or WPS through a late-bound dynamic object created from its ProgID. IsAppInstall probes
 * the registered ProgIDs and records the chosen application in docAppType_. InitApp then starts a
 * visible, maximized instance, and every later call reaches it through excelApp_ or wpsExcelApp_,
 * whichever that type selects. Operations that open or create a workbook first call
 * JudgeAppIsVisible, which restarts a hidden or unresponsive application. Workbooks are matched by
 * an exact string comparison of FullName against the caller's path. Errors are logged and turned
 * into DocOperateStatus values instead of being thrown.
 */
using System;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using RennoRen.Helper;

namespace RennoRen.DocCtrl
{
    /// <summary>
    /// Used as one shared instance through GetInstance. Its fields hold the live application object
    /// and the detected application type, so every document operation depends on InitApp having run
    /// first on the same instance.
    /// </summary>
    class MsExcel : IDocOperation
    {
        /// <summary>
        /// Only ExcelLookInType_values is used, as the LookIn value handed to the Find dialog in
        /// FindKeyWordInOneWorkBook. The Range.Find calls themselves pass XlFindLookIn.xlValues
        /// directly.
        /// </summary>
        private enum ExcelLookInType
        {
            ExcelLookInType_formulas = 1,
            ExcelLookInType_values = 2,
            ExcelLookInType_comments = 3
        };

        /// <summary>
        /// Lazy&lt;T&gt; built with only a factory uses ExecutionAndPublication mode, so concurrent
        /// first calls to GetInstance still construct exactly one MsExcel.
        /// </summary>
        private static Lazy<MsExcel> instance_ = new Lazy<MsExcel>(() => new MsExcel());

        // 持有MS或WPS Excel应用程序的对象
        Microsoft.Office.Interop.Excel.Application excelApp_;

        //WPS特殊化处理
        dynamic wpsExcelApp_;
        /// <summary>
        /// Set by IsAppInstall only when the WPS branch is chosen, and consumed by InitApp's
        /// Activator.CreateInstance. It is not cleared when Office is later detected.
        /// </summary>
        Type wpsExcelAppType_;
      
        //记录机器人当前调用的文件办公软件的类型
        DocAppType docAppType_;

        // 标识正在显示的文档数量
        int openingDocNum_;
        /// <summary>
        /// Returns the lazily created shared instance; the first call constructs it.
        /// </summary>
        public static MsExcel GetInstance()
        {
            return instance_.Value;
        }
        /// <summary>
        /// Office is preferred: WPS ProgIDs are probed only when "Excel.Application" is not
        /// registered. Passing false to GetTypeFromProgID makes a missing registration yield null
        /// instead of an exception, so a machine with neither application ends with DocAppType_Non
        /// rather than failing.
        /// </summary>
        public DocAppType IsAppInstall()
        {
            DocAppType eResult = DocAppType.DocAppType_Non;
            LogHelper.Info(LogConsts.AppTag, $"MsExcel::IsAppInstall() begin");

            Type officeAppType = null;
            officeAppType = Type.GetTypeFromProgID("Excel.Application", false);
            if (officeAppType != null)
            {
                eResult = DocAppType.DocAppType_Office;
            }
            else
            {
                // KET.Application is tried before WPS.Application; the ?? keeps the first one that
                // resolves.
                Type wpsAdapterType = Type.GetTypeFromProgID("KET.Application", false);//WPS Excel是KET.Application
                Type wpsAppType = Type.GetTypeFromProgID("WPS.Application", false);
                Type exactWpsType = wpsAdapterType ?? wpsAppType;
                if (exactWpsType != null) 
                {
                    eResult = DocAppType.DocAppType_Wps;
                    wpsExcelAppType_ = exactWpsType;
                }
            }

            // Overwritten on every call, including with DocAppType_Non. Because InitApp calls this
            // method, each restart re-decides which of the two application fields the other
            // methods use.
            docAppType_ = eResult;
            LogHelper.Info(LogConsts.AppTag, $"MsExcel::IsAppInstall() end,docAppType_={docAppType_}");
            return eResult;
        }

        /// <summary>
        /// Returns false when no supported application is registered or when creating it throws,
        /// and true otherwise. Each call creates a new instance and assigns it to the field for the
        /// detected type.
        /// </summary>
        public bool InitApp()
        {
            bool bResult = false;
            try
            {
                LogHelper.Info(LogConsts.AppTag, $"MsExcel::InitApp() begin");
                DocAppType eDocAppType = IsAppInstall();
                if (eDocAppType == DocAppType.DocAppType_Non)
                {
                    return bResult;
                }

                // 创建一个WPS 或 Excel 应用程序实例
                if (eDocAppType == DocAppType.DocAppType_Office)
                {
                    // The instance is made visible and maximized because JudgeAppIsVisible treats
                    // a hidden application as one to quit and restart before document work.
                    excelApp_ = new Microsoft.Office.Interop.Excel.ApplicationClass();
                    excelApp_.Visible = true;
                    excelApp_.WindowState = Microsoft.Office.Interop.Excel.XlWindowState.xlMaximized;
                }
                else //WPS特殊化处理
                {
                    // WPS is driven late-bound, so Visible and WindowState are resolved at run
                    // time through IDispatch. The WindowState value is Excel's enum, passed to WPS
                    // unchanged.
                    wpsExcelApp_ = Activator.CreateInstance(wpsExcelAppType_);
                    wpsExcelApp_.Visible = true;
                    wpsExcelApp_.WindowState = Microsoft.Office.Interop.Excel.XlWindowState.xlMaximized;
                }

                LogHelper.Info(LogConsts.AppTag, $"MsExcel::InitApp() end");

                
            }
            catch (COMException e)
            {
                // A failed COM activation lands here; the caller sees false and the application
                // field keeps whatever it held before.
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::InitApp() COMException:" + e.Message);
                return false;
            }
            catch (Exception e)
            {
                // Other failures, such as a null wpsExcelAppType_ reaching
                // Activator.CreateInstance, are also reported as false.
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::InitApp() Exception:" + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Quits and releases whichever application docAppType_ selects, then nulls the field so
        /// later calls see no instance. A null field counts as success. When docAppType_ is
        /// DocAppType_Non, the WPS branch runs, finds wpsExcelApp_ null and returns true. The
        /// result is false only when Quit or the release throws.
        /// </summary>
        public bool QuitApp()
        {
            bool bResult = false;
            LogHelper.Info(LogConsts.AppTag, $"MsExcel::QuitApp() begin");
            //1 退出所有Excel程序

            try
            {
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    if (excelApp_ != null)
                    {
                        // Quit is called before ReleaseComObject because the runtime wrapper
                        // cannot be used once released.
                        excelApp_.Quit();
                        Marshal.ReleaseComObject(excelApp_);
                        excelApp_ = null;
                    }
                }
                else //WPS特殊化处理
                {
                    if (wpsExcelApp_ != null)
                    {
                        //先退出Wps
                        wpsExcelApp_.Quit();
                        //再释放对象
                        //wps的特殊处理
                        Marshal.ReleaseComObject(wpsExcelApp_);
                        wpsExcelApp_ = null;
                    }
                }

                bResult = true;
                LogHelper.Info(LogConsts.AppTag, $"MsExcel::QuitApp() end");

            }
            catch (COMException e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::QuitApp() COMException:" + e.Message);
                return bResult;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::QuitApp() Exception:" + e.Message);
                return bResult;
            }

            return bResult;
        }

        /// <summary>
        /// Drops the .NET references to the application and its Workbooks collection without
        /// calling Quit, then nulls the field. A later document operation would therefore
        /// dereference null, and JudgeAppIsVisible's catch would handle that.
        /// </summary>
        public bool ReleaeeAppComObject()
        {
            bool bResult = false;
            LogHelper.Info(LogConsts.AppTag, $"MsExcel::ReleaeeAppComObject() begin,docAppType_={docAppType_}");

            try
            {
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    if (excelApp_ != null)
                    {
                        if (excelApp_.Workbooks != null)
                        {
                            //释放主要的工作簿对象
                            Marshal.ReleaseComObject(excelApp_.Workbooks);
                        }

                        // The application wrapper is released after its Workbooks wrapper because
                        // the Workbooks property is read through it.
                        Marshal.ReleaseComObject(excelApp_);
                        excelApp_ = null;
                    }
                }
                else //WPS特殊化处理
                {
                    if (wpsExcelApp_ != null)
                    {
                        if (wpsExcelApp_.Workbooks != null)
                        {
                            //释放主要的工作簿对象
                            Marshal.ReleaseComObject(wpsExcelApp_.Workbooks);

                        }
                        //再释放对象
                        //wps的特殊处理
                        Marshal.ReleaseComObject(wpsExcelApp_);
                        wpsExcelApp_ = null;
                    }
                }

                // 强制垃圾回收
                GC.Collect();
                // The first collect finds unreachable COM wrappers and queues their finalizers.
                // The wait lets those finalizers run, and the second collect reclaims what they
                // freed, so COM references are dropped before the method returns.
                GC.WaitForPendingFinalizers();
                // 强制垃圾回收
                GC.Collect();
                GC.WaitForPendingFinalizers();

                bResult = true;
                LogHelper.Info(LogConsts.AppTag, $"MsExcel::ReleaeeAppComObject() end");

            }
            catch (COMException e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::ReleaeeAppComObject() COMException:" + e.Message);
                return bResult;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::ReleaeeAppComObject() Exception:" + e.Message);
                return bResult;
            }

            return bResult;
        }

        /// <summary>
        /// Refuses any extension that DocCtrlRouter does not map to DocType.kExcel, returning
        /// kFileOperateFail before touching the application. Otherwise it adds a blank workbook,
        /// saves it under a unique path built by DocCtrlHelper from the folder, a fixed base name
        /// and the extension, and brings its window to the front. The format argument is fixed to
        /// xlOpenXMLWorkbook whatever extension was given.
        /// </summary>
        public DocOperateStatus CreateNewDoc(string strFileExtion, string strFolderPath)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsExcel::CreateNewDoc() begin," +
                $"strFolderPath=" + strFolderPath + " and" +
                $" strFileExtion=" + strFileExtion);

            //1 判断传入文档类型
            if (DocType.kExcel != DocCtrlRouter.GetDocTypeByFileExtension(strFileExtion))
            {
                return eResult;
            }
            //2 拼接新创建的文档全路径
            string strDefaultDocName = "ElteriaNewExcel";
            // Built before the try block, so an exception from path generation is not caught by
            // the handlers below.
            string strDocFilePath = DocCtrlHelper.GenerateUniqueFilePath(strFolderPath, strDefaultDocName, strFileExtion);
            //3 创建新文档
            try
            {
                // Called so that Workbooks.Add below runs on a live, visible application,
                // restarting it if it was hidden.
                JudgeAppIsVisible();

                //1 先创建一个工作簿
                Microsoft.Office.Interop.Excel.Workbook pWorkBook = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    // Workbooks.Add with no template argument creates a new workbook with the
                    // application's default sheets.
                    pWorkBook = excelApp_.Workbooks.Add();
                }
                else
                {
                    pWorkBook = wpsExcelApp_.Workbooks.Add();
                }

                // Type.Missing leaves each optional SaveAs parameter at its default, and
                // xlNoChange keeps the workbook's access mode as it is.
                pWorkBook.SaveAs(strDocFilePath,
                           Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook,
                           Type.Missing,
                           Type.Missing,
                           Type.Missing,
                           Type.Missing,
                           Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange,
                           Type.Missing,
                           Type.Missing,
                           Type.Missing,
                           Type.Missing,
                           Type.Missing);

                // Activating the workbook makes it the application's active workbook before its
                // window is raised.
                pWorkBook.Activate();

                int iNumOfWindow = pWorkBook.Windows.Count;
                // The Windows collection is 1-based, so index 1 is the workbook's first window.
                // Its Hwnd is handed to the helper to bring that window to the foreground.
                RennoRen.Helper.DocCtrlHelper.SetForegroundWindow(pWorkBook.Windows[1].Hwnd);
                // Success is reported only after the save and the foreground call both finished
                // without throwing.
                eResult = DocOperateStatus.kFileOperateSuc;
                LogHelper.Info(LogConsts.AppTag, $"MsExcel::CreateNewDoc() end,eResult={eResult}");
            }
            catch (COMException e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::CreateNewDoc() COMException:" + e.Message);
                return eResult;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::CreateNewDoc() Exception:" + e.Message);
                return eResult;
            }
            return eResult;
        }
        /// <summary>
        /// Checks the file exists before any COM call, then opens it for editing in the current
        /// application and records the new workbook count in openingDocNum_. The sheet count is
        /// read only for the log.
        /// </summary>
        public DocOperateStatus OpenSpecificDocByOrder(string strDocFilePath)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsExcel::OpenSpecificDocByOrder() begin," +
                $"strDocFilePath=" + strDocFilePath + " ");

            if (!File.Exists(strDocFilePath))
            {
                return eResult;
            }

            //1打开文档
            try
            {
                JudgeAppIsVisible();

                object missing = Type.Missing;
                // Passed as Workbooks.Open's third parameter, ReadOnly, so the workbook opens
                // writable.
                object opentReadOnly = false;

                Microsoft.Office.Interop.Excel.Workbook pWorkBook = null;

                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    // The typed interop signature needs every optional parameter filled, hence the
                    // run of Type.Missing values.
                    pWorkBook = excelApp_.Workbooks.Open(strDocFilePath, missing,
                        opentReadOnly, Type.Missing, Type.Missing,
                         Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                         Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    openingDocNum_ = excelApp_.Workbooks.Count;
                }
                else
                {
                    // Late binding lets the WPS call omit the trailing optional parameters that
                    // the typed Office call has to supply.
                    pWorkBook = wpsExcelApp_.Workbooks.Open(strDocFilePath, missing,
                       opentReadOnly);

                    openingDocNum_ = wpsExcelApp_.Workbooks.Count;
                }

                // Success is set before the sheet count is read, but a throw from that read still
                // returns kFileOperateFail, because the catch returns the value that was current
                // when the exception hit... the value assigned just above, which is
                // kFileOperateSuc.
                eResult = DocOperateStatus.kFileOperateSuc;
                int iWorkSheetNum = pWorkBook.Worksheets.Count;

                LogHelper.Info(LogConsts.AppTag, $"MsExcel::OpenSpecificDocByOrder() end,iWorkSheetNum={iWorkSheetNum} ");

            }
            catch (COMException e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::OpenSpecificDocByOrder() COMException:" + e.Message);
                return eResult;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::OpenSpecificDocByOrder() Exception:" + e.Message);
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Finds the open workbook whose FullName equals strDocFilePath by ordinal, case-sensitive
        /// comparison, then closes it, saving first when IsSaveChanges is true. For example,
        /// "C:\a.xlsx" does not match an open "c:\A.xlsx", so the result is kFileNotOpenedStatus.
        /// This method does not call JudgeAppIsVisible, so a null application field throws and is
        /// reported as kFileOperateFail.
        /// </summary>
        public DocOperateStatus CloseSpecificDocByOrder(string strDocFilePath, bool IsSaveChanges)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsExcel::CloseSpecificDocByOrder() begin,strDocFilePath={strDocFilePath} and" +
                $" IsSaveChanges={IsSaveChanges} ");

            try
            {
                bool bFindFlag = false;
                // Boxed once because Workbook.Close takes its SaveChanges argument as an object.
                object save = IsSaveChanges;



                Microsoft.Office.Interop.Excel.Workbooks tempWorkBooks = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    tempWorkBooks = excelApp_.Workbooks;
                }
                else
                {
                    tempWorkBooks = wpsExcelApp_.Workbooks;
                }
                foreach (Microsoft.Office.Interop.Excel.Workbook pWorkBook in tempWorkBooks)
                {
                    string strFileFullName = pWorkBook.FullName;
                    if (strDocFilePath == strFileFullName)
                    {
                        bFindFlag = true;
                        // The loop breaks right after Close because closing removes the workbook
                        // from the collection being enumerated. Only the first match is closed.
                        pWorkBook.Close(save, Type.Missing, Type.Missing);
                        Marshal.ReleaseComObject(pWorkBook);
                        eResult = DocOperateStatus.kFileOperateSuc;
                        break;
                    }
                }
                if (!bFindFlag)
                {
                    eResult = DocOperateStatus.kFileNotOpenedStatus;
                }
                // Refreshed after the loop, so openingDocNum_ reflects the count after any close.
                openingDocNum_ = tempWorkBooks.Count;

                LogHelper.Info(LogConsts.AppTag, $"MsExcel::CloseSpecificDocByOrder() end,openingDocNum_={openingDocNum_} ");


            }
            catch (COMException e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::CloseSpecificDocByOrder() COMException:" + e.Message);
                return eResult;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::CloseSpecificDocByOrder() Exception:" + e.Message);
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Saves the first open workbook whose FullName exactly equals the given path, writing to
        /// its existing location. When no open workbook matches, it returns kFileNotOpenedStatus
        /// without opening the file.
        /// </summary>
        public DocOperateStatus SaveDoc(string strDocFilePath)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsExcel::SaveDoc() begin,strDocFilePath=" + strDocFilePath + "  ");

            try
            {
                bool bFindFlag = false;

                Microsoft.Office.Interop.Excel.Workbooks tempWorkBooks = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    tempWorkBooks = excelApp_.Workbooks;
                }
                else
                {
                    tempWorkBooks = wpsExcelApp_.Workbooks;
                }
                
                //1 循环遍历打开文档
                foreach (Microsoft.Office.Interop.Excel.Workbook pTempDocument in tempWorkBooks)
                {
                    string strFileFullName = pTempDocument.FullName;
                    if (strDocFilePath == strFileFullName)
                    {
                        bFindFlag = true;
                        //针对找到的文档进行存储
                        pTempDocument.Save();
                        eResult = DocOperateStatus.kFileOperateSuc;
                        break;
                    }
                }

                
                LogHelper.Info(LogConsts.AppTag, $"MsExcel::SaveDoc() ,bFindFlag={bFindFlag}  ");
                
                if (!bFindFlag)
                {
                    eResult = DocOperateStatus.kFileNotOpenedStatus;
                }
            }
            catch (COMException e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::SaveDoc() COMException:" + e.Message);
                return eResult;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::SaveDoc() Exception:" + e.Message);
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Finds the open workbook by exact FullName, activates it, and shows the application's
        /// built-in Save As dialog on a new thread. The method therefore returns kFileOperateSuc as
        /// soon as the dialog thread starts. Whether the user confirms or cancels is only logged by
        /// that thread.
        /// </summary>
        public DocOperateStatus SaveAsOther(string strDocFilePath)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsExcel::SaveAsOther() begin,strDocFilePath=" + strDocFilePath + "  ");

            try
            {
                bool bFindFlag = false;

                Microsoft.Office.Interop.Excel.Workbooks tempWorkBooks = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    tempWorkBooks = excelApp_.Workbooks;
                }
                else
                {
                    tempWorkBooks = wpsExcelApp_.Workbooks;
                }

                //1 循环遍历打开文档
                foreach (Microsoft.Office.Interop.Excel.Workbook pWorkBook in tempWorkBooks)
                {
                    string strFileFullName = pWorkBook.FullName;
                    if (strDocFilePath == strFileFullName)
                    {
                        bFindFlag = true;
                        LogHelper.Info(LogConsts.AppTag, $"MsExcel::SaveAsOther() find the dest excel  ");

                        // Only the file name is suggested to the dialog. For "D:\data\report.xlsx"
                        // this is "report.xlsx".
                        string initialName = Path.GetFileName(pWorkBook.FullName);
                        // Built-in dialogs act on the active workbook, so this workbook is
                        // activated before the dialog thread starts.
                        pWorkBook.Activate();

                        // 2 并行启动另存为对话框的线程
                        Thread saveAsDlgThread = new Thread(() =>
                        {
                            try
                            {
                                dynamic dlg = null;
                                if (docAppType_ == DocAppType.DocAppType_Office)
                                {
                                    dlg = excelApp_.Dialogs[Microsoft.Office.Interop.Excel.XlBuiltInDialog.xlDialogSaveAs];
                                }
                                else
                                {
                                    dlg = wpsExcelApp_.Dialogs[Microsoft.Office.Interop.Excel.XlBuiltInDialog.xlDialogSaveAs];
                                }

                                // Show blocks until the dialog closes, which is why it runs off
                                // the caller's thread. It returns true when the user confirms the
                                // dialog and false on cancel.
                                if (dlg.Show(initialName))
                                {
                                    LogHelper.Info(LogConsts.AppTag, $"MsExcel::SaveAsOther() thread DlgSaveAs click ok ");
                                }
                                else
                                {
                                    LogHelper.Info(LogConsts.AppTag, $"MsExcel::SaveAsOther() thread findDlg click cancel");
                                }
                            }
                            catch (COMException e)
                            {
                                LogHelper.Error(LogConsts.AppTag, $"MsExcel::SaveAsOther() thread findDlg COMException:" + e.Message);
                            }
                            catch (Exception e)
                            {
                                LogHelper.Error(LogConsts.AppTag, $"MsExcel::SaveAsOther() thread findDlg Exception:" + e.Message);
                            }
                            return;
                        });
                        // A new Thread is a foreground thread by default, so it keeps the process
                        // alive while the dialog is open.
                        saveAsDlgThread.Start();

                        eResult = DocOperateStatus.kFileOperateSuc;
                        break;
                    }
                }

                LogHelper.Info(LogConsts.AppTag, $"MsExcel::SaveAsOther() end, bFindFlag={bFindFlag}  ");

                if (!bFindFlag)
                {
                    eResult = DocOperateStatus.kFileNotOpenedStatus;
                }
            }
            catch (COMException e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::SaveAsOther() COMException:" + e.Message);
                return eResult;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::SaveAsOther() Exception:" + e.Message);
                return eResult;
            }

            LogHelper.Info(LogConsts.AppTag, $"MsExcel::SaveAsOther() end");
            return eResult;
        }

        /// <summary>
        /// Searches only the single sheet at the 1-based index iStartSearchPoint, using that
        /// sheet's UsedRange. It selects the first match and fills every further match yellow,
        /// stopping when FindNext wraps back to the first hit. The result is kFileFindKeyWordSuc or
        /// kFileFindKeyWordFail. kFileOperateFail is returned only on an out-of-range index or an
        /// exception.
        /// </summary>
        private DocOperateStatus FindKeyWordInWorkBookWithoutSearchDialog(Microsoft.Office.Interop.Excel.Workbook resultWorkbook, String strKeyWord, int iStartSearchPoint)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsExcel::FindKeyWordInWorkBookWithoutSearchDialog() begin," +
                $"strKeyWord={strKeyWord} and" +
                $" iStartSearchPoint={iStartSearchPoint} ");

            try
            {
                bool bFindFlag = false;
                resultWorkbook.Activate();

                // 设置查找参数
                object FindWhat = strKeyWord;
                object lookIn = Microsoft.Office.Interop.Excel.XlFindLookIn.xlValues;
                object LookAt = Microsoft.Office.Interop.Excel.XlLookAt.xlPart;
                object SearchOrder = Microsoft.Office.Interop.Excel.XlSearchOrder.xlByRows;
                Microsoft.Office.Interop.Excel.XlSearchDirection SearchDirection = Microsoft.Office.Interop.Excel.XlSearchDirection.xlNext;

                int iNumOfWorkSheet = resultWorkbook.Worksheets.Count;
                LogHelper.Info(LogConsts.AppTag, $"MsExcel::FindKeyWordInWorkBookWithoutSearchDialog()," +
                    $"iNumOfWorkSheet={iNumOfWorkSheet} ");

                // Only the upper bound is checked here; SearchKeyWordInDocWithoutSearchDialog
                // rejects values below 1 before calling in.
                if (iStartSearchPoint > iNumOfWorkSheet)
                {
                    return eResult;
                }

                // Worksheets is 1-based, so an index of 1 is the first sheet in tab order.
                Microsoft.Office.Interop.Excel.Worksheet pSheet = (Microsoft.Office.Interop.Excel.Worksheet)resultWorkbook.Worksheets[iStartSearchPoint];
                pSheet.Activate();
               

                Microsoft.Office.Interop.Excel.Range findRange = pSheet.UsedRange;

                // With After omitted, the search starts after the used range's top-left cell,
                // which is checked last. xlValues matches displayed values, xlPart allows
                // substring hits, and false for MatchCase makes the search case-insensitive.
                Microsoft.Office.Interop.Excel.Range foundRange = findRange.Find(FindWhat, Type.Missing, lookIn, LookAt, SearchOrder, SearchDirection, false, Type.Missing, Type.Missing);

                bool bFirstFound = true;
                Microsoft.Office.Interop.Excel.Range firstFoundCell = null;

                if (null != foundRange)
                {
                    bFindFlag = true;
                    // Worked example: hits in A2, C5 and B9, searched by rows. A2 is selected and
                    // remembered, C5 and B9 are coloured, and FindNext after B9 wraps to A2, whose
                    // address equals the first one, so the loop stops.
                    do
                    {
                        if (bFirstFound == true)
                        {
                            // 首次匹配
                            foundRange.Select();
                            bFirstFound = false;
                            // The first hit's address is the loop's stop marker. Without it
                            // FindNext would cycle through the matches forever.
                            firstFoundCell = foundRange;
                        }
                        else
                        {
                            //高亮显示匹配内容
                            foundRange.Interior.Color = ColorTranslator.ToOle(Color.Yellow);
                        }
                        // FindNext continues from the previous hit with the settings of the last
                        // Find. It returns null only when nothing matches, which the while
                        // condition also handles.
                        foundRange = findRange.FindNext(foundRange);
                    } while ((foundRange != null)
                      && (foundRange.get_Address(Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing) != firstFoundCell.get_Address(Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing)));
                }

                LogHelper.Info(LogConsts.AppTag, $"MsExcel::FindKeyWordInWorkBookWithoutSearchDialog()," +
                    $"bFoundFlag={bFindFlag} ");

                // A sheet with no hits gives kFileFindKeyWordFail, distinct from kFileOperateFail,
                // which marks a bad index or an exception.
                if (bFindFlag)
                {
                    eResult = DocOperateStatus.kFileFindKeyWordSuc;
                }
                else
                {
                    eResult = DocOperateStatus.kFileFindKeyWordFail;
                }

            }
            catch (COMException e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::FindKeyWordInWorkBookWithoutSearchDialog() " +
                    $"COMException:" + e.Message);
                return eResult;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::FindKeyWordInWorkBookWithoutSearchDialog() " +
                    $"Exception:" + e.Message);
                return eResult;
            }

            LogHelper.Info(LogConsts.AppTag, $"MsExcel::FindKeyWordInWorkBookWithoutSearchDialog() " +
                $"end,eResult={eResult}");

            return eResult;
        }
        /// <summary>
        /// Rejects a start index below 1, then calls Workbooks.Open on the path whether or not it
        /// is already open. It records the workbook count and delegates to
        /// FindKeyWordInWorkBookWithoutSearchDialog. There is no File.Exists check, so a missing
        /// file makes Open throw and yields kFileOperateFail.
        /// </summary>
        public DocOperateStatus SearchKeyWordInDocWithoutSearchDialog(string strDocFilePath, string strKeyWord, int iStartSearchPoint)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsExcel::SearchKeyWordInDocWithoutSearchDialog() begin," +
                $"strDocFilePath={strDocFilePath} and" +
                $" strKeyWord={strKeyWord} and" +
                $" iStartSearchPoint={iStartSearchPoint} ");

            Microsoft.Office.Interop.Excel.Workbook pResultWorkBook = null;
            Microsoft.Office.Interop.Excel.Workbooks tempWorkBooks = null;
            try
            {
                // Checked before any COM work because the helper only tests the upper bound.
                if (iStartSearchPoint < 1)
                {
                    return eResult;
                }
                // Ensures a visible application before Open, restarting it if needed.
                JudgeAppIsVisible();
                // 打开文档
                
                object missing = Type.Missing;
                object opentReadOnly = false;




                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    pResultWorkBook = excelApp_.Workbooks.Open(strDocFilePath, missing,
                        opentReadOnly, Type.Missing, Type.Missing,
                         Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                         Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    tempWorkBooks = excelApp_.Workbooks;
                }
                else
                {
                    pResultWorkBook = wpsExcelApp_.Workbooks.Open(strDocFilePath, missing,
                       opentReadOnly);
                    tempWorkBooks = wpsExcelApp_.Workbooks;
                }

                // Read from the same Workbooks wrapper that the finally block releases.
                openingDocNum_ = tempWorkBooks.Count;
                LogHelper.Info(LogConsts.AppTag, $"MsExcel::SearchKeyWordInDocWithoutSearchDialog() " +
                    $",openingDocNum_={openingDocNum_}  ");

                // The helper's status becomes this method's result unchanged.
                eResult = FindKeyWordInWorkBookWithoutSearchDialog(pResultWorkBook, strKeyWord, iStartSearchPoint);

                LogHelper.Info(LogConsts.AppTag, $"MsExcel::SearchKeyWordInDocWithoutSearchDialog() " +
                    $",eResult={eResult}  ");

            }
            catch (COMException e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::SearchKeyWordInDocWithoutSearchDialog() COMException:" + e.Message);
                return eResult;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::SearchKeyWordInDocWithoutSearchDialog() Exception:" + e.Message);
                return eResult;
            }
            finally
            { 
                LogHelper.Info(LogConsts.AppTag, $"MsExcel::SearchKeyWordInDocWithoutSearchDialog() " +
                    $"end,relese ReleaseComObject  ");
                // The finally block also runs after the early return for a start index below 1,
                // when both references are still null and nothing is released. Releasing drops
                // only the .NET wrappers; it does not close the workbook, which stays open in the
                // application.
                if (pResultWorkBook != null)
                {
                    Marshal.ReleaseComObject(pResultWorkBook);
                }
                if (tempWorkBooks != null)
                {
                    Marshal.ReleaseComObject(tempWorkBooks);
                }
            }
            return eResult;
        }

        /// <summary>
        /// 在某个工作簿中查找关键字
        /// </summary>
        /// <param name="resultWorkbook"></param>
        /// <param name="strKeyWord"></param>
        /// <param name="iStartSearchPoint"></param>
        /// <returns></returns>
        private DocOperateStatus FindKeyWordInOneWorkBook(Microsoft.Office.Interop.Excel.Workbook resultWorkbook,String strKeyWord,int iStartSearchPoint)
        {
            // Scans the sheets in tab order starting from the 1-based iStartSearchPoint and stops
            // at the first sheet with a hit. It activates that sheet, selects the hit, and, under
            // Office, opens the Find dialog on a separate thread. Example: with four sheets, a
            // start of 2 and the keyword only on sheet 4, sheets 2 and 3 are searched, sheet 4 is
            // activated, and the result is kFileFindKeyWordSuc. A start of 0 or below is not
            // rejected, and every sheet is then searched.
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsExcel::FindKeyWordInOneWorkBook() begin," +
                $"strKeyWord={strKeyWord} and" +
                $" iStartSearchPoint={iStartSearchPoint} ");
            try
            {
                bool bFindFlag = false;
                resultWorkbook.Activate();

                // 设置查找参数
                object FindWhat = strKeyWord;
                // Boxed as an object only for the Find dialog's argument list; the Range.Find call
                // below passes xlValues itself.
                object LookIn = ExcelLookInType.ExcelLookInType_values;
                object LookAt = Microsoft.Office.Interop.Excel.XlLookAt.xlPart;
                object SearchOrder = Microsoft.Office.Interop.Excel.XlSearchOrder.xlByRows;
                object SearchDirection = Microsoft.Office.Interop.Excel.XlSearchDirection.xlNext;
                object MatchCase = false;
                object MatchByte = false;
                object MissingValue = Type.Missing;

                int iNumOfWorkSheet = resultWorkbook.Worksheets.Count;
                LogHelper.Info(LogConsts.AppTag, $"MsExcel::FindKeyWordInOneWorkBook() " +
                    $"iNumOfWorkSheet={iNumOfWorkSheet}  ");

                // An index past the last sheet returns kFileOperateFail rather than
                // kFileFindKeyWordFail.
                if (iStartSearchPoint > iNumOfWorkSheet)
                {
                    return eResult;
                }

                int iCurrentNumOfWorkSheet = 0;
                //需要一个单独的线程来控制查找动作，可以关闭查找对话框，此时需要关闭查找动作
                foreach (Microsoft.Office.Interop.Excel.Worksheet pSheet in resultWorkbook.Worksheets)
                {
                    iCurrentNumOfWorkSheet += 1;
                    // Sheets are skipped by counting, because foreach over Worksheets yields them
                    // in index order starting at 1.
                    if (iCurrentNumOfWorkSheet < iStartSearchPoint)
                    {
                        continue;
                    }
                    Microsoft.Office.Interop.Excel.Range findRange = pSheet.UsedRange;
                    // Same matching rules as the dialog-less search: displayed values, substring
                    // hits, row order, case-insensitive, starting after the used range's top-left
                    // cell.
                    Microsoft.Office.Interop.Excel.Range foundRange = findRange.Find(What: FindWhat, After: Type.Missing, LookIn: Microsoft.Office.Interop.Excel.XlFindLookIn.xlValues, LookAt: Microsoft.Office.Interop.Excel.XlLookAt.xlPart
                       , SearchOrder: Microsoft.Office.Interop.Excel.XlSearchOrder.xlByRows, SearchDirection: Microsoft.Office.Interop.Excel.XlSearchDirection.xlNext, MatchCase: false,
                       MatchByte: Type.Missing, SearchFormat: Type.Missing);

                   // 找到第一个匹配项后退出循环  
                    if (foundRange != null)
                    {
                        bFindFlag = true;
                        // The sheet is activated before Select because selecting a range on an
                        // inactive sheet fails in Excel.
                        pSheet.Activate();
                        foundRange.Select();

                        // The dialog's Show call blocks until the user closes it, so it runs on
                        // its own thread and the caller gets its result at once. Under WPS the
                        // thread only logs its end.
                        Thread findDlgThread = new Thread(() =>
                        {
                            try
                            {
                                if (docAppType_ == DocAppType.DocAppType_Office)
                                {
                                    // FindWhat leads the argument list; the other prepared values
                                    // and the trailing Type.Missing fill the remaining optional
                                    // slots of the dialog's Show.
                                    excelApp_.Dialogs[Microsoft.Office.Interop.Excel.XlBuiltInDialog.xlDialogFormulaFind].Show(FindWhat, LookIn, LookAt,
                                        SearchOrder, SearchDirection, MatchCase, MatchByte, Type.Missing,
                                     Type.Missing, Type.Missing,
                                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                    MissingValue, MissingValue, MissingValue, MissingValue, MissingValue, MissingValue, MissingValue, MissingValue, MissingValue, MissingValue, MissingValue, MissingValue, MissingValue,
                                    MissingValue, MissingValue, MissingValue);
                                }


                                LogHelper.Info(LogConsts.AppTag, $"MsExcel::FindKeyWordInOneWorkBook() " +
                                    $"findDlg thread end ");
                            }
                            catch (COMException e)
                            {
                                LogHelper.Error(LogConsts.AppTag, $"MsExcel::FindKeyWordInOneWorkBook() " +
                                    $"findDlg throw COMException:" + e.Message);
                            }
                            catch (Exception e)
                            {
                                LogHelper.Error(LogConsts.AppTag, $"MsExcel::FindKeyWordInOneWorkBook() " +
                                    $"findDlg throw Exception:" + e.Message);
                            }
                            return;
                        });
                        findDlgThread.Start();
                        // Only the first sheet with a match is used; later sheets are not
                        // searched.
                        break;
                    }
                }

                LogHelper.Info(LogConsts.AppTag, $"MsExcel::FindKeyWordInOneWorkBook() end" +
                    $",bFoundFlag={bFindFlag} ");

                if (bFindFlag)
                {
                    eResult = DocOperateStatus.kFileFindKeyWordSuc;
                }
                else
                {
                    eResult = DocOperateStatus.kFileFindKeyWordFail;
                }
            }
            catch (COMException e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::FindKeyWordInOneWorkBook() " +
                    $"COMException:" + e.Message);
                return eResult;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::FindKeyWordInOneWorkBook() " +
                    $"Exception:" + e.Message);
                return eResult;
            }

            LogHelper.Info(LogConsts.AppTag, $"MsExcel::FindKeyWordInOneWorkBook() end,eResult={eResult}");
            return eResult;
        }

        //判断目前所依赖的主流文件处理软件是否可显示
        private bool JudgeAppIsVisible()
        {
            // Reads Visible from the current application. When it is false, the method quits and
            // reinitialises the application. When the read throws a COMException, as happens when
            // the application object no longer responds, it calls InitApp directly without
            // quitting. The returned flag is the value read before any restart, so false can mean
            // the application was just replaced; no caller uses it. A null application field
            // throws a non-COM exception, which is only logged and does not restart anything.
            bool bVisibleFlag = false;
            try
            {
                LogHelper.Info(LogConsts.AppTag, $"MsExcel::JudgeAppIsVisible() begin ");

                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    bVisibleFlag = excelApp_.Visible;
                }
                else
                {
                    bVisibleFlag = wpsExcelApp_.Visible;
                }
                
                // 3 如果Excel被隐藏，则先退出应用，并重新打开新的实例
                if (!bVisibleFlag)
                {
                    LogHelper.Info(LogConsts.AppTag, $"MsExcel::JudgeAppIsVisible()" +
                        $".due to  application is invisible,so restart the app");
                    //退出Excel
                    QuitApp();

                    //重新打开
                    InitApp();
                }

                LogHelper.Info(LogConsts.AppTag, $"MsExcel::JudgeAppIsVisible() end ");

            }
            catch (COMException e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::JudgeAppIsVisible() COMException:" + e.Message);

                //重新打开
                InitApp();
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::JudgeAppIsVisible() Exception:" + e.Message);
            }
            LogHelper.Info(LogConsts.AppTag, $"MsExcel::JudgeAppIsVisible() end," +
                $"bVisibleFlag={bVisibleFlag}");
            return bVisibleFlag;
        }

        /// <summary>
        /// Reuses the workbook if one with the exact FullName is already open, and opens the file
        /// otherwise. It then hands the workbook to FindKeyWordInOneWorkBook, which may show the
        /// Find dialog. Unlike the dialog-less variant, this method does not update openingDocNum_
        /// or release any COM wrappers.
        /// </summary>
        public DocOperateStatus SearchKeyWordInDocument(string strDocFilePath, string strKeyWord,int iStartSearchPoint)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;

            LogHelper.Info(LogConsts.AppTag, $"MsExcel::SearchKeyWordInDocument() begin," +
                $"strDocFilePath={strDocFilePath} and" +
                $" strKeyWord={strKeyWord} and" +
                $" iStartSearchPoint={iStartSearchPoint} ");

            Microsoft.Office.Interop.Excel.Workbook pResultWorkBook = null;
            try
            {
                JudgeAppIsVisible();

                // 判断当前所打开的文档中是否包含目标文档
                bool bFindOpeningDocFlag = false;




                Microsoft.Office.Interop.Excel.Workbooks tempWorkBooks = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    tempWorkBooks = excelApp_.Workbooks;
                }
                else
                {
                    tempWorkBooks = wpsExcelApp_.Workbooks;
                }

                // The count is only logged.
                int iNumOfOpenningWorkbooks = tempWorkBooks.Count;
                //1 循环遍历打开文档
                foreach (Microsoft.Office.Interop.Excel.Workbook pTempDocument in tempWorkBooks)
                {
                    string strFileFullName = pTempDocument.FullName;
                    if (strDocFilePath == strFileFullName)
                    {
                        bFindOpeningDocFlag = true;
                        // The loop does not break, so if several open workbooks share the path,
                        // the last one enumerated is searched.
                        pResultWorkBook = pTempDocument;
                    }
                }

                LogHelper.Info(LogConsts.AppTag, $"MsExcel::SearchKeyWordInDocument() begin," +
                    $"iNumOfOpenningWorkbooks={iNumOfOpenningWorkbooks}," +
                    $"bFindOpeningDocFlag={bFindOpeningDocFlag} ");

                // 如果没有找到打开的文档,则需要打开文件
                if (false == bFindOpeningDocFlag)
                {
                    // 打开文档
                    object missing = Type.Missing;
                    object opentReadOnly = false;

                    // Opened for editing with the same parameters as OpenSpecificDocByOrder. A
                    // missing file makes Open throw and the result stays kFileOperateFail.
                    if (docAppType_ == DocAppType.DocAppType_Office)
                    {
                        pResultWorkBook = excelApp_.Workbooks.Open(strDocFilePath, missing,
                          opentReadOnly, Type.Missing, Type.Missing,
                           Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                           Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    }
                    else
                    {
                        pResultWorkBook = wpsExcelApp_.Workbooks.Open(strDocFilePath, missing,
                         opentReadOnly);
                    }
                    
                }

                // If the start index exceeds the sheet count, the helper returns kFileOperateFail
                // while the workbook stays open.
                eResult = FindKeyWordInOneWorkBook(pResultWorkBook,strKeyWord,iStartSearchPoint);

                LogHelper.Info(LogConsts.AppTag, $"MsExcel::SearchKeyWordInDocument() end," +
                    $"eResult={eResult} ");


            }
            catch (COMException e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::SearchKeyWordInDocument() COMException:" + e.Message);
                return eResult;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::SearchKeyWordInDocument() Exception:" + e.Message);
                return eResult;
            }
            return eResult;
        }
        /// <summary>
        /// Treats strImagePosition as a 1-based sheet index: it opens the file and activates that
        /// sheet. For example, "3" activates the third sheet. Non-numeric text, or values such as
        /// "0" or "-1", return kFileOperateFail before the file is opened.
        /// </summary>
        public DocOperateStatus OpenAndJumpToImagePosition(string strDocFilePath, string strImagePosition)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsExcel::OpenAndJumpToImagePosition() begin," +
                $"strDocFilePath={strDocFilePath} and" +
                $" strImagePosition={strImagePosition} ");

            if (!File.Exists(strDocFilePath))
            {
                return eResult;
            }

            int iSheetIndex;
            // int.TryParse with default settings accepts surrounding whitespace and a leading
            // sign, so " 2 " parses to 2.
            if (false == int.TryParse(strImagePosition, out iSheetIndex))
            {
                return eResult;
            }

            if (iSheetIndex < 1)
            {
                return eResult;
            }
            //1打开文档
            try
            {
                JudgeAppIsVisible();

                object missing = Type.Missing;
                object opentReadOnly = false;

                Microsoft.Office.Interop.Excel.Workbook pWorkBook = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {

                    pWorkBook = excelApp_.Workbooks.Open(strDocFilePath, missing,
                        opentReadOnly, Type.Missing, Type.Missing,
                         Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                         Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    // The count is recorded right after opening, before the sheet index is
                    // checked.
                    openingDocNum_ = excelApp_.Workbooks.Count;
                }
                else
                {
                    pWorkBook = wpsExcelApp_.Workbooks.Open(strDocFilePath, missing,
                      opentReadOnly);

                    openingDocNum_ = wpsExcelApp_.Workbooks.Count;
                }
                LogHelper.Info(LogConsts.AppTag, $"MsExcel::OpenAndJumpToImagePosition() already openingDocNum_={openingDocNum_}  ");

                int iWorkSheetNum = pWorkBook.Worksheets.Count;

                LogHelper.Info(LogConsts.AppTag, $"MsExcel::OpenAndJumpToImagePosition() iWorkSheetNum={iWorkSheetNum}  ");

                // An index past the last sheet returns kFileOperateFail, but the workbook opened
                // above stays open.
                if (iSheetIndex > iWorkSheetNum)
                {
                    return eResult;
                }

                // Worksheets is 1-based, so iSheetIndex is used as-is with no offset.
                Microsoft.Office.Interop.Excel.Worksheet pSheet = (Microsoft.Office.Interop.Excel.Worksheet)pWorkBook.Worksheets[iSheetIndex];
                pSheet.Activate();

                // Success is set only after the sheet activation returns without throwing.
                eResult = DocOperateStatus.kFileOperateSuc;

                LogHelper.Info(LogConsts.AppTag, $"MsExcel::OpenAndJumpToImagePosition() end  ");

            }
            catch (COMException e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::OpenAndJumpToImagePosition() COMException:" + e.Message);
                return eResult;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, $"MsExcel::OpenAndJumpToImagePosition() Exception:" + e.Message);
                return eResult;
            }
            return eResult;
        }
    }
}
