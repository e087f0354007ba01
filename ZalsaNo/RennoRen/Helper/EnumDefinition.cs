namespace RennoRen.Helper
{
    /// <summary>
    /// Explicit values keep each member's number fixed even if members are reordered.
    /// </summary>
    public class EnumDefinition
    {
        public enum NotifyToastType
        {
            CommonNotifyType = 0,
            LongContentType = 1,
            FirstCloseType = 2,

        }

        public enum ToastButtonStyle
        {
            kGrayBlackButton = 0,
            kBlueWhiteButton = 1,
            kRedWhilteButton = 2,
        }
    }
}
