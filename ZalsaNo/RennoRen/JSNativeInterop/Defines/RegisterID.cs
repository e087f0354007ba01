/*
 * Process-wide static slots holding long message ids, each starting at -1 until assigned; they are
 * plain fields with no locking.
 */
namespace RennoRen.JSNativeInterop.Defines
{
    public class RegisterID
    {
        public static long RegisterIntentId = -1;
        public static long RegisterSessionNotifyId = -1;

        public static long RegisterGetOfflineLargeModelStatusId = -1;
        public static long RegisterAiSearchSwitchStatusId = -1;
        public static long RegisterAiModelStatusId = -1;
        public static long RegisterAiSearchNoteSwitchStatusId = -1;
    }
}
