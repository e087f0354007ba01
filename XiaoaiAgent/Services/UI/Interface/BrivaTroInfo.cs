using XiaoaiAgent.Helper;

namespace XiaoaiAgent.Services.UI.Interface;

internal class BrivaTroInfo
{
    public string AccessToken { get; set; } = string.Empty;
    public string AccountID { get; set; } = string.Empty;
}
