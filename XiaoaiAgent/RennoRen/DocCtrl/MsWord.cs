/*
 * Drives a desktop word processor over COM so callers can create, open, close, save, search and
 * move within documents, using Microsoft Word when its ProgID is registered and WPS otherwise.
 * IsAppInstall picks the backend and stores it in docAppType_, and InitApp starts that
 * application. The document methods call JudgeAppIsNormal before working on documents; it probes
 * the running instance and calls InitApp again when the probe throws a COMException. Office calls
 * go through the typed interop Application in wordApp_ and WPS calls go through the late-bound
 * dynamic object in wpsWordApp_, so nearly every method branches on docAppType_. Open documents
 * are found by comparing the caller's path with each document's FullName. Save-as and dialog-based
 * search run on worker threads and report success once the thread starts, while the dialog-free
 * search waits for its thread.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Office.Interop.Word;
using RennoRen.Helper;

namespace RennoRen.DocCtrl
{
    /// <summary>
    /// Implements IDocOperation as a shared instance reached through GetInstance. Its fields hold
    /// the chosen backend and the live COM application, so the document methods depend on
    /// IsAppInstall and InitApp having run first.
    /// </summary>
    class MsWord : IDocOperation
    {
        private DocAppType docAppType_;                       //操作的word app类型
        /// <summary>
        /// Lazy defers construction until the first GetInstance call, and in its default mode it
        /// builds the instance once even if several threads call at the same time.
        /// </summary>
        private static System.Lazy<MsWord> instance_ = new System.Lazy<MsWord>(() => new MsWord());
        /// <summary>
        /// Typed Word interop application. InitApp sets it in the Office case, and QuitApp releases
        /// and clears it.
        /// </summary>
        private Application wordApp_;
        /// <summary>
        /// Document count read right after the latest open in OpenSpecificDocByOrder or
        /// OpenAndJumpToImagePosition. The code shown only writes it and logs it.
        /// </summary>
        private Int32 openingDocNum_;
        /// <summary>
        /// Late-bound WPS application that InitApp creates from wpsWordAppType_. Calls on it are
        /// resolved at run time, so a member WPS does not support only surfaces as an exception
        /// when that call is reached.
        /// </summary>
        private dynamic wpsWordApp_;
        /// <summary>
        /// COM type that IsAppInstall found for KWPS.Application or WPS.Application. It is not set
        /// when Word is detected.
        /// </summary>
        private Type wpsWordAppType_;

        public static MsWord GetInstance()
        {
            // Every call returns the same object, so backend state set through one caller is seen
            // by all.
            return instance_.Value;
        }

        /// <summary>
        /// Probes ProgIDs in a fixed order: Word.Application first, then KWPS.Application, then
        /// WPS.Application. Word therefore wins when both suites are registered. Passing false
        /// makes GetTypeFromProgID return null instead of throwing for an unregistered ID. Nothing
        /// is started here. The result is stored in docAppType_ and returned, and DocAppType_Non
        /// means no candidate was found.
        /// </summary>
        public DocAppType IsAppInstall()
        {
            DocAppType resultAppType = DocAppType.DocAppType_Non;
            LogHelper.Info(LogConsts.AppTag, "MsWord::IsAppInstall() begin", "IsAppInstall");

            Type? appType = null;
            appType = Type.GetTypeFromProgID("Word.Application", false);           //<尝试启动Office Word
            if (appType != null)
            {
                resultAppType = DocAppType.DocAppType_Office;
            }
            else
            {
                // The null-coalescing operator tries the second WPS ProgID only when the first one
                // is not registered.
                appType = Type.GetTypeFromProgID("KWPS.Application", false) ?? 
                    Type.GetTypeFromProgID("WPS.Application", false);       //<尝试启动WPS Word
                if (appType != null)
                {
                    resultAppType = DocAppType.DocAppType_Wps;
                    // Kept for InitApp, which needs this type to create the WPS instance through
                    // Activator.
                    wpsWordAppType_ = appType;
                }
            }

            // Overwritten on each call, so a later probe replaces the backend choice that the
            // other methods branch on.
            docAppType_ = resultAppType;
            LogHelper.Info(LogConsts.AppTag, $"MsWord::IsAppInstall() end,docAppType_={docAppType_}", "IsAppInstall");
            return resultAppType;
        }

        /// <summary>
        /// Runs IsAppInstall again, then launches a fresh application of the detected kind and
        /// makes it visible and maximized. Returns false when no backend is registered or when
        /// creation or setup throws, and true otherwise. JudgeAppIsNormal also calls this to
        /// restart after a COM failure, in which case the new object replaces the one in wordApp_
        /// or wpsWordApp_.
        /// </summary>
        public bool InitApp()
        {
            bool bReturn = false;
            try
            {
                if(DocAppType.DocAppType_Non == IsAppInstall())
                {
                    return bReturn;
                }

                if(DocAppType.DocAppType_Office == docAppType_)
                {
                    // Making the window visible and maximized lets the user see the documents,
                    // selections and dialogs that the other methods produce.
                    wordApp_ = new Microsoft.Office.Interop.Word.ApplicationClass();
                    wordApp_.Visible = true;
                    wordApp_.WindowState = WdWindowState.wdWindowStateMaximize;
                }
                else
                {
                    // Mirrors the Office branch through dynamic dispatch. The Word enum value
                    // passed as WindowState is resolved by WPS at run time.
                    wpsWordApp_ = Activator.CreateInstance(wpsWordAppType_);
                    wpsWordApp_.Visible = true;
                    wpsWordApp_.WindowState = WdWindowState.wdWindowStateMaximize;
                }

                LogHelper.Info(LogConsts.AppTag, "MsWord::InitApp() end", "InitApp");
                bReturn = true;
            }
            catch (COMException exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::InitApp() COMException:" + exp.Message, "InitApp");
                return false;
            }
            catch (Exception exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::InitApp() Exception:" + exp.Message, "InitApp");
                return false;
            }
            return bReturn;
        }

        /// <summary>
        /// Quits whichever backend docAppType_ names, releases its COM reference and nulls the
        /// field. If that field is already null the branch is skipped and the method still returns
        /// true. It returns false only when Quit or the release throws.
        /// </summary>
        public bool QuitApp()
        {
            bool bReturn = false;
            try
            {
                if(DocAppType.DocAppType_Office == docAppType_)
                {
                    if (wordApp_ != null)
                    {
                        Object noValue = System.Type.Missing;
                        // Type.Missing in the by-ref SaveChanges, OriginalFormat and RouteDocument
                        // slots leaves Word's defaults in effect for those arguments.
                        wordApp_.Quit(ref noValue, ref noValue, ref noValue);
                        // Releasing the runtime callable wrapper drops this process's reference
                        // now instead of leaving it until garbage collection.
                        Marshal.ReleaseComObject(wordApp_);
                        wordApp_ = null;
                    }
                }
                else
                {
                    if (wpsWordApp_ != null)
                    {
                        wpsWordApp_.Quit();
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(wpsWordApp_);
                        wpsWordApp_ = null;
                    }
                }
                bReturn = true;
                LogHelper.Info(LogConsts.AppTag, "MsWord::QuitApp() end", "QuitApp");
            }
            catch (COMException exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::QuitApp() COMException:" + exp.Message, "QuitApp");
                return bReturn;
            }
            catch (Exception exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::QuitApp() Exception:" + exp.Message, "QuitApp");
                return bReturn;
            }
            return bReturn;
        }

        /// <summary>
        /// Creates a blank document, saves it at once under a unique name in strFolderPath, then
        /// activates it. The extension must map to DocType.kWord through DocCtrlRouter, otherwise
        /// kFileOperateFail is returned before any COM call. DocCtrlHelper.GenerateUniqueFilePath
        /// builds the target path from the folder, the default base name and the extension. That
        /// call sits outside the try, so an exception it throws reaches the caller.
        /// </summary>
        public DocOperateStatus CreateNewDoc(string strFileExtion, string strFolderPath)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, "MsWord::CreateNewDoc() begin,strFolderPath=" + strFolderPath +
                " and strFileExtion="+ strFileExtion, "CreateNewDoc");

			if (DocType.kWord != DocCtrlRouter.GetDocTypeByFileExtension(strFileExtion))
			{
				return eResult;
			}

            //<生成空白的word文档
            string strDefaultName = "ElteriaNewWord";
            string strDestFilePath = DocCtrlHelper.GenerateUniqueFilePath(strFolderPath, strDefaultName, strFileExtion);
            try
            {
                // Probes the application and restarts it if the probe raised a COMException. False
                // means the restart failed as well.
                if (!JudgeAppIsNormal())
                {
                    return eResult;
                }

                Document doc = null;
                Object noValue = System.Type.Missing;
                if(DocAppType.DocAppType_Office == docAppType_)
                {
                    // Documents.Add with four Missing arguments keeps the defaults for template,
                    // new-template flag, document type and visibility.
                    doc = wordApp_.Documents.Add(ref noValue, ref noValue, ref noValue, ref noValue);
                }
                else
                {
                    // WPS takes the same four arguments by value through dynamic dispatch, and the
                    // result is used as a Word interop Document.
                    doc = wpsWordApp_.Documents.Add(noValue, noValue, noValue, noValue);
                }

                // Saving before activation gives the new document the path strDestFilePath, which
                // later calls can pass back in.
                doc.SaveAs2(strDestFilePath);
                doc.Activate();
                
                eResult = DocOperateStatus.kFileOperateSuc;
                LogHelper.Info(LogConsts.AppTag, "MsWord::CreateNewDoc() end", "CreateNewDoc");
            }
            catch (COMException exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::CreateNewDoc() COMException:" + exp.Message, "CreateNewDoc");
                return eResult;
            }
            catch (Exception exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::CreateNewDoc() Exception:" + exp.Message, "CreateNewDoc");
                return eResult;
            }

            return eResult;
        }

        /// <summary>
        /// Opens the file read-write and visible, stores the resulting document count in
        /// openingDocNum_, and reads the paragraph count for the log. Success means both Open and
        /// that read did not throw. Unlike SearchKeyWordInDocument, it does not look for an already
        /// open copy before calling Open.
        /// </summary>
        public DocOperateStatus OpenSpecificDocByOrder(string strDocFilePath)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, "MsWord::OpenSpecificDocByOrder() begin,strDocFilePath=" + strDocFilePath +
                " ", "OpenSpecificDocByOrder");
            try
            {
                if (!JudgeAppIsNormal())
                {
                    return eResult;
                }

                Document doc = null;
                if(DocAppType.DocAppType_Office == docAppType_)
                {
                    // The typed interop Open takes all sixteen parameters by reference, so each
                    // needs its own object variable. Type.Missing keeps the default for a
                    // parameter, and only FilePath, ReadOnly and Visible are given values.
                    Object FilePath = strDocFilePath;
                    Object ConfirmConversions = System.Type.Missing;
                    Object Encoding = System.Type.Missing;
                    Object ReadOnly = false;
                    Object AddToRecentFiles = System.Type.Missing;
                    Object PasswordDocument = System.Type.Missing;
                    Object PasswordTemplate = System.Type.Missing;
                    Object Revert = System.Type.Missing;
                    Object WritePasswordDocument = System.Type.Missing;
                    Object WritePasswordTemplate = System.Type.Missing;
                    Object Format = System.Type.Missing;
                    Object Visible = true;
                    Object OpenAndRepair = System.Type.Missing;
                    Object DocumentDirection = System.Type.Missing;
                    Object NoEncodingDialog = System.Type.Missing;
                    Object XMLTransform = System.Type.Missing;
                    doc = wordApp_.Documents.Open(ref FilePath, ref ConfirmConversions, ref ReadOnly, ref AddToRecentFiles, ref PasswordDocument,
                        ref PasswordTemplate, ref Revert, ref WritePasswordDocument, ref WritePasswordTemplate, ref Format, ref Encoding, ref Visible, ref OpenAndRepair, 
                        ref DocumentDirection, ref NoEncodingDialog, ref XMLTransform);

                    openingDocNum_ = wordApp_.Documents.Count;
                }
                else
                {
                    // Named arguments work here because the dynamic call is bound by name at run
                    // time, so the other Open parameters can be left out.
                    doc = wpsWordApp_.Documents.Open(strDocFilePath, ReadOnly: false, Visible: true);
                    openingDocNum_ = wpsWordApp_.Documents.Count;
                }

                // Reading Paragraphs.Count is the last COM call before success is set. If it
                // throws, the catch blocks return kFileOperateFail.
                int iParagraphNum = doc.Paragraphs.Count;
                eResult = DocOperateStatus.kFileOperateSuc;
                LogHelper.Info(LogConsts.AppTag, $"MsWord::OpenSpecificDocByOrder() ,iParagraphNum={iParagraphNum}",
                    "OpenSpecificDocByOrder");
            }
            catch (COMException exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::OpenSpecificDocByOrder() COMException:" + exp.Message, "OpenSpecificDocByOrder");
                return eResult;
            }
            catch (Exception exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::OpenSpecificDocByOrder() Exception:" + exp.Message, "OpenSpecificDocByOrder");
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Finds the open document whose FullName equals strDocFilePath, closes it with or without
        /// saving according to IsSaveChanges, and releases its COM wrapper. The string comparison
        /// is ordinal and case-sensitive. For example, C:\Docs\a.docx does not match a document
        /// reported as C:\docs\a.docx, and the method returns kFileNotOpenedStatus. Only the first
        /// match is closed, because the loop breaks right after it.
        /// </summary>
        public DocOperateStatus CloseSpecificDocByOrder(string strDocFilePath, bool IsSaveChanges)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsWord::CloseSpecificDocByOrder() begin,strDocFilePath={strDocFilePath} and IsSaveChanges={IsSaveChanges}",
                "CloseSpecificDocByOrder");
            try
            {
                if (!JudgeAppIsNormal())
                {
                    return eResult;
                }

                Boolean bFindFlag = false;
                Documents? documents = null;
                if (DocAppType.DocAppType_Office == docAppType_)
                {
                    documents = wordApp_.Documents;
                }
                else
                {
                    // The dynamic WPS collection is assigned to the interop Documents type, so the
                    // foreach below enumerates both backends the same way.
                    documents = wpsWordApp_.Documents;
                }

                foreach (Document oneDoc in documents)
                {
                    string strDocument = oneDoc.FullName;
                    if (strDocFilePath == strDocument)
                    {
                        //<还有修改的内容是否要保存
                        bFindFlag = true;
                        // The enum is boxed into an object because Close takes SaveChanges by
                        // reference. OriginalFormat and RouteDocument stay at their defaults.
                        Object saveChanges = IsSaveChanges ? WdSaveOptions.wdSaveChanges : WdSaveOptions.wdDoNotSaveChanges;
                        Object OriginalFormat = System.Type.Missing;
                        Object RouteDocument = System.Type.Missing;
                        oneDoc.Close(ref saveChanges, ref OriginalFormat, ref RouteDocument);
                        Marshal.ReleaseComObject(oneDoc);
                        eResult = DocOperateStatus.kFileOperateSuc;
                        break;
                    }
                }
                LogHelper.Info(LogConsts.AppTag, $"MsWord::CloseSpecificDocByOrder() bFindFlag={bFindFlag}",
                    "CloseSpecificDocByOrder");

                // Reached without an exception but also without a match. The distinct status lets
                // the caller tell this apart from a COM failure.
                if (!bFindFlag)
                {
                    eResult = DocOperateStatus.kFileNotOpenedStatus;
                }
                LogHelper.Info(LogConsts.AppTag, $"MsWord::CloseSpecificDocByOrder() end,eResult={eResult}",
                    "CloseSpecificDocByOrder");
            }
            catch(COMException exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::CloseSpecificDocByOrder() COMException:" + exp.Message, "CloseSpecificDocByOrder");
                return eResult;
            }
            catch (Exception exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::CloseSpecificDocByOrder() Exception:" + exp.Message, "CloseSpecificDocByOrder");
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Saves the open document whose FullName exactly matches strDocFilePath to its current
        /// path. kFileNotOpenedStatus means no open document matched. kFileOperateFail means the
        /// app probe failed or Save threw.
        /// </summary>
        public DocOperateStatus SaveDoc(string strDocFilePath)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, "MsWord::SaveDoc() begin,strDocFilePath=" + strDocFilePath,
                "SaveDoc");
            try
            {
                if (!JudgeAppIsNormal())
                {
                    return eResult;
                }

                Boolean bFindFlag = false;
                Documents? documents = null;
                if (DocAppType.DocAppType_Office == docAppType_)
                {
                    documents = wordApp_.Documents;
                }
                else
                {
                    documents = wpsWordApp_.Documents;
                }

                foreach (Document oneDoc in documents)
                {
                    string strDocument = oneDoc.FullName;
                    if (strDocFilePath == strDocument)
                    {
                        //<打开的word中没有对文档本身做修改/编辑过，此处的save会报出异常
						bFindFlag = true;
                        oneDoc.Save();
                        eResult = DocOperateStatus.kFileOperateSuc;
                        break;
                    }
                }
                LogHelper.Info(LogConsts.AppTag, $"MsWord::SaveDoc() ,bFindFlag={bFindFlag}",
                    "SaveDoc");
                if (!bFindFlag)
                {
                    eResult = DocOperateStatus.kFileNotOpenedStatus;
                }
            }
            catch (COMException exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SaveDoc() COMException:" + exp.Message, "SaveDoc");
                return eResult;
            }
            catch (Exception exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SaveDoc() Exception:" + exp.Message, "SaveDoc");
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Looks up the open document by exact FullName. When found, it starts a worker thread that
        /// activates the document and shows the application's Save As dialog prefilled with its
        /// name. The method returns kFileOperateSuc as soon as the thread starts, without waiting,
        /// so the status does not say whether the user saved. Errors inside the thread are only
        /// logged, and kFileNotOpenedStatus means no document matched.
        /// </summary>
        public DocOperateStatus SaveAsOther(string strDocFilePath)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;

            LogHelper.Info(LogConsts.AppTag, "MsWord::SaveAsOther() begin,strDocFilePath=" + strDocFilePath,
                "SaveAsOther");
            Boolean bFindFlag = false;
            try
            {
                if (!JudgeAppIsNormal())
                {
                    return eResult;
                }

                Documents? documents = null;
                if (DocAppType.DocAppType_Office == docAppType_)
                {
                    documents = wordApp_.Documents;
                }
                else
                {
                    documents = wpsWordApp_.Documents;
                }

                foreach (Document oneDoc in documents)
                {
                    string strDocument = oneDoc.FullName;
                    if (strDocFilePath == strDocument)
                    {
                        LogHelper.Info(LogConsts.AppTag, "MsWord::SaveAsOther() find dest file",
                "SaveAsOther");
                        //<这时需要激活对应的文档，因为WordDialogSaveAs是激活的主窗口为出发界面，所以需要做激活才可以
                        bFindFlag = true;
                        // The lambda captures oneDoc and reads the instance fields when it runs.
                        // Because the loop breaks right after Start, the captured document is the
                        // matched one.
                        Thread thread = new Thread(() =>
                        {
                            try
                            {
                                oneDoc.Activate();
                                // Name is the file name without its folder, and it becomes the
                                // suggested name in the dialog.
                                object docName = oneDoc.Name;

                                //<需要打开文件另存为对话框
                                //<调用方式参考：https://learn.microsoft.com/en-us/office/vba/api/microsoft.office.interop.word.wddialog
                                //<wdDialogFileSaveAs等于84，https://learn.microsoft.com/en-us/office/vba/api/microsoft.office.interop.word.wdworddialog
                                dynamic dlgSaveAs = null;
                                if (DocAppType.DocAppType_Office == docAppType_)
                                {
                                    dlgSaveAs = wordApp_.Dialogs[Microsoft.Office.Interop.Word.WdWordDialog.wdDialogFileSaveAs];
                                }
                                else
                                {
                                    dlgSaveAs = wpsWordApp_.Dialogs[Microsoft.Office.Interop.Word.WdWordDialog.wdDialogFileSaveAs];
                                }

                                dlgSaveAs.Name = docName.ToString();
                                // Show runs on the worker thread, so the caller's thread is not
                                // held while the dialog is open.
                                dlgSaveAs.Show();

                                // After Show returns, the names of the documents still open are
                                // written to the log.
                                Documents? documents = null;
                                if (DocAppType.DocAppType_Office == docAppType_)
                                {
                                    documents = wordApp_.Documents;
                                }
                                else
                                {
                                    documents = wpsWordApp_.Documents;
                                }

                                int iNumOfOpenningDocument = documents.Count;
                                foreach (Document openDoc in documents)
                                {
                                    LogHelper.Info(LogConsts.AppTag, "MsWord::SaveAsOther(),still openning filename=" + openDoc.Name,
                                        "SaveAsOther");
                                }
                                LogHelper.Info(LogConsts.AppTag, "MsWord::SaveAsOther() the thread of dlgSaveAs end",
                                "SaveAsOther");
                            }
                            catch (COMException exp)
                            {
                                LogHelper.Error(LogConsts.AppTag, "MsWord::SaveAsOther() dlgSaveAs throw COMException:" + exp.Message,
                                    "SaveAsOther");
                            }
                            catch (Exception exp)
                            {
                                LogHelper.Error(LogConsts.AppTag, "MsWord::SaveAsOther() dlgSaveAs throw Exception:" + exp.Message,
                                    "SaveAsOther");
                            }
                        });
                        // No Join follows, unlike in SearchKeyWordInDocWithoutSearchDialog, so
                        // this method and the dialog run concurrently.
                        thread.Start();
                        eResult = DocOperateStatus.kFileOperateSuc;
                        break;
                    }
                }
                if (!bFindFlag)
                {
                    eResult = DocOperateStatus.kFileNotOpenedStatus;
                }
            }
            catch (COMException exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SaveAsOther() COMException:" + exp.Message, "SaveAsOther");
                return eResult;
            }
            catch (Exception exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SaveAsOther() Exception:" + exp.Message, "SaveAsOther");
                return eResult;
            }
            LogHelper.Info(LogConsts.AppTag, $"MsWord::SaveAsOther()  end ",
                "SaveAsOther");
            return eResult;
        }

        /// <summary>
        /// Health check that reads the application's Name. If the read succeeds, the COM server is
        /// treated as alive. A COMException triggers InitApp, and the result of that restart is
        /// returned. Other exceptions, for example from a null field, are not caught here and land
        /// in the calling method's own catch blocks.
        /// </summary>
        private Boolean JudgeAppIsNormal()
        {
            Boolean bNormalFlag = false;
            try
            {
                if (DocAppType.DocAppType_Office == docAppType_)
                {
                    //<不抛异常代表当前的wordApp是OK的
                    String strName = wordApp_.Name;
                }
                else
                {
                    String strName = wpsWordApp_.Name;
                }

                bNormalFlag = true;
                LogHelper.Info(LogConsts.AppTag, $"MsWord::JudgeAppNormal() ,bNormalFlag={bNormalFlag}",
                    "JudgeAppIsNormal");
            }
            catch (COMException exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::JudgeAppNormal() fail throw COMException:" + exp.Message,
                    "JudgeAppIsNormal");

                //<重新启动Word服务器
                bNormalFlag = InitApp();
            }
            LogHelper.Info(LogConsts.AppTag, $"MsWord::JudgeAppNormal() end ,bNormalFlag={bNormalFlag}",
                    "JudgeAppIsNormal");

            return bNormalFlag;
        }

        /// <summary>
        /// Opens the file, selects paragraph iStartSearchPoint, and finds case-insensitive
        /// occurrences of strKeyWord inside that one paragraph. The first match is selected and
        /// later ones are highlighted yellow. Paragraph numbers are 1-based, so values below 1 fail
        /// at once. The search runs on a worker thread that is joined, so the call is synchronous
        /// and bSearchDone carries the outcome back. A paragraph number beyond the document's count
        /// makes the thread return early, and the method reports kFileOperateFail.
        /// </summary>
        public DocOperateStatus SearchKeyWordInDocWithoutSearchDialog(string strDocFilePath, string strKeyWord, int iStartSearchPoint)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsWord::SearchKeyWordInDocWithoutSearchDialog() begin,strDocFilePath={strDocFilePath} and strKeyWord={strKeyWord} and iStartSearchPoint={iStartSearchPoint}",
                "SearchKeyWordInDocWithoutSearchDialog");
            try
            {
                if (iStartSearchPoint < 1)
                {
                    return eResult;
                }

                if (!JudgeAppIsNormal())
                {
                    return eResult;
                }

                Document? resultDoc = null;

                if (DocAppType.DocAppType_Office == docAppType_)
                {
                    Object FilePath = strDocFilePath;
                    Object ConfirmConversions = System.Type.Missing;
                    Object Encoding = System.Type.Missing;
                    Object ReadOnly = false;
                    Object AddToRecentFiles = System.Type.Missing;
                    Object PasswordDocument = System.Type.Missing;
                    Object PasswordTemplate = System.Type.Missing;
                    Object Revert = System.Type.Missing;
                    Object WritePasswordDocument = System.Type.Missing;
                    Object WritePasswordTemplate = System.Type.Missing;
                    Object Format = System.Type.Missing;
                    Object Visible = true;
                    Object OpenAndRepair = System.Type.Missing;
                    Object DocumentDirection = System.Type.Missing;
                    Object NoEncodingDialog = System.Type.Missing;
                    Object XMLTransform = System.Type.Missing;
                    // Documents.Open is called without first looking for an open copy. The count
                    // read below is only logged.
                    resultDoc = wordApp_.Documents.Open(ref FilePath, ref ConfirmConversions, ref ReadOnly, ref AddToRecentFiles,
                        ref PasswordDocument, ref PasswordTemplate, ref Revert, ref WritePasswordDocument, ref WritePasswordTemplate, ref Format,
                        ref Encoding, ref Visible, ref OpenAndRepair, ref DocumentDirection, ref NoEncodingDialog, ref XMLTransform);
                }
                else
                {
                    resultDoc = wpsWordApp_.Documents.Open(strDocFilePath, ReadOnly: false, Visible: true);
                }

                //<代表该文件存在，需要查找文件是否已经被打开，文件是否已经打开，影响到后续操作的流程
                Documents? documents = null;
                if (DocAppType.DocAppType_Office == docAppType_)
                {
                    documents = wordApp_.Documents;
                }
                else
                {
                    documents = wpsWordApp_.Documents;
                }
                int iNumOfOpenningDocument = documents.Count;
                LogHelper.Info(LogConsts.AppTag, $"MsWord::SearchKeyWordInDocWithoutSearchDialog() ,iNumOfOpenningDocument = {iNumOfOpenningDocument} ",
                        "SearchKeyWordInDocWithoutSearchDialog");

                resultDoc.Activate();
                
                //<子线程
                bool bSearchDone = false;
                // The lambda captures bSearchDone and sets it only after the search loop finishes.
                // The Join below makes that write visible before it is read.
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        Microsoft.Office.Interop.Word.Range range = null;
                        //<代表doc，因为对doc的Range操作无效，所以需要创建.doc/Range 这样才可以高亮
                        if (resultDoc.Paragraphs.Count >= iStartSearchPoint)
                        {
                            // Paragraphs is 1-based. With iStartSearchPoint = 3 and five
                            // paragraphs this takes the third paragraph's range, and with 7 it
                            // takes the else branch.
                            range = resultDoc.Paragraphs[iStartSearchPoint].Range;
                        }
                        else
                        {
                            LogHelper.Error(LogConsts.AppTag,
                                "MsWord::SearchKeyWordInDocWithoutSearchDialog() iStartSearchPoint is too large for total paragraphs of this document",
                                "SearchKeyWordInDocWithoutSearchDialog");
                            return;
                        }
                        LogHelper.Info(LogConsts.AppTag,
                            "MsWord::SearchKeyWordInDocWithoutSearchDialog() search this paragraph",
                            "SearchKeyWordInDocWithoutSearchDialog");
                        
                        range.Select();

                        // Searching on a duplicate leaves range untouched. rangeEnd remembers
                        // where the paragraph ends so each later search can be clamped to it, and
                        // wdFindStop keeps Find from wrapping around past that end.
                        Microsoft.Office.Interop.Word.Range dup = range.Duplicate;
                        int rangeEnd = dup.End;

                        var find = dup.Find;
                        find.ClearFormatting();
                        find.Text = strKeyWord;

                        find.Forward = true;
                        find.Wrap = WdFindWrap.wdFindStop;
                        find.Format = false;
                        find.MatchCase = false;
                        find.MatchWholeWord = false;
                        find.MatchWildcards = false;

                        Boolean makeSelFlag = true;
                        // A successful Execute moves dup onto the match. For example, suppose the
                        // paragraph spans 100 to 160 and the keyword sits at 110-114 and 130-134.
                        // The first pass selects 110-114 and dup becomes 114-160. The second pass
                        // highlights 130-134 and dup becomes 134-160. The third Execute fails,
                        // which ends the loop.
                        while (find.Execute())
                        {
                            LogHelper.Info(LogConsts.AppTag,
                                "MsWord::SearchKeyWordInDocWithoutSearchDialog() searching keyword",
                                "SearchKeyWordInDocWithoutSearchDialog");
							// Selecting the first hit moves the view to it. Later hits are only
							// highlighted, so the selection stays on the first one.
							if (makeSelFlag)
							{
                                dup.Select();
								makeSelFlag = false;
							}
							else
							{
                                dup.HighlightColorIndex = Microsoft.Office.Interop.Word.WdColorIndex.wdYellow;
                            }
							// Collapsing dup to the end of the match and stretching it back to
							// rangeEnd makes the next Execute search only the rest of the
							// paragraph. Without this step, the next search would cover just the
							// text already matched.
							dup.Start = dup.End;
							dup.End = rangeEnd;
							// Find settings are applied again on the Find object taken from the
							// adjusted range before the next Execute.
							find = dup.Find;
							find.Text = strKeyWord;

							find.Wrap = WdFindWrap.wdFindStop;
							find.MatchCase = false;
							find.MatchWholeWord = false;
							find.MatchWildcards = false;
						}
                        bSearchDone = true;
                    }
                    catch (COMException exp)
                    {
                        LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocWithoutSearchDialog()  throw COMException:" + exp.Message,
                            "SearchKeyWordInDocWithoutSearchDialog");
                    }
                    catch (Exception exp)
                    {
                        LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocWithoutSearchDialog() throw Exception:" + exp.Message,
                            "SearchKeyWordInDocWithoutSearchDialog");
                    }
                });
                thread.Start();
                // Join blocks until the search thread ends, which is why bSearchDone can decide
                // the status.
                thread.Join();

                eResult = bSearchDone ? DocOperateStatus.kFileOperateSuc : DocOperateStatus.kFileOperateFail;
                LogHelper.Info(LogConsts.AppTag, $"MsWord::SearchKeyWordInDocWithoutSearchDialog() end,eResult={eResult}",
                "SearchKeyWordInDocWithoutSearchDialog");
            }
            catch (COMException exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocWithoutSearchDialog() COMException:" + exp.Message,
                    "SearchKeyWordInDocWithoutSearchDialog");
                return eResult;
            }
            catch (Exception exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocWithoutSearchDialog() Exception:" + exp.Message,
                    "SearchKeyWordInDocWithoutSearchDialog");
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Searches with the application's own Find dialog. An open document with exactly this
        /// FullName is reused, otherwise the file is opened, and then the document is activated. An
        /// iStartSearchPoint of 0 leaves the selection as it is, a positive value first selects
        /// that 1-based paragraph, and a negative value fails at once. The dialog work runs on a
        /// thread that is not joined, so kFileOperateSuc is returned once the thread starts. A
        /// paragraph number that is too large, or a dialog error, is only logged.
        /// </summary>
        public DocOperateStatus SearchKeyWordInDocument(string strDocFilePath, string strKeyWord, int iStartSearchPoint)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsWord::SearchKeyWordInDocument() begin,strDocFilePath={strDocFilePath} and strKeyWord={strKeyWord} and iStartSearchPoint={iStartSearchPoint}",
                "SearchKeyWordInDocument");
            try
            {
                Boolean bFindFlag = false;
                if (iStartSearchPoint < 0)
                {
                    return eResult;
                }

                if (!JudgeAppIsNormal())
                {
                    return eResult;
                }

                Document? resultDoc = null;

                Documents? documents = null;
                if (DocAppType.DocAppType_Office == docAppType_)
                {
                    documents = wordApp_.Documents;
                }
                else
                {
                    documents = wpsWordApp_.Documents;
                }

                foreach (Document oneDoc in documents)
                {
                    string strDocument = oneDoc.FullName;
                    if (strDocFilePath == strDocument)
                    {
                        //<记录是否就是不需要重新新建文件
                        bFindFlag = true;
                        resultDoc = oneDoc;
                        break;
                    }
                }
                LogHelper.Info(LogConsts.AppTag, $"MsWord::SearchKeyWordInDocument(),bFindFlag={bFindFlag} ",
                        "SearchKeyWordInDocument");

                if (!bFindFlag)
                {
                    //<重新打开一个word文档
                    if (DocAppType.DocAppType_Office == docAppType_)
                    {
                        Object FilePath = strDocFilePath;
                        Object ConfirmConversions = System.Type.Missing;
                        Object Encoding = System.Type.Missing;
                        Object ReadOnly = false;
                        Object AddToRecentFiles = System.Type.Missing;
                        Object PasswordDocument = System.Type.Missing;
                        Object PasswordTemplate = System.Type.Missing;
                        Object Revert = System.Type.Missing;
                        Object WritePasswordDocument = System.Type.Missing;
                        Object WritePasswordTemplate = System.Type.Missing;
                        Object Format = System.Type.Missing;
                        Object Visible = true;
                        Object OpenAndRepair = System.Type.Missing;
                        Object DocumentDirection = System.Type.Missing;
                        Object NoEncodingDialog = System.Type.Missing;
                        Object XMLTransform = System.Type.Missing;
                        resultDoc = wordApp_.Documents.Open(ref FilePath, ref ConfirmConversions, ref ReadOnly, ref AddToRecentFiles,
                            ref PasswordDocument, ref PasswordTemplate, ref Revert, ref WritePasswordDocument, ref WritePasswordTemplate, ref Format,
                            ref Encoding, ref Visible, ref OpenAndRepair, ref DocumentDirection, ref NoEncodingDialog, ref XMLTransform);
                    }
                    else
                    {
                        resultDoc = wpsWordApp_.Documents.Open(strDocFilePath, ReadOnly: false, Visible: true);
                    }
                }

                resultDoc.Activate();

                //<子线程
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        dynamic dlgFind = null;
                        // dlgFind is dynamic because dialog settings such as Find, MatchCase,
                        // WholeWord and Wrap are late-bound properties of the dialog object.
                        if (DocAppType.DocAppType_Office == docAppType_)
                        {
                            dlgFind = wordApp_.Dialogs[Microsoft.Office.Interop.Word.WdWordDialog.wdDialogEditFind];
                        }
                        else
                        {
                            dlgFind = wpsWordApp_.Dialogs[Microsoft.Office.Interop.Word.WdWordDialog.wdDialogEditFind];
                        }

                        //<根据StartPoint，更改Selected
                        if (iStartSearchPoint > 0)
                        {
                            //<改变选定范围
                            if (resultDoc.Paragraphs.Count >= iStartSearchPoint)
                            {
                                resultDoc.Paragraphs[iStartSearchPoint].Range.Select();
                            }
                            else
                            {
                                LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocument() iStartSearchPoint is too large for total paragraphs of this document",
                                    "SearchKeyWordInDocument");
                                return;
                            }
                        }

                        //<调用对话框，查找关键词
                        LogHelper.Info(LogConsts.AppTag, "MsWord::SearchKeyWordInDocument(),search with dialog ",
                            "SearchKeyWordInDocument");
                        //<关键词Find

                        dlgFind.Find = strKeyWord;
                        
                        //<匹配大小写
                        dlgFind.MatchCase = true;

                        dlgFind.WholeWord = false;

                        //<Wrap
                        dlgFind.Wrap = WdFindWrap.wdFindStop;

                        // Execute applies the dialog's action with the settings above without
                        // displaying it. Show then displays the dialog to the user.
                        dlgFind.Execute();

                        dlgFind.Show();

                        LogHelper.Info(LogConsts.AppTag, "MsWord::SearchKeyWordInDocument() dlgFind thread end ",
                            "SearchKeyWordInDocument");
                    }
                    catch (COMException exp)
                    {
                        LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocument() dlgFind throw COMException:" + exp.Message,
                            "SearchKeyWordInDocument");
                    }
                    catch (Exception exp)
                    {
                        LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocument() dlgFind throw Exception:" + exp.Message,
                            "SearchKeyWordInDocument");
                    }
                });
                // The thread is not joined, so this method returns while the dialog may still be
                // open.
                thread.Start();

                eResult = DocOperateStatus.kFileOperateSuc;
                LogHelper.Info(LogConsts.AppTag, $"MsWord::SearchKeyWordInDocument() end,eResult={eResult}",
                "SearchKeyWordInDocument");
            }
            catch (COMException exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocument() COMException:" + exp.Message,
                    "SearchKeyWordInDocument");
                return eResult;
            }
            catch (Exception exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocument() Exception:" + exp.Message,
                    "SearchKeyWordInDocument");
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Opens the file and places the insertion point at a character position given as text in
        /// strImagePosition. The file must exist and the text must parse as a non-negative int. For
        /// example, 250 gives Range(250, 250), an empty range at character offset 250, while abc or
        /// -1 fails before the application is touched. The document count after opening is kept in
        /// openingDocNum_.
        /// </summary>
        public DocOperateStatus OpenAndJumpToImagePosition(string strDocFilePath, string strImagePosition)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, "MsWord::OpenAndJumpToImagePosition() ,strDocFilePath=" + strDocFilePath +
                " and strImagePosition=" + strImagePosition, "OpenAndJumpToImagePosition");
            // This check runs before the application probe, so a missing file never triggers a
            // restart of the word processor.
            if (!File.Exists(strDocFilePath))
            {
                return eResult;
            }


            //<从strImagePosition提取ImageSerialNum
            int iiImageSerialNum;
            Boolean bSucTryParse = int.TryParse(strImagePosition, out iiImageSerialNum);
            if((!bSucTryParse) || (iiImageSerialNum < 0))
            {
                return eResult;
            }

            try
            {
                if (!JudgeAppIsNormal())
                {
                    return eResult;
                }

                Document? doc = null;
                if(DocAppType.DocAppType_Office == docAppType_)
                {
                    Object FilePath = strDocFilePath;
                    Object ConfirmConversions = System.Type.Missing;
                    Object Encoding = System.Type.Missing;
                    Object ReadOnly = false;
                    Object AddToRecentFiles = System.Type.Missing;
                    Object PasswordDocument = System.Type.Missing;
                    Object PasswordTemplate = System.Type.Missing;
                    Object Revert = System.Type.Missing;
                    Object WritePasswordDocument = System.Type.Missing;
                    Object WritePasswordTemplate = System.Type.Missing;
                    Object Format = System.Type.Missing;
                    Object Visible = true;
                    Object OpenAndRepair = System.Type.Missing;
                    Object DocumentDirection = System.Type.Missing;
                    Object NoEncodingDialog = System.Type.Missing;
                    Object XMLTransform = System.Type.Missing;
                    doc = wordApp_.Documents.Open(ref FilePath, ref ConfirmConversions, ref ReadOnly, ref AddToRecentFiles,
                        ref PasswordDocument, ref PasswordTemplate, ref Revert, ref WritePasswordDocument, ref WritePasswordTemplate, ref Format,
                        ref Encoding, ref Visible, ref OpenAndRepair, ref DocumentDirection, ref NoEncodingDialog, ref XMLTransform);

                    openingDocNum_ = wordApp_.Documents.Count;
                }
                else
                {
                    doc = wpsWordApp_.Documents.Open(strDocFilePath, ReadOnly: false, Visible: true);
                    openingDocNum_ = wpsWordApp_.Documents.Count;
                }
                LogHelper.Info(LogConsts.AppTag, $"MsWord::OpenAndJumpToImagePosition() ,iNumOfOpenningDocument = {openingDocNum_} ",
                    "OpenAndJumpToImagePosition");

                doc.Activate();

                int iParagraphNum = doc.Paragraphs.Count;               //<测试是否读取到了该文档
                // Start equals End, so the range is empty and Select moves the insertion point to
                // that offset without highlighting any text.
                doc.Range(iiImageSerialNum, iiImageSerialNum).Select();
                eResult = DocOperateStatus.kFileOperateSuc;
                LogHelper.Info(LogConsts.AppTag, $"MsWord::OpenAndJumpToImagePosition() ,iParagraphNum={iParagraphNum}",
                    "OpenAndJumpToImagePosition");
            }
            catch (COMException exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::OpenAndJumpToImagePosition() COMException:" + exp.Message, "OpenAndJumpToImagePosition");
                return eResult;
            }
            catch (Exception exp)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::OpenAndJumpToImagePosition() Exception:" + exp.Message, "OpenAndJumpToImagePosition");
                return eResult;
            }
            return eResult;
        }
    }
}
