/*
 * Startup page that sets the main window title when it loads, using the same title that
 * AISearchMainHelper uses to send messages to the window.
 */
using System.Windows.Controls;

namespace ZalsaNo.Pages
{
    /// <summary>
    /// ColdBootPage.xaml 的交互逻辑
    /// </summary>
    public partial class ColdBootPage : Page
    {
        public ColdBootPage()
        {
            InitializeComponent();

            Loaded += ColdBootPage_Loaded;
        }

        private void ColdBootPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            //为了给个窗口标题，供web发命令给native，native发消息给web,
            App.Current.MainWindow.Title = ZalsaNo.Helper.AISearchMainHelper.GetMainWindowTitle();
        }
    }
}
