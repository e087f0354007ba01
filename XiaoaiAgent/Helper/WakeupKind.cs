/*
 * Lists the wakeup kinds that IAivsInteractionService.OnWakeup receives.
 */
namespace XiaoaiAgent.Helper
{
    internal enum WakeupKind
    {
        KeyboardOff = 0,
        KeyboardOn = 1,
        Voice = 2,
        None = 3
    }
}
