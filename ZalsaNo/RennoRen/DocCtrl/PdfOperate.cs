/*
 * Implements the IDocOperation contract for PDF files by opening them in an installed Chrome or
 * Edge browser instead of a document application. A lazily created singleton detects the browser
 * from the machine's App Paths registry entries and keeps the found executable path in a field.
 * InitApp runs that detection, and the open methods later launch that executable with a file URI.
 * Those methods therefore depend on detection having run first. Page jumps use a "#page=N" URL
 * fragment. The create, close, save and save-as members only log, and return a fixed status.
 */
using System.Runtime.InteropServices;
using _Excel = Microsoft.Office.Interop.Excel;

namespace RennoRen.DocCtrl
{
    internal class PdfOperate : IDocOperation
    {
        /// <summary>
        /// Root of the per-executable App Paths entries under HKEY_LOCAL_MACHINE; the browser
        /// executable name is appended to it.
        /// </summary>
        private static readonly string s_MicrosoftAppPathRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";
        /// <summary>
        /// Set by each IsAppInstall call; InitApp reads it right after detection.
        /// </summary>
        private DocAppType docAppType_;

        /// <summary>
        /// 获取单例实例
        /// </summary>
        /// <returns></returns>
        private static Lazy<PdfOperate> instance_ = new Lazy<PdfOperate>(() =>
        {
            return new PdfOperate();
        });
        public static PdfOperate GetInstance()
        {
            return instance_.Value;
        }

        /// <summary>
        /// 读取本机注册表LocalMachine下某个subKey的key值
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="strRegPath">子字段路径</param>
        /// <param name="key">key值</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns>key值结果或默认值</returns>
        private T ReadLocalMachineValueWithDefault<T>(string strRegPath, string key, T defaultValue)
        {
            // Returned unchanged when the subkey does not exist.
            T result = defaultValue;
            Microsoft.Win32.RegistryKey registryKey = null;

            try
            {
                registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strRegPath);
                if (registryKey != null)
                {
                    // GetValue falls back to defaultValue when the named value is missing, and
                    // ChangeType converts the raw registry object to T. A conversion failure is
                    // not caught here and reaches the caller, after the finally block has closed
                    // the key.
                    result = (T)Convert.ChangeType(registryKey.GetValue(key, defaultValue), typeof(T));
                }
            }
            finally
            {
                if (registryKey != null)
                {
                    registryKey.Dispose();
                }
            }

            return result;
        }

        #region 业务定义
        /// <summary>
        /// Full path of the detected browser executable, used as FileName by both launch methods.
        /// It stays empty until IsAppInstall finds a browser, and a later call that finds none does
        /// not clear it.
        /// </summary>
        string strBrowserExePath_ = "";
        /// <summary>
        /// 1.判断当前是否安了本应用指定的文档类型软件
        /// </summary>
        /// <returns>文档类型：DocAppType_Non-未安装；否则为检测到的浏览器类型</returns>
        public DocAppType IsAppInstall()
        {
            DocAppType thisdocAppType = DocAppType.DocAppType_Non;
            LogHelper.Info(LogConsts.AppTag, "PdfOperate::IsAppInstall() begin");

            string strChromeRegPath = s_MicrosoftAppPathRegPath + @"\chrome.exe";
            // Reads the "Path" value, which holds the folder of the executable; an empty result
            // means the entry or value is missing.
            string strValueInstallPathChrome = ReadLocalMachineValueWithDefault(strChromeRegPath, "Path", string.Empty);

            string strEdgeRegPath = s_MicrosoftAppPathRegPath + @"\msedge.exe";
            string strValueInstallPathEdge = ReadLocalMachineValueWithDefault(strEdgeRegPath, "Path", string.Empty);

            if (!string.IsNullOrEmpty(strValueInstallPathChrome))
            {
                string strBrowserPath = strValueInstallPathChrome + @"\chrome.exe";
                // The registry entry alone is not trusted; the executable must also exist at
                // folder plus file name.
                if (System.IO.File.Exists(strBrowserPath))
                {
                    strBrowserExePath_ = strBrowserPath;
                    thisdocAppType = DocAppType.DocAppType_ChromeBrowser;
                }
            }
            
            // Edge is checked after Chrome and overwrites both the path and the type, so Edge is
            // chosen when both are present. With both installed, the result is
            // DocAppType_EdgeBrowser and strBrowserExePath_ points to msedge.exe.
            if(!string.IsNullOrEmpty(strValueInstallPathEdge))
            {
                string strBrowserPath = strValueInstallPathEdge + @"\msedge.exe";
                if (System.IO.File.Exists(strBrowserPath))
                {
                    strBrowserExePath_ = strBrowserPath;
                    thisdocAppType = DocAppType.DocAppType_EdgeBrowser;
                }
            }

            docAppType_ = thisdocAppType;
            LogHelper.Info(LogConsts.AppTag, $"PdfOperate::IsAppInstall() end,docAppType_={docAppType_}");
            return thisdocAppType;
        }

        /// <summary>
        /// 2.初始化文档应用程序
        /// </summary>
        /// <returns>是否成功</returns>
        public bool InitApp()
        {
            bool initAppStatus = false;
            // Detection runs again on every InitApp call, which refreshes docAppType_ and the
            // browser path.
            if (IsAppInstall() == DocAppType.DocAppType_Non)
            {
                return initAppStatus;
            }
            // Returns true only for the two browser types that IsAppInstall can report.
            if (docAppType_ == DocAppType.DocAppType_ChromeBrowser || docAppType_ == DocAppType.DocAppType_EdgeBrowser)
            {
                initAppStatus = true;
            }

            LogHelper.Info(LogConsts.AppTag, $"PdfOperate::InitApp() end");
            return initAppStatus;
        }

        /// <summary>
        /// 3.释放文档应用程序
        /// </summary>
        /// <returns>是否成功</returns>
        public bool QuitApp()
        {
            // Always reports success; no browser process is tracked, so nothing is released.
            bool quitAppStatus = true;
            LogHelper.Info(LogConsts.AppTag, $"PdfOperate::QuitApp() end");
            return quitAppStatus;
        }

        /// <summary>
        /// 4.新建文档业务
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        public DocOperateStatus CreateNewDoc(string strFileExtion, string strFolderPath)
        {
            return DocOperateStatus.kFileOperateSuc;
        }

        /// <summary>
        /// 5.按次序打开指定的文档类型
        /// </summary>
        /// <param name="strDocAppType">1打开最近的文档；2打开最近的第二个文档；依次类推</param>
        /// <returns>本次业务的状态</returns>
        public DocOperateStatus OpenSpecificDocByOrder(string strDocFilePath)
        {
            DocOperateStatus docOperStatus = DocOperateStatus.kFileOperateFail;
            try
            {
                LogHelper.Info(LogConsts.AppTag, $"PdfOperate::OpenSpecificDocByOrder() ,strDocFilePath=" + strDocFilePath);
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, $"PdfOperate::OpenSpecificDocByOrder() COMException:" + ex.Message);
                return docOperStatus;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "PdfOperate::OpenSpecificDocByOrder() Exception:" + ex.Message);
                return docOperStatus;
            }

            return docOperStatus;
        }

        /// <summary>
        /// 6.关闭指定的文档
        /// </summary>
        /// <param name="strDocFilePath">指定的文档路径</param>
        /// <param name="IsSaveChanges">是否保存更改</param>
        /// <returns>本次业务的状态</returns>
        public DocOperateStatus CloseSpecificDocByOrder(string strDocFilePath, bool IsSaveChanges)
        {
            DocOperateStatus docOperStatus = DocOperateStatus.kFileOperateFail;
            try
            {
                LogHelper.Info(LogConsts.AppTag, $"PdfOperate::CloseSpecificDocByOrder() ,strDocFilePath={strDocFilePath} and IsSaveChanges={IsSaveChanges}");
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, $"PdfOperate::CloseSpecificDocByOrder() COMException:" + ex.Message);
                return docOperStatus;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "PdfOperate::CloseSpecificDocByOrder() Exception:" + ex.Message);
                return docOperStatus;
            }

            return docOperStatus;
        }

        /// <summary>
        /// 7.保存文档
        /// </summary>
        /// <param name="strDocAppType">1当前文档；指定路径的绝对路径文档</param>
        /// <returns>本次业务的状态</returns>
        public DocOperateStatus SaveDoc(string strDocFilePath)
        {
            DocOperateStatus docOperStatus = DocOperateStatus.kFileOperateFail;
            try
            {
                LogHelper.Info(LogConsts.AppTag, $"PdfOperate::SaveDoc() ,strDocFilePath=" + strDocFilePath);
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, $"PdfOperate::SaveDoc() COMException:" + ex.Message);
                return docOperStatus;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "PdfOperate::SaveDoc() Exception:" + ex.Message);
                return docOperStatus;
            }

            return docOperStatus;
        }

        /// <summary>
        /// 8.另存为其他文档业务
        /// </summary>
        /// <param name="strDocFilePath">需要保存为新路径的文件</param>
        /// <returns></returns>
        public DocOperateStatus SaveAsOther(string strDocFilePath)
        {
            DocOperateStatus docOperStatus = DocOperateStatus.kFileOperateFail;

            try
            {
                LogHelper.Info(LogConsts.AppTag, $"PdfOperate::SaveAsOther() ,strDocFilePath=" + strDocFilePath);
            }
            catch (COMException ex)
            {
                LogHelper.Error(LogConsts.AppTag, $"PdfOperate::SaveAsOther() COMException:" + ex.Message);
                return docOperStatus;
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, "PdfOperate::SaveAsOther() Exception:" + ex.Message);
                return docOperStatus;
            }

            LogHelper.Info(LogConsts.AppTag, $"PdfOperate::SaveAsOther()  end ");
            return docOperStatus;
        }

        /// <summary>
        /// 9.在指定文档打开查找框后定位到（远场版本）
        /// </summary>
        /// <param name="strDocFilePath">指定文档名</param>
        /// <param name="strKeyWord">关键词句子</param>
        /// <param name="iStartSearchPoint">开始查找的页数等点</param>
        /// <returns>本次功能类</returns>
        public DocOperateStatus SearchKeyWordInDocWithoutSearchDialog(string strDocFilePath, string strKeyWord, int iStartSearchPoint)
        {
            LogHelper.Info(LogConsts.AppTag, $"PdfOperate::SearchKeyWordInDocWithoutSearchDialog() ,strDocFilePath={strDocFilePath} and strKeyWord={strKeyWord} and iStartSearchPoint={iStartSearchPoint}");
            // The keyword is only logged. iStartSearchPoint becomes the page number, so 0 or a
            // negative value makes OpenAndJumpToImagePosition return kFileOperateFail.
            DocOperateStatus docOperStatus = OpenAndJumpToImagePosition(strDocFilePath, iStartSearchPoint.ToString());
            LogHelper.Info(LogConsts.AppTag, $"PdfOperate::SearchKeyWordInDocWithoutSearchDialog() end");
            return docOperStatus;
        }

        /// <summary>
        /// 10.在指定文档打开查找框后定位到（近场版本）
        /// </summary>
        /// <param name="strDocFilePath">指定文档名</param>
        /// <param name="strKeyWord">关键词句子</param>
        /// <param name="iStartSearchPoint">开始查找的页数等点</param>
        /// <returns>
        /// 本次功能类
        /// </returns>
        public DocOperateStatus SearchKeyWordInDocument(string strDocFilePath, string strKeyWord, int iStartSearchPoint)
        {
            DocOperateStatus docOperStatus = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"PdfOperate::SearchKeyWordInDocument() ,strDocFilePath={strDocFilePath} and strKeyWord={strKeyWord} and iStartSearchPoint={iStartSearchPoint}");
            // A missing file fails before any process starts.
            if (!System.IO.File.Exists(strDocFilePath))
            {
                return docOperStatus;
            }

            string fileUri = new Uri(strDocFilePath).AbsoluteUri;
            // 创建进程启动信息
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = strBrowserExePath_, // 目标可执行文件的路径
                Arguments = "\"" + fileUri + "\"",    // 传递的参数
                UseShellExecute = false   // 不使用操作系统级别的外壳程序启动进程
            };
            // UseShellExecute false starts the browser executable directly with the quoted URI. If
            // strBrowserExePath_ is still empty because no detection ran, Process.Start throws,
            // and this method does not catch it. The keyword is not passed to the browser.
            System.Diagnostics.Process.Start(startInfo);

            docOperStatus = DocOperateStatus.kFileOperateSuc;
            LogHelper.Info(LogConsts.AppTag, $"PdfOperate::SearchKeyWordInDocument() end");
            return docOperStatus;
        }

        public DocOperateStatus OpenAndJumpToImagePosition(string strDocFilePath, string strImagePosition)
        {
            DocOperateStatus docOperStatus = DocOperateStatus.kFileOperateFail;
            LogHelper.Info(LogConsts.AppTag, $"PdfOperate::OpenAndJumpToImagePosition() ,strDocFilePath=" + strDocFilePath + " and strImagePosition=" + strImagePosition);
            if (!System.IO.File.Exists(strDocFilePath))
            {
                return docOperStatus;
            }

            int pageNum;
            // Only a positive integer is accepted: "3" passes, while "0", "-1" or "abc" return
            // kFileOperateFail without launching anything.
            if (!int.TryParse(strImagePosition, out pageNum) || pageNum < 1)
            {
                return docOperStatus;
            }

            string fileUri = new Uri(strDocFilePath).AbsoluteUri;
            string url = $"{fileUri}#page={pageNum}";

            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = strBrowserExePath_,
                Arguments = "\"" + url + "\"",
                UseShellExecute = false
            };
            // Quoting keeps the URL as one argument. Success is reported as soon as the process
            // starts, without checking that the page was shown.
            System.Diagnostics.Process.Start(startInfo);

            docOperStatus = DocOperateStatus.kFileOperateSuc;
            LogHelper.Info(LogConsts.AppTag, $"PdfOperate::OpenAndJumpToImagePosition() end");

            return docOperStatus;
        }
        #endregion
    }
}
