/*
 * Opens a window that looks up one refund voucher by number and lays it out, under the given
 * title, on a white page sized to the chosen paper. The voucher block comes from the inherited
 * VoucherPanel, fed with customer name, invoice number, voucher number and status plus the
 * available amount. The page Border is kept in a field, so the Print button prints only that page,
 * not the gray frame or the button around it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EasyInvoice.Admin
{
    /// <summary>
    /// Shows a refund voucher, loaded by its number, under a title on a page of the user's paper
    /// size (A4, else Letter), with a Print button. The A4/Letter counterpart of the thermal
    /// voucher; the layout is the one of PrintVouchers.
    /// </summary>
    public class PrintVoucher : Invoices.PrintVouchers
    {
        readonly Border page = new Border { Background = Brushes.White };

        public PrintVoucher(string voucherNo, string title)
        {
            Title = title;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Height = 800;
            Width = 900;

            // The voucher number must exist in tblrefundvouchers; with no row, Rows[0] throws and
            // the window is never built.
            DataRow row = dbSqlite.ExecuteReader("SELECT * FROM tblrefundvouchers WHERE RefundVoucher = @no;",
                new Dictionary<string, object> { ["@no"] = voucherNo }).Rows[0];

            StackPanel content = new StackPanel { Margin = new Thickness(50) };
            content.Children.Add(new TextBlock
            {
                Text = title,
                FontSize = 24,
                FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 20)
            });
            // The double cast unboxes AvlAmount, so a null or integer-typed value throws
            // InvalidCastException here.
            StackPanel voucher = VoucherPanel(new string[] {
                row["CustomerName"].ToString(),
                row["InvoiceNo"].ToString(),
                row["RefundVoucher"].ToString(),
                row["Status"].ToString() }, (double)row["AvlAmount"]);
            voucher.HorizontalAlignment = HorizontalAlignment.Center;
            content.Children.Add(voucher);
            page.Child = content;

            // Sizes are in WPF units of 1/96 inch, as the other print classes size them.
            if (MainWindow.PaperSize == "A4")
            {
                // A4 is 210 × 297 mm, or about 8.27 × 11.69 in, and at 96 units per inch that
                // gives 793.7 × 1122.5.
                page.Width = 793.7;
                page.Height = 1122.5;
            }
            else
            {
                // Any PaperSize other than exactly "A4" gets Letter: 8.5 in × 96 = 816 and 11 in ×
                // 96 = 1056.
                page.Width = 816;
                page.Height = 1056;
            }

            Button btnPrint = new Button { Content = "Print", Width = 80, Margin = new Thickness(5) };
            btnPrint.Click += btnPrint_Click;
            DockPanel dock = new DockPanel { Background = Brushes.Gray };
            DockPanel.SetDock(btnPrint, Dock.Top);
            btnPrint.HorizontalAlignment = HorizontalAlignment.Left;
            dock.Children.Add(btnPrint);
            // The page sits inside a scroll viewer, so a page taller than the 800-unit window can
            // still be scrolled through.
            dock.Children.Add(new ScrollViewer { Content = new Border { Child = page, Margin = new Thickness(10) } });
            Content = dock;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog p_dialog = new PrintDialog();
            // A UsePrinter setting preselects that queue on the local print server, and the dialog
            // still lets the user choose another.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.UsePrinter))
            {
                p_dialog.PrintQueue = new System.Printing.PrintQueue(new System.Printing.PrintServer(), Properties.Settings.Default.UsePrinter);
            }

            try
            {
                if (p_dialog.ShowDialog() == true)
                {
                    // PrintVisual prints the page Border as laid out on screen, with the window
                    // title as the job name.
                    p_dialog.PrintVisual(page, Title);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Invoices", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
