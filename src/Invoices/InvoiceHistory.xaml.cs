/*
 * Shows the full record of one invoice in a window and prints it. The constructor keeps the
 * invoice number, and on load three queries fill the header grid, the item grid and the voucher
 * grid, which lists vouchers whose original or new invoice is this one. Printing builds a
 * FlowDocument from that loaded state. InvMain reads the header row from the header grid's view,
 * InvDetails runs its own rounded item query, and RelatedVouchers reuses the voucher grid's view,
 * so printing depends on Window_Loaded having run first.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Data;

namespace EasyInvoice.Invoices
{
    public partial class InvoiceHistory : Window
    {
        /// <summary>
        /// Invoice number given to the constructor; every query in this window filters on it.
        /// </summary>
        private string InvoiceNo;
        /// <summary>
        /// Item rows bound to dgPOS; the printed item count is taken from that grid.
        /// </summary>
        private DataTable dtPOS = new DataTable();
        /// <summary>
        /// Vouchers that name this invoice as either their original or their new invoice.
        /// </summary>
        private DataTable dtVouchers = new DataTable();

        public InvoiceHistory(string Invoice)
        {
            InitializeComponent();
            InvoiceNo = Invoice;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Appends to the label text from the markup, so the printed heading reuses the label
            // as shown.
            txtInvoiceNo.Text += " " + InvoiceNo;

            // Doubling single quotes keeps a number such as A'1 inside the SQL string literal as
            // A''1 instead of ending it early.
            string safeInvoiceNo = InvoiceNo?.Replace("'", "''");

            DataTable dtPOSMain = dbSqlite.ExecuteReader("SELECT * FROM tblposmain WHERE InvNo = '" + safeInvoiceNo + "';");
            dgMainPOS.ItemsSource = dtPOSMain.DefaultView;

            dtPOS = dbSqlite.ExecuteReader("SELECT * FROM tblpos WHERE ItemInv = '" + safeInvoiceNo + "';");
            dgPOS.ItemsSource = dtPOS.DefaultView;

            // The OR matches both directions, vouchers issued from this invoice and vouchers later
            // spent on it.
            dtVouchers = dbSqlite.ExecuteReader("SELECT * FROM tblrefundvouchers WHERE InvoiceNo = '" + safeInvoiceNo + "' OR NewInvNo = '" + safeInvoiceNo + "';");
            dgVouchers.ItemsSource = dtVouchers.DefaultView;

            DataRow[] rows = dtPOSMain.Select();
            // Takes the form of payment from the first header row, so the header query must have
            // returned at least one row.
            txtFOP.Text = rows[0]["InvFOP"].ToString();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) => Close();

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog pd = new PrintDialog();
            // Invoice Data
            FlowDocument fd = CreateFlowDocument();
            // For A4 Paper Format
            if (MainWindow.PaperSize == "A4") 
            {
                // 210 mm is 8.27 inches, and 8.27 × 96 device-independent units per inch gives
                // about 793.7.
                fd.ColumnWidth = 793.7;
            }
            else 
            { 
                // This overrides the width CreateFlowDocument may already have set, so the print
                // path always decides the final column width.
                fd.ColumnWidth = 816;
            }

            // Left/right 25 and top/bottom 30, in device-independent units.
            fd.PagePadding = new Thickness(25, 30, 25, 30);
            fd.FontFamily = new FontFamily("Calibri");
            fd.FontSize = 12;
            fd.FontStretch = FontStretches.Normal;
            fd.FontStyle = FontStyles.Normal;
            fd.FontWeight = FontWeights.Normal;
            fd.Name = "FlowDoc";

            IDocumentPaginatorSource idpSource = fd;
            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as "do not print".
            if (pd.ShowDialog() == true)
            {
                pd.PrintDocument(idpSource.DocumentPaginator, "Invoice History");
            }
        }

        private FlowDocument CreateFlowDocument()
        {
            FlowDocument doc = new FlowDocument();
            // Only the A4 case is set here, and btnPrint_Click sets the width again for both
            // cases.
            if (MainWindow.PaperSize == "A4")
            {
                doc.ColumnWidth = 793.7;
            }

            Paragraph pa = new Paragraph(new Run(txtInvoiceNo.Text));
            pa.FontSize = 14;
            pa.TextDecorations = TextDecorations.Underline;
            pa.FontWeight = FontWeights.Bold;
            doc.Blocks.Add(pa);

            // InvMain returns one string with newlines, so the header block is a single paragraph,
            // and LineHeight 20 spaces its lines.
            pa = new Paragraph(new Run(InvMain()));
            pa.FontSize = 12;
            pa.FontWeight = FontWeights.Normal;
            pa.LineHeight = 20;
            doc.Blocks.Add(pa);

            pa = new Paragraph(new Run("Purchased Items"));
            pa.FontSize = 14;
            pa.FontWeight = FontWeights.Bold;
            pa.TextDecorations = TextDecorations.Underline;
            doc.Blocks.Add(pa);

            doc.Blocks.Add(InvDetails());

            // Counts rows in the on-screen grid, not in the separate query InvDetails runs for the
            // printed table.
            pa = new Paragraph(new Run($"Total Purchased Items: {dgPOS.Items.Count}"));
            pa.FontSize = 12;
            pa.FontWeight = FontWeights.Bold;
            doc.Blocks.Add(pa);

            pa = new Paragraph(new Run("Related Vouchers"));
            pa.FontSize = 14;
            pa.Margin = new Thickness(0, 25, 0, 15);
            pa.FontWeight = FontWeights.Bold;
            pa.TextDecorations = TextDecorations.Underline;
            doc.Blocks.Add(pa);

            doc.Blocks.Add(RelatedVouchers());

            // Counts the on-screen voucher grid, which is the same view RelatedVouchers prints.
            pa = new Paragraph(new Run($"Total Issued Vouchers: {dgVouchers.Items.Count}"));
            pa.FontSize = 12;
            pa.FontWeight = FontWeights.Bold;
            doc.Blocks.Add(pa);

            return doc;
        }

        private string InvMain()
        {
            string details = "";

            // Reuses the view bound in Window_Loaded, and every field comes from its first row.
            DataView dv = dgMainPOS.ItemsSource as DataView;
            // Tab characters line up the values after labels of different lengths.
            details += "Issued Date:\t\t" + dv[0]["InvDate"].ToString() + " Time: " + dv[0]["InvTime"].ToString();
            details += "\nCustomer Name:\t\t" + dv[0]["InvCustomerName"].ToString();
            details += "\nCustomer Contact:\t\t" + dv[0]["InvCustomerContact"].ToString();
            details += "\nPrice Details:\t\tDiscounts: " + dv[0]["InvDiscount"].ToString() + "\tTaxes: " + dv[0]["InvTax"].ToString() + "\tNet Price:\t" + dv[0]["InvNet"].ToString() + "\tFOP: " + dv[0]["InvFOP"].ToString();
            details += "\nCreated By:\t\t" + dv[0]["InvCreatedBy"].ToString();

            return details;
        }

        private BlockUIContainer InvDetails()
        {
            ListView lvIssuedView = new ListView();
            GridView lvIssued = new GridView();

            // The three arrays are parallel: index i gives a column's header, the bound field and
            // the width.
            string[] columnNames = new string[] { "UPC", "Description", "Qty", "Ref. Qty", "Price", "Discount", "Taxes", "Net Price" };
            string[] fields = new string[] { "ItemUPC", "ItemDescription", "ItemQty", "ItemRefundedQty", "ItemTTLPrice", "ItemDiscount", "ItemTax", "ItemNet" };
            int[] columnWidths = new int[] { 110, 250, 65, 65, 65, 65, 65, 65 };

            // This local table is separate from the dtPOS field. ROUND(…, 2) fixes the printed
            // amounts, so 12.3456 becomes 12.35.
            DataTable dtPOS = dbSqlite.ExecuteReader("SELECT ItemUPC, ItemDescription, ItemQty, ItemRefundedQty, ROUND(ItemTTLPrice, 2) AS ItemTTLPrice, ROUND(ItemDiscount, 2) AS ItemDiscount, ROUND(ItemTax, 2) AS ItemTax, ROUND(ItemNet, 2) AS ItemNet FROM tblpos WHERE ItemInv = '" + InvoiceNo?.Replace("'", "''") + "'");

            // Builds one GridViewColumn per header, binding it to the matching field name.
            for (int i = 0; i < columnNames.Count(); i++)
            {
                GridViewColumn gvc = new GridViewColumn
                {
                    Header = columnNames[i],
                    DisplayMemberBinding = new Binding(fields[i]),
                    Width = columnWidths[i]
                };
                lvIssued.Columns.Add(gvc);
            }

            for (int i = 2; i < columnNames.Count(); i++)
            {
                lvIssued.Columns[i].HeaderStringFormat = "0.00";
            }

            lvIssuedView.View = lvIssued;
            lvIssuedView.ItemsSource = dtPOS.DefaultView;

            // Wrapping the ListView lets a UI control sit inside the FlowDocument's block list.
            return new BlockUIContainer(lvIssuedView);
        }

        private BlockUIContainer RelatedVouchers()
        {
            ListView lvVoucherView = new ListView();
            GridView lvVoucher = new GridView();

            // Parallel arrays again: index 2 (Amount) and index 3 (Residual) are the ones
            // formatted below.
            string[] columnNames = new string[] { "Voucher Date", "Voucher No", "Amount", "Residual", "Invoice No", "Status", "Created By", "Updated By", "New Invoice", "New Date" };
            string[] fields = new string[] { "VoucherDate", "RefundVoucher", "RefundVoucherAmount", "AvlAmount", "InvoiceNo", "Status", "CreatedBy", "ChangedBy", "NewInvNo", "NewDate" };
            int[] columnWidths = new int[] { 75, 110, 50, 55, 110, 40, 65, 65, 110, 75 };

            for (int i = 0; i < columnNames.Count(); i++)
            {
                GridViewColumn gvc = new GridViewColumn
                {
                    Header = columnNames[i],
                    DisplayMemberBinding = new Binding(fields[i]),
                    Width = columnWidths[i]
                };
                lvVoucher.Columns.Add(gvc);
            }

            // Amount and Residual are the two money columns.
            for (int i = 2; i < 4; i++)
            {
                // The binding is changed before the view is attached, so an amount of 12.5 renders
                // as 12.50.
                lvVoucher.Columns[i].DisplayMemberBinding.StringFormat = "0.00";
            }

            lvVoucherView.View = lvVoucher;
            // Shares the voucher grid's view instead of querying again, so the print shows exactly
            // the rows loaded on screen.
            lvVoucherView.ItemsSource = dgVouchers.ItemsSource;

            return new BlockUIContainer(lvVoucherView);
        }
    }
}
