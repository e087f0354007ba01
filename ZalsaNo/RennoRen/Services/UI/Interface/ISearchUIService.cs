/*
 * Search UI contract: native search callbacks, a managed result event, error replies and a stored
 * count callback id.
 */
using AISearchCLR;
using RennoRen.JSNativeInterop.Defines;

namespace RennoRen.Services.UI.Interface
{
    interface ISearchUIService : SearchUICLRWrapper, IBaseUIService
    {
        //event
        event Action<SearchRes>? OnSearchResultEvent;
        void ReturnSearchErrorResponse(Int64 lQueryId, SearchError searchErr);
        void SetRegisterIndexFilesCountID(Int64 id);
    }
}
