/*
 * Lists rows of tblcustomers in a grid and writes the chosen customer into the PO window passed to
 * the constructor. On load, every row is shown and the search box gets focus. The find button
 * filters on the column named in cmbList. The Add button and a double-click both go through
 * AddSelectedCustomer, which fills the PO window and closes this one.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyInvoice.POSales
{
    /// <summary>
    /// Interaction logic for AddCustomer.xaml
    /// </summary>
    public partial class AddCustomer : Window
    {
        private PO po;
        public AddCustomer(PO po)
        {
            InitializeComponent();
            this.po = po;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            // An empty search box shows every row. Otherwise the column name is quoted with
            // doubled double quotes and the text with doubled single quotes, so "ab" in Name gives
            // WHERE "Name" LIKE '%ab%'.
            string query = string.IsNullOrEmpty(txtFind.Text) ?
                "SELECT * FROM tblcustomers;" :
                "SELECT * FROM tblcustomers WHERE \"" + cmbList.Text.Replace("\"", "\"\"") + "\" LIKE '%" + txtFind.Text.Trim().Replace("'", "''") + "%';";

            try {
                // On a failed query the grid keeps its previous rows, and the error is shown.
                dgCustomers.ItemsSource = dbSqlite.ExecuteReader(query).DefaultView;
            } catch(Exception ex) { new mbx() { Height = 240 }.ShowMessage(ex.Message, "Customers", mbx.buttons.Ok); }
        }

        private void btnShowAll_Click(object sender, RoutedEventArgs e)
        {
            string query = "SELECT * FROM tblcustomers;";

            // Any error here is swallowed without a message, unlike the find button.
            try {
                dgCustomers.ItemsSource = dbSqlite.ExecuteReader(query).DefaultView;
            } catch (Exception) { }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            AddSelectedCustomer();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            btnShowAll_Click(sender, e);
            txtFind.Focus();
        }

        private void dgCustomers_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AddSelectedCustomer();
        }

        private void AddSelectedCustomer()
        {
            DataRowView row = dgCustomers.SelectedItem as DataRowView;
            // With no row selected, nothing happens and the window stays open.
            if (row == null) return;
            // Indexes 1 and 6 are positions in the SELECT * result, so they depend on the column
            // order of tblcustomers.
            po.txtCustomer.Text = row[1].ToString() + " | " + row[6].ToString();
            po.txtUPC.Focus();
            this.Close();
        }
    }
}
