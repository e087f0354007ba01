/*
 * Contract for the search back end: running searches, search history keyed by device id, and
 * updates that arrive as raw native pointers.
 */
using AISearchCLR;

namespace RennoRen.Services.Business.Interface
{
    public interface ISearchService
    {
        void OnSearch(SearchParam param);
        /// <summary>
        /// The update methods take the raw lParam of a native message.
        /// </summary>
        void OnSearchPathUpdate(IntPtr lParam);
        void OnAiSearchSwitchUpdate(IntPtr lParam);
        void OnAiIndexPathUpdate(IntPtr lParam);
        void OnTimeOfCreateIndexUpdate(IntPtr lParam);
        void OnGetSearchHistories(long query_id, string device_id);
        void AddSearchHistory(string keyword, string device_id);
        void ClearSearchHistory(string device_id);
        void RemoveRecord(string keyword, string device_id);
        void SearchForceByPass(string keyword);
        void SearchMatchPoints(MatchPointsSearchParam param);
    }
}
