/*
 * Lists every refund voucher, highest ID first, with a readable status column, and narrows the
 * list as the user types. The filter is applied to the DataView bound to the grid, against the
 * column chosen in cmbFindIn.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace EasyInvoice.Invoices
{
    /// <summary>
    /// Interaction logic for Vouchers.xaml: the refund vouchers of tblrefundvouchers.
    /// </summary>
    public partial class Vouchers : Window
    {
        public Vouchers()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable dt = dbSqlite.ExecuteReader("SELECT * FROM tblrefundvouchers ORDER BY ID DESC;");
                // Status 'O' is an available voucher and 'R' a used one, as PrintVouchers names them.
                dt.Columns.Add("StatusName", typeof(string), "IIF(Status = 'O', 'Available', IIF(Status = 'R', 'Used', Status))");
                dgVouchers.ItemsSource = dt.DefaultView;
                txtFind.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Vouchers", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void txtFind_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataView dataView = dgVouchers.ItemsSource as DataView;
            if (dataView == null)
            {
                return;
            }
            string findIn = cmbFindIn.Text;
            // Any choice other than the first two searches the voucher number.
            string column = findIn == "Customer Name" ? "CustomerName" : findIn == "Invoice No." ? "InvoiceNo" : "RefundVoucher";
            // Quotes are doubled for RowFilter syntax, so searching O'Neil builds CustomerName
            // like '%O''Neil%'.
            dataView.RowFilter = column + " like '%" + txtFind.Text.Replace("'", "''") + "%'";
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtFind.Clear();
        }
    }
}
