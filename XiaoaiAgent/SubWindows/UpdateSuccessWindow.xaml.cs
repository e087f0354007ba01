/*
 * Tells the user that a version finished downloading and that a restart completes the upgrade. Its
 * OK button restarts the app through App.Current.Restart; the close button only closes the window.
 */
using System.Windows;
using System.Windows.Input;

namespace XiaoaiAgent.SubWindows;

/// <summary>
/// UpdateSuccessWindow.xaml 的交互逻辑
/// </summary>
public partial class UpdateSuccessWindow : Window
{
    public UpdateSuccessWindow()
    {
        InitializeComponent();
    }

    public void SetContent(string version)
    {
        content.Text = $"下载成功（版本 {version}）\n重启软件完成升级";
    }

    private void OnDragMove(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            DragMove();
        }
    }

    /// <summary>
    /// Minimizes rather than closes, so the restart button stays reachable.
    /// </summary>
    private void OnTitleMinisize(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    private void OnTitleClose(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnOK(object sender, RoutedEventArgs e)
    {
        App.Current.Restart();
    }
}
