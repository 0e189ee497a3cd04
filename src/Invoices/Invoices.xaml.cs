using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace EasyInvoice.Invoices
{
    public partial class Invoices : Page
    {
        string invno = "";

        public Invoices()
        {
            InitializeComponent();
        }

        private void btnFind_Click(object sender, RoutedEventArgs e) => btnApply_Click(sender, e);

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtFind.Clear();
            Page_Loaded(sender, e);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            DateTime dt = DateTime.Now;
            dtFrom.Text = dt.AddDays(-5).ToString("dd-MMM-yyyy");
            dtTo.Text = dt.ToString("dd-MMM-yyyy");

            try
            {
                DataTable dt2 = dbSqlite.ExecuteReader("SELECT * FROM tblposmain;");
                dgInvoices.ItemsSource = dt2.DefaultView;
                btnApply_Click(sender, e);
                txtFind.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Invoices", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void dgInvoices_LoadingRow(object sender, DataGridRowEventArgs e) => e.Row.Header = (e.Row.GetIndex() + 1).ToString();

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            DataView dataView = dgInvoices.ItemsSource as DataView;
            string selIndex = cmbFindIn.Text;
            string appTo = selIndex == "Invoice No." ? "InvNo" : selIndex == "Customer Name" ? "InvCustomerName" : "InvCustomerContact";

            if (dataView != null)
            {
                // Wildcards and brackets in the text are bracketed, so they are matched as typed.
                dataView.RowFilter = appTo + " like '%" + System.Text.RegularExpressions.Regex.Replace(txtFind.Text.Replace("'", "''"), @"[\*%\[\]]", "[$0]") + "%'";
                if (string.IsNullOrEmpty(txtFind.Text) && !string.IsNullOrEmpty(dtFrom.Text) && !string.IsNullOrEmpty(dtTo.Text))
                {
                    DateTime date = Convert.ToDateTime(dtFrom.Text).AddDays(-1);
                    DateTime date1 = Convert.ToDateTime(dtTo.Text).AddDays(1);
                    dataView.RowFilter += " AND InvDate > #" + date.ToString("dd-MMM-yyyy") + "# AND InvDate < #" + date1.ToString("dd-MMM-yyyy") + "#";
                }
            }
        }

        private void dtFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(dtTo.Text) || string.IsNullOrEmpty(dtFrom.Text))
            {
                return;
            }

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

            DataTable dtInvDetails = dbSqlite.ExecuteReader(string.Format("SELECT * FROM tblpos WHERE ItemInv = '{0}';", drInvoice["InvNo"].ToString().Replace("'", "''")));
            dtInvDetails.Columns.Add("RefundQty");

            foreach (DataRow row in dtInvDetails.Rows)
            {
                row["RefundQty"] = 0;
            }

            string[] PSInfo = new string[] {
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

            NavigationService.Navigate(new InvoiceDetails(dtInvDetails, PSInfo));
        }

        private void btnVouchers_Click(object sender, RoutedEventArgs e)
        {
            Vouchers vch = new Vouchers();
            vch.Show();
        }

        private void btnInvHistory_Click(object sender, RoutedEventArgs e)
        {
            DataRowView r = dgInvoices.SelectedItem as DataRowView;
            invno = "";

            if(r != null)
            {
                invno = r["InvNo"].ToString();
            }

            if (invno == "")
            {
                mbx imsg = new mbx
                {
                    Height = 240
                };
                imsg.ShowMessage("Please select an invoice from the table first.", "Invoices", mbx.buttons.Ok);
            }
            else
            {
                InvoiceHistory PSH = new InvoiceHistory(invno);
                PSH.Show();
            }
        }
    }
}
