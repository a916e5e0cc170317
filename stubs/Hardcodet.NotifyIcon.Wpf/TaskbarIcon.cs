// Stand-in for the Hardcodet.NotifyIcon.Wpf package, which the NuGet registry here does not serve.
// It holds only what App.xaml uses (the TaskbarIcon element and its ToolTipText) and shows no tray icon.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// 托盘图标替身：只保存提示文字，不创建系统托盘图标
    /// </summary>
    public class TaskbarIcon : FrameworkElement
    {
        public string ToolTipText { get; set; }
    }
}
