/*
 * Search intent, error and query-mode codes; SearchError_Folder_NO_EXSIT takes the implicit value
 * 1.
 */
namespace RennoRen.JSNativeInterop.Defines
{
    public enum IntentEnum
    {
        kOpenAISearchAndSearch = 100,
    }
    public enum SearchError
    {
        SearchError_NO = 0,
        SearchError_Folder_NO_EXSIT,
    }
    public enum QueryMode { Request = 0, Cancel = 1 }
}
