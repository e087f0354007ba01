/*
 * A single call that returns the directory string for web resources.
 */
namespace XiaoaiAgent.Services.UI.Interface
{
    internal interface IWebHotFixServiceInterface
    {
        string GetWebResDir();
    }
}
