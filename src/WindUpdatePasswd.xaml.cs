/*
 * Changes a user's password after checking that the new password differs from the old one and was
 * typed the same twice. Both the old and new passwords go through PublicFunc.MD5Encrypt64 before
 * UpDateUserPassWord, so the helper receives only the encoded values. The window closes only when
 * the update returns Ok.
 */
namespace PDUManager
{
    using System.Data.SQLite;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// WindUpdatePasswd.xaml 的交互逻辑
    /// </summary>
    public partial class WindUpdatePasswd : Window
    {
        public WindUpdatePasswd()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string username = this.Account.Text;
            string passwordold = this.Password.Password;
            string passwordnew = this.PasswordNew.Password;
            string passwordnewver = this.PasswordVer.Password;
            // Compares the plain texts before encoding; equal texts would also encode equal.
            if(passwordnew == passwordold)
            {
                MessageBox.Show("新密码不能和原密码相同!");
                return;
            }
            if (passwordnew != passwordnewver)
            {
                MessageBox.Show("两次输入密码不一致!");
                return;
            }
            SQLiteHelper sQLiteHelper = new SQLiteHelper();
            // Error is shown as a wrong user name or old password, and other failures point to the
            // log; both keep the window open.
            SQLiteErrorCode result = sQLiteHelper.UpDateUserPassWord(username, PublicFunc.MD5Encrypt64(passwordold), PublicFunc.MD5Encrypt64(passwordnew));
            if (result == SQLiteErrorCode.Ok)
            {
                MessageBox.Show("修改成功!");
            }
            else if(result == SQLiteErrorCode.Error)
            {
                MessageBox.Show("原用户名或密码错误!");
                return;
            }
            else
            {
                MessageBox.Show("修改失败!详情请看日志!");
                return;
            }
            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

       
    }
}
