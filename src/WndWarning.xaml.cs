/*
 * Warning window that binds to itself: the constructor sets DataContext to this, and WarInfo and
 * WavPath raise PropertyChanged so bound elements refresh. Callers set nWavIndex to choose the
 * sound file and WarInfo for the message text. Dragging the header moves the window, and the
 * return button closes it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace PDUManager
{
	/// <summary>
	/// WndWarning.xaml 的交互逻辑
	/// </summary>
	public partial class WndWarning : Window,INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		public WndWarning()
		{
			InitializeComponent();
			this.DataContext = this;
			SetWavPath();
		}

		/// <summary>
		/// Picks WavPath from nWavIndex: in the constructor (door.wav) and again each time the caller sets nWavIndex.
		/// </summary>
		private void SetWavPath()
		{
			// Only indices 0 to 2 map to a file; any other index leaves WavPath at its previous
			// value.
			if (nWavIndex == 0) 
			{
				WavPath = AppDomain.CurrentDomain.BaseDirectory + "audio/door.wav"; 
			}
			else if (nWavIndex==1)
			{
				WavPath = AppDomain.CurrentDomain.BaseDirectory + "audio/smoke.wav"; 
			}
			else if (nWavIndex == 2)
			{
				WavPath = AppDomain.CurrentDomain.BaseDirectory + "audio/water.wav"; 
			}
		}

		private string warInfo;

		private string wavPath;

		private int wavIndex;

		public int nWavIndex
		{
			get
			{
				return wavIndex;
			}
			set
			{
				wavIndex = value;
				SetWavPath();
			}
		}
		private void btnReturn_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void gridhead_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// DragMove is called only while the left button is held, because calling it at any
			// other time throws.
			if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
			{
				this.DragMove();
			}
		}

		public void RaisePropertyChange(string propertyName)
		{
			// The call is skipped when nothing has subscribed, since invoking a null event would
			// throw.
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		public string WarInfo
		{
			get
			{
				return warInfo;
			}
			set
			{
				if (value != this.warInfo)
				{
					this.warInfo = value; this.RaisePropertyChange("WarInfo");
				}
			}
		}

		public string WavPath
		{
			get
			{
				return wavPath;
			}
			set
			{
				if (value != wavPath)
				{
					wavPath = value;
					this.RaisePropertyChange("WavPath");
				}
			}
		}
	}
}
