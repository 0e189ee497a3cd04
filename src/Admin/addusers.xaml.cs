/*
 * Lets an administrator create a user account through a form page and stores it as a row in
 * tblusers. btnAdd_Click validates the fields, inserts the row, then reads it back by username to
 * show the new ID. The visibility of btnAddMore is the page's only state: it marks that a user was
 * just added, blocks a second add, and is reset by btnAddMore_Click, which clears the form. The
 * chkAll handlers tick or untick all eight access boxes together.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace EasyInvoice.Admin
{
    /// <summary>
    /// Interaction logic for AddUsers.xaml
    /// </summary>
    public partial class AddUsers : Page
    {
        public AddUsers()
        {
            InitializeComponent();

        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The add-more button becomes visible only after a successful insert, so its
            // visibility serves as the "already added" flag until the form is reset.
            if (btnAddMore.Visibility == Visibility.Visible)
            {
                MessageBox.Show("User has already been added.", "Admin", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            string UserFullName = txtFullName.Text;
            string UserName = txtUsername.Text;
            // The password is stored as the Base64 text of its UTF-8 bytes, produced by
            // Base64Encode below.
            string UserPass = Base64Encode(txtPassword.Password);
            string UserTitle = txtTitle.Text;

            if (string.IsNullOrEmpty(UserFullName) || string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(UserPass) || string.IsNullOrEmpty(UserTitle))
            {
                MessageBox.Show("All fields: Name, Usename, Password and Title are required.", "Admin", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The comparison is case-sensitive, so exactly these two spellings are rejected.
            if (UserName == "Admin" || UserName == "admin")
            {
                MessageBox.Show("Admin name is reserved for the system. Please choose another username.", "Admin", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Each checkbox becomes a 0/1 column value; a null (indeterminate) state counts as
            // unchecked because it is not equal to true.
            int Access_POS = (chkPOS.IsChecked == true) ? 1 : 0;
            int Access_Inv = (chkInvoices.IsChecked == true) ? 1 : 0;
            int Access_Stk = (chkInventory.IsChecked == true) ? 1 : 0;
            int Access_Ord = (chkOrders.IsChecked == true) ? 1 : 0;
            int Access_Rev = (chkRevenue.IsChecked == true) ? 1 : 0;
            int Access_Exp = (chkExpenses.IsChecked == true) ? 1 : 0;
            int Access_Cus = (chkCustomers.IsChecked == true) ? 1 : 0;
            int Access_Adm = (chkAdmin.IsChecked == true) ? 1 : 0;

            // insert data into tblusers

            string strvaluesField = "UserFullName, Username, UserPassword, UserTitle, AccessPOS, AccessInvoices, AccessInventory, AccessOrders, AccessRevenue, AccessExpenses, AccessCustomers, AccessAdmin, PaperSize, PrintHeader, PrintFooter";
            // Single quotes in text fields are doubled so they stay inside the SQL literals. The
            // last three values set PaperSize to 'A4' and turn PrintHeader and PrintFooter on. For
            // example, with only POS and Admin checked, the numeric tail reads
            // 1,0,0,0,0,0,0,1,'A4',1,1.
            string strvalues = string.Format("'{0}', '{1}', '{2}', '{3}', {4},{5},{6},{7},{8},{9},", UserFullName.Replace("'", "''"), UserName.Replace("'", "''"), UserPass.Replace("'", "''"), UserTitle.Replace("'", "''"), Access_POS, Access_Inv, Access_Stk,Access_Ord,Access_Rev,Access_Exp) +
                                 string.Format("{0},{1},'A4',1,1", Access_Cus,Access_Adm);
            dbSqlite.ExecuteNonQuery("INSERT INTO tblusers (" + strvaluesField + ") VALUES (" + strvalues + ");");

            // retrieve and display new user ID

            DataTable dt = dbSqlite.ExecuteReader("SELECT * FROM tblusers WHERE Username='" + UserName.Replace("'", "''") + "';");
            // If the row can't be read back, the method returns without showing a status or the
            // add-more button, so the form stays in its editable state.
            if (dt == null || dt.Rows.Count < 1)
            {
                return;
            }
            // Takes the first matching row's UserID as the ID of the user just inserted.
            string NewUserID = dt.DefaultView[0]["UserID"].ToString();

            txtStatus.Text = "* User has been added under ID# " + NewUserID;
            txtStatus.Visibility = Visibility.Visible;
            btnAddMore.Visibility = Visibility.Visible;
            // Relabels the button because leaving the page now closes a completed form rather than
            // abandoning an entry.
            btnCancel.Content = "Close";
        }

        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the page that navigated here, using the page's NavigationService.
            NavigationService.GoBack();
        }

        private void btnAddMore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                txtFullName.Text = "";
                txtPassword.Password = "";
                txtStatus.Text = "";
                txtTitle.Text = "";
                txtUsername.Text = "";
                // Clearing chkAll first raises chkAll_Unchecked if it was ticked; the explicit
                // resets that follow cover the case where it was not.
                chkAll.IsChecked = false;
                chkPOS.IsChecked = false;
                chkInvoices.IsChecked = false;
                chkInventory.IsChecked = false;
                chkOrders.IsChecked = false;
                chkRevenue.IsChecked = false;
                chkExpenses.IsChecked = false;
                chkCustomers.IsChecked = false;
                chkAdmin.IsChecked = false;
                txtStatus.Visibility = Visibility.Collapsed;
                // Hiding this button re-enables btnAdd_Click for the next user.
                btnAddMore.Visibility = Visibility.Collapsed;
                btnCancel.Content = "Cancel";
                txtFullName.Focus();
            }
            catch(Exception){}
        }

        private void chkAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sets all eight access boxes, matching the eight Access_ values read in
                // btnAdd_Click.
                chkPOS.IsChecked = true;
                chkInvoices.IsChecked = true;
                chkOrders.IsChecked = true;
                chkRevenue.IsChecked = true;
                chkExpenses.IsChecked = true;
                chkInventory.IsChecked = true;
                chkCustomers.IsChecked = true;
                chkAdmin.IsChecked = true;
            }
            catch (Exception) { }
        }

        private void chkAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                chkPOS.IsChecked = false;
                chkInvoices.IsChecked = false;
                chkOrders.IsChecked = false;
                chkRevenue.IsChecked = false;
                chkExpenses.IsChecked = false;
                chkInventory.IsChecked = false;
                chkCustomers.IsChecked = false;
                chkAdmin.IsChecked = false;
            }
            catch (Exception) { }
        }
    }
}
