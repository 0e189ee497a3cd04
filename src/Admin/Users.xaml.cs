/*
 * Lists application users in a grid bound to tblusers and lets an admin add, delete, edit access
 * rights and search. loadAdmin reloads the whole table into dgUsers; it runs on load and after
 * each delete or update, and btnFind_Click filters that same DataView. Delete and update read
 * values back from the selected row's cells by column position, so both depend on the grid's
 * column layout. Adding a user is limited by a user count unless MainWindow.isActivated is true,
 * in which case AddUsers opens directly.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace EasyInvoice.Admin
{
    /// <summary>
    /// Interaction logic for Users.xaml
    /// </summary>
    public partial class Users : Page
    {
        public Users()
        {
            InitializeComponent();
        }


        private void btnNewUser_Click(object sender, RoutedEventArgs e)
        {
            // Without activation the users are counted first. Once the count is above three, the
            // purchase prompt replaces navigation to AddUsers.
            if (MainWindow.isActivated == false)
            {
                int cantUsers = dbSqlite.ExecuteScalar<int>(
                    "SELECT Count(UserID) FROM tblUsers");
                if (cantUsers > 3)
                {
                    this.BuySoftware();
                    return;
                }

            }
            this.NavigationService.Navigate(new AddUsers());
        }

        /// <summary>
        /// Asks whether to buy the full version. Only on Yes is the download address passed to
        /// Process.Start.
        /// </summary>
        private void BuySoftware()
        {
            mbx mbox = new mbx();
            mbox.ShowMessage(
                "Free version allows 3 users only. Do you wish to buy the full version?", "Admin",
                mbx.buttons.YesNo
                );
            if (mbox.result == mbx.results.Yes)
                System.Diagnostics.Process.Start(@"https://vendor.example/download/");
        }

        private void btnResetUserPass_Click(object sender, RoutedEventArgs e)
        {
            ResetPassword resetPassword = new ResetPassword();
            // ShowDialog returns only when the reset window closes. The grid is not reloaded
            // afterwards.
            resetPassword.ShowDialog();
        }

        /// <summary>
        /// Reads the username from the grid's third column, so that column order must match the
        /// indexes used here. If no row is selected, nothing happens.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {

            object item = dgUsers.SelectedItem;
            if (item == null) return;
            string username = (dgUsers.SelectedCells[2].Column.GetCellContent(item) as TextBlock).Text;
            // The check is an exact, case-sensitive text match, so only the account named exactly
            // Admin is protected.
            if (username == "Admin")
            {
                mbx info = new mbx();
                info.ShowMessage("Admin user cannot be removed.", "Admin", mbx.buttons.Ok);
                return;
            }

            mbx mbox = new mbx();

            mbox.ShowMessage("Remove user " + username + " from the list?", "Admin", mbx.buttons.YesNo);
            if (mbox.result == mbx.results.No)
                return;

            // Quotes are doubled for the SQL literal. The reload that follows builds a new
            // DataTable, whose default view has no filter, so any find filter is dropped.
            dbSqlite.ExecuteNonQuery("DELETE FROM tblusers WHERE Username='" + username.Replace("'", "''") +"';");

            this.loadAdmin();

        }

        /// <summary>
        /// Replaces the grid source with a fresh query result. On failure the grid keeps its
        /// previous rows and shows a database message.
        /// </summary>
        public void loadAdmin()
        {
            try
            {
                DataTable users = dbSqlite.ExecuteReader("SELECT * from tblusers;");
                dgUsers.ItemsSource = users.DefaultView;
                dgUsers.Items.Refresh();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message +
                    " Please check the connection with the database and that the password is correct.", "Database", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {



                mbx mbox = new mbx();
                mbox.Height = 240;
                mbox.ShowMessage("Save changes to the current user?", "Admin", mbx.buttons.YesNo);
                // Choosing No reloads from the table, which discards any edits typed into the
                // grid.
                if (mbox.result == mbx.results.No)
                {
                    this.loadAdmin();
                    return;
                }

                object item = dgUsers.SelectedItem;
                // Cells are read by index 1 to 11, which assumes the whole row is selected and the
                // columns sit in this order. With no selection the indexer throws and the catch
                // shows the message. For the checkbox cells, a null IsChecked counts as 0.
                string resFullName = (dgUsers.SelectedCells[1].Column.GetCellContent(item) as TextBlock).Text;
                string resUserName = (dgUsers.SelectedCells[2].Column.GetCellContent(item) as TextBlock).Text;
                string resTitle = (dgUsers.SelectedCells[3].Column.GetCellContent(item) as TextBlock).Text;
                int resPOSAccess = ((dgUsers.SelectedCells[4].Column.GetCellContent(item) as CheckBox).IsChecked == true ? 1 : 0);
                int resInvoicesAccess = ((dgUsers.SelectedCells[5].Column.GetCellContent(item) as CheckBox).IsChecked == true ? 1 : 0);
                int resInventoryAccess = ((dgUsers.SelectedCells[6].Column.GetCellContent(item) as CheckBox).IsChecked == true ? 1 : 0);
                int resOrdersAccess = ((dgUsers.SelectedCells[7].Column.GetCellContent(item) as CheckBox).IsChecked == true ? 1 : 0);
                int resRevenueAccess = ((dgUsers.SelectedCells[8].Column.GetCellContent(item) as CheckBox).IsChecked == true ? 1 : 0);
                int resExpensesAccess = ((dgUsers.SelectedCells[9].Column.GetCellContent(item) as CheckBox).IsChecked == true ? 1 : 0);
                int resCustomersAccess = ((dgUsers.SelectedCells[10].Column.GetCellContent(item) as CheckBox).IsChecked == true ? 1 : 0);
                int resAdminAccess = ((dgUsers.SelectedCells[11].Column.GetCellContent(item) as CheckBox).IsChecked == true ? 1 : 0);
                // Username is the key in the WHERE clause and is not itself updated. Text values
                // have their quotes doubled, and each access flag is 0 or 1.
                dbSqlite.ExecuteNonQuery(string.Format(
                    "UPDATE tblusers SET UserFullName='{0}', UserTitle='{1}', AccessPOS={2}, AccessInvoices={3}, " +
                               "AccessInventory={4}, AccessOrders={5}, AccessRevenue={6}, AccessExpenses={7}, AccessCustomers={8}, " +
                               "AccessAdmin={9} WHERE Username='{10}';",
                   resFullName.Replace("'", "''"), resTitle.Replace("'", "''"), resPOSAccess, resInvoicesAccess, resInventoryAccess
                   , resOrdersAccess, resRevenueAccess, resExpensesAccess, resCustomersAccess, resAdminAccess, resUserName.Replace("'", "''")
                    ));

                // This runs after every update, so the Admin account keeps admin access even if
                // its box was unchecked.
                dbSqlite.ExecuteNonQuery("UPDATE tblusers SET AccessAdmin=1 WHERE Username='Admin';");
                this.loadAdmin();
                new mbx() { Height = 240 }.ShowMessage("Changes to the current user has been saved successfully.", "Admin", mbx.buttons.Ok);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.loadAdmin();
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            var dataView = dgUsers.ItemsSource as DataView;
            if (dataView != null)
            {
                // Full names are searched first, and usernames only when no name matches. An empty
                // box gives '%%', which matches every non-null name.
                dataView.RowFilter = "UserFullName like '%" + txtFind.Text.Replace("'", "''") + "%'";
                if (dataView.Count == 0)
                {
                    dataView.RowFilter = "Username like '%" + txtFind.Text.Replace("'", "''") + "%'";
                }
            }
        }   
    }
}
