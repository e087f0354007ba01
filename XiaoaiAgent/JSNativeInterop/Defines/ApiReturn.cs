namespace XiaoaiAgent.JSNativeInterop.Defines
{
    //接口返回码
    public enum ApiReturn
    {
        /// <summary>
        /// Sent as int codes in replies to the page: 0 for success, 1 for error.
        /// </summary>
        Success = 0,
        Error = 1,
    }
}
