/*
 * Shows sales totals per user from tblposmain, one grid row per InvCreatedBy, with a footer of
 * grand totals. Loading the page runs the grouped query over every invoice and sets the date
 * pickers to the earliest and latest invoice dates. FindString reruns the same query limited to
 * the picker range and a name substring. Both paths rebind dgInvoices and then total its view
 * through CalculateItems. Selecting a user row loads that user's invoices in range into
 * dgInvDetails, where a row can be printed. Every date comparison goes through InvDateKey.
 */
using EasyInvoice.POSales;
using System;
using System.Data;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyInvoice.Admin
{
    /// <summary>
    /// Interaction logic for UsersPerformance.xaml
    /// </summary>
    public partial class UsersPerformance : Page
    {
        /// <summary>
        /// Table last loaded into dgInvoices; Page_Loaded and FindString replace it, while the
        /// detail query uses its own local table.
        /// </summary>
        DataTable dt = new DataTable();
        /// <summary>
        /// The grid's current view, read back from ItemsSource after each rebind and handed to
        /// CalculateItems.
        /// </summary>
        DataView dv = new DataView();
        /// <summary>
        /// InvDate, stored as 'dd-MMM-yyyy' text, turned into yyyyMMdd text that sorts and compares
        /// in date order, as the revenue pages cut InvDate with substr.
        /// </summary>
        const string InvDateKey = "(substr(InvDate,8,4) || printf('%02d', (instr('JanFebMarAprMayJunJulAugSepOctNovDec', substr(InvDate,4,3)) + 2) / 3) || substr(InvDate,1,2))";

        public UsersPerformance()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //Fill form with data
            string sql = $@"SELECT InvCreatedBy, 
                            round(SUM(InvTTLPrice), 2) as ttlprice, 
                            round(SUM(InvDiscount),2) as ttldiscounts, 
                            round(SUM(InvTax),2) as ttltaxes, 
                            round(SUM(InvNet),2) as ttlnet, 
                            round(SUM(InvRefundVoucherAmount), 2) as vouchersamount,
                            substr(min({InvDateKey} || InvDate), 9) as mindate, 
                            substr(max({InvDateKey} || InvDate), 9) as maxdate
                            from tblposmain group by InvCreatedBy;";

            // For mindate and maxdate, the 8-character key is prefixed to InvDate, min or max
            // picks the earliest or latest combined text, and substr from position 9 strips the
            // key to leave that row's own InvDate. The month part of the key works like this:
            // instr finds 'Mar' at 7, (7+2)/3 = 3, and printf pads it to '03'.
            dt = dbSqlite.ExecuteReader(sql);
            dgInvoices.ItemsSource = dt.DefaultView;

            // Runs after the grid is bound, so the pickers start at the span of all invoices, not
            // just one user's.
            ApplyDates();

            dv = dgInvoices.ItemsSource as DataView;
            CalculateItems(dv);
        }

        /// <summary>
        /// One ungrouped query returns a single row with the earliest and latest InvDate. With no
        /// invoices, both come back null, the text is empty, Convert.ToDateTime throws, and the
        /// message box appears instead of the pickers being set.
        /// </summary>
        private void ApplyDates()
        {
            //Set dates
            string sql = "SELECT substr(MIN(" + InvDateKey + " || InvDate), 9) as mindate, substr(MAX(" + InvDateKey + " || InvDate), 9) as maxdate from tblposmain;";
            try
            {
                // Select() with no filter returns every row; only the first row, the only one the
                // aggregate yields, is read.
                DataRow[] dr = dbSqlite.ExecuteReader(sql).Select();
                // Dates are written as dd-MMM-yyyy, the form InvDate is stored in; the filter
                // queries turn both into yyyyMMdd to compare them.
                dtFrom.Text = Convert.ToDateTime(dr[0]["mindate"].ToString()).ToString("dd-MMM-yyyy");
                dtTo.Text = Convert.ToDateTime(dr[0]["maxdate"].ToString()).ToString("dd-MMM-yyyy");
            }
            catch (Exception ex)
            {
                mbx msg = new mbx(){ Height = 240 };
                msg.ShowMessage(ex.Message, "Performance Date", mbx.buttons.Ok);
            }
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            FindString();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Reruns the full unfiltered load and resets the dates, but leaves txtFind as typed;
            // btnAll_Click also clears it.
            Page_Loaded(sender, e);
        }

        private void btnMTD_Click(object sender, RoutedEventArgs e)
        {
            DateTime today = DateTime.Now;
            DateTime firstDayOfTheMonth = new DateTime(today.Year, today.Month, 1);
            dtFrom.Text = firstDayOfTheMonth.ToString("dd-MMM-yyyy");
            // One month after day 1, less one day, gives the month's last day, so lengths of 28 to
            // 31 days come out right.
            DateTime lastDayOfTheMonth = firstDayOfTheMonth.AddMonths(1).AddDays(-1);
            dtTo.Text = lastDayOfTheMonth.ToString("dd-MMM-yyyy");
            FindString();
        }

        /// <summary>
        /// Sets the range to the whole current calendar year, including days not yet reached, then
        /// searches.
        /// </summary>
        private void btnYTD_Click(object sender, RoutedEventArgs e)
        {
            DateTime today = DateTime.Now;
            DateTime firstDayOfTheYear = new DateTime(today.Year, 1, 1);
            dtFrom.Text = firstDayOfTheYear.ToString("dd-MMM-yyyy");
            DateTime lastDayOfTheYear = new DateTime(today.Year, 12, 31);
            dtTo.Text = lastDayOfTheYear.ToString("dd-MMM-yyyy");
            FindString();
        }

        private void dgInvoices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView drv = dgInvoices.SelectedItem as DataRowView;
            // SelectedItem is null when the selection is cleared, for example after the grid is
            // rebound, so the details are emptied.
            if (drv == null)
            {
                dgInvDetails.ItemsSource = null;
                return;
            }
            // Quotes in the user name are doubled so the name stays inside the SQL string literal.
            // InvDate is compared in its yyyyMMdd form, so the range follows the calendar.
            var sql = "select * from tblposmain where InvCreatedBy = '" + drv["InvCreatedBy"].ToString().Replace("'", "''") + "' AND " + InvDateKey + " >= '" + Convert.ToDateTime(dtFrom.Text).ToString("yyyyMMdd") + "' AND " + InvDateKey + " <= '" + Convert.ToDateTime(dtTo.Text).ToString("yyyyMMdd") + "';";
            // This local table shadows the field, so the summary table bound to dgInvoices stays
            // untouched.
            DataTable dt = dbSqlite.ExecuteReader(sql);
            dgInvDetails.ItemsSource = dt.DefaultView;
        }

        /// <summary>
        /// Counts the view's rows, one per user, and adds up each aggregate column by passing its
        /// text through double.Parse. A null view leaves every total at zero, so the footer shows 0
        /// and 0.00.
        /// </summary>
        private void CalculateItems(DataView dv)
        {
            int count = 0;
            double ttlprice = 0;
            double ttldisc = 0;
            double ttltax = 0;
            double ttlnet = 0;
            double vou = 0;

            if (dv != null)
            {
                foreach (DataRowView drv in dv)
                {
                    count++;
                    ttlprice += double.Parse(drv.Row["ttlprice"].ToString());
                    ttldisc += double.Parse(drv.Row["ttldiscounts"].ToString());
                    ttltax += double.Parse(drv.Row["ttltaxes"].ToString());
                    ttlnet += double.Parse(drv.Row["ttlnet"].ToString());
                    vou += double.Parse(drv.Row["vouchersamount"].ToString());
                }
            }
            //Total Items
            txtTotalUsers.Text = count.ToString("N0");
            //Total Prices
            txtTotalPrices.Text = ttlprice.ToString("N2");
            //Total Discounts
            txtTotalDiscounts.Text = ttldisc.ToString("N2");
            //Total Taxes
            txtTotalTaxes.Text = ttltax.ToString("N2");
            //Total Net
            txtTotalNet.Text = ttlnet.ToString("N2");
            //Total Vouchers
            txtTotalVouchers.Text = vou.ToString("N2");
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the search and gives focus back to the box for the next term.
            if (e.Key == Key.Return)
            {
                FindString();
                txtFind.Focus();
            }
        }

        /// <summary>
        /// Same grouped query as Page_Loaded, with WHERE applied before grouping, so sums and min
        /// and max dates cover only the picker range. LIKE '%text%' matches any name containing the
        /// text, and an empty box matches every name. Any error, such as picker text that won't
        /// convert, goes to a message box and leaves the grid as it was.
        /// </summary>
        private void FindString()
        {
            try
            {
                //Fill form with data
                string sql = $@"SELECT InvCreatedBy, 
                            round(SUM(InvTTLPrice), 2) as ttlprice, 
                            round(SUM(InvDiscount),2) as ttldiscounts, 
                            round(SUM(InvTax),2) as ttltaxes, 
                            round(SUM(InvNet),2) as ttlnet,
                            round(SUM(InvRefundVoucherAmount), 2) as vouchersamount, 
                            substr(min({InvDateKey} || InvDate), 9) as mindate, 
                            substr(max({InvDateKey} || InvDate), 9) as maxdate 
                            from tblposmain
                            WHERE {InvDateKey} >= '" + Convert.ToDateTime(dtFrom.Text).ToString("yyyyMMdd") + "' AND " + InvDateKey + " <= '" + Convert.ToDateTime(dtTo.Text).ToString("yyyyMMdd") + "' AND InvCreatedBy like '%" + txtFind.Text.Replace("'", "''") + "%' group by InvCreatedBy;";

                // Replaces the field table, and the rebind below keeps dv and the footer in step
                // with it.
                dt = dbSqlite.ExecuteReader(sql);
                dgInvoices.ItemsSource = dt.DefaultView;

                dv = dgInvoices.ItemsSource as DataView;
                CalculateItems(dv);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        private void btnAll_Click(object sender, RoutedEventArgs e)
        {
            txtFind.Text = "";
            // Clears the search text first, so the full reload isn't followed by a stale filter on
            // the next search.
            Page_Loaded(sender, e);
        }

        private void hyPrint_Click(object sender, RoutedEventArgs e)
        {
            //prompt print if yes or no
            mbx msg1 = new mbx();
            msg1.ShowMessage("Do you wish to print the selected invoice?", "Print Invoice", mbx.buttons.YesNo);
            // Stops when the answer is No; otherwise it goes on to the selected detail row.
            if (msg1.result == mbx.results.No) return;

            // Uses the selected row, so it depends on the click having selected the hyperlink's
            // row; if no row is selected, nothing prints.
            DataRowView drv = dgInvDetails.SelectedItem as DataRowView;
            if (drv == null) return;
            string invno = drv["InvNo"].ToString();
            string date = drv["InvDate"].ToString();
            string fop = drv["InvFOP"].ToString();

            // The "Thermal" paper size sends the invoice number, date and InvFOP to thermal
            // printing. Any other value opens the preview with only the invoice number.
            if (MainWindow.PaperSize == "Thermal")
            {
                PrintToThermal win = new PrintToThermal(invno, date, fop);
                win.Window_Loaded(sender, e);
                return;
            }
            PreviewInvoice win2 = new PreviewInvoice(invno);
            win2.Main(sender, e);
        }

        /// <summary>
        /// Builds a title and period header and a summary panel from the footer totals, then passes
        /// them with dgInvoices to PrintPerformance.Print once the dialog is accepted.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            StackPanel stack = new StackPanel();
            stack.Height = 50;

            //Add Title
            TextBlock title = new TextBlock();
            title.Text = "Sales Performance by Users";
            title.FontSize = 14;
            title.FontWeight = FontWeights.Bold;
            title.TextAlignment = TextAlignment.Center;
            title.Margin = new Thickness(0,0,0,5);
            stack.Children.Add(title);

            //Add filter
            TextBlock period = new TextBlock();
            period.Text = "From: " + Convert.ToDateTime(dtFrom.Text).ToString("dd-MMM-yyyy") + " To: " + Convert.ToDateTime(dtTo.Text).ToString("dd-MMM-yyyy");
            period.FontSize = 12;
            period.TextAlignment = TextAlignment.Center;
            period.Margin = new Thickness(0, 0, 0, 10);
            stack.Children.Add(period);

            //Add summary
            StackPanel stack2 = new StackPanel();
            stack2.Margin = new Thickness(25, 10, 10, 10);
            stack2.Height = 120;//more height = more bottom margin

            //Fields 
            string[] fields = new string[] {
                "Total Users:", "Total Prices:", "Total Discounts:", "Total Taxes:", "Total Net:", "Total Amount of Vouchers:"
            };
            //Values
            string[] values = new string[] {
                txtTotalUsers.Text, txtTotalPrices.Text, txtTotalDiscounts.Text, txtTotalTaxes.Text,  txtTotalNet.Text,txtTotalVouchers.Text
            };
            // num walks values in step with fields, so the two arrays must keep the same length
            // and order.
            int num = 0;
            foreach (string fld in fields)
            {
                //New stack
                StackPanel stack3 = new StackPanel();
                stack3.Orientation = Orientation.Horizontal;

                //New field
                TextBlock field = new TextBlock();
                field.Width = 140;
                field.Text = fld;
                stack3.Children.Add(field);

                //New value
                TextBlock value = new TextBlock();
                value.Width = 140;
                // Totals are parsed back from the footer text and reformatted. The users count,
                // shown with N0, prints here with N2.
                double val = double.Parse(values[num]);
                value.Text = val.ToString("N2");
                value.TextAlignment = TextAlignment.Right;
                stack3.Children.Add(value);

                //Add total
                stack2.Children.Add(stack3);
                num++;
            }

            PrintDialog pd = new PrintDialog();
            if (pd.ShowDialog() == true)
            {
                // Set on the accepted dialog's ticket, so landscape replaces whatever orientation
                // was chosen in the dialog.
                pd.PrintTicket.PageOrientation = PageOrientation.Landscape;
                PrintPerformance.Print(stack, dgInvoices, stack2, pd);
            }
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {            
            // Shows a message instead of copying when the grid has no rows.
            if (dgInvoices == null || dgInvoices.Items.Count ==0)
            {
                //Show message box
                mbx msg = new mbx();
                msg.ShowMessage("Data table is empty!", "Copy to Clipboard", mbx.buttons.Ok);
                return;
            }

            DataGrid dg = dgInvoices;
            // Copying needs every cell selected, with the header mode set before the Copy command.
            // Afterward the cells are unselected, which also clears any row the user had selected.
            dg.SelectAllCells();
            dg.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            ApplicationCommands.Copy.Execute(null, dg);
            dg.UnselectAllCells();

            //Show message box
            mbx msg1 = new mbx();
            msg1.ShowMessage("Data table has been copied to the clipboard. You can paste it right away at e.g. MS Excel.", "Copy to Clipboard", mbx.buttons.Ok);
        }

        private void btnCopySub_Click(object sender, RoutedEventArgs e)
        {
            // Same copy steps as btnCopy_Click, applied to the invoice detail grid.
            if (dgInvDetails == null || dgInvDetails.Items.Count == 0)
            {
                //Show message box
                mbx msg = new mbx();
                msg.ShowMessage("Data table is empty!", "Copy to Clipboard", mbx.buttons.Ok);
                return;
            }

            DataGrid dg = dgInvDetails;
            dg.SelectAllCells();
            dg.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            ApplicationCommands.Copy.Execute(null, dg);
            dg.UnselectAllCells();

            //Show message box
            mbx msg1 = new mbx();
            msg1.ShowMessage("Data table has been copied to the clipboard. You can paste it right away at e.g. MS Excel.", "Copy to Clipboard", mbx.buttons.Ok);
        }

        private void dtFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no end date yet, there is nothing to compare against.
            if (string.IsNullOrEmpty(dtTo.Text)) return;
            // Whole days from From to To: From three days after To gives -3, and the same day
            // gives 0. Both are below 1, so To is moved onto From and the search reruns. A later
            // To leaves this handler without searching.
            int result = (Convert.ToDateTime(dtTo.Text) - Convert.ToDateTime(dtFrom.Text)).Days;
            if (result < 1)
            {
                dtTo.SelectedDate = dtFrom.SelectedDate;
                FindString();
            }
        }

        private void dtTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every change to the end date reruns the grouped search with the current range and
            // name text.
            FindString();
        }
    }
}
