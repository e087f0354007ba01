/*
 * Static helpers that let other code reach the search main window. The window title is the address
 * for copy-data messages. The two Send methods each pair their text with a message ID from the
 * MainHelper base and send it to that title. ShowMainWindow restores and raises the window on the
 * UI thread.
 */
using MiSmartShareClrWrapper.CommonSpace;
using ZalsaNo.Pages;
using RennoRen.Helper;

namespace ZalsaNo.Helper
{
    internal class AISearchMainHelper : MainHelper
    {
        public static string GetMainWindowTitle()
        {
            //MainWindow的发送和接受消息的窗口标题
            return ZalsaNo.Strings.Resource.BratelixAISearch;
        }

        //添加一个打开文件搜索窗口消息
        public static void SendShowWindowMsg(string message)
        {
            SendMsgToWindow(message, kCopyDataSearchFileOpenWindowMsgID, GetMainWindowTitle());
        }

        //发送模糊搜索消息
        public static void SendNLSearchMsg(string query)
        {
            // Same route as SendShowWindowMsg, but the search message ID tells the receiver to
            // treat the text as a query.
            SendMsgToWindow(query, kCopyDataSearchFileSearchMsgID, GetMainWindowTitle());
        }

        public static void ShowMainWindow()
        {
            // Invoke runs the block synchronously on the UI thread, so callers on any thread can
            // use this method and it returns only after the window is shown.
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                ((MainWindow)App.Current.MainWindow).ShowContent(0);
                App.Current.MainWindow.Show();
                App.Current.MainWindow.WindowState = System.Windows.WindowState.Normal;
                // Setting Topmost to true and then straight back to false lifts the window above
                // others without leaving it pinned always-on-top.
                App.Current.MainWindow.Topmost = true;
                App.Current.MainWindow.Topmost = false;
                App.Current.MainWindow.Activate();
                ((MainWindow)App.Current.MainWindow).PrintMainWindowPosition();
                ((MainWindow)App.Current.MainWindow).ForceActivateMainWindow();
            }));
        }
    }
}
