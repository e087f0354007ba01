/*
 * Drives a presentation program over COM for the agent, picking Microsoft PowerPoint when its
 * ProgID is registered and otherwise a WPS presentation server, and offers create, open, close,
 * save, keyword search and jump-to-slide operations through IDocOperation. IsAppInstall records
 * which program was found in docAppType_, and InitApp then starts that program. Every later
 * operation branches on docAppType_ to use either the typed interop object pptApp_ or the
 * late-bound wpsPptApp_. Operations that create or open documents first call JudgeAppIsNormal,
 * which probes the running program and restarts it through InitApp when the COM call fails.
 * Presentations are matched by comparing the caller's path with FullName, and each public method
 * logs its progress and turns exceptions into a DocOperateStatus instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Office.Interop.PowerPoint;
using RennoRen.DocCtrl;
using RennoRen.Helper;

namespace RennoRen.DocCtrl
{
    /// <summary>
    /// One shared instance is reached through GetInstance. All state lives in instance fields, so
    /// every call on that instance shares the same program object and detected program type.
    /// </summary>
    internal class MsPowerPoint : IDocOperation
    {
        /// <summary>
        /// Lazy&lt;T&gt; built with only a factory uses the thread-safe ExecutionAndPublication
        /// mode, so concurrent first calls to GetInstance still construct a single MsPowerPoint.
        /// </summary>
        private static System.Lazy<MsPowerPoint> instance_ = new System.Lazy<MsPowerPoint>(() => new MsPowerPoint());
        public static MsPowerPoint GetInstance()
        {
            return instance_.Value;
        }

        /// <summary>
        /// Typed PowerPoint application object. It is used only while docAppType_ is
        /// DocAppType_Office, and QuitApp sets it back to null.
        /// </summary>
        private Microsoft.Office.Interop.PowerPoint.Application pptApp_;
        /// <summary>
        /// Late-bound WPS application object, used in every branch where docAppType_ is not
        /// DocAppType_Office. Member calls on it are resolved at run time, so an unsupported member
        /// fails only when that line executes.
        /// </summary>
        private dynamic wpsPptApp_;
        /// <summary>
        /// ProgID type that IsAppInstall found for WPS. InitApp passes it to
        /// Activator.CreateInstance, so IsAppInstall must run first. It is written only in the WPS
        /// branch of detection.
        /// </summary>
        private System.Type wpsPptAppType_;
        /// <summary>
        /// Selects the Office or WPS branch in every method. It is refreshed on each IsAppInstall
        /// call, including the one inside InitApp.
        /// </summary>
        private DocAppType docAppType_;
        /// <summary>
        /// Number of presentations open in the program after the last open, close or search done
        /// here. It is written and logged in this class and no decision reads it.
        /// </summary>
        private int openingDocNum_ = 0;

        /// <summary>
        /// Type.GetTypeFromProgID with only a ProgID returns null rather than throwing when the
        /// ProgID is not registered, so detection falls through in order. For example, a machine
        /// where only KWPP.Application is registered yields DocAppType_Wps and stores that type;
        /// when PowerPoint.Application is registered, the WPS ProgIDs are never queried.
        /// </summary>
        public DocAppType IsAppInstall()
        {
            DocAppType result = DocAppType.DocAppType_Non;
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::IsAppInstall() begin");
            System.Type pptAppType = null;
            pptAppType = System.Type.GetTypeFromProgID("PowerPoint.Application");
            if (pptAppType != null)
            {
                result = DocAppType.DocAppType_Office;
            }
            else
            {
                // KWPP.Application is tried first, and WPS.Application is queried only when that
                // lookup returns null.
                pptAppType = System.Type.GetTypeFromProgID("KWPP.Application") ?? System.Type.GetTypeFromProgID("WPS.Application");
                if (pptAppType != null)
                {
                    result = DocAppType.DocAppType_Wps;
                    wpsPptAppType_ = pptAppType;
                }
            }
            // The field is overwritten on every call, so the re-detection inside InitApp can
            // change which branch later methods take.
            docAppType_ = result;
            LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::IsAppInstall() end,docAppType_={docAppType_}");
            return result;
        }

        /// <summary>
        /// Detects the program again and starts a new instance of it. Returns true only when
        /// creation and window setup raise no exception. JudgeAppIsNormal also calls this to
        /// recover after the program stops answering COM calls, so on success pptApp_ or wpsPptApp_
        /// must be left usable.
        /// </summary>
        public bool InitApp()
        {
            bool bResult = false;
            LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::InitApp() begin");
            try
            {
                DocAppType eDocAppType = IsAppInstall();
                // Neither ProgID is registered: nothing is created and false is returned.
                if (eDocAppType == DocAppType.DocAppType_Non)
                {
                    return bResult;
                }
                if (eDocAppType == DocAppType.DocAppType_Office)
                {
                    // Creating the interop Application obtains PowerPoint through COM. The window
                    // is maximized so documents opened later appear full size.
                    pptApp_ = new Microsoft.Office.Interop.PowerPoint.Application();
                    pptApp_.WindowState = Microsoft.Office.Interop.PowerPoint.PpWindowState.ppWindowMaximized;
                }
                else
                {
                    // WPS is created from the type stored by IsAppInstall and made visible before
                    // its window state is set. The Office interop enum values are reused for the
                    // late-bound object.
                    wpsPptApp_ = Activator.CreateInstance(wpsPptAppType_);
                    wpsPptApp_.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                    wpsPptApp_.WindowState = Microsoft.Office.Interop.PowerPoint.PpWindowState.ppWindowMaximized;
                }
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::InitApp() end");
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::InitApp() COMException:" + ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::InitApp() Exception:" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Quits whichever program docAppType_ selects, releases its COM reference and clears the
        /// field. Returns true also when the field was already null, and false only when Quit or
        /// the release throws.
        /// </summary>
        public bool QuitApp()
        {
            bool bResult = false;
            LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::QuitApp() begin");
            try
            {
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    if (pptApp_ != null)
                    {
                        pptApp_.Quit();
                        // Releasing the wrapper right after Quit drops the reference this process
                        // holds on the COM object. Clearing the field keeps later calls from using
                        // the released object.
                        Marshal.ReleaseComObject(pptApp_);
                        pptApp_ = null;
                    }
                }
                else
                {
                    if (wpsPptApp_ != null)
                    {
                        wpsPptApp_.Quit();
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(wpsPptApp_);
                        wpsPptApp_ = null;
                    }
                }
                bResult = true;
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::QuitApp() end");
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::QuitApp() COMException:" + ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::QuitApp() Exception:" + ex.Message);
                return false;
            }
            return bResult;
        }

        /// <summary>
        /// Creates a new presentation with one blank slide, saves it under a unique name in
        /// strFolderPath and brings its window to the front. When strFileExtion does not map to
        /// DocType.kPpt, it fails without touching the program.
        /// </summary>
        public DocOperateStatus CreateNewDoc(string strFileExtion, string strFolderPath)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::CreateNewDoc() begin,strFolderPath=" + strFolderPath + " and strFileExtion=" + strFileExtion);
            if (DocCtrlRouter.GetDocTypeByFileExtension(strFileExtion) != DocType.kPpt)
            {
                return eResult;
            }
            string strNamePart = "XiaoaiNewPpt";
            // The unique path is built by DocCtrlHelper from the folder, the fixed name part and
            // the extension, before the program is checked.
            string strUniquePath = DocCtrlHelper.GenerateUniqueFilePath(strFolderPath, strNamePart, strFileExtion);
            try
            {
                // Probes the program and restarts it if it stopped answering. False means it could
                // not be restarted.
                if (!JudgeAppIsNormal())
                {
                    return eResult;
                }
                Microsoft.Office.Interop.PowerPoint.Presentation onePresent = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    // Passing msoTrue for WithWindow gives the presentation a window, which the
                    // Windows[1] calls below need.
                    onePresent= pptApp_.Presentations.Add(Microsoft.Office.Core.MsoTriState.msoTrue);
                }
                else
                {
                    // The late-bound result is converted to the typed Presentation interface at
                    // run time. If the WPS object cannot be converted, the exception is caught
                    // below.
                    onePresent = wpsPptApp_.Presentations.Add(Microsoft.Office.Core.MsoTriState.msoTrue);
                }
                // A presentation from Presentations.Add starts with no slides, so index 1 inserts
                // the first one, using the blank layout.
                onePresent.Slides.Add(1, Microsoft.Office.Interop.PowerPoint.PpSlideLayout.ppLayoutBlank);
                // Saves in the Open XML presentation format with TrueType fonts embedded. After
                // SaveAs the presentation's FullName is strUniquePath, which is what the
                // path-matching methods compare against.
                onePresent.SaveAs(strUniquePath, Microsoft.Office.Interop.PowerPoint.PpSaveAsFileType.ppSaveAsOpenXMLPresentation, Microsoft.Office.Core.MsoTriState.msoTrue);
                // Windows is a 1-based COM collection. The first window is activated inside the
                // program, and its HWND is then passed to SetForegroundWindow so it also comes in
                // front of other applications.
                onePresent.Windows[1].Activate();
                DocCtrlHelper.SetForegroundWindow(onePresent.Windows[1].HWND);
                eResult = DocOperateStatus.kFileOperateSuc;
                LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::CreateNewDoc() end");
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::CreateNewDoc() COMException:" + ex.Message);
                return eResult;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::CreateNewDoc() Exception:" + ex.Message);
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Opens strDocFilePath read-write in a window and records how many presentations are then
        /// open. The file must exist on disk. The slide count is read only for the log, and any COM
        /// or runtime failure yields kFileOperateFail.
        /// </summary>
        public DocOperateStatus OpenSpecificDocByOrder(string strDocFilePath)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::OpenSpecificDocByOrder() begin,strDocFilePath=" + strDocFilePath);
            if (!System.IO.File.Exists(strDocFilePath))
            {
                return eResult;
            }
            try
            {
                if (!JudgeAppIsNormal())
                {
                    return eResult;
                }
                Microsoft.Office.Interop.PowerPoint.Presentation onePresent = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    // The Open arguments are FileName, ReadOnly=msoFalse, Untitled=msoFalse and
                    // WithWindow=msoTrue, so the file is editable, keeps its own name and is
                    // shown.
                    onePresent= pptApp_.Presentations.Open(strDocFilePath,Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue);
                    openingDocNum_ = pptApp_.Presentations.Count;
                }
                else
                {
                    // The collection is held in a dynamic local so that Open and Count are both
                    // resolved late against the same WPS collection object.
                    dynamic wpsPresentations = wpsPptApp_.Presentations;
                    onePresent = wpsPresentations.Open(strDocFilePath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue);
                    openingDocNum_ = wpsPresentations.Count;
                }
                int slideNum = onePresent.Slides.Count;
                eResult = DocOperateStatus.kFileOperateSuc;
                LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::OpenSpecificDocByOrder() end,iSlideNum={slideNum}");
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::OpenSpecificDocByOrder() COMException:" + ex.Message);
                return eResult;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::OpenSpecificDocByOrder() Exception:" + ex.Message);
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Closes the open presentation whose FullName equals strDocFilePath, saving it first when
        /// IsSaveChanges is true. Returns kFileNotOpenedStatus when no open presentation matches.
        /// This method does not call JudgeAppIsNormal, so it works on the current program object as
        /// it is.
        /// </summary>
        public DocOperateStatus CloseSpecificDocByOrder(string strDocFilePath, bool IsSaveChanges)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::CloseSpecificDocByOrder() begin,strDocFilePath={strDocFilePath}" + $" and IsSaveChanges={IsSaveChanges}");
            try
            {
                bool bFindFlag = false;
                Microsoft.Office.Interop.PowerPoint.Presentations openedAllPresent = null;

                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    openedAllPresent = pptApp_.Presentations;
                }
                else
                {
                    openedAllPresent = wpsPptApp_.Presentations;
                }
                // Matching is ordinal and case-sensitive on the full path, so "C:\A\x.pptx" does
                // not match a FullName of "C:\a\x.pptx". Only the first match is handled.
                foreach (Microsoft.Office.Interop.PowerPoint.Presentation onePresent in openedAllPresent)
                {
                    string strFoundDocPath = onePresent.FullName;
                    if (strDocFilePath == strFoundDocPath)
                    {
                        bFindFlag = true;
                        if (IsSaveChanges)
                        {
                            onePresent.Save();
                        }
                        // The loop breaks right after Close, so the enumerator never advances over
                        // the changed collection.
                        onePresent.Close();
                        // The reference is released after Close, so this process keeps no wrapper
                        // for the closed presentation.
                        Marshal.ReleaseComObject(onePresent);
                        eResult = DocOperateStatus.kFileOperateSuc;
                        break;
                    }
                }
                if (!bFindFlag)
                {
                    eResult = DocOperateStatus.kFileNotOpenedStatus;
                }
                // The count is read after the loop, so on success it already excludes the closed
                // presentation.
                openingDocNum_ = openedAllPresent.Count;
                LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::CloseSpecificDocByOrder() end,openingDocNum_={openingDocNum_}" + $" and bFindFlag={bFindFlag}");
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::CloseSpecificDocByOrder() COMException:" + ex.Message);
                return eResult;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::CloseSpecificDocByOrder() Exception:" + ex.Message);
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Saves the open presentation whose FullName equals strDocFilePath to its current
        /// location. Matching and the not-opened result work as in CloseSpecificDocByOrder, and the
        /// program is not probed first.
        /// </summary>
        public DocOperateStatus SaveDoc(string strDocFilePath)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SaveDoc() begin,strDocFilePath=" + strDocFilePath);
            try
            {
                bool bFindFlag = false;
                Microsoft.Office.Interop.PowerPoint.Presentations openedAllPresent = null;

                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    openedAllPresent = pptApp_.Presentations;
                }
                else
                {
                    openedAllPresent = wpsPptApp_.Presentations;
                }
                foreach (Microsoft.Office.Interop.PowerPoint.Presentation onePresent in openedAllPresent)
                {
                    string strFoundDocPath = onePresent.FullName;
                    if (strDocFilePath == strFoundDocPath)
                    {
                        bFindFlag = true;
                        onePresent.Save();
                        eResult = DocOperateStatus.kFileOperateSuc;
                        break;
                    }
                }
                LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SaveDoc() bFindFlag={bFindFlag}");
                if (!bFindFlag)
                {
                    eResult = DocOperateStatus.kFileNotOpenedStatus;
                }
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SaveDoc() COMException:" + ex.Message);
                return eResult;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SaveDoc() Exception:" + ex.Message);
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Finds the open presentation that matches strDocFilePath and starts a background thread
        /// that activates its first window and brings it to the foreground. kFileOperateSuc reports
        /// that the presentation was found and the thread was started; the method does not wait for
        /// the thread and performs no save itself.
        /// </summary>
        public DocOperateStatus SaveAsOther(string strDocFilePath)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SaveAsOther() begin,strDocFilePath=" + strDocFilePath);
            try
            {
                bool bFindFlag = false;
                Microsoft.Office.Interop.PowerPoint.Presentations openedAllPresent = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    openedAllPresent=pptApp_.Presentations;
                }
                else
                {
                    openedAllPresent = wpsPptApp_.Presentations;
                }
                foreach (Microsoft.Office.Interop.PowerPoint.Presentation onePresent in openedAllPresent)
                {
                    string strFoundDocPath = onePresent.FullName;
                    if (strDocFilePath == strFoundDocPath)
                    {
                        bFindFlag = true;
                        // The thread captures onePresent. Any exception inside it is logged there
                        // and never reaches this method's result.
                        Thread pressKeyThread = new Thread(() =>
                        {
                            try
                            {
                                onePresent.Windows[1].Activate();
                                DocCtrlHelper.SetForegroundWindow(onePresent.Windows[1].HWND);
                                // The thread pauses 200 milliseconds in total after bringing the
                                // window forward, then logs its end.
                                Thread.Sleep(100);
                                Thread.Sleep(100);
                                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SaveAsOther(),thread of SendKeys(F12) end ");
                            }
                            catch (COMException ex)
                            {
                                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SaveAsOther(), thread of SendKeys(F12) COMException:" + ex.Message);
                            }
                            catch (Exception ex) {
                                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SaveAsOther(), thread of SendKeys(F12)Exception:" + ex.Message);
                            }
                        });
                        pressKeyThread.Start();
                        eResult = DocOperateStatus.kFileOperateSuc;
                        break;
                    }
                }
                if (!bFindFlag)
                {
                    eResult = DocOperateStatus.kFileNotOpenedStatus;
                }
                LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SaveAsOther() end,bFindFlag={bFindFlag}" );
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SaveAsOther() COMException:" + ex.Message);
                return eResult;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SaveAsOther() Exception:" + ex.Message);
                return eResult;
            }
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SaveAsOther() end ");
            return eResult;
        }
        /// <summary>
        /// Checks that the program object still answers by reading its Name. When that read throws
        /// a COMException, it calls InitApp and returns InitApp's result. Only COMException
        /// triggers the restart; any other exception, such as one from reading Name on a null
        /// field, propagates to the caller's handlers.
        /// </summary>
        private bool JudgeAppIsNormal()
        {
            bool bResult = false;
            try
            {
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::JudgeAppIsNormal() begin ");
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    // The value is discarded; the property read serves only as a liveness probe.
                    string strName = pptApp_.Name;
                }
                else
                {
                    string name = wpsPptApp_.Name;
                }
                bResult = true;
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::JudgeAppIsNormal() end ");
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::JudgeAppNormal() fail throw COMException:" + ex.Message);
                bResult = InitApp();
            }
            LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::JudgeAppNormal() ,bNormalFlag={bResult}");
            return bResult;
        }
        /// <summary>
        /// Opens strDocFilePath in a window and marks every occurrence of strKeyWord on slide
        /// iStartSearchPoint, without any find dialog. iStartSearchPoint is a 1-based slide number.
        /// Values below 1 fail here, and values above the slide count fail inside
        /// SearchKeyWordInPresentWithoutSearchDialog.
        /// </summary>
        public DocOperateStatus SearchKeyWordInDocWithoutSearchDialog(string strDocFilePath, string strKeyWord, int iStartSearchPoint)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SearchKeyWordInDocWithoutSearchDialog() begin,strDocFilePath={strDocFilePath} and strKeyWord={strKeyWord} and iStartSearchPoint={iStartSearchPoint}");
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
                Microsoft.Office.Interop.PowerPoint.Presentation onePresent = null;
                Microsoft.Office.Interop.PowerPoint.Presentations openedAllPresent = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    // Opening goes straight to Presentations.Open, so a missing file surfaces as
                    // an exception caught below.
                    onePresent = pptApp_.Presentations.Open(strDocFilePath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue);
                    openedAllPresent= pptApp_.Presentations;
                }
                else
                {
                    onePresent = wpsPptApp_.Presentations.Open(strDocFilePath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue);
                    openedAllPresent= wpsPptApp_.Presentations;
                }
                openingDocNum_ = openedAllPresent.Count;
                LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SearchKeyWordInDocWithoutSearchDialog() openingDocNum_={openingDocNum_} ");
                // An exception from the slide count read at the start of the helper falls outside
                // the helper's try and reaches the catches here.
                eResult = SearchKeyWordInPresentWithoutSearchDialog(onePresent, strKeyWord, iStartSearchPoint);
                LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SearchKeyWordInDocWithoutSearchDialog() end");
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInDocWithoutSearchDialog() COMException:" + ex.Message);
                return eResult;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInDocWithoutSearchDialog() Exception:" + ex.Message);
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Searches slide iStartSearchPoint of strDocFilePath for the first case-insensitive
        /// occurrence of strKeyWord and selects it. An open presentation with the same FullName is
        /// reused. Otherwise the file is opened read-write in a window, and openingDocNum_ is not
        /// updated.
        /// </summary>
        public DocOperateStatus SearchKeyWordInDocument(string strDocFilePath, string strKeyWord, int iStartSearchPoint)
        {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SearchKeyWordInDocument() begin,strDocFilePath={strDocFilePath}" + $" and strKeyWord={strKeyWord} and iStartSearchPoint={iStartSearchPoint}");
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
                bool bFindOpeningDocFlag = false;
                Microsoft.Office.Interop.PowerPoint.Presentation openedOnePresent = null;

                Microsoft.Office.Interop.PowerPoint.Presentations openedAllPresent = null;

                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    openedAllPresent = pptApp_.Presentations;
                }
                else
                {
                    openedAllPresent = wpsPptApp_.Presentations;
                }
                // openedOnePresent keeps the matching presentation after the loop ends. If none
                // matches it stays null, and the file is opened below.
                foreach (Microsoft.Office.Interop.PowerPoint.Presentation onePresent in openedAllPresent)
                {
                    string strFoundDocPath = onePresent.FullName;
                    if (strDocFilePath == strFoundDocPath)
                    {
                        bFindOpeningDocFlag = true;
                        openedOnePresent = onePresent;
                        break;
                    }
                }
                LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SearchKeyWordInDocument() bFindOpeningDocFlag={bFindOpeningDocFlag} ");
                if (!bFindOpeningDocFlag)
                {
                    if (docAppType_ == DocAppType.DocAppType_Office)
                    {
                        openedOnePresent = pptApp_.Presentations.Open(strDocFilePath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue);
                    }
                    else
                    {
                        openedOnePresent = wpsPptApp_.Presentations.Open(strDocFilePath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue);
                    }
                }
                eResult = SearchKeyWordInOnePresent(openedOnePresent, strKeyWord, iStartSearchPoint);
                LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SearchKeyWordInDocument() end ");
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInDocument() COMException:" + ex.Message);
                return eResult;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInDocument() Exception:" + ex.Message);
                return eResult;
            }
            return eResult;
        }
        /// <summary>
        /// Moves the first window to slide iStartSearchPoint in normal view, selects the first
        /// occurrence of strKeyWord on that slide and recolors the font of every later occurrence.
        /// Returns kFileFindKeyWordSuc or kFileFindKeyWordFail from the scan, and kFileOperateFail
        /// when the slide number exceeds the count or an exception is caught. Navigation happens
        /// before the scan, so it takes effect even when nothing is found.
        /// </summary>
        private DocOperateStatus SearchKeyWordInPresentWithoutSearchDialog(Microsoft.Office.Interop.PowerPoint.Presentation onePresent, string strKeyWord, int iStartSearchPoint)
        {
            bool bFoundFlag = false;
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SearchKeyWordInPresentWithoutSearchDialog() begin, strKeyWord={strKeyWord}" + $" and iStartSearchPoint={iStartSearchPoint}");
            // This read is outside the try, so an exception here propagates to the caller.
            int iSlideNum = onePresent.Slides.Count;
            if (iStartSearchPoint > iSlideNum)
            {
                return eResult;
            }
            try
            {
                // Slides is indexed from 1, matching the 1-based iStartSearchPoint. Values below 1
                // are rejected by the caller.
                Slide oneSlide = onePresent.Slides[iStartSearchPoint];
                int iWindNum = onePresent.Windows.Count;
                LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SearchKeyWordInPresentWithoutSearchDialog(),iWindNum:{iWindNum} ");
                onePresent.Windows[1].Activate();//important operate,otherwise,pptApp_.ActiveWindow,or wpsPtpApp_.activewind=null
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    pptApp_.ActiveWindow.ViewType = Microsoft.Office.Interop.PowerPoint.PpViewType.ppViewNormal;
                    // GotoSlide takes the slide's own SlideIndex, which equals iStartSearchPoint
                    // here, after the window has been switched to normal view.
                    pptApp_.ActiveWindow.View.GotoSlide(oneSlide.SlideIndex);
                }
                else
                {
                    wpsPptApp_.ActiveWindow.ViewType = Microsoft.Office.Interop.PowerPoint.PpViewType.ppViewNormal;
                    wpsPptApp_.ActiveWindow.View.GotoSlide(oneSlide.SlideIndex);
                }
                // Only the very first match across all shapes on the slide is selected. Later
                // matches, in the same shape or in other shapes, are recolored instead.
                bool bFirstFind = true;
                foreach (Microsoft.Office.Interop.PowerPoint.Shape oneShape in oneSlide.Shapes)
                {
                    if (oneShape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                    {
                        if (oneShape.TextFrame.HasText == Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            Microsoft.Office.Interop.PowerPoint.TextRange oneTextRange = oneShape.TextFrame.TextRange;
                            string strFullText = oneTextRange.Text;
                            int iBeginIndex = 0;
                            // This is an ordinal, case-sensitive scan without overlaps. For text
                            // "abcab" and keyword "ab": IndexOf finds 0, so Characters(1, 2) is
                            // selected and the start moves to 2; the next hit is 3, so
                            // Characters(4, 2) is recolored and the start moves to 5; IndexOf then
                            // returns -1 and the loop ends.
                            while ((iBeginIndex = strFullText.IndexOf(strKeyWord, iBeginIndex, StringComparison.Ordinal)) >= 0)
                            {
                                bFoundFlag = true;
                                Microsoft.Office.Interop.PowerPoint.TextRange oneKeyWordRange = oneTextRange.Characters(iBeginIndex + 1, strKeyWord.Length);//索引从1开始
                                if (bFirstFind)
                                {
                                    oneKeyWordRange.Select();
                                    bFirstFind = false;
                                }
                                else
                                {
                                    // The color is written into the shape's text formatting, so it
                                    // stays in the open presentation and is kept if the
                                    // presentation is saved later.
                                    oneKeyWordRange.Font.Color.RGB = 0xFFFF00;
                                }
                                iBeginIndex += strKeyWord.Length;
                            }
                        }
                    }
                }
                if (bFoundFlag)
                {
                    eResult = DocOperateStatus.kFileFindKeyWordSuc;
                }
                else
                {
                    eResult = DocOperateStatus.kFileFindKeyWordFail;
                }
                LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SearchKeyWordInPresentWithoutSearchDialog(),bFoundFlag={bFoundFlag} ");
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInPresentWithoutSearchDialog() COMException:" + ex.Message);

            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInPresentWithoutSearchDialog() Exception:" + ex.Message);
            }
            LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SearchKeyWordInPresentWithoutSearchDialog() end,eResult={eResult} ");
            return eResult;
        }
        /// <summary>
        /// Finds the first shape on slide iStartSearchPoint whose text contains strKeyWord,
        /// ignoring case. Only on a hit does it switch the first window to normal view on that
        /// slide and select the match. Returns kFileFindKeyWordSuc or kFileFindKeyWordFail from the
        /// scan, and kFileOperateFail when the slide number exceeds the count or an exception is
        /// caught.
        /// </summary>
        private DocOperateStatus SearchKeyWordInOnePresent(Microsoft.Office.Interop.PowerPoint.Presentation onePresent, string strKeyWord, int iStartSearchPoint)
        {
            bool bFoundFlag = false;
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SearchKeyWordInOnePresent() begin, strKeyWord={strKeyWord} and iStartSearchPoint={iStartSearchPoint}");
            int iSlideNum = onePresent.Slides.Count;
            if (iStartSearchPoint > iSlideNum)
            {
                return eResult;
            }
            try
            {
                Slide oneSlide = onePresent.Slides[iStartSearchPoint];

                foreach (Shape oneShape in oneSlide.Shapes)
                {
                    if (oneShape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                    {
                        if (oneShape.TextFrame.HasText == Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            Microsoft.Office.Interop.PowerPoint.TextRange oneTextRange = oneShape.TextFrame.TextRange;
                            string strFullText = oneTextRange.Text;
                            // Shapes whose text frame reports text but whose string is null or
                            // empty are skipped.
                            if (string.IsNullOrEmpty(strFullText))
                            {
                                continue;
                            }

                            // Only the first occurrence in a shape counts, and the first matching
                            // shape in Shapes order ends the search through the break below. For
                            // text "Sales Total" and keyword "total", the index is 6, so
                            // Characters(7, 5) is selected.
                            int iBeginFindIndex = strFullText.IndexOf(strKeyWord, StringComparison.OrdinalIgnoreCase);
                            if (iBeginFindIndex >= 0)
                            {
                                int iWindNum = onePresent.Windows.Count;
                                LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SearchKeyWordInOnePresent(),iWindNum:{iWindNum} ");
                                onePresent.Windows[1].Activate();//important operate,otherwise,pptApp_.ActiveWindow,or wpsPtpApp_.activewind=null
                                if (docAppType_ == DocAppType.DocAppType_Office)
                                {
                                    pptApp_.ActiveWindow.ViewType = Microsoft.Office.Interop.PowerPoint.PpViewType.ppViewNormal;
                                    pptApp_.ActiveWindow.View.GotoSlide(oneSlide.SlideIndex);
                                }
                                else
                                {
                                    wpsPptApp_.ActiveWindow.ViewType = Microsoft.Office.Interop.PowerPoint.PpViewType.ppViewNormal;
                                    wpsPptApp_.ActiveWindow.View.GotoSlide(oneSlide.SlideIndex);
                                }
                                Microsoft.Office.Interop.PowerPoint.TextRange oneKeyWordRange = oneTextRange.Characters(iBeginFindIndex + 1, strKeyWord.Length);
                                oneKeyWordRange.Select();


                                // The thread is started and not joined, so the method returns
                                // without waiting for it. Its body only logs its end.
                                Thread pressKeyThread = new Thread(() =>
                                {
                                    try
                                    {
                                    }
                                    catch (COMException ex)
                                    {
                                        LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInOnePresent(),thread of SendKeys(ctrl+v) COMException:" + ex.Message);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInOnePresent(),thread of SendKeys(ctrl+v) Exception:" + ex.Message);
                                    }
                                    LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInOnePresent() thread of SendKeys(ctrl+v) end ");
                                });
                                pressKeyThread.Start();

                                bFoundFlag = true;
                                eResult = DocOperateStatus.kFileFindKeyWordSuc;
                                break;
                            }
                        }
                    }
                }
                // Reassigned from bFoundFlag. This gives the same result the break path already
                // set, or the not-found status when no shape matched.
                if (bFoundFlag)
                {
                    eResult = DocOperateStatus.kFileFindKeyWordSuc;
                }
                else
                {
                    eResult = DocOperateStatus.kFileFindKeyWordFail;
                }
                LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SearchKeyWordInOnePresent() bFoundFlag={bFoundFlag} ");
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInOnePresent() COMException:" + ex.Message);
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInOnePresent() Exception:" + ex.Message);
            }
            LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::SearchKeyWordInOnePresent() end,eResult={eResult} ");
            return eResult;
        }
        /// <summary>
        /// Opens strDocFilePath read-write in a window and selects the slide whose 1-based number
        /// is given as text in strImagePosition. The file must exist and the text must parse as an
        /// int of at least 1: "3" selects Slides[3], while "0", "-2" or "p3" fail before the
        /// program is touched.
        /// </summary>
        public DocOperateStatus OpenAndJumpToImagePosition(string strDocFilePath, string strImagePosition)
        {
            LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::OpenAndJumpToImagePosition() ,strDocFilePath=" + strDocFilePath + " and strImagePosition=" + strImagePosition);
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            if (!System.IO.File.Exists(strDocFilePath))
            {
                return eResult;
            }
            int iSlideId;
            if (!int.TryParse(strImagePosition, out iSlideId) || iSlideId < 1)
            {
                return eResult;
            }

            try
            {
                if (!JudgeAppIsNormal())
                {
                    return eResult;
                }
                Microsoft.Office.Interop.PowerPoint.Presentation onePresent = null;
                if (docAppType_ == DocAppType.DocAppType_Office)
                {
                    onePresent = pptApp_.Presentations.Open(strDocFilePath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue);
                    openingDocNum_ = pptApp_.Presentations.Count;
                }
                else
                {
                    dynamic wpsPresentations = wpsPptApp_.Presentations;
                    onePresent = wpsPresentations.Open(strDocFilePath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue);
                    openingDocNum_ = wpsPresentations.Count;
                }
                LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::OpenAndJumpToImagePosition() ,openingDocNum_={openingDocNum_}");
                int iSlideNum = onePresent.Slides.Count;
                // A number above the slide count makes the Slides indexer throw. The catches below
                // then return kFileOperateFail, after the file has already been opened.
                onePresent.Slides[iSlideId].Select();
                eResult = DocOperateStatus.kFileOperateSuc;
                LogHelper.Info(LogConsts.AppTag, $"MsPowerPoint::OpenAndJumpToImagePosition() end");
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::OpenSpecificDocByOrder() COMException:" + ex.Message);
                return eResult;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::OpenSpecificDocByOrder() Exception:" + ex.Message);
                return eResult;
            }
            return eResult;
        }
    }
}
