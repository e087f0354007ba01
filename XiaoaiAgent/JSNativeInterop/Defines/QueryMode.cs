/*
 * Marks a query as a request or its cancel; RennoRen declares an identical enum.
 */
namespace XiaoaiAgent.JSNativeInterop.Defines
{
    public enum QueryMode { Request = 0, Cancel = 1 }
}
