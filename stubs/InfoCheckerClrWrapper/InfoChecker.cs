// Stand-in for InfoCheckerClrWrapper (the maker's integrity check of the installation and of the
// wake-up support). Plain: the check finds nothing wrong, so MiInfoCheckerUICLRWrapper.OnFail is
// never called, and wake-up is reported supported.
namespace InfoCheckerClrWrapper
{
    public interface MiInfoCheckerUICLRWrapper
    {
        void OnFail();
    }

    public class InfoCheckerBusinessCLRWrapper
    {
        private static readonly InfoCheckerBusinessCLRWrapper instance_ = new();
        private readonly object lock_ = new();
        private MiInfoCheckerUICLRWrapper ui_;

        public static InfoCheckerBusinessCLRWrapper GetInstance() => instance_;

        public void SetMiInfoCheckerUICLRWrapperPtr(MiInfoCheckerUICLRWrapper ui)
        {
            lock (lock_)
            {
                ui_ = ui;
            }
        }

        public bool HandleCheckWakeup()
        {
            return true;
        }
    }
}
