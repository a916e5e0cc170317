/*
 * Modal dialog that reads an interval and a repeat count from two text boxes and folds eight
 * checkboxes into one bitmask. The PreviewKeyDown handlers let only digits and editing keys reach
 * the boxes. The OK handler validates the input, fills the public fields and sets DialogResult,
 * after which the caller reads nTimeSpan, nTimes and nCmd.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PDUManager
{
	/// <summary>
	/// WndOnOffLoop.xaml 的交互逻辑
	/// </summary>
	public partial class WndOnOffLoop : Window
	{
		/// <summary>
		/// Returns true only for an unmodified digit, Delete, Backspace, Left, Right or period; any
		/// other press, including an allowed key with Shift or Ctrl, is marked Handled so the text
		/// box never receives it.
		/// </summary>
		public static bool isInputNumber(System.Windows.Input.KeyEventArgs e)
		{
			if (((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)) ||
					   e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.OemPeriod)
			{
				// 检查是否同时按下了其他修饰键
				if (e.KeyboardDevice.Modifiers != ModifierKeys.None) // 如果按下修饰键
				{
					e.Handled = true; // 将此按键标记为已处理
				}
				else
				{
					return true;
				}
			}
			else
			{
				e.Handled = true; // 取消文本框对此按键的处理
			}
			return false;
		}
		public WndOnOffLoop()
		{
			InitializeComponent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Text that does not parse, including a typed period such as 4.5, becomes 0 and so
			// fails the minimum of 5.
			if (!int.TryParse(txtSpan.Text, out nTimeSpan)) nTimeSpan = 0;
			if (nTimeSpan<5)
			{
				MessageBox.Show("时间间隔不能低于5秒!");
				return;
			}
			if (!int.TryParse(txtTimes.Text, out nTimes)) nTimes = 0;
			if (nTimes < 1)
			{
				MessageBox.Show("执行次数不少于1次!");
				return;
			}
			if (chk1.IsChecked == true)
			{
				// Checkbox k adds bit 2^(k-1), so checking boxes 1 and 3 gives 1 + 4 = 5.
				nCmd += (int)Math.Pow(2, 0);
			}
			if (chk2.IsChecked == true)
			{
				nCmd += (int)Math.Pow(2, 1);
			}
			if (chk3.IsChecked == true)
			{
				nCmd += (int)Math.Pow(2, 2);
			}
			if (chk4.IsChecked == true)
			{
				nCmd += (int)Math.Pow(2, 3);
			}
			if (chk5.IsChecked == true)
			{
				nCmd += (int)Math.Pow(2, 4);
			}
			if (chk6.IsChecked == true)
			{
				nCmd += (int)Math.Pow(2, 5);
			}
			if (chk7.IsChecked == true)
			{
				nCmd += (int)Math.Pow(2, 6);
			}
			if (chk8.IsChecked == true)
			{
				nCmd += (int)Math.Pow(2, 7);
			}
			this.DialogResult = true;
		}

		public int nCmd;
		public int nTimeSpan=5;
		public int nTimes=1;

		private void txtSpan_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if(!isInputNumber(e))
			{
				MessageBox.Show("请输入数字！");
			}
		}

		private void txtTimes_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (!isInputNumber(e))
			{
				MessageBox.Show("请输入数字！");
			}
		}
	}
}
