/*
 * Shows a refund preview for one invoice and commits the refund to the SQLite tables. The
 * constructor only stores what the caller passes in; Page_Loaded renders the items into five
 * column stacks and shows the refund total. btnApply_Click rewrites each refunded line in tblpos
 * and the invoice totals in tblposmain, then offers to reprint the invoice through PrintInvoice.
 * btnIssueVoucher_Click first inserts a refund voucher row, then calls btnApply_Click with
 * isIssued set so the refund runs without a second prompt; btnPrint_Click and btnCopy_Click then
 * work on the voucher number it leaves in txtVoucher.
 */
namespace EasyInvoice.Invoices
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using EasyInvoice.POSales;

    /// <summary>
    /// Interaction logic for PreviewRefund.xaml
    /// </summary>
    public partial class PreviewRefund : Page
    {
        /// <summary>
        /// Items shown in the preview grid; display only, the database updates come from
        /// refundItems.
        /// </summary>
        private List<ApplyRefundItem> previewRefund;

        /// <summary>
        /// Invoice data: index 0 is the invoice number used in every WHERE clause, index 1 is the
        /// customer name written to the voucher and printed on it.
        /// </summary>
        private string[] inv;

        /// <summary>
        /// Refund total as display text; shown in txtAmountToRefund, from which
        /// btnIssueVoucher_Click later parses the voucher amount.
        /// </summary>
        private string NetToRefund;

        /// <summary>
        /// Per-line values written back to tblpos when the refund is applied.
        /// </summary>
        private List<RefundItem> refundItems;

        /// <summary>
        /// New invoice totals, by index: 0 InvPrice, 1 InvTTLPrice, 2 InvDiscount, 3 InvTax, 4
        /// InvNet.
        /// </summary>
        private double[] updatePOSMain;

        /// <summary>
        /// Set by btnIssueVoucher_Click so that btnApply_Click skips its own confirmation;
        /// btnApply_Click resets it.
        /// </summary>
        private bool isIssued = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewRefund"/> class.
        /// </summary>
        /// <param name="previewRefund">Preview refund.</param>
        /// <param name="NetToRefund">Net to refund.</param>
        /// <param name="inv">Inv.</param>
        /// <param name="refundItems">Refund items.</param>
        /// <param name="updatePOSMain">Update pos main.</param>
        public PreviewRefund(List<ApplyRefundItem> previewRefund, string NetToRefund, string[] inv, List<RefundItem> refundItems, double[] updatePOSMain)
        {
            this.InitializeComponent();
            this.previewRefund = previewRefund;
            this.NetToRefund = NetToRefund;
            this.inv = inv;
            this.refundItems = refundItems;
            this.updatePOSMain = updatePOSMain;
        }

        /// <summary>
        /// Each column is its own StackPanel, so a row lines up across columns only because every
        /// item adds exactly one TextBlock to each panel, in the same order.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Create Stackpanels for Grid Columns
            StackPanel stckNum = new StackPanel();   // S/N
            StackPanel stckUPC = new StackPanel();   // UPC
            StackPanel stckDesc = new StackPanel();   // description
            StackPanel stckRefundQty = new StackPanel();   // refund quantity
            StackPanel stckPrice = new StackPanel();  // net price

            // Assign columns
            Grid.SetColumn(stckNum, 0);
            Grid.SetColumn(stckUPC, 1);
            Grid.SetColumn(stckDesc, 2);
            Grid.SetColumn(stckRefundQty, 3);
            Grid.SetColumn(stckPrice, 4);

            // Serial numbers start at 1 and are shown as "1.", "2.", and so on.
            int Num = 1;
            foreach (ApplyRefundItem item in this.previewRefund)
            {
                // Add S/N
                TextBlock txtNum = new TextBlock();
                txtNum.Style = (Style)this.FindResource("txtBoxesStyle");
                txtNum.Margin = new Thickness(5, 0, 0, 0);
                txtNum.Text = string.Format("{0}.", Num);
                stckNum.Children.Add(txtNum);

                // Add UPC as text block
                TextBlock txtUPC = new TextBlock();
                txtUPC.Style = (Style)this.FindResource("txtBoxesStyle");
                txtUPC.TextAlignment = TextAlignment.Center;
                txtUPC.Text = item.UPC;
                stckUPC.Children.Add(txtUPC);

                // Add description
                TextBlock txtDescription = new TextBlock();
                txtDescription.Style = (Style)this.FindResource("txtBoxesStyle");
                txtDescription.Text = item.Description + " - " + item.Attribute + " - " + item.Size;
                stckDesc.Children.Add(txtDescription);

                // Add refund quantity
                TextBlock txtRefundQty = new TextBlock();
                txtRefundQty.Style = (Style)this.FindResource("txtBoxesStyle");
                txtRefundQty.TextAlignment = TextAlignment.Center;
                txtRefundQty.Text = item.RefundQty;
                stckRefundQty.Children.Add(txtRefundQty);

                // Add Net Price
                TextBlock txtNetPrice = new TextBlock();
                txtNetPrice.Style = (Style)this.FindResource("txtBoxesStyle");
                txtNetPrice.TextAlignment = TextAlignment.Right;
                txtNetPrice.Margin = new Thickness(0, 0, 5, 0);
                // NetPrice is stored as text; parsing and reformatting normalises it, so "12.5" is
                // shown as "12.50".
                var netPrice = double.Parse(item.NetPrice);
                txtNetPrice.Text = netPrice.ToString("0.00");
                stckPrice.Children.Add(txtNetPrice);

                Num++;
            }

            // The stacks are added to the grid only after the loop has filled them all.
            gridItems.Children.Add(stckNum);
            gridItems.Children.Add(stckUPC);
            gridItems.Children.Add(stckDesc);
            gridItems.Children.Add(stckRefundQty);
            gridItems.Children.Add(stckPrice);

            Border border = new Border();
            border.BorderThickness = new Thickness(0.5);
            this.stMain.Children.Add(border);
            // Shown as given, currency symbol included; btnIssueVoucher_Click strips the symbol
            // again before parsing.
            txtAmountToRefund.Text = NetToRefund;
        }

        /// <summary>
        /// Handles the Click event of the BtnBack control.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // After a voucher is issued the button reads "Close", and two journal entries are
            // popped instead of one.
            if (this.btnBack.Content.ToString() == "Back")
            {
                this.NavigationService.GoBack();
            }
            else
            {
                this.NavigationService.GoBack();
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Handles the Click event of the BtnIssueVoucher control.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnIssueVoucher_Click(object sender, RoutedEventArgs e)
        {
            // The user must confirm before any voucher row is written; answering No leaves the
            // database untouched.
            mbx IssueVoucher = new mbx();
            IssueVoucher.ShowMessage("Would you like to issue a voucher instead of a cash\nrefund for the listed items?", "Refund", mbx.buttons.YesNo);

            if (IssueVoucher.result == mbx.results.No)
            {
                return;
            }

            // Voucher sequence is one above the highest existing ID, e.g. MAX(ID) 41 gives 42.
            int RefundVNO = dbSqlite.ExecuteScalar<int>("SELECT MAX(ID) FROM tblrefundvouchers;") + 1;
            DateTime RefundVDate = DateTime.Now;

            // Create voucher number manually.
            String rfdBranchCode = string.Format("R{0:000}", int.Parse(Properties.Settings.Default.DefaultBranch));
            String rfdVDate = RefundVDate.ToString("yyMMdd");
            String rfdVN = string.Format("{0}-{1}-{2:00000}", rfdBranchCode, rfdVDate, RefundVNO);

            // Removes the currency symbol before parsing, e.g. "$ 12.50" becomes 12.5; the
            // null-coalesce keeps Replace from receiving null when no currency is set.
            var CRefundAmt = double.Parse(this.txtAmountToRefund.Text.Replace(MainWindow.Currency ?? "", "").Trim());
            this.txtVoucher.Text = rfdVN;
            this.stackVoucher.Visibility = Visibility.Visible;

            String valFields1 = "CustomerName, Tel, VoucherDate, RefundVoucher, RefundVoucherAmount, AvlAmount, InvoiceNo, Status, CreatedBy, ChangedBy, NewInvNo, NewDate";
            // Invariant culture keeps the decimal point in the numeric literals, e.g. 12.5 is
            // written as 12.5 rather than 12,5; status 'O' is the value PrintVouchers labels as
            // "(Available)".
            String valValues1 = string.Format(CultureInfo.InvariantCulture, "'{0}', '', '{1}','{2}', {3}, {4}, '{5}', 'O', '{6}', 'NA', 'NA', 'NA'", SqlText(this.inv[1]), RefundVDate.ToString("dd-MMM-yyyy"), rfdVN, CRefundAmt, CRefundAmt, SqlText(this.inv[0]), SqlText(MainWindow.ActiveUser));

            dbSqlite.ExecuteNonQuery("INSERT INTO tblrefundvouchers (" + valFields1 + ") VALUES (" + valValues1 + ");");

            this.btnIssueVoucher.Content = "Voucher issued";
            this.btnIssueVoucher.IsEnabled = false;
            this.btnApply.IsEnabled = false;
            this.btnBack.Content = "Close";
            // Lets the following btnApply_Click call skip its confirmation, since the voucher
            // prompt already served as one.
            this.isIssued = true;
            // The voucher row is inserted before the item and invoice updates that btnApply_Click
            // performs.
            this.btnApply_Click(sender, e);
        }

        /// <summary>
        /// Handles the Click event of the BtnCopy control.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies the voucher number that btnIssueVoucher_Click placed in txtVoucher.
            Clipboard.SetText(this.txtVoucher.Text);

            // clear clipboard info after 2 s
            this.txtCopied.Text = "Voucher no. has been copied to the clipboard.";

            // The continuation runs on a thread-pool thread, so the text is cleared through the
            // Dispatcher, as WPF controls may only be touched on their own thread.
            System.Threading.Tasks.Task.Delay(2000).ContinueWith(_ =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.txtCopied.Text = string.Empty;
                });
            });
        }

        /// <summary>
        /// Handles the Click event of the BtnApply control.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // check for valid user
            if (MainWindow.ActiveUser == "Unknown")
            {
                // Returns silently, without writing anything and without a message.
                return;
            }

            mbx AskConfirm = new mbx();

            if (!this.isIssued)
            {
                AskConfirm.ShowMessage("Do you wish to refund the current items?", "Invoices", mbx.buttons.YesNo);

                if (AskConfirm.result == mbx.results.No)
                {
                    return;
                }
            }

            // One UPDATE per refunded line, matched by invoice number and UPC; refunded quantity
            // accumulates, so 1 refunded earlier plus 2 now stores 3, and the int casts drop any
            // fraction.
            foreach (RefundItem item in this.refundItems)
            {
                // Invariant culture keeps decimal points in the numbers; SqlText doubles quotes in
                // the two text values placed inside quoted literals.
                String ref_update = string.Format(CultureInfo.InvariantCulture,
                    "UPDATE tblpos " + "SET ItemQty = {0}, ItemRefundedQty = {1}, ItemTTLPrice = {2}, ",
                    (int)item.Qty,
                    (int)item.RefundQty + (int)item.RefundedQty,
                    item.TotalPrice) +
                    string.Format(CultureInfo.InvariantCulture, " ItemDiscount = {0}, ItemTax={1}, ItemNet={2} " +
                    "WHERE ItemInv = '{3}' AND ItemUPC = '{4}';",
                    item.Discount, item.Tax, item.NetPrice,
                    SqlText(this.inv[0]), SqlText(item.UPC));

                dbSqlite.ExecuteNonQuery(ref_update);
            }

            // Writes the five totals from updatePOSMain onto the invoice header row.
            String invmain_update = string.Format(CultureInfo.InvariantCulture, "UPDATE tblposmain " +
                "SET InvPrice = {0}, InvTTLPrice = {1}, InvDiscount={2}, ",
                this.updatePOSMain[0], this.updatePOSMain[1], this.updatePOSMain[2]) +
                string.Format(CultureInfo.InvariantCulture, "InvTax={0}, InvNet={1} " +
                "WHERE InvNo='{2}';",
                this.updatePOSMain[3], this.updatePOSMain[4], SqlText(this.inv[0]));

            dbSqlite.ExecuteNonQuery(invmain_update);

            // Both action buttons are disabled so the same refund cannot be applied twice from
            // this page.
            this.isIssued = false;
            this.btnApply.IsEnabled = false;
            this.btnIssueVoucher.IsEnabled = false;

            mbx ShowPrint = new mbx();
            ShowPrint.ShowMessage("Refund is completed.\nDo you wish to print the new invoice?", "Invoices", mbx.buttons.YesNo);

            // Printing is offered only after both the item and the invoice updates have run.
            if (ShowPrint.result == mbx.results.Yes)
                this.PrintInvoice(sender, e);
        }

        /// <summary>
        /// Prints the invoice.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void PrintInvoice(object sender, RoutedEventArgs e)
        {
            // Counts the remaining quantity after the refund; a fully refunded invoice sums to 0
            // and is not printed.
            int qty = dbSqlite.ExecuteScalar<int>("SELECT SUM(ItemQty) FROM tblpos WHERE ItemInv='" + SqlText(this.inv[0]) + "';");
            if (qty == 0)
            {
                MessageBox.Show("Invoice " + this.inv[0] + " has no items.", "Invoices", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // On thermal paper the payment form and invoice date are read from the header row;
            // Rows[0] throws when no header row exists, and the message is shown.
            if (MainWindow.PaperSize == "Thermal")
            {
                try
                {
                    DataTable dTable = dbSqlite.ExecuteReader("SELECT invFOP, InvDate FROM tblposmain WHERE InvNo = '" + SqlText(this.inv[0]) + "';");
                    PrintToThermal printToThermal = new PrintToThermal(this.inv[0], dTable.Rows[0]["InvDate"].ToString(), dTable.Rows[0]["InvFOP"].ToString());
                    printToThermal.Window_Loaded(sender, e);
                    // Return here prevents the standard preview from also opening after a thermal
                    // print.
                    return;
                }
                catch (Exception ex)
                {
                    // After an error the method falls through and opens the standard invoice
                    // preview instead.
                    MessageBox.Show(ex.Message, "Invoices", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }

            PreviewInvoice p = new PreviewInvoice(this.inv[0]);
            p.Main(sender, e);
        }

        /// <summary>
        /// Handles the Click event of the BtnPrint control.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Thermal printers get a slip built here, close to PrintVouchers.VoucherPanel but with
            // three fields and no status line; other paper sizes open Admin.PrintVoucher.
            if (MainWindow.PaperSize == "Thermal")
            {
                StackPanel p = new StackPanel();
                p.Width = 215.4;
                p.Margin = new Thickness(0, 15, 0, 15);

                Image img = new Image();
                img.Stretch = Stretch.Uniform;
                img.MaxWidth = 75;
                img.MaxHeight = 75;
                img.Margin = new Thickness(0, 5, 0, 10);
                img.Source = LoadImage();
                p.Children.Add(img);

                TextBlock txt0 = new TextBlock();
                txt0.Height = 24;
                txt0.Text = "Refund Voucher";
                txt0.TextAlignment = TextAlignment.Center;
                txt0.FontSize = 14;
                txt0.FontWeight = FontWeights.Bold;
                p.Children.Add(txt0);

                string[] fields = { "Customer Name", "Invoice No.", "Voucher No." };
                // Values pair with fields by index, so both arrays must keep the same order and
                // length.
                string[] values = { this.inv[1], this.inv[0], this.txtVoucher.Text };
                int counter = 0;
                foreach (string field in fields)
                {
                    TextBlock txt1 = new TextBlock();
                    txt1.Height = 24;
                    txt1.Margin = new Thickness(0, 10, 0, 0);
                    txt1.Text = field;
                    txt1.FontWeight = FontWeights.Bold;
                    p.Children.Add(txt1);

                    TextBlock txt2 = new TextBlock();
                    txt2.Height = 24;
                    txt2.Margin = new Thickness(0, 0, 0, 0);
                    txt2.Text = values[counter];
                    p.Children.Add(txt2);
                    counter += 1;
                }

                TextBlock t = new TextBlock();
                t.Height = 24;
                t.Margin = new Thickness(0, 10, 0, 0);
                // Uses the refund total text as displayed, currency symbol included.
                t.Text = "Amount:  " + this.txtAmountToRefund.Text;
                t.FontSize = 14;
                t.FontWeight = FontWeights.Bold;
                p.Children.Add(t);

                ContentPresenter cp = new ContentPresenter();
                cp.Margin = new Thickness(0, 10, 0, 0);

                // Only the third dash-separated part, the five-digit sequence, is encoded, e.g.
                // "R007-yyMMdd-00042" becomes "*00042*"; the voucher text must hold at least two
                // dashes or indexing throws.
                string[] subStrings = this.txtVoucher.Text.Split(new char[] { '-' });
                cp.Content = "*" + subStrings[2] + "*";
                // FindResource throws if "BarcodeTemplate" cannot be found from this page.
                cp.ContentTemplate = (DataTemplate)this.FindResource("BarcodeTemplate");
                p.Children.Add(cp);

                TextBlock t1 = new TextBlock();
                t1.TextWrapping = TextWrapping.Wrap;
                t1.Height = 72;
                t1.Margin = new Thickness(0, 10, 0, 0);
                t1.Text = "Thank you,";
                t1.FontSize = 12;
                t1.FontWeight = FontWeights.Bold;
                p.Children.Add(t1);

                TextBlock tb = new TextBlock();
                tb.Margin = new Thickness(0, 20, 0, 0);
                tb.Text = "-";
                p.Children.Add(tb);

                PrintDialog p_dialog = new PrintDialog();
                // An empty printer setting leaves the dialog's default queue in place.
                if (!string.IsNullOrEmpty(Properties.Settings.Default.UsePrinter))
                {
                    p_dialog.PrintQueue = new System.Printing.PrintQueue(new System.Printing.PrintServer(), Properties.Settings.Default.UsePrinter);
                }

                // The panel is laid out before printing, as it is shown nowhere.
                p.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                p.Arrange(new Rect(p.DesiredSize));
                try
                {
                    p_dialog.PrintVisual(p, "Voucher");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Invoices", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                Admin.PrintVoucher p = new Admin.PrintVoucher(this.txtVoucher.Text, "Refund Voucher");
                p.Show();
            }
        }

        /// <summary>
        /// Loads the image.
        /// </summary>
        /// <returns>The image.</returns>
        private BitmapImage LoadImage()
        {
            // Reads the logo from the company row with CoID 1; Rows[0] throws if that row does not
            // exist, and the cast expects a byte array in CoLogo.
            String sql = "SELECT CoLogo FROM tblcompany WHERE CoID = 1;";
            DataRow row = dbSqlite.ExecuteReader(sql).Rows[0];

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // The logo bytes are wrapped in a memory stream, and the image is decoded from it
            // between BeginInit and EndInit.
            bitmap.StreamSource = new System.IO.MemoryStream((byte[])row["CoLogo"]);
            bitmap.EndInit();
            return bitmap;
        }

        /// <summary>
        /// Escapes a value for use inside a quoted SQL text literal.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <returns>The escaped text.</returns>
        private static string SqlText(object value)
        {
            // Doubles single quotes so the value stays inside a quoted literal, e.g. "Joe's"
            // becomes "Joe''s"; Convert.ToString turns null into an empty string.
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
