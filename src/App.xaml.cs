using System.Windows;

namespace PDUManager
{
	/// <summary>
	/// App.xaml 的交互逻辑
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// 启动事件
		/// </summary>
		/// <param name="e"></param>
		protected override void OnStartup(StartupEventArgs e)
		{
			// Fetching the resource creates the tray icon declared in App.xaml. FindResource
			// throws if "Taskbar" is missing.
			this._taskbar = (Hardcodet.Wpf.TaskbarNotification.TaskbarIcon)this.FindResource("Taskbar");
		}
		//托盘control
		private Hardcodet.Wpf.TaskbarNotification.TaskbarIcon _taskbar;
	}
}
