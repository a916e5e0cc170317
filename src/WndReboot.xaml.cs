/*
 * Modal dialog that reads an interval of at least 12 and a repeat count, and collects the bit
 * value of each checked box as a separate list entry rather than summing them. A ninth checkbox
 * checks or clears the other eight at once. After OK validates the input and sets DialogResult,
 * the caller reads nTimeSpan, nTimes and listCmd.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace PDUManager
{
	/// <summary>
	/// WndReboot.xaml 的交互逻辑
	/// </summary>
	public partial class WndReboot : Window
	{
		public WndReboot()
		{
			InitializeComponent();
		}
		public int nTimeSpan=12;
		public int nTimes=1;
		public List<int> listCmd = new List<int>();

		/// <summary>
		/// Returns true only for an unmodified digit, Delete, Backspace, Left, Right or period;
		/// every other press is marked Handled and never reaches the text box.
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

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (!int.TryParse(txtSpan.Text, out nTimeSpan)) nTimeSpan = 0;
			if (nTimeSpan < 12)
			{
				MessageBox.Show("时间间隔不能低于12秒!");
				return;
			}
			if (!int.TryParse(txtTimes.Text, out nTimes)) nTimes = 0;
			if (nTimes < 1)
			{
				MessageBox.Show("执行次数不少于1次!");
				return;
			}
			// Entries follow checkbox order, one power of two each, so checking boxes 2 and 4
			// yields [2, 8].
			if (chk1.IsChecked == true)
			{
				listCmd.Add(1);
			}
			if (chk2.IsChecked == true)
			{
				listCmd.Add(2);
			}
			if (chk3.IsChecked == true)
			{
				listCmd.Add(4);
			}
			if (chk4.IsChecked == true)
			{
				listCmd.Add(8);
			}
			if (chk5.IsChecked == true)
			{
				listCmd.Add(16);
			}
			if (chk6.IsChecked == true)
			{
				listCmd.Add(32);
			}
			if (chk7.IsChecked == true)
			{
				listCmd.Add(64);
			}
			if (chk8.IsChecked == true)
			{
				listCmd.Add(128);
			}
			this.DialogResult = true;
		}

		private void txtSpan_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// A rejected key already has Handled set, so the message appears and the character is
			// not inserted.
			if (!isInputNumber(e))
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

		private void Chk9_Click(object sender, RoutedEventArgs e)
		{
			// IsChecked is nullable, so an indeterminate chk9 falls into the else branch and
			// clears all eight boxes.
			if (chk9.IsChecked == true)
			{
				chk1.IsChecked = true;
				chk2.IsChecked = true;
				chk3.IsChecked = true;
				chk4.IsChecked = true;
				chk5.IsChecked = true;
				chk6.IsChecked = true;
				chk7.IsChecked = true;
				chk8.IsChecked = true;
			}
			else
			{
				chk1.IsChecked = false;
				chk2.IsChecked = false;
				chk3.IsChecked = false;
				chk4.IsChecked = false;
				chk5.IsChecked = false;
				chk6.IsChecked = false;
				chk7.IsChecked = false;
				chk8.IsChecked = false;
			}
		}
	}
}
