/*
 * Adds a user account after checking that the password was typed the same twice.
 * SQLiteHelper.AddUser then receives the name and password as entered. The result code picks the
 * message, and the window closes only after a successful insert.
 */
namespace PDUManager
{
    using System.Data.SQLite;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// UserManager.xaml 的交互逻辑
    /// </summary>
    public partial class UserManager : Window
    {
        public UserManager()
        {
            this.InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string usrname = this.Account.Text;
            string passwd = this.Password.Password;
            string passwdv = this.Passwordv.Password;
            if(passwd!=passwdv)
            {
                MessageBox.Show("两次输入密码不一致！");
                return;
            }
            SQLiteHelper sQLiteHelper = new SQLiteHelper();
            // Constraint is reported as an existing user name, and any other non-Ok code points to
            // the log; both leave the window open for another try.
            SQLiteErrorCode result = sQLiteHelper.AddUser(usrname, passwd);
            if (result == SQLiteErrorCode.Ok)
            {
                MessageBox.Show("添加成功!");
            }
            else if (result == SQLiteErrorCode.Constraint)
            {
                MessageBox.Show("用户名已存在!");
                return;
            }
            else
            {
                MessageBox.Show("添加失败!详情请看日志!");
                return;
            }
            this.Close();
        }

    
        void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
