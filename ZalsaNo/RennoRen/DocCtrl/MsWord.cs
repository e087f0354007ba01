/*
 * Drives a desktop word processor through COM automation to create, open, save, close and search
 * documents: Microsoft Word through its interop types, or WPS through late-bound dynamic calls.
 * One shared instance keeps the application object and the detected application kind, and
 * docAppType_ selects the Office or WPS branch in nearly every method. InitApp starts the
 * application. Each document operation first calls JudgeAppIsNormal, which probes the application
 * and re-runs InitApp after a COM failure. Documents already open are found by comparing their
 * FullName with the caller's path. Exceptions inside the operations are logged and returned as a
 * DocOperateStatus or false rather than thrown, and the dialogs and searches run on separate
 * threads.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Interop.Word;
using NLog;
using RennoRen.Helper;
using System.Threading;
using System.Runtime.InteropServices;


namespace RennoRen.DocCtrl
{
    internal class MsWord : IDocOperation
    {
        /// <summary>
        /// Lazy with a factory uses its default thread-safe mode, so concurrent first calls to
        /// GetInstance still build a single MsWord. Every caller then shares the same application
        /// object and state fields.
        /// </summary>
        private static Lazy<MsWord> instance_ = new(() => { return new MsWord(); });
        public static MsWord GetInstance()
        {
            return instance_.Value;
        }
       
        /// <summary>
        /// Early-bound Word application, set only when InitApp detects Office; QuitApp releases it
        /// and sets it to null.
        /// </summary>
        private Application? wordApp_ = null;
        /// <summary>
        /// Late-bound WPS application created from wpsWordAppType_. Calls on it are resolved at run
        /// time, so a member WPS lacks surfaces as an exception only when that line is reached.
        /// </summary>
        private dynamic? wpsWordApp_ = null;
        /// <summary>
        /// COM type that IsAppInstall caches for WPS. InitApp passes it to
        /// Activator.CreateInstance, so IsAppInstall has to run first.
        /// </summary>
        private Type? wpsWordAppType_ = null;
        /// <summary>
        /// Chooses which of the two application fields each operation uses; any value other than
        /// Office falls into the WPS branches.
        /// </summary>
        private DocAppType docAppType_ = DocAppType.DocAppType_Non;
        /// <summary>
        /// Holds the application's open-document count taken right after OpenSpecificDocByOrder or
        /// OpenAndJumpToImagePosition opens a file.
        /// </summary>
        private int openingDocNum_ = 0;
        /// <summary>
        /// Looks up COM registrations by ProgID and prefers Word; only when Word is absent does it
        /// try KWPS.Application and then WPS.Application. With throwOnError false, an unregistered
        /// ProgID yields null instead of an exception, so a machine with neither ends at
        /// DocAppType_Non.
        /// </summary>
        public DocAppType IsAppInstall()
        {
            DocAppType typeReturn = DocAppType.DocAppType_Non;
            LogHelper.Info(LogConsts.AppTag, ("MsWord::IsAppInstall() begin"));
            Type? wordType = null;
            wordType = Type.GetTypeFromProgID("Word.Application", false);
            if (wordType != null)
            {
                typeReturn = DocAppType.DocAppType_Office;
            }
            else
            {
                wordType = Type.GetTypeFromProgID("KWPS.Application", false) ?? Type.GetTypeFromProgID("WPS.Application", false);
                if (wordType != null)
                {
                    typeReturn = DocAppType.DocAppType_Wps;
                    // Only the WPS branch keeps the type, since the Office branch instantiates
                    // ApplicationClass directly.
                    wpsWordAppType_ = wordType;
                }
            }
            // Stored on every call, so calling this alone changes which branch later operations
            // take, and a later call that finds nothing resets the kind to DocAppType_Non.
            docAppType_ = typeReturn;
            LogHelper.Info(LogConsts.AppTag, ($"MsWord::IsAppInstall() end,docAppType_={docAppType_}"));
            return typeReturn;
        }

        /// <summary>
        /// Re-runs detection, then starts a new visible, maximized application instance. Returns
        /// false when nothing is installed or when starting the application throws.
        /// JudgeAppIsNormal also calls this to recover a broken connection.
        /// </summary>
        public bool InitApp()
        {
            bool bReturn = false;
            try
            {
                if (IsAppInstall() == DocAppType.DocAppType_Non)
                {
                    return bReturn;
                }
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    // Creating ApplicationClass launches Word through COM. Visible is set so the
                    // documents, selections and dialogs driven later appear on screen.
                    wordApp_ = new Microsoft.Office.Interop.Word.ApplicationClass
                    {
                        Visible = true
                    };
                    wordApp_.WindowState = WdWindowState.wdWindowStateMaximize;
                }
                else
                {
                    // wpsWordAppType_ is non-null here, because this branch follows IsAppInstall
                    // returning DocAppType_Wps, which stores it.
                    wpsWordApp_ = Activator.CreateInstance(wpsWordAppType_!);
                    wpsWordApp_!.Visible = true;
                    // WPS receives Word's enum value as its underlying number through the dynamic
                    // call.
                    wpsWordApp_!.WindowState = WdWindowState.wdWindowStateMaximize;
                }

                LogHelper.Info(LogConsts.AppTag, ("MsWord::InitApp() end"));
                bReturn = true;
            }
            catch ( COMException hr)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::InitApp() COMException:" + hr.Message);
                return false;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::InitApp() Exception:" + e.Message);
                return false;
            }
            return bReturn;
        }

        /// <summary>
        /// Quits whichever application docAppType_ points to, then releases its runtime callable
        /// wrapper so the COM reference count drops. Nulling the field keeps a second call from
        /// quitting again. Returns true even when the field was already null, and false only if
        /// Quit or the release throws.
        /// </summary>
        public bool QuitApp()
        {
            bool bReturn = false;
            try
            {
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    if(wordApp_ != null)
                    {
                        // The three Missing arguments leave SaveChanges, OriginalFormat and
                        // RouteDocument at the application's defaults.
                        wordApp_.Quit(Missing.Value, Missing.Value, Missing.Value);
                        Marshal.ReleaseComObject(wordApp_);
                        wordApp_ = null;
                    }

                }
                else
                {
                    if (wpsWordApp_ != null)
                    {
                        wpsWordApp_.Quit();
                        Marshal.ReleaseComObject(wpsWordApp_);
                        wpsWordApp_ = null;
                    }
                }

                bReturn = true;
                LogHelper.Info(LogConsts.AppTag, ("MsWord::QuitApp() end"));
            }
            catch (COMException hr)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::QuitApp() COMException:" + hr.Message);
                return bReturn;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::QuitApp() Exception:" + e.Message);
                return bReturn;
            }
            return bReturn;
        }

        /// <summary>
        /// Creates a new document, saves it at once under a path built in strFolderPath and brings
        /// it to the front. Extensions that DocCtrlRouter does not map to DocType.kWord fail before
        /// any COM work.
        /// </summary>
        public DocOperateStatus CreateNewDoc(String strFileExtion, String strFolderPath)
        {
            DocOperateStatus typeReturn = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, ("MsWord::CreateNewDoc() begin,strFolderPath=" + strFolderPath + " and strFileExtion=" + strFileExtion));
            if (DocCtrlRouter.GetDocTypeByFileExtension(strFileExtion) != DocType.kWord)
            {
                return typeReturn;
            }
            String strDocFileName = "ElteriaNewWord";
            // Computed outside the try block, so an exception from GenerateUniqueFilePath reaches
            // the caller instead of becoming kFileOperateFail.
            String strDocFilePath = DocCtrlHelper.GenerateUniqueFilePath(strFolderPath,strDocFileName, strFileExtion);

            try
            {
                if (!JudgeAppIsNormal())
                {
                    return typeReturn;
                }
                Document? wordDoc = null;
                object missing = Missing.Value;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    // Documents.Add takes Template, NewTemplate, DocumentType and Visible by ref;
                    // passing Missing for all four keeps the defaults for each.
                    wordDoc =  wordApp_!.Documents.Add(ref missing, ref missing, ref missing, ref missing);
                }
                else
                {
                    // WPS Documents is dynamic, so the returned object is converted to the interop
                    // Document type at run time.
                    wordDoc = wpsWordApp_!.Documents.Add(missing,missing,missing,missing);
                }

                // Saving at once gives the new document its file path, so later calls that match
                // documents by FullName can find it.
                wordDoc!.SaveAs2(strDocFilePath);
                wordDoc.Activate();
                typeReturn = DocOperateStatus.kFileOperateSuc;
                LogHelper.Info(LogConsts.AppTag, ("MsWord::CreateNewDoc() end"));

            }
            catch (COMException hr)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::CreateNewDoc() COMException:" + hr.Message);
                return typeReturn;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::CreateNewDoc() Exception:" + e.Message);
                return typeReturn;
            }
            return typeReturn;

        }

        /// <summary>
        /// Opens the file read-write and visible, records the new document count in openingDocNum_
        /// and reports success once the paragraph count can be read. Any COM error raised while
        /// opening, such as one for a missing file, comes back as kFileOperateFail.
        /// </summary>
        public DocOperateStatus OpenSpecificDocByOrder(String strDocFilePath)
        {
            DocOperateStatus typeReturn = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, ("MsWord::OpenSpecificDocByOrder() begin,strDocFilePath=" + strDocFilePath + ' '));
            try
            {
                if (!JudgeAppIsNormal())
                {
                    return typeReturn;
                }
                Document? wordDoc = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    object? missing = Missing.Value;
                    object readOnlyFalse = false;
                    object filenames = strDocFilePath;
                    object isVisibleTrue = true;
                    // Arguments are positional refs in Documents.Open order: FileName first,
                    // ReadOnly third and Visible twelfth, with Missing keeping the defaults for
                    // the rest.
                    wordDoc = wordApp_!.Documents.Open(ref filenames, ref missing, ref readOnlyFalse,
                      ref missing, ref missing, ref missing, ref missing,
                      ref missing, ref missing, ref missing, ref missing,
                      ref isVisibleTrue, ref missing, ref missing, ref missing, ref missing);
                    openingDocNum_ = wordApp_.Documents.Count;
                }
                else
                {
                    // Named arguments work here because the call is dynamic, so WPS receives them
                    // by parameter name.
                    wordDoc = wpsWordApp_!.Documents.Open(strDocFilePath, ReadOnly: false, Visible: true);
                    openingDocNum_ = wpsWordApp_!.Documents.Count;
                }

                // Reading Paragraphs.Count goes through the opened document, so a handle that
                // cannot be used throws here and the call fails; the number itself is only logged.
                int iParagraphNum = wordDoc!.Paragraphs.Count;
                typeReturn = DocOperateStatus.kFileOperateSuc;
                LogHelper.Info(LogConsts.AppTag, ($"MsWord::OpenSpecificDocByOrder() ,iParagraphNum={iParagraphNum}"));
            }
            catch (COMException hr)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::OpenSpecificDocByOrder() COMException:" + hr.Message);
                return typeReturn;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::OpenSpecificDocByOrder() Exception:" + e.Message);
                return typeReturn;
            }
            return typeReturn;
        }

        /// <summary>
        /// Closes the first open document whose FullName equals strDocFilePath, saving or
        /// discarding changes as IsSaveChanges says. The comparison is ordinal and case-sensitive,
        /// so "C:\Docs\a.docx" does not match "c:\docs\a.docx". A path that matches no document
        /// yields kFileNotOpenedStatus rather than kFileOperateFail.
        /// </summary>
        public DocOperateStatus CloseSpecificDocByOrder(String strDocFilePath, bool IsSaveChanges)
        {
            DocOperateStatus typeReturn = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, ($"MsWord::CloseSpecificDocByOrder() begin,strDocFilePath={strDocFilePath} and IsSaveChanges={IsSaveChanges}"));
            try
            {
                if (!JudgeAppIsNormal())
                {
                    return typeReturn;
                }
                bool bFindFlag = false;
                Documents? wordDocs = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    wordDocs = wordApp_!.Documents;
                }
                else
                {
                    wordDocs = wpsWordApp_!.Documents;
                }

                foreach (Document oneDoc in wordDocs)
                {
                    String strFilePath = oneDoc.FullName;
                    if (strDocFilePath == strFilePath)
                    {
                        bFindFlag = true;
                        // The enum is boxed into an object because Close takes its arguments by
                        // ref.
                        object saveChanges = IsSaveChanges ? WdSaveOptions.wdSaveChanges : WdSaveOptions.wdDoNotSaveChanges;
                        var missing = System.Type.Missing;
                        oneDoc.Close(ref saveChanges, ref missing, ref missing);
                        // Releasing the wrapper right after Close drops this process's reference
                        // to the closed document.
                        Marshal.ReleaseComObject(oneDoc);
                        typeReturn = DocOperateStatus.kFileOperateSuc;
                        // Leaving the loop at once stops the enumeration of a Documents collection
                        // that has just lost an item, and closes only one document if two report
                        // the same path.
                        break;
                    }
                }
                LogHelper.Info(LogConsts.AppTag, ($"MsWord::CloseSpecificDocByOrder() bFindFlag={bFindFlag}"));
                if (!bFindFlag)
                {
                    typeReturn = DocOperateStatus.kFileNotOpenedStatus;
                }
                LogHelper.Info(LogConsts.AppTag, ($"MsWord::CloseSpecificDocByOrder() end,eResult={typeReturn}"));
            }
            catch (COMException hr)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::CloseSpecificDocByOrder() COMException:" + hr.Message);
                return typeReturn;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::CloseSpecificDocByOrder() Exception:" + e.Message);
                return typeReturn;
            }
            return typeReturn;
        }

        /// <summary>
        /// Saves a document that is already open, found by the same exact FullName match as
        /// CloseSpecificDocByOrder. It never opens a file, so a document that is not open yields
        /// kFileNotOpenedStatus.
        /// </summary>
        public DocOperateStatus SaveDoc(String strDocFilePath)
        {
            DocOperateStatus typeReturn = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, ("MsWord::SaveDoc() begin,strDocFilePath=" + strDocFilePath));
            try
            {
                if (!JudgeAppIsNormal())
                {
                    return typeReturn;
                }
                bool bFindFlag = false;
                Documents? wordDocs = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    wordDocs = wordApp_!.Documents;
                }
                else
                {
                    wordDocs = wpsWordApp_!.Documents;
                }
                foreach (Document oneDoc in wordDocs)
                {
                    String strFilePath = oneDoc.FullName;
                    if (strDocFilePath == strFilePath)
                    {
                        bFindFlag = true;
                        // Save writes to the document's existing path and format.
                        oneDoc.Save();
                        typeReturn = DocOperateStatus.kFileOperateSuc;
                        break;
                    }
                }
                LogHelper.Info(LogConsts.AppTag, ($"MsWord::SaveDoc() ,bFindFlag={bFindFlag}"));
                if (!bFindFlag)
                {
                    typeReturn = DocOperateStatus.kFileNotOpenedStatus;
                }
               
            }
            catch (COMException hr)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SaveDoc() COMException:" + hr.Message);
                return typeReturn;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SaveDoc() Exception:" + e.Message);
                return typeReturn;
            }
            return typeReturn;
        }

        /// <summary>
        /// Shows the application's Save As dialog for the open document matching strDocFilePath on
        /// a separate thread and returns without waiting. kFileOperateSuc therefore means only that
        /// the dialog thread started; the method does not report whether the user saved, or under
        /// what name. An unmatched path yields kFileNotOpenedStatus.
        /// </summary>
        public DocOperateStatus SaveAsOther(String strDocFilePath)
        {
            DocOperateStatus typeReturn = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, ("MsWord::SaveAsOther() begin,strDocFilePath=" + strDocFilePath));
            bool bFindFlag = false;
           
            try
            {
                if (!JudgeAppIsNormal())
                {
                    return typeReturn;
                }
                Documents? wordDocs = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    wordDocs = wordApp_!.Documents;
                }
                else
                {
                    wordDocs = wpsWordApp_!.Documents;
                }
                foreach (Document oneDoc in wordDocs)
                {
                    String strFilePath = oneDoc.FullName;
                    if (strDocFilePath == strFilePath)
                    {
                        LogHelper.Info(LogConsts.AppTag, ("MsWord::SaveAsOther() find dest file"));
                        bFindFlag = true;
                        // Show is modal and blocks until the user closes the dialog, so running it
                        // on its own thread keeps this method from waiting on the user.
                        Thread thread = new Thread(() =>
                        {
                            try
                            {
                                oneDoc.Activate();
                                // Name is the file name without its folder, such as "report.docx",
                                // and it is pre-filled in the dialog's name box.
                                object docName = oneDoc.Name;
                                dynamic? dlgSaveAs = null;
                                if (docAppType_ == DocAppType.DocAppType_Office)
                                {
                                    dlgSaveAs = wordApp_!.Dialogs[WdWordDialog.wdDialogFileSaveAs];
                                }
                                else
                                {
                                    dlgSaveAs = wpsWordApp_!.Dialogs[WdWordDialog.wdDialogFileSaveAs];
                                }

                                dlgSaveAs.Name = docName.ToString();
                                dlgSaveAs.Show();


                                // Runs only after Show returns, and logs the name of every
                                // document still open at that point.
                                Documents? wordDocs = null;
                                if (docAppType_ == DocAppType.DocAppType_Office)
                                {
                                    wordDocs = wordApp_!.Documents;
                                }
                                else
                                {
                                    wordDocs = wpsWordApp_!.Documents;
                                }
                                int iNumOfOpenningDocument = wordDocs.Count;
                                foreach (Document oneDoc in wordDocs)
                                {
                                    String strFilePath = oneDoc.Name;
                                    LogHelper.Info(LogConsts.AppTag, ("MsWord::SaveAsOther(),still openning filename=" + strFilePath));
                                }
                                LogHelper.Info(LogConsts.AppTag, ("MsWord::SaveAsOther() the thread of dlgSaveAs end"));
                            }
                            catch (COMException hr)
                            {
                                LogHelper.Error(LogConsts.AppTag, ("MsWord::SaveAsOther() dlgSaveAs throw COMException:" + hr.Message));
                            }
                            catch (Exception e)
                            {
                                LogHelper.Error(LogConsts.AppTag, ("MsWord::SaveAsOther() dlgSaveAs throw Exception:" + e.Message));
                            }
                        });

                        thread.Start();
                        typeReturn = DocOperateStatus.kFileOperateSuc;
                        break;
                    }
                }

                if (!bFindFlag)
                {
                    typeReturn = DocOperateStatus.kFileNotOpenedStatus;
                }
            }
            catch (COMException hr)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SaveAsOther() COMException:" + hr.Message);
                return typeReturn;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SaveAsOther() Exception:" + e.Message);
                return typeReturn;
            }




            LogHelper.Info(LogConsts.AppTag, "MsWord::SaveAsOther()  end ");
            return typeReturn;
        }



        /// <summary>
        /// Probes the application by reading its Name property. A COMException there, for example
        /// when the application process is gone, triggers a fresh InitApp, and that call's result
        /// becomes the answer. Only COMException is handled, so any other exception propagates to
        /// the calling operation's own catch and becomes that operation's failure status.
        /// </summary>
        private bool JudgeAppIsNormal()
        {
            bool bNormalFlag = false;
            try
            {
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    // The value is discarded; the read exists only to make a cross-process call
                    // that fails if the COM server cannot be reached.
                    String strAppName = wordApp_!.Name;
                }
                else
                {
                    String strAppName = wpsWordApp_!.Name;
                }
                bNormalFlag = true;
                LogHelper.Info(LogConsts.AppTag, ($"MsWord::JudgeAppNormal() ,bNormalFlag={bNormalFlag}"));
            }
            catch (COMException hr)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::JudgeAppNormal() fail throw COMException:" + hr.Message);
                bNormalFlag = InitApp();
            }
            LogHelper.Info(LogConsts.AppTag, ($"MsWord::JudgeAppNormal() end ,bNormalFlag={bNormalFlag}"));
            return bNormalFlag;
        }
        /// <summary>
        /// Opens the file, then searches for strKeyWord inside a single paragraph, the one at the
        /// 1-based index iStartSearchPoint, with no dialog shown. The search runs on a worker
        /// thread that this method joins, so the call is synchronous and its status comes from
        /// bSearchDone. Values below 1 fail at once, and an index past the last paragraph fails
        /// inside the thread.
        /// </summary>
        public DocOperateStatus SearchKeyWordInDocWithoutSearchDialog(String strDocFilePath, String strKeyWord, int iStartSearchPoint)
        {
            DocOperateStatus typeReturn = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, ($"MsWord::SearchKeyWordInDocWithoutSearchDialog() begin,strDocFilePath={strDocFilePath} and strKeyWord={strKeyWord} and iStartSearchPoint={iStartSearchPoint}"));
            try
            {
                // Paragraphs is 1-based, so 0 does not address a paragraph.
                if (iStartSearchPoint < 1)
                {
                    return typeReturn;
                }
                if (!JudgeAppIsNormal())
                {
                    return typeReturn;
                }
                Document? resultDoc = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    Documents officeDocs = wordApp_!.Documents;
                    object filenames = strDocFilePath;
                    object oMissing = Missing.Value;
                    object oFalse = false;
                    object visibleTrue = true;
                    // The file goes through Documents.Open on every call, including when it is
                    // already open.
                    resultDoc = officeDocs.Open(ref filenames, ref oMissing, ref oFalse,
                         ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                          ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                        ref visibleTrue, ref oMissing, ref oMissing, ref oMissing, ref oMissing);

                }
                else
                {
                    resultDoc = wpsWordApp_!.Documents.Open(strDocFilePath, ReadOnly: false, Visible: true);
                }

                Documents? wordDocs = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    wordDocs = wordApp_!.Documents; 
                }
                else
                {
                    wordDocs = wpsWordApp_!.Documents;
                }
                {
                    int iNumOfOpenningDocument = wordDocs.Count;
                    LogHelper.Info(LogConsts.AppTag, ($"MsWord::SearchKeyWordInDocWithoutSearchDialog() ,iNumOfOpenningDocument = {iNumOfOpenningDocument} "));

                }
                // Activating makes this the active document, so the Select calls inside the thread
                // act in its window.
                resultDoc!.Activate();
                bool bSearchDone = false;
                // The lambda captures bSearchDone, and the Join below makes sure the thread's
                // write happens before the outer code reads it.
                Thread thread = new Thread(() => {
                    try
                    {
                        Microsoft.Office.Interop.Word.Range? rngResult = null;
                        // Guards the index: with 3 paragraphs and iStartSearchPoint 5, the thread
                        // logs and returns, leaving bSearchDone false.
                        if (resultDoc.Paragraphs.Count >= iStartSearchPoint)
                        {
                            rngResult = resultDoc.Paragraphs[iStartSearchPoint].Range;
                        }
                        else
                        {
                            LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocWithoutSearchDialog() iStartSearchPoint is too large for total paragraphs of this document");
                            return;
                        }
                        LogHelper.Info(LogConsts.AppTag, ("MsWord::SearchKeyWordInDocWithoutSearchDialog() search this paragraph"));
                        rngResult.Select();

                        // search and highlight
                        Microsoft.Office.Interop.Word.Range rngRest = rngResult.Duplicate;
                        // Duplicate gives an independent range, because a successful Find.Execute
                        // shrinks the range it searched to the match and would otherwise change
                        // rngResult. The paragraph's end is saved so the search window can be
                        // rebuilt after each hit.
                        int iEndPointOfParagraph = rngRest.End;
                        Find findKey = rngRest.Find;

                        findKey.ClearFormatting();
                        findKey.Text = strKeyWord;
                        findKey.Forward = true;
                        // wdFindStop ends the search at the range's end rather than wrapping
                        // around, which keeps matches inside this paragraph.
                        findKey.Wrap = WdFindWrap.wdFindStop;
                        findKey.Format = false;
                        findKey.MatchCase = false;
                        findKey.MatchWholeWord = false;
                        findKey.MatchWildcards = false;
                        bool bFindJudge = true;
                        // Execute with all arguments Missing uses the properties set on findKey.
                        // It returns true on a match and redefines rngRest to cover the matched
                        // text.
                        while (findKey.Execute(Missing.Value,
                                            Missing.Value, Missing.Value, Missing.Value,
                                            Missing.Value, Missing.Value, Missing.Value,
                                            Missing.Value, Missing.Value, Missing.Value,
                                            Missing.Value, Missing.Value, Missing.Value,
                                            Missing.Value, Missing.Value) == true)
                        {
                            LogHelper.Info(LogConsts.AppTag, ("MsWord::SearchKeyWordInDocWithoutSearchDialog() searching keyword"));
                            // The first match is selected, which moves the cursor there, and it is
                            // left unhighlighted; only the later matches are highlighted yellow.
                            if (bFindJudge)
                            {
                                rngRest.Select();
                                bFindJudge = false;
                            }
                            else
                            {
                                rngRest.HighlightColorIndex = WdColorIndex.wdYellow;
                            }


                            // Moves the window past the match: with the paragraph spanning
                            // 100..160 and a hit at 110..115, the next search covers 115..160.
                            // Without this step the same match would be found again on every pass.
                            rngRest.Start = rngRest.End;
                            rngRest.End = iEndPointOfParagraph;
                            // Find is read again from the changed range, and the text and options
                            // are set again before the next Execute.
                            findKey = rngRest.Find;
                            findKey.Text = strKeyWord;
                            findKey.Wrap = WdFindWrap.wdFindStop;
                            findKey.MatchCase = false;
                            findKey.MatchWholeWord = false;
                            findKey.MatchWildcards = false;
                        }
                        bSearchDone = true;


                    }
                    catch (COMException hr)
                    {
                        LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocWithoutSearchDialog()  throw COMException:" + hr.Message);
                    }
                    catch (Exception e)
                    {
                        LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocWithoutSearchDialog() throw Exception:" + e.Message);
                    }
                });
                thread.Start();
                // Join blocks this caller until the search thread finishes.
                thread.Join();
                // A false flag covers both an index that is too large and an exception in the
                // thread, since both skip the assignment.
                typeReturn = bSearchDone ? DocOperateStatus.kFileOperateSuc : DocOperateStatus.kFileOperateFail;
                LogHelper.Info(LogConsts.AppTag, ($"MsWord::SearchKeyWordInDocWithoutSearchDialog() end,eResult={typeReturn}"));
            }
            catch (COMException hr)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocWithoutSearchDialog() COMException:" + hr.Message);
                return typeReturn;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocWithoutSearchDialog() Exception:" + e.Message);
                return typeReturn;
            }

            return typeReturn;
        }

        /// <summary>
        /// Finds strDocFilePath among the open documents by exact FullName and opens it when it is
        /// absent, then runs the Find dialog for strKeyWord on a worker thread. iStartSearchPoint 0
        /// searches from the current selection, a positive value first selects that 1-based
        /// paragraph, and a negative value fails. The thread is not joined, and an index past the
        /// last paragraph is only logged inside it.
        /// </summary>
        public DocOperateStatus SearchKeyWordInDocument(String strDocFilePath, String strKeyWord, int iStartSearchPoint)
        {
            DocOperateStatus typeReturn = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, ($"MsWord::SearchKeyWordInDocument() begin,strDocFilePath={strDocFilePath} and strKeyWord={strKeyWord} and iStartSearchPoint={iStartSearchPoint}"));
            try
            {
                bool bFindFlag = false;
                if (iStartSearchPoint<0)
                {
                    return typeReturn;
                }
                if (!JudgeAppIsNormal())
                {
                    return typeReturn;
                }
                Document? resultDoc = null;
                Documents? wordDocs = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    wordDocs = wordApp_!.Documents;
                }
                else
                {
                    wordDocs = wpsWordApp_!.Documents;
                }
                foreach (Document peerDoc in wordDocs)
                {
                    String strFilePath = peerDoc.FullName;
                    if (strDocFilePath == strFilePath)
                    {
                        bFindFlag = true;
                        resultDoc = peerDoc;
                        break;
                    }
                }
                LogHelper.Info(LogConsts.AppTag, $"MsWord::SearchKeyWordInDocument(),bFindFlag={bFindFlag} ");
                if (!bFindFlag)
                {
                    if (docAppType_ == DocAppType.DocAppType_Office)
                    {
                        object filenames = strDocFilePath;
                        object oMissing = Missing.Value;
                        object oFalse = false;
                        object visibleTrue = true;
                        resultDoc = wordApp_!.Documents.Open(ref filenames, ref oMissing, ref oFalse,
                             ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                              ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                            ref visibleTrue, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                    }
                    else
                    {
                        resultDoc = wpsWordApp_!.Documents.Open(strDocFilePath, ReadOnly: false, Visible: true); 
                    }
                  
                }
                resultDoc!.Activate();
                Thread thread = new Thread(() => {
                    try
                    {
                        dynamic? dlgFind = null;
                        if (docAppType_ == DocAppType.DocAppType_Office)
                        {
                            dlgFind = wordApp_!.Dialogs[WdWordDialog.wdDialogEditFind];
                        }
                        else
                        {
                            dlgFind = wpsWordApp_!.Dialogs[WdWordDialog.wdDialogEditFind];
                        }
                        // When a paragraph is selected first, the dialog's search starts from that
                        // paragraph.
                        if (iStartSearchPoint > 0)
                        {
                            if (resultDoc.Paragraphs.Count >= iStartSearchPoint)
                            {
                                resultDoc.Paragraphs[iStartSearchPoint].Range.Select();
                            }
                            else
                            {
                                LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocument() iStartSearchPoint is too large for total paragraphs of this document");
                                return;
                            }
                        }
                        LogHelper.Info(LogConsts.AppTag, "MsWord::SearchKeyWordInDocument(),search with dialog ");
                        dlgFind.Find = strKeyWord;
                        // Unlike the dialog-free search, this search is case-sensitive.
                        dlgFind.MatchCase = true;
                        dlgFind.WholeWord = false;
                        dlgFind.Wrap = WdFindWrap.wdFindStop;
                        // Execute runs the find action with the settings just set, without showing
                        // the dialog. Show then opens the dialog modally, which blocks this thread
                        // until the user closes it.
                        dlgFind.Execute();
                        dlgFind.Show();
                        LogHelper.Info(LogConsts.AppTag, ("MsWord::SearchKeyWordInDocument() dlgFind thread end "));
                    }
                    catch (COMException hr)
                    {
                        LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocument() dlgFind throw COMException:" + hr.Message);
                    }
                    catch (Exception e)
                    {
                        LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocument() dlgFind throw Exception:" + e.Message);
                    }
                });

                thread.Start();
                // Set as soon as the thread starts, before the dialog or any search has run.
                typeReturn = DocOperateStatus.kFileOperateSuc;
                LogHelper.Info(LogConsts.AppTag, ($"MsWord::SearchKeyWordInDocument() end,eResult={typeReturn}"));
            }
            catch (COMException hr)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocument() COMException:" + hr.Message);
                return typeReturn;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::SearchKeyWordInDocument() Exception:" + e.Message);
                return typeReturn;
            }
            return typeReturn;
        }


        /// <summary>
        /// Opens the document and puts the cursor at a character offset given as text in
        /// strImagePosition. The file must exist and the text must parse as a non-negative integer;
        /// otherwise the call fails before the application is touched. On success it also records
        /// the open-document count in openingDocNum_.
        /// </summary>
        public DocOperateStatus OpenAndJumpToImagePosition(String strDocFilePath, String strImagePosition)
        {
            DocOperateStatus typeReturn = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, "MsWord::OpenAndJumpToImagePosition() ,strDocFilePath=" + strDocFilePath + " and strImagePosition=" + strImagePosition);
            bool bReturn = System.IO.File.Exists(strDocFilePath);
            if (!bReturn)
            {
                return typeReturn;
            }
            bReturn = int.TryParse(strImagePosition, out int iStart);
            if (!bReturn||iStart<0)
            {
                return typeReturn;
            }
            try
            {
                if (!JudgeAppIsNormal())
                {
                    return typeReturn;
                }
                Document? wordDoc = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    object filenames = strDocFilePath;
                    object oMissing = Missing.Value;
                    object oFalse = false;
                    object visibleTrue = true;
                    wordDoc = wordApp_!.Documents.Open(ref filenames, ref oMissing, ref oFalse, 
                         ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                          ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                        ref visibleTrue, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                    openingDocNum_ = wordApp_!.Documents.Count;
                }
                else
                {
                    wordDoc = wpsWordApp_!.Documents.Open(strDocFilePath, ReadOnly: false, Visible: true);
                    openingDocNum_ = wpsWordApp_!.Documents.Count;
                }

                LogHelper.Info(LogConsts.AppTag, $"MsWord::OpenAndJumpToImagePosition() ,iNumOfOpenningDocument = {openingDocNum_} ");
                wordDoc!.Activate();
                // iParagraphNum is only logged.
                int iParagraphNum = wordDoc.Paragraphs.Count;
                // Range(start, start) is an empty range, so Select places an insertion point: a
                // strImagePosition of "250" puts the cursor just before the character at offset
                // 250, counting from 0 at the document's start.
                wordDoc.Range(iStart,iStart).Select();
                typeReturn = DocOperateStatus.kFileOperateSuc;
                LogHelper.Info(LogConsts.AppTag, ($"MsWord::OpenAndJumpToImagePosition() ,iParagraphNum={iParagraphNum}"));
            }
            catch (COMException hr)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::OpenAndJumpToImagePosition() COMException:" + hr.Message);
                return typeReturn;
            }
            catch (Exception e)
            {
                LogHelper.Error(LogConsts.AppTag, "MsWord::OpenAndJumpToImagePosition() Exception:" + e.Message);
                return typeReturn;
            }

            return typeReturn;
        }
        
    }
}
