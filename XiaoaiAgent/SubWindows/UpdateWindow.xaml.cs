/*
 * Offers an available update with its changelog. Choosing OK asks UpdateService for the package
 * and sets OK; any other close makes OnClosed cancel the update. The OK flag therefore decides,
 * once the window has closed, whether the update goes ahead.
 */
using System;
using XiaoaiAgent.Helper;
using System.Windows;
using System.Windows.Input;
using XiaoaiAgent.Services.UI.Instance;

namespace XiaoaiAgent.SubWindows;

/// <summary>
/// UpdateWindow.xaml 的交互逻辑
/// </summary>
public partial class UpdateWindow : Window
{
    private bool OK;

    public UpdateWindow()
    {
        InitializeComponent();
    }

    public void SetConent(string version, string changeLog)
    {
        currentVersion.Text = $"当前版本 {LocalSettingsHelper.XiaoaiAgentVersion}";
        title.Text = "更新版本：" + version;
        // Falls back to UpdateService's default text only when the changelog is null; an empty
        // string is shown as is.
        content.Text = changeLog ?? UpdateService.cDefaultChangeLog;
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

    private void OnCancel(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnOK(object sender, RoutedEventArgs e)
    {
        IocHelper.GetService<UpdateService>()?.RequestPackage(false);
        // Set before Close because WPF raises Closed during Close, so OnClosed must already see
        // it.
        OK = true;
        Close();
    }

    private void OnClosed(object sender, EventArgs e)
    {
        if (!OK)
        {
            IocHelper.GetService<UpdateService>()?.CancelUpdate(true);
        }
    }
}
