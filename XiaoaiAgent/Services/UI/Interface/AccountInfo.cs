/*
 * Holds an account's access token and ID, both empty strings until set.
 */
using XiaoaiAgent.Helper;

namespace XiaoaiAgent.Services.UI.Interface;

internal class AccountInfo
{
    public string AccessToken { get; set; } = string.Empty;
    public string AccountID { get; set; } = string.Empty;
}
