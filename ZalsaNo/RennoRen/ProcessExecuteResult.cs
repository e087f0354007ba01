/*
 * Named negative codes for a cancelled elevation prompt and for other failures when running a
 * process.
 */
namespace RennoRen
{
    public enum ProcessExecuteResult
    {
        ProcessExecuteResult_UacCancel = -1000,
        ProcessExecuteResult_OtherExcept = -2000,
    }
}
