/*
 * Lists invoices in a grid, narrows them by a text search or a date range, and opens the selected
 * invoice's details or history. Loading the page reads all header rows once, and searches
 * afterwards only rewrite the RowFilter on that DataView. Find and Clear both end in the same
 * filter step, with Clear first resetting the dates and reloading. Details builds an item table
 * and a header array for navigation, while History and Vouchers open separate windows.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace EasyInvoice.Invoices
{
    public partial class Invoices : Page
    {
        /// <summary>
        /// Reset on every History click so an earlier selection cannot carry over.
        /// </summary>
        string invno = "";

        public Invoices()
        {
            InitializeComponent();
        }

        private void btnFind_Click(object sender, RoutedEventArgs e) => btnApply_Click(sender, e);

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtFind.Clear();
            // Reuses the load routine, which resets dates to the last five days, reloads rows and
            // reapplies the now-empty search.
            Page_Loaded(sender, e);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            DateTime now = DateTime.Now;
            // With today as the end, the default range covers today and the five days before it.
            dtFrom.Text = now.AddDays(-5).ToString("dd-MMM-yyyy");
            dtTo.Text = now.ToString("dd-MMM-yyyy");

            try
            {
                DataTable dt = dbSqlite.ExecuteReader("SELECT * FROM tblposmain;");
                dgInvoices.ItemsSource = dt.DefaultView;
                // Applies the default filter, so the grid first shows only the default date range
                // rather than every invoice.
                btnApply_Click(sender, e);
                txtFind.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Invoices", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// GetIndex is zero-based, so the first row is labelled 1.
        /// </summary>
        private void dgInvoices_LoadingRow(object sender, DataGridRowEventArgs e) => e.Row.Header = (e.Row.GetIndex() + 1).ToString();

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            DataView dataView = dgInvoices.ItemsSource as DataView;
            string findIn = cmbFindIn.Text;
            // Any choice other than the first two falls through to the contact column.
            string column = findIn == "Invoice No." ? "InvNo" : findIn == "Customer Name" ? "InvCustomerName" : "InvCustomerContact";

            if (dataView != null)
            {
                // Wildcards and brackets in the text are bracketed, so they are matched as typed.
                dataView.RowFilter = column + " like '%" + Regex.Replace(txtFind.Text.Replace("'", "''"), @"[\*%\[\]]", "[$0]") + "%'";
                // Dates restrict the view only while the search box is empty, so a text search
                // looks across all dates.
                if (string.IsNullOrEmpty(txtFind.Text) && !string.IsNullOrEmpty(dtFrom.Text) && !string.IsNullOrEmpty(dtTo.Text))
                {
                    // Bounds one day outside are compared strictly, so with From = D and To = E
                    // the filter is InvDate > D−1 and InvDate < E+1, which keeps D and E
                    // themselves.
                    DateTime dayBeforeFrom = Convert.ToDateTime(dtFrom.Text).AddDays(-1);
                    DateTime dayAfterTo = Convert.ToDateTime(dtTo.Text).AddDays(1);
                    dataView.RowFilter += " AND InvDate > #" + dayBeforeFrom.ToString("dd-MMM-yyyy") + "# AND InvDate < #" + dayAfterTo.ToString("dd-MMM-yyyy") + "#";
                }
            }
        }

        private void dtFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(dtTo.Text) || string.IsNullOrEmpty(dtFrom.Text))
            {
                return;
            }

            // Days < 1 covers a To earlier than From and a To on the same day, and in both cases
            // To is moved to From.
            if ((Convert.ToDateTime(dtTo.Text) - Convert.ToDateTime(dtFrom.Text)).Days < 1)
            {
                dtTo.SelectedDate = dtFrom.SelectedDate;
            }
        }

        private void btnDetails_Click(object sender, RoutedEventArgs e)
        {
            DataRowView drInvoice = dgInvoices.SelectedItem as DataRowView;

            if (drInvoice == null)
            {
                return;
            }

            // Reads the items fresh from the database rather than from the grid.
            DataTable dtInvDetails = dbSqlite.ExecuteReader(string.Format("SELECT * FROM tblpos WHERE ItemInv = '{0}';", drInvoice["InvNo"].ToString().Replace("'", "''")));
            // Added with no type, so the column holds strings, and every row starts at 0.
            dtInvDetails.Columns.Add("RefundQty");

            foreach (DataRow row in dtInvDetails.Rows)
            {
                row["RefundQty"] = 0;
            }

            // Positional array: InvoiceDetails receives the fields in exactly this order.
            string[] invoiceInfo = new string[] {
                drInvoice["InvNo"].ToString(),
                drInvoice["InvDate"].ToString(),
                drInvoice["InvTime"].ToString(),
                drInvoice["InvCustomerName"].ToString(),
                drInvoice["InvPrice"].ToString(),
                drInvoice["InvDiscount"].ToString(),
                drInvoice["InvTax"].ToString(),
                drInvoice["InvNet"].ToString(),
                drInvoice["InvCreatedBy"].ToString(),
                drInvoice["InvFOP"].ToString()
            };

            NavigationService.Navigate(new InvoiceDetails(dtInvDetails, invoiceInfo));
        }

        private void btnVouchers_Click(object sender, RoutedEventArgs e)
        {
            Vouchers vouchers = new Vouchers();
            vouchers.Show();
        }

        private void btnInvHistory_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = dgInvoices.SelectedItem as DataRowView;
            invno = "";

            if(row != null)
            {
                invno = row["InvNo"].ToString();
            }

            if (invno == "")
            {
                // Height is set before ShowMessage so the prompt opens at that size.
                mbx imsg = new mbx
                {
                    Height = 240
                };
                imsg.ShowMessage("Please select an invoice from the table first.", "Invoices", mbx.buttons.Ok);
            }
            else
            {
                InvoiceHistory history = new InvoiceHistory(invno);
                history.Show();
            }
        }
    }
}
