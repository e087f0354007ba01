/*
 * A draggable confirmation dialog for the update flow: callers set title and text, pick one of two
 * button pairs, show it modally, then read OK. Only the OK handler sets OK to true; closing from
 * the title bar or by cancelling leaves it false.
 */
using System.Windows;
using System.Windows.Input;

namespace XiaoaiAgent.SubWindows;

/// <summary>
/// UpdateMessageBox.xaml 的交互逻辑
/// </summary>
public partial class UpdateMessageBox : Window
{
    public bool OK = false;

    public UpdateMessageBox()
    {
        InitializeComponent();
    }

    public void SetContent(string titleText, string contentText)
    {
        title.Text = titleText;
        content.Text = contentText;
    }

    public void SetButton()
    {
        buttonOK.Visibility = Visibility.Visible;
        buttonCancel.Visibility = Visibility.Visible;
        buttonOK2.Visibility = Visibility.Collapsed;
        buttonCancel2.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// UpdateProgressWindow uses this to show the second pair instead of the first.
    /// </summary>
    public void SetButton2()
    {
        buttonOK.Visibility = Visibility.Collapsed;
        buttonCancel.Visibility = Visibility.Collapsed;
        buttonOK2.Visibility = Visibility.Visible;
        buttonCancel2.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Changes only the first pair's OK label, so it has no visible effect after SetButton2.
    /// </summary>
    public void SetButtonOKContent(string content)
    {
        buttonOK.Content = content;
    }
    private void OnDragMove(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            DragMove();
        }
    }

    private void OnTitleClose(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnOK(object sender, RoutedEventArgs e)
    {
        OK = true;
        Close();
    }
    private void OnCancel(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
