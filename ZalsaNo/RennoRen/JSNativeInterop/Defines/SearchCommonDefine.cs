/*
 * Shared codes for web search messages: the query mode flag, special intent ids and search error
 * values.
 */
namespace RennoRen.JSNativeInterop.Defines
{
    //query mode: 0(初始化query) 1(cancel 以前的query)
    public enum QueryMode
    {
        Request = 0,
        Cancel = 1,
    };

    public enum IntentEnum
    {
        /// <summary>
        /// Set to 100, apart from the other enums' values that start at 0.
        /// </summary>
        kOpenAISearchAndSearch = 100, //特殊目的：唤起AI搜索窗口，并搜索某关键词
    }

    public enum SearchError
    {
        SearchError_NO = 0,
        SearchError_Folder_NO_EXSIT, //搜索目录不存在
    };
}
