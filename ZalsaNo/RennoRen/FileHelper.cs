using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using RennoRen.Helper;
using Windows.Storage;

namespace RennoRen
{
    /// <summary>
    /// 文件操作：打开、打开方式、以管理员运行、定位、属性、重命名、另存为、剪贴板、音视频时长
    /// </summary>
    public static class FileHelper
    {
        private const int ERROR_CANCELLED = 1223;
        private const uint SEE_MASK_INVOKEIDLIST = 0x0000000C;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            public string lpVerb;
            public string lpFile;
            public string lpParameters;
            public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        public static void CopyToClipBoard(string path)
        {
            var files = new StringCollection { path };
            System.Windows.Clipboard.SetFileDropList(files);
        }

        public static void CopyFilePathToClipboard(string path)
        {
            System.Windows.Clipboard.SetText(path);
        }

        public static void OpenFile(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        public static void OpenWith(string path)
        {
            Process.Start("rundll32.exe", $"shell32.dll,OpenAs_RunDLL {path}");
        }

        public static int RunExeFieAsAdministrator(string path, string args)
        {
            try
            {
                Process.Start(new ProcessStartInfo(path, args) { UseShellExecute = true, Verb = "runas" });
                return 0;
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == ERROR_CANCELLED)
            {
                return (int)ProcessExecuteResult.ProcessExecuteResult_UacCancel;
            }
            catch (Exception)
            {
                return (int)ProcessExecuteResult.ProcessExecuteResult_OtherExcept;
            }
        }

        //以管理员身份运行并（可选）等待退出，返回退出码或 ProcessExecuteResult
        public static int RunExeFieAsAdminAndWaitExit(string path, string args, bool waitExit)
        {
            try
            {
                using var process = Process.Start(new ProcessStartInfo(path, args) { UseShellExecute = true, Verb = "runas" });
                if (!waitExit || process == null)
                {
                    return 0;
                }
                process.WaitForExit();
                return process.ExitCode;
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == ERROR_CANCELLED)
            {
                return (int)ProcessExecuteResult.ProcessExecuteResult_UacCancel;
            }
            catch (Exception)
            {
                return (int)ProcessExecuteResult.ProcessExecuteResult_OtherExcept;
            }
        }

        public static void OpenFolder(string filePath)
        {
            Process.Start("explorer.exe", $"/select,\"{filePath}\"");
        }

        public static void ShowFileProperties(string path)
        {
            var info = new SHELLEXECUTEINFO
            {
                cbSize = Marshal.SizeOf<SHELLEXECUTEINFO>(),
                fMask = SEE_MASK_INVOKEIDLIST,
                lpVerb = "properties",
                lpFile = path,
                nShow = 5,
            };
            ShellExecuteEx(ref info);
        }

        public static void RenameFile(string filePath, string newName)
        {
            string newPath = Path.Combine(Path.GetDirectoryName(filePath) ?? "", newName);
            if (Directory.Exists(filePath))
            {
                Directory.Move(filePath, newPath);
            }
            else
            {
                File.Move(filePath, newPath);
            }
        }

        public static void SaveAs(string path)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                FileName = Path.GetFileName(path),
                Filter = $"*{Path.GetExtension(path)}|*{Path.GetExtension(path)}",
            };
            if (dialog.ShowDialog() == true)
            {
                File.Copy(path, dialog.FileName, true);
            }
        }

        /// <summary>
        /// 音视频时长（毫秒）
        /// </summary>
        public static ulong GetAudioVideoDuration(string path)
        {
            try
            {
                var file = StorageFile.GetFileFromPathAsync(path).AsTask().GetAwaiter().GetResult();
                string suffix = Path.GetExtension(path).TrimStart('.').ToLower();
                TimeSpan duration = AudioVideoSuffix.videoSuffix.Contains(suffix)
                    ? file.Properties.GetVideoPropertiesAsync().AsTask().GetAwaiter().GetResult().Duration
                    : file.Properties.GetMusicPropertiesAsync().AsTask().GetAwaiter().GetResult().Duration;
                return (ulong)duration.TotalMilliseconds;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
