/*
 * Edits one customer record of the tblcustomers table. The constructor stores an id and an
 * optional row of field values. Page_Loaded copies those values into the text boxes, or marks the
 * form as new. btnSave_Click turns the box texts into an INSERT or UPDATE run through dbSqlite.
 * After a first insert the page keeps the new Id, so later saves on the same page update that row,
 * and a saved label is shown and then hidden two seconds later.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;

namespace EasyInvoice.Customers
{
    /// <summary>
    /// Interaction logic for AddEditCustomers.xaml
    /// </summary>
    public partial class AddEditCustomers : Page
    {
        /// <summary>
        /// Zero means a customer not yet stored; a nonzero value is the Id used in the UPDATE's
        /// WHERE clause.
        /// </summary>
        int id { get; set; }
        /// <summary>
        /// Eight values in the order Name, Title, Company, Address, Tel, Mobile, Email, Note; read
        /// only when id is nonzero, so it may be null for a new customer.
        /// </summary>
        string[] customerData { get; set; }
        public AddEditCustomers(int id, string[] customerData)
        {
            InitializeComponent();
            this.id = id;
            this.customerData = customerData;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The order of this column list must match the order of the values built below.
                string columns = "Name, Title, Company, Address, Tel, Mobile, Email, Note";
                // Every single quote is doubled so the text stays inside its SQL literal, e.g.
                // it's becomes 'it''s'.
                string values = $"'{txtName.Text.Replace("'", "''")}', " +
                    $"'{txtTitle.Text.Replace("'", "''")}', " +
                    $"'{txtCompany.Text.Replace("'", "''")}', " +
                    $"'{txtAddress.Text.Replace("'", "''")}', " +
                    $"'{txtTel.Text.Replace("'", "''")}', " +
                    $"'{txtMobile.Text.Replace("'", "''")}', " +
                    $"'{txtEmail.Text.Replace("'", "''")}', " +
                    $"'{txtNote.Text.Replace("'", "''")}'";

                // Page_Loaded sets "New" only when id is 0. That text, not id, picks INSERT here,
                // and an insert puts the new row's Id in its place, so a later save updates it.
                if (txtID.Text == "New")
                {
                    dbSqlite.ExecuteNonQuery($"INSERT INTO tblcustomers ({columns}) VALUES ({values});");
                    // SQLite's last_insert_rowid reports the rowid of the latest insert on the
                    // connection, so this needs dbSqlite to run both statements on the same
                    // connection.
                    this.id = dbSqlite.ExecuteScalar<int>("SELECT last_insert_rowid();");
                    txtID.Text = id.ToString();
                    txtSaved.Visibility = Visibility.Visible;
                }
                else
                {
                    // this.id is either the id given to the constructor or the rowid taken after
                    // this page's own insert.
                    dbSqlite.ExecuteNonQuery(
                        $"UPDATE tblcustomers SET " +
                        $"Name='{txtName.Text.Replace("'", "''")}', " +
                        $"Title='{txtTitle.Text.Replace("'", "''")}', " +
                        $"Company='{txtCompany.Text.Replace("'", "''")}', " +
                        $"Address='{txtAddress.Text.Replace("'", "''")}', " +
                        $"Tel='{txtTel.Text.Replace("'", "''")}', " +
                        $"Mobile='{txtMobile.Text.Replace("'", "''")}', " +
                        $"Email='{txtEmail.Text.Replace("'", "''")}', " +
                        $"Note='{txtNote.Text.Replace("'", "''")}' " +
                        $"WHERE Id= {this.id};");
                    txtSaved.Visibility = Visibility.Visible;
                }

                // The continuation runs off the UI thread, so the label change goes through
                // Dispatcher.Invoke; each save starts its own timer, so an earlier timer can hide
                // the label sooner than two seconds after a later save.
                Task.Delay(2000).ContinueWith(_ =>
                {
                    Dispatcher.Invoke(new Action(() => { txtSaved.Visibility = Visibility.Hidden; }));
                });
            }
            catch (Exception ex)
            {
                // On any failure the boxes keep their text and the label stays as it was.
                mbx msg = new mbx() { Height = 240 };
                msg.ShowMessage(ex.Message, "Customers", mbx.buttons.Ok);
            }
        }

        private void gotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).Background = Brushes.AliceBlue;
        }

        private void lostFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).Background = Brushes.Transparent;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (id == 0)
            {
                txtID.Text = "New";
                txtName.Focus();
            }
            else
            {
                txtID.Text = id.ToString();
                txtName.Text = customerData[0];
                txtTitle.Text = customerData[1];
                txtCompany.Text = customerData[2];
                txtAddress.Text = customerData[3];
                txtTel.Text = customerData[4];
                txtMobile.Text = customerData[5];
                txtEmail.Text = customerData[6];
                txtNote.Text = customerData[7];
            }
        }
    }
}
