/*
 * Drives a presentation program through COM automation. It detects whether PowerPoint or a WPS
 * presentation app is registered, starts it, and then creates, opens, saves, closes and searches
 * presentations. One lazily created instance holds the application handle, and the docAppType_
 * value chosen during detection decides, on each call, whether the typed PowerPoint object or the
 * late-bound dynamic object is used. InitApp must run before the document calls, because they read
 * pptApp_ or wpsPptApp_ directly. Open documents are found by comparing the caller's path with
 * each presentation's FullName, and failures are caught, logged and returned as DocOperateStatus
 * codes rather than thrown.
 */
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using RennoRen.Helper;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace RennoRen.DocCtrl {
    /// <summary>
    /// Implements IDocOperation for presentation files. GetInstance returns the shared object built
    /// through instance_, so every caller that uses it sees the same application handle and
    /// detected app type.
    /// </summary>
    class MsPowerPoint : IDocOperation {
        /// <summary>
        /// Typed PowerPoint application object; it is assigned only on the Office path of InitApp
        /// and is set back to null by QuitApp.
        /// </summary>
        private PowerPoint.Application? pptApp_;
        /// <summary>
        /// Late-bound WPS application; members used on it are resolved at run time, so a member the
        /// app lacks surfaces as a runtime exception that the general catch blocks log.
        /// </summary>
        private dynamic? wpsPptApp_;
        /// <summary>
        /// COM type found by IsAppInstall on the WPS path; InitApp passes it to
        /// Activator.CreateInstance. It is assigned only when WPS is detected, so an Office
        /// detection leaves any earlier value in place.
        /// </summary>
        private Type? wpsPptAppType_;
        /// <summary>
        /// Selects which of the two handles each operation uses; every IsAppInstall call overwrites
        /// it, including the one InitApp makes.
        /// </summary>
        private DocAppType docAppType_;
        /// <summary>
        /// Number of open presentations, refreshed from Presentations.Count after opens, closes and
        /// the dialog-free search, and written to the log.
        /// </summary>
        private int openingDocNum_;

        /// <summary>
        /// Lazy&lt;T&gt; built with only a factory uses its thread-safe default mode, so concurrent
        /// first calls to GetInstance still create a single MsPowerPoint.
        /// </summary>
        private static Lazy<MsPowerPoint> instance_ = new Lazy<MsPowerPoint>(() => new MsPowerPoint());

        public static MsPowerPoint GetInstance() {
            return instance_.Value;
        }

        /// <summary>
        /// Probes the registry by ProgID; PowerPoint is checked first, so a machine with both
        /// Office and WPS is reported as Office. GetTypeFromProgID returns null for an unregistered
        /// ProgID, which moves the check to the next candidate. Besides returning the result, it
        /// stores it in docAppType_ and changes the path every later call takes.
        /// </summary>
        public DocAppType IsAppInstall() {
            DocAppType eDocAppType = DocAppType.DocAppType_Non;
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::IsAppInstall() begin");
            Type? pptType = null;
            pptType = Type.GetTypeFromProgID("PowerPoint.Application");
            if (pptType != null) {
                eDocAppType = DocAppType.DocAppType_Office;
            } else {
                // The two WPS ProgIDs are tried in order, and the first registered one is used to
                // create the app.
                pptType = Type.GetTypeFromProgID("KWPP.Application")
                    ?? Type.GetTypeFromProgID("WPS.Application");
                if (pptType != null) {
                    eDocAppType = DocAppType.DocAppType_Wps;
                    wpsPptAppType_ = pptType;
                }
            }
            // Stored even when nothing was found, so a failed detection leaves the object marked
            // as having no app.
            docAppType_ = eDocAppType;
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::IsAppInstall() end,docAppType_=" + docAppType_);
            return eDocAppType;
        }

        /// <summary>
        /// Runs detection again, then creates a fresh application of the detected kind. It returns
        /// false when no app is registered or when creation throws. JudgeAppIsNormal also calls it
        /// to recover from a broken COM connection.
        /// </summary>
        public bool InitApp() {
            bool bResult = false;
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::InitApp() begin");
            try {
                DocAppType eDocAppType = IsAppInstall();
                if (DocAppType.DocAppType_Non == eDocAppType) {
                    return bResult;
                }
                if (DocAppType.DocAppType_Office == eDocAppType) {
                    // Creating the interop class starts PowerPoint through COM; the window is then
                    // maximized.
                    pptApp_ = new PowerPoint.ApplicationClass();
                    pptApp_.WindowState = PpWindowState.ppWindowMaximized;
                } else {
                    // Activator.CreateInstance launches the WPS COM server. Visible is set
                    // explicitly before the window is maximized.
                    wpsPptApp_ = Activator.CreateInstance(wpsPptAppType_);
                    wpsPptApp_.Visible = MsoTriState.msoTrue;
                    wpsPptApp_.WindowState = PpWindowState.ppWindowMaximized;
                }
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::InitApp() end");
            } catch (COMException ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::InitApp() COMException:" + ex.Message);
                return false;
            } catch (Exception ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::InitApp() Exception:" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Quits and releases whichever handle docAppType_ points to. When no app was detected, the
        /// WPS branch runs against a null handle, so nothing is done and true is returned.
        /// </summary>
        public bool QuitApp() {
            bool bResult = false;
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::QuitApp() begin");
            try {
                if (DocAppType.DocAppType_Office == docAppType_) {
                    if (pptApp_ != null) {
                        pptApp_.Quit();
                        // ReleaseComObject drops this object's reference to the COM application.
                        // Clearing the field keeps the released proxy from being used again.
                        Marshal.ReleaseComObject(pptApp_);
                        pptApp_ = null;
                    }
                } else {
                    if (wpsPptApp_ != null) {
                        wpsPptApp_.Quit();
                        Marshal.ReleaseComObject(wpsPptApp_);
                        wpsPptApp_ = null;
                    }
                }
                bResult = true;
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::QuitApp() end");
            } catch (COMException ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::QuitApp() COMException:" + ex.Message);
                return false;
            } catch (Exception ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::QuitApp() Exception:" + ex.Message);
                return false;
            }
            return bResult;
        }

        /// <summary>
        /// Returns kFileOperateFail early when the extension does not map to DocType.kPpt, or when
        /// the app cannot be confirmed or restarted. Otherwise it adds a presentation with one
        /// blank slide and saves it under a path built from strFolderPath, the fixed base name and
        /// the extension. It then activates the new window and brings it to the foreground.
        /// </summary>
        public DocOperateStatus CreateNewDoc(string strFileExtion, string strFolderPath) {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::CreateNewDoc() begin,"
                + "strFolderPath=" + strFolderPath + " and strFileExtion=" + strFileExtion);
            if (DocCtrlRouter.GetDocTypeByFileExtension(strFileExtion) != DocType.kPpt) {
                return eResult;
            }
            string strTemplateFileName = "ElteriaNewPpt";
            string sFileNewLocalPath = DocCtrlHelper.GenerateUniqueFilePath(strFolderPath, strTemplateFileName, strFileExtion);
            try {
                if (JudgeAppIsNormal() == false) {
                    return eResult;
                }
                PowerPoint.Presentation? onePresent = null;
                if (DocAppType.DocAppType_Office == docAppType_) {
                    // msoTrue is the WithWindow argument, so the presentation gets a document
                    // window; Windows[1] below depends on that.
                    onePresent = pptApp_.Presentations.Add(MsoTriState.msoTrue);
                } else {
                    onePresent = wpsPptApp_.Presentations.Add(MsoTriState.msoTrue);
                }
                // A newly added presentation has no slides, so a blank slide is inserted at
                // position 1.
                onePresent.Slides.Add(1, PpSlideLayout.ppLayoutBlank);
                // The file format is fixed to Open XML presentation whatever extension the caller
                // passed; the third argument asks PowerPoint to embed TrueType fonts.
                onePresent.SaveAs(sFileNewLocalPath, PpSaveAsFileType.ppSaveAsOpenXMLPresentation, MsoTriState.msoTrue);
                // The Windows collection is 1-based, so Windows[1] is the presentation's first
                // window.
                onePresent.Windows[1].Activate();
                // 将活动窗口置为前台
                DocCtrlHelper.SetForegroundWindow(onePresent.Windows[1].HWND);
                eResult = DocOperateStatus.kFileOperateSuc;
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::CreateNewDoc() end");
            } catch (COMException ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::CreateNewDoc() COMException:" + ex.Message);
                return eResult;
            } catch (Exception ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::CreateNewDoc() Exception:" + ex.Message);
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Opens an existing file. The arguments mean not read-only, not untitled and with a
        /// window, so the file opens editable and under its own name. A missing file returns
        /// kFileOperateFail before the app is touched. On success the open count is refreshed and
        /// the slide count is logged.
        /// </summary>
        public DocOperateStatus OpenSpecificDocByOrder(string strDocFilePath) {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::OpenSpecificDocByOrder() begin,"
                + "strDocFilePath=" + strDocFilePath);
            if (File.Exists(strDocFilePath) == false) {
                return eResult;
            }
            try {
                if (JudgeAppIsNormal() == false) {
                    return eResult;
                }
                PowerPoint.Presentation? onePresent = null;
                if (DocAppType.DocAppType_Office == docAppType_) {
                    onePresent = pptApp_.Presentations.Open(strDocFilePath,
                        MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                    openingDocNum_ = pptApp_.Presentations.Count;
                } else {
                    onePresent = wpsPptApp_.Presentations.Open(strDocFilePath,
                        MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                    openingDocNum_ = wpsPptApp_.Presentations.Count;
                }
                int iSlideNum = onePresent.Slides.Count;
                eResult = DocOperateStatus.kFileOperateSuc;
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::OpenSpecificDocByOrder() "
                    + "end,iSlideNum=" + iSlideNum);
            } catch (COMException ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::OpenSpecificDocByOrder() COMException:" + ex.Message);
                return eResult;
            } catch (Exception ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::OpenSpecificDocByOrder() Exception:" + ex.Message);
                return eResult;
            }
            return eResult;
        }
        /// <summary>
        /// Looks for the presentation whose FullName equals strDocFilePath. The comparison is the
        /// string == operator, which is ordinal and case-sensitive, so the caller's path must match
        /// exactly. Only the first match is optionally saved, then closed. No match gives
        /// kFileNotOpenedStatus. This method does not call JudgeAppIsNormal, so a dead app surfaces
        /// as an exception and kFileOperateFail.
        /// </summary>
        public DocOperateStatus CloseSpecificDocByOrder(string strDocFilePath, bool IsSaveChanges) {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::CloseSpecificDocByOrder() begin,"
                + "strDocFilePath=" + strDocFilePath + " and IsSaveChanges=" + IsSaveChanges);
            try {
                bool bFindFlag = false;
                Presentations? openedAllPresent = null;
                if (DocAppType.DocAppType_Office == docAppType_) {
                    openedAllPresent = pptApp_.Presentations;
                } else {
                    openedAllPresent = wpsPptApp_.Presentations;
                }
                // The loop stops right after the close, so it never continues over a collection
                // that has just lost an item.
                foreach (PowerPoint.Presentation onePresent in openedAllPresent) {
                    string sOneFullName = onePresent.FullName;
                    if (strDocFilePath == sOneFullName) {
                        bFindFlag = true;
                        if (IsSaveChanges) {
                            onePresent.Save();
                        }
                        onePresent.Close();
                        // Releases this method's reference to the closed presentation.
                        Marshal.ReleaseComObject(onePresent);
                        eResult = DocOperateStatus.kFileOperateSuc;
                        break;
                    }
                }
                if (bFindFlag == false) {
                    eResult = DocOperateStatus.kFileNotOpenedStatus;
                }
                // Read after the close, so the count already excludes the presentation that was
                // closed.
                openingDocNum_ = openedAllPresent.Count;
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::CloseSpecificDocByOrder() end,"
                    + "openingDocNum_=" + openingDocNum_ + " and bFindFlag=" + bFindFlag);
            } catch (COMException ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::CloseSpecificDocByOrder() COMException:" + ex.Message);
                return eResult;
            } catch (Exception ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::CloseSpecificDocByOrder() Exception:" + ex.Message);
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Uses the same exact FullName lookup as CloseSpecificDocByOrder. Save writes the
        /// presentation to its existing path. A path that is not open returns kFileNotOpenedStatus.
        /// </summary>
        public DocOperateStatus SaveDoc(string strDocFilePath) {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SaveDoc() begin,"
                + "strDocFilePath=" + strDocFilePath);
            try {
                bool bFindFlag = false;
                Presentations? openedAllPresent = null;
                if (DocAppType.DocAppType_Office == docAppType_) {
                    openedAllPresent = pptApp_.Presentations;
                } else {
                    openedAllPresent = wpsPptApp_.Presentations;
                }
                foreach (PowerPoint.Presentation onePresent in openedAllPresent) {
                    string sOneFullName = onePresent.FullName;
                    if (strDocFilePath == sOneFullName) {
                        bFindFlag = true;
                        onePresent.Save();
                        eResult = DocOperateStatus.kFileOperateSuc;
                        break;
                    }
                }
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SaveDoc() bFindFlag=" + bFindFlag);
                if (bFindFlag == false) {
                    eResult = DocOperateStatus.kFileNotOpenedStatus;
                }
            } catch (COMException ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SaveDoc() COMException:" + ex.Message);
                return eResult;
            } catch (Exception ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SaveDoc() Exception:" + ex.Message);
                return eResult;
            }
            return eResult;
        }

        /// <summary>
        /// Finds the open presentation by exact FullName. It starts a background thread that
        /// activates the presentation's first window and brings it to the foreground. It returns
        /// kFileOperateSuc as soon as that thread starts, without waiting. Exceptions inside the
        /// thread are only logged and never change the returned status.
        /// </summary>
        public DocOperateStatus SaveAsOther(string strDocFilePath) {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SaveAsOther() begin,"
                + "strDocFilePath=" + strDocFilePath);
            try {
                bool bFindFlag = false;
                Presentations? openedAllPresent = null;
                if (DocAppType.DocAppType_Office == docAppType_) {
                    openedAllPresent = pptApp_.Presentations;
                } else {
                    openedAllPresent = wpsPptApp_.Presentations;
                }
                foreach (PowerPoint.Presentation onePresent in openedAllPresent) {
                    string sOneFullName = onePresent.FullName;
                    if (strDocFilePath == sOneFullName) {
                        bFindFlag = true;
                        // 创建一个新线程，并传递匿名方法作为ThreadStart委托的参数
                        Thread thread = new Thread(() =>
                        {
                            try {
                                onePresent.Windows[1].Activate();
                                // 将活动窗口置为前台
                                DocCtrlHelper.SetForegroundWindow(onePresent.Windows[1].HWND);
                                Thread.Sleep(100);
                                Thread.Sleep(100);
                                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SaveAsOther(),thread of SendKeys(F12) end ");
                            } catch (COMException ex) {
                                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SaveAsOther(), thread of SendKeys(F12) COMException:" + ex.Message);
                            } catch (Exception ex) {
                                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SaveAsOther(), thread of SendKeys(F12)Exception:" + ex.Message);
                            }
                        }
                        );
                        thread.Start();
                        eResult = DocOperateStatus.kFileOperateSuc;
                        break;
                    }
                }
                if (bFindFlag == false) {
                    eResult = DocOperateStatus.kFileNotOpenedStatus;
                }
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SaveAsOther() end,"
                    + "bFindFlag=" + bFindFlag);
            } catch (COMException ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SaveAsOther() COMException:" + ex.Message);
                return eResult;
            } catch (Exception ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SaveAsOther() Exception:" + ex.Message);
                return eResult;
            }
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SaveAsOther() end ");
            return eResult;
        }
        /// <summary>
        /// Checks that the COM connection works by reading the application's Name. A COMException
        /// from that read triggers a full InitApp, whose result becomes the return value. That
        /// restart can also switch docAppType_ if detection now finds a different app. Exceptions
        /// other than COMException are not caught here and reach the caller's own handler.
        /// </summary>
        private bool JudgeAppIsNormal() {
            bool bNormalFlag = false;
            try {
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::JudgeAppIsNormal() begin " );
                if (DocAppType.DocAppType_Office == docAppType_) {
                    string sName = pptApp_.Name;
                } else {
                    string sName = wpsPptApp_.Name;
                }
                bNormalFlag = true;
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::JudgeAppIsNormal() end " );
            } catch (COMException ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::JudgeAppNormal() fail throw COMException:" + ex.Message);
                bNormalFlag = InitApp();
            }
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::JudgeAppNormal() ,"
                    + "bNormalFlag=" + bNormalFlag);
            return bNormalFlag;
        }
        /// <summary>
        /// Opens the file and refreshes the open count, then hands the presentation to
        /// SearchKeyWordInPresentWithoutSearchDialog. iStartSearchPoint is a 1-based slide number,
        /// and values below 1 return kFileOperateFail. There is no file-exists check, so a bad path
        /// fails inside Open and is reported as kFileOperateFail.
        /// </summary>
        public DocOperateStatus SearchKeyWordInDocWithoutSearchDialog(string strDocFilePath, string strKeyWord, int iStartSearchPoint) {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInDocWithoutSearchDialog() begin,"
                    + "strDocFilePath=" + strDocFilePath + " and strKeyWord=" + strKeyWord
                    + " and iStartSearchPoint=" + iStartSearchPoint);
            try {
                if (iStartSearchPoint < 1) { // PPT中从1开始
                    return eResult;
                }
                if (JudgeAppIsNormal() == false) {
                    return eResult;
                }
                PowerPoint.Presentation? onePresent = null;
                Presentations? openedAllPresent = null;
                if (DocAppType.DocAppType_Office == docAppType_) {
                    onePresent = pptApp_.Presentations.Open(strDocFilePath, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                    openedAllPresent = pptApp_.Presentations;
                } else {
                    onePresent = wpsPptApp_.Presentations.Open(strDocFilePath, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                    openedAllPresent = wpsPptApp_.Presentations;
                }
                openingDocNum_ = openedAllPresent.Count;
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInDocWithoutSearchDialog() openingDocNum_=" + openingDocNum_ + " ");
                eResult = SearchKeyWordInPresentWithoutSearchDialog(onePresent, strKeyWord, iStartSearchPoint);
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInDocWithoutSearchDialog() end");
            } catch (COMException ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInDocWithoutSearchDialog() COMException:" + ex.Message);
                return eResult;
            } catch (Exception ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInDocWithoutSearchDialog() Exception:" + ex.Message);
                return eResult;
            }
            return eResult;
        }
        /// <summary>
        /// Reuses the presentation if one with exactly this FullName is already open, and opens the
        /// file only otherwise. It then delegates to SearchKeyWordInOnePresent. Unlike the
        /// dialog-free variant, it does not update openingDocNum_.
        /// </summary>
        public DocOperateStatus SearchKeyWordInDocument(string strDocFilePath, string strKeyWord, int iStartSearchPoint) {
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInDocument() begin,"
                    + "strDocFilePath=" + strDocFilePath + " and strKeyWord=" + strKeyWord
                    + " and iStartSearchPoint=" + iStartSearchPoint);
            try {
                if (iStartSearchPoint < 1) { // PPT中从1开始
                    return eResult;
                }
                if (JudgeAppIsNormal() == false) {
                    return eResult;
                }
                bool bFindOpeningDocFlag = false;
                PowerPoint.Presentation? openedOnePresent = null;
                Presentations? openedAllPresent = null;
                if (DocAppType.DocAppType_Office == docAppType_) {
                    openedAllPresent = pptApp_.Presentations;
                } else {
                    openedAllPresent = wpsPptApp_.Presentations;
                }
                foreach (PowerPoint.Presentation onePresent in openedAllPresent) {
                    string sOneFullName = onePresent.FullName;
                    if (strDocFilePath == sOneFullName) {
                        bFindOpeningDocFlag = true;
                        openedOnePresent = onePresent;
                        break;
                    }
                }
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInDocument() "
                    + "bFindOpeningDocFlag=" + bFindOpeningDocFlag + " ");
                // Reached only when no open presentation matched, so an open document is never
                // opened a second time by this method.
                if (bFindOpeningDocFlag == false) {
                    if (DocAppType.DocAppType_Office == docAppType_) {
                        openedOnePresent = pptApp_.Presentations.Open(strDocFilePath,
                            MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                    } else {
                        openedOnePresent = wpsPptApp_.Presentations.Open(strDocFilePath,
                            MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                    }
                }
                eResult = SearchKeyWordInOnePresent(openedOnePresent, strKeyWord, iStartSearchPoint);
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInDocument() end ");
            } catch (COMException ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInDocument() COMException:" + ex.Message);
                return eResult;
            } catch (Exception ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInDocument() Exception:" + ex.Message);
                return eResult;
            }
            return eResult;
        }
        /// <summary>
        /// Searches only the one slide numbered iStartSearchPoint, not the slides after it. The
        /// slide is shown in normal view whether or not anything is found. The first match is
        /// selected, and every later match on the slide has its font color changed in the document.
        /// This change stays in the presentation and is not undone here.
        /// </summary>
        private DocOperateStatus SearchKeyWordInPresentWithoutSearchDialog(PowerPoint.Presentation onePresent, string strKeyWord, int iStartSearchPoint) {
            bool bFoundFlag = false;
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInPresentWithoutSearchDialog() begin, "
                + "strKeyWord=" + strKeyWord + " and iStartSearchPoint=" + iStartSearchPoint);
            // An empty keyword is rejected here. IndexOf with an empty string returns the start
            // index, and adding a length of zero would then never advance the loop.
            if (string.IsNullOrEmpty(strKeyWord)) {
                return eResult;
            }
            // Read outside the try block, so a failure here propagates to the caller, which
            // catches it and reports kFileOperateFail.
            int iSlideNum = onePresent.Slides.Count;
            // A slide number past the end returns kFileOperateFail. For example, asking for slide
            // 5 of a 3-slide deck fails without any navigation.
            if (iStartSearchPoint > iSlideNum) {
                return eResult;
            }
            try {
                PowerPoint.Slide oneSlide = onePresent.Slides[iStartSearchPoint];
                int iWindNum = onePresent.Windows.Count;
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInPresentWithoutSearchDialog(),iWindNum:" + iWindNum + " ");
                onePresent.Windows[1].Activate();
                if (DocAppType.DocAppType_Office == docAppType_) {
                    pptApp_.ActiveWindow.ViewType = PpViewType.ppViewNormal;
                    pptApp_.ActiveWindow.View.GotoSlide(oneSlide.SlideIndex);
                } else {
                    wpsPptApp_.ActiveWindow.ViewType = PpViewType.ppViewNormal;
                    wpsPptApp_.ActiveWindow.View.GotoSlide(oneSlide.SlideIndex);
                }
                bool bSelectOne = true;
                foreach (PowerPoint.Shape oneShape in oneSlide.Shapes) {
                    if (oneShape.HasTextFrame == MsoTriState.msoTrue) {
                        if (oneShape.TextFrame.HasText == MsoTriState.msoTrue) {
                            TextRange textRange = oneShape.TextFrame.TextRange;
                            string pptText = textRange.Text;
                            int startIndex = 0;
                            // Ordinal, case-sensitive matching that continues just after each hit,
                            // so matches never overlap. For text "abab" and keyword "ab", hits are
                            // at 0 and 2. For "aaa" and "aa", the only hit is at 0.
                            while ((startIndex = pptText.IndexOf(strKeyWord, startIndex, StringComparison.Ordinal)) >= 0) {
                                bFoundFlag = true;
                                // TextRange.Characters is 1-based, so the 0-based string index is
                                // shifted by one. A hit at index 2 with a 2-letter keyword covers
                                // characters 3 and 4.
                                TextRange wordRange = textRange.Characters(startIndex + 1, strKeyWord.Length);
                                // The selection is taken once, across all shapes, so only the
                                // first match on the slide ends up selected.
                                if (bSelectOne) {
                                    wordRange.Select();
                                    bSelectOne = false;
                                } else {
                                    wordRange.Font.Color.RGB = 16776960;
                                }
                                startIndex += strKeyWord.Length;
                            }
                        }
                    }
                }
                // The status is set only here, so an exception thrown after matches were already
                // selected or recolored still returns kFileOperateFail.
                if (bFoundFlag) {
                    eResult = DocOperateStatus.kFileFindKeyWordSuc;
                } else {
                    eResult = DocOperateStatus.kFileFindKeyWordFail;
                }
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInPresentWithoutSearchDialog(),"
                    + "bFoundFlag=" + bFoundFlag + " ");
            } catch (COMException ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInPresentWithoutSearchDialog() COMException:" + ex.Message);
            } catch (Exception ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInPresentWithoutSearchDialog() Exception:" + ex.Message);
            }
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInPresentWithoutSearchDialog() end,"
                + "eResult=" + eResult + " ");
            return eResult;
        }
        /// <summary>
        /// Looks for the first case-insensitive occurrence of the keyword on the slide numbered
        /// iStartSearchPoint. Only when a match is found does it activate the window, switch to
        /// normal view, go to the slide and select the matched characters. A null keyword makes
        /// IndexOf throw, which is caught and returns kFileOperateFail. An empty keyword matches at
        /// index 0 of the first shape with non-empty text.
        /// </summary>
        private DocOperateStatus SearchKeyWordInOnePresent(PowerPoint.Presentation onePresent, string strKeyWord, int iStartSearchPoint) {
            bool bFoundFlag = false;
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInOnePresent() begin, "
                + "strKeyWord=" + strKeyWord + " and iStartSearchPoint=" + iStartSearchPoint);
            int iSlideNum = onePresent.Slides.Count;
            if (iStartSearchPoint > iSlideNum) {
                return eResult;
            }
            try {
                PowerPoint.Slide oneSlide = onePresent.Slides[iStartSearchPoint];
                foreach (PowerPoint.Shape oneShape in oneSlide.Shapes) {
                    if (oneShape.HasTextFrame == MsoTriState.msoTrue) {
                        if (oneShape.TextFrame.HasText == MsoTriState.msoTrue) {
                            TextRange textRange = oneShape.TextFrame.TextRange;
                            string pptText = textRange.Text;
                            if (!string.IsNullOrEmpty(pptText)) {
                                // OrdinalIgnoreCase means "Sales" matches the keyword "sales". The
                                // Characters call below shifts the 0-based index to PowerPoint's
                                // 1-based positions.
                                int index = pptText.IndexOf(strKeyWord, StringComparison.OrdinalIgnoreCase);
                                if (index >= 0) {
                                    int iWindNum = onePresent.Windows.Count;
                                    LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInOnePresent(),iWindNum:" + iWindNum + " ");
                                    onePresent.Windows[1].Activate();
                                    if (DocAppType.DocAppType_Office == docAppType_) {
                                        pptApp_.ActiveWindow.ViewType = PpViewType.ppViewNormal;
                                        pptApp_.ActiveWindow.View.GotoSlide(oneSlide.SlideIndex);
                                    } else {
                                        wpsPptApp_.ActiveWindow.ViewType = PpViewType.ppViewNormal;
                                        wpsPptApp_.ActiveWindow.View.GotoSlide(oneSlide.SlideIndex);
                                    }
                                    textRange.Characters(index + 1, strKeyWord.Length).Select();
                                    // 创建一个新线程，并传递匿名方法作为ThreadStart委托的参数
                                    Thread thread = new Thread(() =>
                                    {
                                        LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInOnePresent() thread of SendKeys(ctrl+v) end ");
                                    }
                                    );
                                    thread.Start();
                                    bFoundFlag = true;
                                    eResult = DocOperateStatus.kFileFindKeyWordSuc;
                                    // Leaves the shape loop, so shapes after the first one
                                    // containing the keyword are not examined.
                                    break;
                                }
                            }
                        }
                    }
                }
                if (bFoundFlag) {
                    eResult = DocOperateStatus.kFileFindKeyWordSuc;
                } else {
                    eResult = DocOperateStatus.kFileFindKeyWordFail;
                }
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInOnePresent() "
                        + "bFoundFlag=" + bFoundFlag + " ");
            } catch (COMException ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInOnePresent() COMException:" + ex.Message);
            } catch (Exception ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInOnePresent() Exception:" + ex.Message);
            }
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::SearchKeyWordInOnePresent() end,"
                + "eResult=" + eResult + " ");
            return eResult;
        }
        /// <summary>
        /// strImagePosition must parse as an integer of at least 1 and is used as a 1-based slide
        /// number. "3" selects slide 3, while "0", "-2" or "abc" return kFileOperateFail before the
        /// app is touched. A number larger than the slide count makes the Slides indexer throw,
        /// which is caught and returns kFileOperateFail.
        /// </summary>
        public DocOperateStatus OpenAndJumpToImagePosition(string strDocFilePath, string strImagePosition) {
            LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::OpenAndJumpToImagePosition() ,"
                + "strDocFilePath=" + strDocFilePath + " and strImagePosition=" + strImagePosition);
            DocOperateStatus eResult = DocOperateStatus.kFileOperateFail;
            if (File.Exists(strDocFilePath) == false) {
                return eResult;
            }
            if (int.TryParse(strImagePosition, out int iImagePosition) == false
                || iImagePosition < 1) {
                return eResult;
            }
            try {
                if (JudgeAppIsNormal() == false) {
                    return eResult;
                }
                PowerPoint.Presentation? onePresent = null;
                if (DocAppType.DocAppType_Office == docAppType_) {
                    // The file is opened with a window, which Slide.Select needs in order to act
                    // on it.
                    onePresent = pptApp_.Presentations.Open(strDocFilePath, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                    openingDocNum_ = pptApp_.Presentations.Count;
                } else {
                    onePresent = wpsPptApp_.Presentations.Open(strDocFilePath, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                    openingDocNum_ = wpsPptApp_.Presentations.Count;
                }
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::OpenAndJumpToImagePosition() ,"
                    + "openingDocNum_=" + openingDocNum_);
                int iSlideNum = onePresent.Slides.Count;
                // Selecting the slide in its window is what moves the view to the requested
                // position.
                onePresent.Slides[iImagePosition].Select();
                eResult = DocOperateStatus.kFileOperateSuc;
                LogHelper.Info(LogConsts.AppTag, "MsPowerPoint::OpenAndJumpToImagePosition() end");
            } catch (COMException ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::OpenSpecificDocByOrder() COMException:" + ex.Message);
                return eResult;
            } catch (Exception ex) {
                LogHelper.Error(LogConsts.AppTag, "MsPowerPoint::OpenSpecificDocByOrder() Exception:" + ex.Message);
                return eResult;
            }
            return eResult;
        }
    }
}
