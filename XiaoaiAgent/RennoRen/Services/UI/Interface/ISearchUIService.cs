/*
 * Adds to SearchUICLRWrapper a SearchRes event, an error reply keyed by query id that carries a
 * SearchError, and a setter for the index-files-count id.
 */
using AISearchCLR;
using RennoRen.JSNativeInterop.Defines;

namespace RennoRen.Services.UI.Interface
{
    interface ISearchUIService : SearchUICLRWrapper, IBaseUIService
    {
        public event System.Action<SearchRes> OnSearchResultEvent;
        public void ReturnSearchErrorResponse(long lQueryId, SearchError searchErr);
        public void SetRegisterIndexFilesCountID(long id);
    }
}
