using System.Windows.Threading;

namespace System.Windows
{
    // The part of WPF's Application the services read: the one application and its dispatcher.
    public class Application : DispatcherObject
    {
        private static Application current_;

        public static Application Current => current_ ??= new Application();
    }
}
