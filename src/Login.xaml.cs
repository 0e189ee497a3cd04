/*
 * Handles the sign-in page. It first checks that the chosen database file exists, then looks up
 * the typed username in tblusers and compares the Base64 form of the typed password with that row.
 * On success it copies the user's print settings and the company name into MainWindow, navigates
 * to FrontPage, shows the menu and starts idle checking. The forgot-password link looks up the
 * same user and passes its security questions, answers and stored password to the ForgotPassword
 * page. Database failures are reported through the mbx dialog in dbError.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace EasyInvoice
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : Page
    {
        /// <summary>
        /// The owning window, whose menu, title and user label this page shows, hides or sets.
        /// </summary>
        MainWindow mainWindow;

        public Login(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
        }

        /// <summary>
        /// Reads the company with CoID 1 for the window title; when the query yields null or no
        /// rows, the fixed default name is returned instead. Exceptions are not caught here, so
        /// during login they reach the caller's catch block.
        /// </summary>
        private string CompanyName()
        {
            DataTable dt = dbSqlite.ExecuteReader("SELECT * FROM tblcompany WHERE CoID=1;");
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    return dt.DefaultView[0]["CoName"].ToString();
                }
            }
            return "POS Solutions Lite";
        }

        /// <summary>
        /// Checks in two steps: the SQL query finds rows by username only, and an in-memory
        /// DataTable filter then requires the username and encoded password to match together.
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            //if no active database, ask to choose db file
            if (System.IO.File.Exists(Properties.Settings.Default.DBFile) == false)
            {
                dbError();
                return;
            }

            // Single quotes are doubled so a name such as O'Neil stays one string literal, both in
            // the SQL text and in the DataTable filter below.
            string username = txtUsername.Text.Replace("'", "''");
            String sqlSelect = "SELECT * FROM tblusers WHERE Username = '" + username + "';";
            // The finally block clears the wait cursor, so every return path inside the try
            // restores the normal cursor, including the invalid-username one.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // Cleared before the lookup, so it is false after every attempt, whether the login
                // succeeds or not.
                MainWindow.processLogOff = false;

                DataTable dt = dbSqlite.ExecuteReader(sqlSelect);

                if (dt == null || dt.Rows.Count == 0)
                {
                    txtWrongOrForgot.Text = "Username is invalid. Please try again.";
                    stackWrongOrForgot.Visibility = Visibility.Visible;
                    return;
                }

                // Makes the Select filter compare strings case-sensitively, so "Admin" and
                // "admin", or passwords that differ only in case, do not match.
                dt.CaseSensitive = true;
                // Passwords are compared as the Base64 text of their UTF-8 bytes, so "abc" becomes
                // "YWJj". Base64 output contains no single quote, so it cannot end the filter
                // literal early. Exactly one row must match; zero or several rows count as a wrong
                // password.
                var rows = dt.Select("Username='" + username + "' AND UserPassword='" + Base64Encode(txtPassword.Password) + "'");
                if (rows.Count() == 1)
                {
                    // Stores the session state that other pages read from MainWindow's static
                    // fields, before navigating away.
                    MainWindow.accessMenu = 1;
                    this.mainWindow.txtUser.Text = this.txtUsername.Text;
                    MainWindow.ActiveUser = this.txtUsername.Text;
                    this.mainWindow.Title = "  " + this.CompanyName();
                    MainWindow.PaperSize = rows[0]["PaperSize"].ToString();
                    MainWindow.ThermalSize = rows[0]["ThermalSize"].ToString();
                    MainWindow.PrintHeader = rows[0]["PrintHeader"].ToString();
                    MainWindow.PrintFooter = rows[0]["PrintFooter"].ToString();
                    this.NavigationService.Navigate(new FrontPage(this.mainWindow));
                    this.mainWindow.dockMenu.Visibility = Visibility.Visible;
                    this.mainWindow.Items.Visibility = Visibility.Visible;
                    this.mainWindow.CheckIdle();
                }
                else
                {
                    txtWrongOrForgot.Text = "Wrong password. Please check and try again.";
                    stackWrongOrForgot.Visibility = Visibility.Visible;
                    txtPassword.Focus();
                }
            }
            catch (Exception)
            {
                // Any exception from the query or from applying the user's settings is reported as
                // a missing database, whatever its actual cause.
                dbError();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Shows the no-database message in a modal mbx dialog; errors while showing it are
        /// swallowed so the calling handler can carry on.
        /// </summary>
        private void dbError()
        {
            try
            {
                mbx dbMessage = new mbx();
                string msg = "No database is attached.\nPlease select a valid database or create a new one.";
                dbMessage.Height = 260;
                dbMessage.ShowMessage(msg, "Database", mbx.buttons.Ok);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the Base64 text of the string's UTF-8 bytes, which is the form compared with
        /// UserPassword. A null argument makes GetBytes throw.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        private void linkExit_Click(object sender, RoutedEventArgs e)
        {
            // Closes the connection before the application shuts down.
            dbSqlite.CloseConnection();
            Application.Current.Shutdown();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Hides the main menu while no one is signed in; a successful login makes it visible
            // again.
            mainWindow.dockMenu.Visibility = Visibility.Collapsed;
            mainWindow.Items.Visibility = Visibility.Collapsed;
            txtUsername.Focus();

            // Each RemoveBackEntry call drops the most recent journal entry, so the loop empties
            // the back stack and no earlier page can be reached by going back.
            while (NavigationService != null && NavigationService.CanGoBack)
            {
                NavigationService?.RemoveBackEntry();
            }
        }

        private void txtUsername_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key in the username box hides the message from the last attempt.
            if (stackWrongOrForgot.Visibility == Visibility.Visible)
            {
                stackWrongOrForgot.Visibility = Visibility.Hidden;
            }
        }

        private void linkForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            // Checks the username field first and the database file second.
            if (string.IsNullOrEmpty(txtUsername.Text))
            {
                txtWrongOrForgot.Text = "Please fill in the username field first.";
                stackWrongOrForgot.Visibility = Visibility.Visible;
                return;
            }

            if (System.IO.File.Exists(Properties.Settings.Default.DBFile) == false)
            {
                dbError();
                return;
            }
            DataTable dt;
            try
            {
                dt = dbSqlite.ExecuteReader("SELECT * FROM tblusers;");
            }
            catch (Exception)
            {
                dbError();
                return;
            }
            // Matches the name in memory against all users; unlike the login check, CaseSensitive
            // is not set here.
            var rows = dt.Select("Username='" + txtUsername.Text.Replace("'", "''") + "'");
            if (rows.Count() == 1)
            {
                //if Username exist Display forgotPassword page
                string q1 = rows[0]["Q1"].ToString();
                string a1 = rows[0]["A1"].ToString();
                string q2 = rows[0]["Q2"].ToString();
                string a2 = rows[0]["A2"].ToString();
                string p = rows[0]["UserPassword"].ToString();

                // The order q1, a1, q2, a2, password is the layout that ForgotPassword receives.
                string[] info = new string[] { q1, a1, q2, a2, p };

                // Clears menu access and the active user before leaving for the recovery page.
                MainWindow.accessMenu = 0;
                MainWindow.ActiveUser = "Unknown";
                NavigationService.Navigate(new User.ForgotPassword(info));
            }
            else
            {
                txtWrongOrForgot.Text = "User: " + txtUsername.Text + " does not exist!.";
                stackWrongOrForgot.Visibility = Visibility.Visible;
            }
        }

        private void Database_Click(object sender, RoutedEventArgs e)
        {
            // Opens the database file chooser modally; the handler waits until it closes.
            DatabaseFile dbWindow = new DatabaseFile();
            dbWindow.ShowDialog();
        }
    }
}
