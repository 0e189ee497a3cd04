using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace EasyInvoice
{
    /// <summary>
    /// Interaction logic for Relogin.xaml. The idle lock asks the current user for the password
    /// again. Only the right password resumes the session; closing it any other way logs off.
    /// </summary>
    public partial class Relogin : Window
    {
        public Relogin()
        {
            InitializeComponent();
            MainWindow.processLogOff = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtMessage.Text = "The session of " + MainWindow.ActiveUser + " was locked after a minute without input. Enter the password to go on.";
            txtPassword.Focus();
        }

        private void btnUnlock_Click(object sender, RoutedEventArgs e)
        {
            DataTable dt = dbSqlite.ExecuteReader("SELECT UserPassword FROM tblusers WHERE Username = @user;",
                new Dictionary<string, object> { ["@user"] = MainWindow.ActiveUser });
            if (dt.Rows.Count == 1 && dt.Rows[0]["UserPassword"].ToString() == Login.Base64Encode(txtPassword.Password))
            {
                MainWindow.processLogOff = false;
                Close();
                return;
            }
            txtWrong.Visibility = Visibility.Visible;
            txtPassword.Focus();
        }

        private void linkLogOff_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.processLogOff = true;
            Close();
        }
    }
}
