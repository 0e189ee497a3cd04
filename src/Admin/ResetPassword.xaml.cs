/*
 * Updates the stored password for a typed user name once the new password is entered twice the
 * same. The change handler checks the match, counts rows with that name and updates only when
 * exactly one exists. The password is stored as Base64 of its UTF-8 bytes, and any exception shows
 * in a message box.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace EasyInvoice.Admin
{
    /// <summary>
    /// Interaction logic for ResetPassword.xaml
    /// </summary>
    public partial class ResetPassword : Window
    {
        public ResetPassword()
        {
            InitializeComponent();
        }

        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (txtPassword.Password != txtRetypePassword.Password)
                {
                    MessageBox.Show("Passwords don't match. Please try again.", "Admin", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Doubling single quotes keeps the name inside the SQL string literal; a count of
                // zero or above one goes to the error message.
                if (dbSqlite.ExecuteScalar<int>($"SELECT COUNT(*) FROM tblusers WHERE Username = '{txtUsername.Text.Replace("'", "''")}';") == 1)
                {
                    dbSqlite.ExecuteNonQuery($"UPDATE tblusers SET UserPassword='{Base64Encode(txtPassword.Password)}' WHERE Username='{txtUsername.Text.Replace("'", "''")}';");

                    btnCancel.Content = "Close";
                    
                    txtNotify.Text = "Password has been modified successfully.";
                    // The clear runs on a background continuation after two seconds, so it must go
                    // through the Dispatcher.
                    Task.Delay(2000).ContinueWith(_ =>
                    {
                        //accessing UI elements marshalled to the Dispatcher thread
                        this.Dispatcher.Invoke(() =>
                        {
                            txtNotify.Text = "";
                        });
                    }
                    );
                }
                else
                {
                    MessageBox.Show("Please check username and try again.", "Admin", MessageBoxButton.OK, MessageBoxImage.Error);

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// "abc" gives bytes 61 62 63 and returns "YWJj"; empty input returns an empty string.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

       

    }
}
