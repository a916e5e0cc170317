/*
 * Dialog that lists the custom operations stored in SQLite and lets the user add or delete them.
 * Each change goes through a fresh SQLiteHelper, then LoadCustomOper rereads the whole table and
 * rebinds the grid, so ListCustomOper mirrors the database after every step. Adding checks the
 * name and the limit against that in-memory list, builds the outlet list from eight check boxes,
 * and stores the result.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PDUManager
{
    /// <summary>
    /// CustomWindow.xaml 的交互逻辑：定义主窗口的自定义操作按钮
    /// </summary>
    public partial class CustomWindow : Window
    {
        /// <summary>
        /// 主窗口只有 5 个自定义按钮
        /// </summary>
        public const int nMaxCustom = 5;

        public ObservableCollection<CustomOper> ListCustomOper;

        public CustomWindow()
        {
            InitializeComponent();
            LoadCustomOper();
        }

        private void LoadCustomOper()
        {
            SQLiteHelper m_SQLiteHelper = new SQLiteHelper();
            ListCustomOper = m_SQLiteHelper.GetAllCustomOper();
            // Each reload creates a new collection, so the grid must be pointed at it again.
            GridList.ItemsSource = ListCustomOper;
        }

        /// <summary>
        /// 添加自定义操作
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            string sName = txtName.Text.Trim();
            if (string.IsNullOrEmpty(sName))
            {
                MessageBox.Show("名称不能为空!");
                return;
            }
            // The name comparison is exact and case-sensitive, and it checks the loaded list, not
            // the database.
            if (ListCustomOper.Any(c => c.Name == sName))
            {
                MessageBox.Show("名称已存在!");
                return;
            }
            if (ListCustomOper.Count >= nMaxCustom)
            {
                MessageBox.Show("最多添加5个自定义操作!");
                return;
            }

            List<string> ls = new List<string>();
            CheckBox[] listChk = { chk1, chk2, chk3, chk4, chk5, chk6, chk7, chk8 };
            for (int i = 0; i < listChk.Length; i++)
            {
                if (listChk[i].IsChecked == true)
                {
                    // Check box i maps to outlet i+1, so ticking chk1 and chk3 gives "1" and "3",
                    // which are stored below as "1,3".
                    ls.Add((i + 1).ToString());
                }
            }
            if (ls.Count <= 0)
            {
                MessageBox.Show("未选则插口");
                return;
            }

            CustomOper oper = new CustomOper();
            oper.Name = sName;
            // The first command entry stores Cmd 1, and any other choice stores 0.
            oper.Cmd = cmbCmd.SelectedIndex == 0 ? 1 : 0;
            oper.Socks = string.Join(",", ls.ToArray());
            SQLiteHelper m_SQLiteHelper = new SQLiteHelper();
            m_SQLiteHelper.AddCustomOper(oper);
            LoadCustomOper();
        }

        /// <summary>
        /// 删除自定义操作
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The row's button carries its CustomOper as DataContext, and any other sender is
            // ignored.
            CustomOper oper = ((Button)sender).DataContext as CustomOper;
            if (oper == null)
                return;

            SQLiteHelper m_SQLiteHelper = new SQLiteHelper();
            m_SQLiteHelper.DeleteCustomOper(oper);
            LoadCustomOper();
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller.
            this.DialogResult = true;
        }

        private void gridhead_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                this.DragMove();
        }
    }
}
