/*
 * Declares the file-operation and search service contracts. IFileOperatorService acts on a single
 * path: open, copy, rename, show properties or extract from a zip. Only RunExeAsAdministrator and
 * GetAudioVideoDuration return values, and the rest return void. Each ISearchService method
 * returns void. It takes a SearchParam for a query, nint lParam values for setting updates, and
 * device ids for per-device search history.
 */
using AISearchCLR;
using System;

namespace RennoRen.Services.Business.Interface
{
    public enum FileOperationResult
    {
        /// <summary>
        /// kSuccess is 0, so the implicit failure codes that follow are 1, 2 and 3.
        /// </summary>
        kSuccess = 0,
        kNotExists, //文件不存在
        kRunExeFail, //打开exe文件失败
        kErrorFileType,
    }


    public interface IFileOperatorService
    {
        void Open(string path);
        void OpenWith(string path);
        int RunExeAsAdministrator(string path);
        void OpenFolder(string filePath);
        void CopyToClipBoard(string path);
        void CopyFilePathToClipboard(string path);
        void SaveAs(string path);
        void Rename(string file_path, string new_name);
        void Property(string path);
        UInt64 GetAudioVideoDuration(string path);
        void ExtraTargetZipFile(string zip_path, int target_index, string target_name);
        void OpenExtractFile(string zip_path);
    }
    public interface ISearchService
    {
        void OnSearch(SearchParam param);
        void OnSearchPathUpdate(nint lParam);
        void OnAiSearchSwitchUpdate(nint lParam);
        void OnAiIndexPathUpdate(nint lParam);
        void OnTimeOfCreateIndexUpdate(nint lParam);
        void OnGetSearchHistories(long query_id, string device_id);
        void AddSearchHistory(string keyword, string device_id);
        void ClearSearchHistory(string device_id);
        void RemoveRecord(string keyword, string device_id);
        void SearchForceByPass(string keyword);
        void SearchMatchPoints(MatchPointsSearchParam param);
    }
}
