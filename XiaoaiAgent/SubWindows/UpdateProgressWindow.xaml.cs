/*
 * Shows update download progress and guards closing. Unless Cancel is already set, a close asks
 * through UpdateMessageBox whether to abort; on agreement it tells UpdateService to cancel the
 * update, otherwise the close is refused. ForceClose sets Cancel first, so the window closes
 * without asking.
 */
using XiaoaiAgent.Helper;
using XiaoaiAgent.Services.UI.Instance;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using XiaoaiAgent.Services.UI.Interface;

namespace XiaoaiAgent.SubWindows;

/// <summary>
/// UpdateProgressWindow.xaml 的交互逻辑
/// </summary>
public partial class UpdateProgressWindow : Window
{
    public bool Cancel { get; set; }

    public UpdateProgressWindow()
    {
        InitializeComponent();
    }

    public void SetContent(string version, double now, double total)
    {
        // Truncates: 12.5 of 50 MB gives 1250 / 50 = 25, and 12.9 of 50 gives 25.8, shown as 25.
        var percent = (int)(now * 100 / total);
        content.Text = $"正在下载安装 {version} 版本\n{now:N1}MB / {total:N1}MB（{percent}%）";
        progressBar.Value = percent;
    }

    public void ForceClose()
    {
        Cancel = true;
        Close();
    }
    private void OnDragMove(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            DragMove();
        }
    }

    private void OnTitleMinisize(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    private void OnTitleClose(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnClosing(object sender, CancelEventArgs e)
    {
        if (!Cancel)
        {
            UpdateMessageBox messageBox = new UpdateMessageBox();
            messageBox.SetContent("中断更新", "中断后将会自动删除已下载的内容，下次更新将重新下载");
            messageBox.SetButton2();
            messageBox.ShowDialog();
            if (messageBox.OK)
            {
                // Passes true, as UpdateWindow does when its dialog closes without OK.
                IocHelper.GetService<UpdateService>()?.CancelUpdate(true);
                Cancel = true;
            }
            else
            {
                e.Cancel = true;
            }
        }
    }
}
