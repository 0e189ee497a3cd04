/*
 * Builds and prints a refund voucher slip from a four-value array and an amount. VoucherPanel
 * stacks the company logo, a title, labelled values, the amount and a barcode of the voucher
 * number's last segment into a fixed-width panel. PrintVoucher lays that panel out and sends it to
 * the configured printer, or to the dialog's default when none is set.
 */
namespace EasyInvoice.Invoices
{
    using System;
    using System.Data;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Prints refund vouchers.
    /// </summary>
    public class PrintVouchers : Window
    {
        /// <summary>
        /// Print Voucher
        /// </summary>
        /// <param name="voucher">Voucher.</param>
        /// <param name="voucherAmount">Voucher amount.</param>
        public void PrintVoucher(string[] voucher, double voucherAmount = 0)
        {
            // The panel is built fresh for each print and never added to a window.
            StackPanel p = VoucherPanel(voucher, voucherAmount);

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
                // Print failures are reported in a message box rather than thrown to the caller.
                p_dialog.PrintVisual(p, "Voucher");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Invoices", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds the voucher's layout: logo, the four values, amount and barcode.
        /// </summary>
        /// <param name="voucher">Customer name, invoice number, voucher number, status.</param>
        /// <param name="voucherAmount">Voucher amount.</param>
        public StackPanel VoucherPanel(string[] voucher, double voucherAmount = 0)
        {
            StackPanel p = new StackPanel();
            // Fixed width matches the thermal slip built in PreviewRefund.btnPrint_Click.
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

            // The voucher array must hold at least four values, in the order of these labels.
            string[] fields = { "Customer Name", "Invoice No.", "Voucher No.", "Status" };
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
                txt2.Text = voucher[counter];
                // Status codes get a readable suffix: "R" becomes "R (Used)" and "O" becomes "O
                // (Available)".
                if (voucher[counter] == "R")
                {
                    txt2.Text += " (Used)";
                }

                if (voucher[counter] == "O")
                {
                    txt2.Text += " (Available)";
                }

                p.Children.Add(txt2);
                counter += 1;
            }

            TextBlock t = new TextBlock();
            t.Height = 24;
            t.Margin = new Thickness(0, 10, 0, 0);
            // Formatted with the current culture's group and decimal separators, e.g. 1234.5 as
            // "1,234.50" in an English culture.
            t.Text = "Amount: " + MainWindow.Currency + " " + voucherAmount.ToString("N2");
            t.FontSize = 14;
            t.FontWeight = FontWeights.Bold;
            p.Children.Add(t);

            ContentPresenter cp = new ContentPresenter();
            cp.Margin = new Thickness(0, 10, 0, 0);

            // Encodes only the third dash-separated part of the voucher number, e.g. "00042" from
            // "R007-yyMMdd-00042", wrapped in asterisks.
            string[] subStrings = voucher[2].Split(new char[] { '-' });
            cp.Content = "*" + subStrings[2] + "*";
            // FindResource throws if "BarcodeTemplate" is not reachable from this window.
            cp.ContentTemplate = (DataTemplate)this.FindResource("BarcodeTemplate");
            p.Children.Add(cp);

            TextBlock t1 = new TextBlock();
            t1.TextWrapping = TextWrapping.Wrap;
            t1.Height = 72;
            t1.Margin = new Thickness(0, 10, 0, 0);
            t1.Text = "\nThank you...";
            t1.FontSize = 12;
            t1.FontWeight = FontWeights.Bold;
            p.Children.Add(t1);

            TextBlock tb = new TextBlock();
            tb.Margin = new Thickness(0, 10, 0, 0);
            tb.Text = ".";
            p.Children.Add(tb);
            return p;
        }

        /// <summary>
        /// Loads the image.
        /// </summary>
        /// <returns>The image.</returns>
        private static BitmapImage LoadImage()
        {
            string sql = "SELECT CoLogo FROM tblcompany WHERE CoID = 1;";
            // Takes the logo from the company row with CoID 1; Rows[0] throws if that row is
            // missing.
            DataRow row = dbSqlite.ExecuteReader(sql).Rows[0];

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // The stream is read when EndInit decodes the image.
            bitmap.StreamSource = new MemoryStream((byte[])row["CoLogo"]);
            bitmap.EndInit();
            return bitmap;
        }
    }
}
