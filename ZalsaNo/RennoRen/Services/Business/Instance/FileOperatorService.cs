/*
 * Exposes file actions such as clipboard copy, open, open-with, run as administrator, folder
 * reveal, properties, rename, save-as and media duration, mostly by handing the path straight to
 * FileHelper. It also extracts single archive entries into a temporary cache. The cache state
 * lives in two static fields shared by every instance, so only one archive's extracted entries are
 * kept at a time.
 */
using System;
using System.IO;
using System.Runtime.Intrinsics.X86;
using RennoRen.Services.Business.Interface;

namespace RennoRen.Services.Business.Instance
{
    internal class FileOperatorService : IFileOperatorService
    {
        /// <summary>
        /// 复制任意文件到剪贴板，可以是文件夹，压缩包等
        /// </summary>
        /// <param name="path"></param>
        public void CopyToClipBoard(string path)
        {
            FileHelper.CopyToClipBoard(path);
        }

        /// <summary>
        /// 复制文件路径到剪贴板
        /// </summary>
        /// <param name="path"></param>
        public void CopyFilePathToClipboard(string path)
        {
            FileHelper.CopyFilePathToClipboard(path);
        }

        public void Open(string path)
        {
            FileHelper.OpenFile(path);
        }

        public void OpenWith(string path)
        {
            FileHelper.OpenWith(path);
        }

        public int RunExeAsAdministrator(string path)
        {
            // The second argument is always an empty string here, and FileHelper's integer result
            // is passed back unchanged.
            return FileHelper.RunExeFieAsAdministrator(path, "");
        }

        public void OpenFolder(string filePath)
        {
            FileHelper.OpenFolder(filePath);
        }
        public void Property(string path)
        {
            FileHelper.ShowFileProperties(path);
        }

        public void Rename(string file_path, string new_name)
        {
            FileHelper.RenameFile(file_path, new_name);
        }

        public void SaveAs(string path)
        {
            FileHelper.SaveAs(path);
        }

        public UInt64 GetAudioVideoDuration(string path)
        {
            return FileHelper.GetAudioVideoDuration(path);
        }

        /// <summary>
        /// Static root of the extraction cache under the common application data folder; each
        /// archive gets a subfolder named after its file name.
        /// </summary>
        protected static string extraDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Vendor\ZipExtraTemp\";
        /// <summary>
        /// Full path of the archive whose entries the cache currently holds; empty until the first
        /// extraction.
        /// </summary>
        protected static string extraZipPath = string.Empty;
        public void ExtraTargetZipFile(string zip_path, int target_index, string target_name)
        {
            var zip_name = Path.GetFileName(zip_path);
            var extraPath = System.IO.Path.Combine(extraDirectory, zip_name);
            var target_path = System.IO.Path.Combine(extraPath, target_name);
            // A different archive, or a missing subfolder, wipes the whole cache root and
            // recreates an empty subfolder. For example, extracting from a.zip and then from b.zip
            // deletes everything taken from a.zip.
            if (!Directory.Exists(extraPath) || extraZipPath != zip_path)
            {
                extraZipPath = zip_path;
                if (Directory.Exists(extraDirectory))
                {
                    Directory.Delete(extraDirectory, true);
                }
                Directory.CreateDirectory(extraPath);
            }
            else if (File.Exists(target_path))
            {
                Open(target_path);
                return;
            }
            // Reached when the cache was just reset, or when this archive is cached but this entry
            // has not been extracted yet; the entry index and the subfolder are given to the
            // wrapper.
            AISearchCLR.SearchBusinessCLRWrapper.GetInstance().HandleExtraTargetFile(zip_path, target_index, extraPath);
        }
        public void OpenExtractFile(string zip_path)
        {
            // Nothing happens when the archive file does not exist.
            if (File.Exists(zip_path))
            {
                AISearchCLR.SearchBusinessCLRWrapper.GetInstance().HandleOpenExtactFile(zip_path);
                return;
            }
        }
    }
}
