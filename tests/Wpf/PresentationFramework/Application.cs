using System.Windows.Threading;

namespace System.Windows
{
    // The part of WPF's Application the services read: the running application, its dispatcher
    // and main window. A test sets Current to the program's App.
    public class Application : DispatcherObject
    {
        /// <summary>
        /// Settable so a test can put the program's App in place; null until then.
        /// </summary>
        public static Application Current { get; set; }

        public Window MainWindow { get; set; }

        public void Shutdown()
        {
        }
    }

    public class Window : DispatcherObject
    {
        /// <summary>
        /// A window starts visible; only Hide and Show change this.
        /// </summary>
        public bool IsVisible { get; private set; } = true;

        public void Hide()
        {
            IsVisible = false;
        }

        public void Show()
        {
            IsVisible = true;
        }
    }
}
