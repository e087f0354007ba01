/*
 * Result codes for business tasks, with 0 as normal, 1 as cancelled and failures negative.
 * WrongNum keeps the 1, 0 and -1 meanings but not the rest: -2 is IO in TaskResult and no free
 * space in WrongNum.
 */
namespace XiaoaiAgent.Services.Business.Instance
{
    public enum TaskResult
    {
        TaskResult_OtherExcept = -3,
        TaskResult_IOExcept = -2,
        TaskResult_TimeOutOrNoNetwork = -1,
        TaskResult_Normal = 0,
        TaskResult_OperationCanceled = 1
    }

    public enum WrongNum
    {
        OperationCanceled = 1,
        None = 0,
        TimeOutOrNoNetwork = -1,
        NoFreeSpace = -2,
        DownloadIncomplete = -3,
        VerficateFail = -4,
        NoNeedUpdate = -5,
        InstallFail = -6,
        UninstallFail = -7,
        IOFail = -8,
        Wrong = -9
    }
}
