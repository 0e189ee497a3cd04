using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyInvoice.Expenses
{
    public partial class ExpenseReports : Page
    {
        /// <summary>
        /// This table backs the grid. Status, date and search filters are applied through its
        /// DefaultView RowFilter.
        /// </summary>
        DataTable dt = new DataTable();
        DataRowView drv;
        public ExpenseReports()
        {
            InitializeComponent();
        }
        void btnNew_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new ExpenseReportDetails(null));
        }
        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // date range
            DateTime date = DateTime.Now;
            // The default range is the current month, from the first day to the last.
            var first = new DateTime(date.Year, date.Month, 1);
            dateFrom.Text = first.ToString();
            DateTime firstday = Convert.ToDateTime(dateFrom.Text);
            // Adding a month and subtracting a day gives the month's last day, e.g. the 1st of
            // February gives the 28th, or the 29th in a leap year.
            DateTime lastday = firstday.AddMonths(1).AddDays(-1);
            dateTo.Text = lastday.ToString();
            fillDataGrid();
            txtFind.Focus();
        }
        void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking any From date resets To to the last day of that date's month; clearing it
            // leaves To as it is.
            if (string.IsNullOrEmpty(dateFrom.Text)) return;
            DateTime firstDayOfMonth = Convert.ToDateTime(dateFrom.Text);
            DateTime first = Convert.ToDateTime(new DateTime(firstDayOfMonth.Year, firstDayOfMonth.Month, 1));
            DateTime lastDayOfMonth = first.AddMonths(1).AddDays(-1);
            dateTo.Text = lastDayOfMonth.ToString();
        }
        void fillDataGrid()
        {
            dt = dbSqlite.ExecuteReader("SELECT ReportID, ExpenseCode, ReportDate, BusinessPurpose, Status, TotalCost FROM tblexpenses;");
            // With no rows, ItemsSource is left unset, so the view is null and the totals show
            // zero.
            if (dt.Rows.Count > 0)
            {
                dgExpenses.ItemsSource = dt.DefaultView;
            }
            dgExpenses.Items.Refresh();
            DataView dv = dgExpenses.ItemsSource as DataView;
            CalculateItems(dv);
        }
        void btnApply_Click(object sender, RoutedEventArgs e)
        {
            DataView dv = dgExpenses.ItemsSource as DataView;
            int selectedIndex = cmbReport.SelectedIndex;
            string RSeek;
            switch (selectedIndex)
            {
                case 0:
                    RSeek = "= 'New' OR Status='Pending' OR Status='Paid'";
                    break;
                case 1:
                    RSeek = "= 'New'";
                    break;
                case 2:
                    RSeek = "= 'Pending'";
                    break;
                case 3:
                    RSeek = "= 'Paid'";
                    break;
                default:
                    RSeek = "= 'New' OR Status='Pending' OR Status='Paid'";
                    break;
            }
            if (dv != null && !string.IsNullOrEmpty(dateFrom.Text) && !string.IsNullOrEmpty(dateTo.Text))
            {
                // Each bound is widened by one day and compared strictly, so both chosen days are
                // included. For example, the 1st to the 30th becomes greater than the day before
                // the 1st and less than the 31st.
                DateTime startDate = Convert.ToDateTime(dateFrom.Text).AddDays(-1);
                DateTime endDate = Convert.ToDateTime(dateTo.Text).AddDays(1);
                // This replaces any status or find filter already applied to the view.
                dv.RowFilter = "(Status " + RSeek + ") AND (ReportDate > #" + startDate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "# AND ReportDate < #" + endDate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "#)";
                CalculateItems(dv);
            }
        }
        void CalculateItems(DataView dv)
        {
            int iCount = 0;
            double iCost = 0;
            if (dv != null)
            {
                foreach (DataRowView row in dv)
                {
                    iCount++;
                    // Only rows that pass the current RowFilter are counted and summed.
                    iCost = iCost + double.Parse(row.Row["TotalCost"].ToString());
                }
            }
            txtTotalItems.Text = iCount.ToString();
            txtTotalCost.Text = MainWindow.Currency + " " + string.Format("{0:#,##0.00}", iCost);
        }
        void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                DataView dv = dgExpenses.ItemsSource as DataView;
                if (dv != null)
                {
                    string iKey = System.Text.RegularExpressions.Regex.Replace(txtFind.Text.Replace("'", "''"), @"[\*%\[\]]", "[$0]");
                    // Matches the text anywhere in the code or the purpose, and an empty box
                    // matches every row; wildcards and brackets are matched as typed. This
                    // replaces any status or date filter.
                    dv.RowFilter = "ExpenseCode LIKE '%" + iKey + "%' OR BusinessPurpose LIKE '%" + iKey + "%'";
                    CalculateItems(dv);
                }
            }
        }
        void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            mbx msg = new mbx();
            msg.ShowMessage("Delete current expense and all related items?\nYou will not be able to undo.", "Expense Report", mbx.buttons.YesNo);
            if (msg.result == mbx.results.No)
            {
                return;
            }
            // The row acted on is the grid's selected row.
            drv = dgExpenses.SelectedItem as DataRowView;
            if (drv == null)
            {
                return;
            }
            string sCode = drv["ExpenseCode"].ToString().Replace("'", "''");
            // Removes the header, its items and its attachment rows, all matched by expense code.
            _ = dbSqlite.ExecuteNonQuery("DELETE FROM tblexpenses WHERE ExpenseCode = '" + sCode + "';");
            _ = dbSqlite.ExecuteNonQuery("DELETE FROM tblexpenseitems WHERE ExpenseCode = '" + sCode + "';");
            _ = dbSqlite.ExecuteNonQuery("DELETE FROM tblexpenseattachements WHERE ExpenseCode = '" + sCode + "';");
            // The grid is detached before the refill. If no reports remain, ItemsSource stays
            // null.
            dgExpenses.ItemsSource = null;
            fillDataGrid();
        }
        void cmbReport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent applies SelectedIndex="0",
            // before dgExpenses has been created.
            if (null == dgExpenses)
            {
                return;
            }

            try
            {
                DataView dv = dgExpenses.ItemsSource as DataView;
                int selectedIndex = cmbReport.SelectedIndex;
                string RSeek;
                switch (selectedIndex)
                {
                    case 0:
                        RSeek = "= 'New' OR Status='Pending' OR Status='Paid'";
                        break;
                    case 1:
                        RSeek = "= 'New'";
                        break;
                    case 2:
                        RSeek = "= 'Pending'";
                        break;
                    case 3:
                        RSeek = "= 'Paid'";
                        break;
                    default:
                        RSeek = "= 'New' OR Status='Pending' OR Status='Paid'";
                        break;
                }
                if (dv != null)
                {
                    // This replaces the whole RowFilter, so any date or find filter is dropped.
                    dv.RowFilter = "Status " + RSeek;
                    CalculateItems(dv);
                }
            }
            catch (Exception)
            {
            }
        }
        void btnUpdate_Click(object sender, MouseButtonEventArgs e)
        {
            drv = dgExpenses.SelectedItem as DataRowView;
            if (drv == null)
            {
                return;
            }
            string sCode = drv["ExpenseCode"].ToString();
            NavigationService.Navigate(new ExpenseReportDetails(sCode));
        }
        void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintExpenses pXR = new PrintExpenses();
            pXR.header = "Expense Report";
            pXR.dg = dgExpenses;
            pXR.Totals = new string[] { txtTotalItems.Text, txtTotalCost.Text };
            pXR.Main(sender, e);
        }
    }
}
