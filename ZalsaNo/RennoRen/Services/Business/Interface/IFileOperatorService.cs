/*
 * Result codes and the contract for file actions launched from search results: opening, revealing,
 * copying, renaming and showing properties. It also covers running an executable elevated, reading
 * media duration and extracting from zip files.
 */
namespace RennoRen.Services.Business.Interface
{

    /// <summary>
    /// To execute 执行结果
    /// </summary>
    public enum FileOperationResult
    {
        /// <summary>
        /// kSuccess is 0 and the failure values follow in declaration order.
        /// </summary>
        kSuccess,//成功
        kNotExists,//文件不存在
        kRunExeFail,//exe执行失败
        kErrorFileType,//文件类型错误
    } ;

    //文件操作接口，open/openwith/openfolder等
    public interface IFileOperatorService
    {
        public void Open(string path);
        public void OpenWith(string path);
        /// <summary>
        /// Unlike its neighbours, this returns an int code rather than nothing.
        /// </summary>
        public int RunExeAsAdministrator(string path);
        public void OpenFolder(string filePath);
        public void CopyToClipBoard(string path);
        public void CopyFilePathToClipboard(string path);
        public void SaveAs(string path);
        public void Rename(string file_path, string new_name);
        public void Property(string path);
        public UInt64 GetAudioVideoDuration(string path);

        /// <summary>
        /// Extracts the single entry chosen by index and name from the zip file.
        /// </summary>
        public void ExtraTargetZipFile(string zip_path, int target_index, string target_name);
        public void OpenExtractFile(string zip_path);
    }

}
