/*
 * Lists every expense report header in a grid and shows the count and summed total of the rows
 * that pass the current filter. Filters are set on the grid's DataView through RowFilter: the
 * status combo, Apply with status plus date range, and Enter in the search box each set a new
 * filter that replaces the previous one. The grid is loaded from the database when the page loads
 * and again after a delete. Opening a selected row or starting a new report navigates to
 * ExpenseReportDetails with the row's code or with null.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyInvoice.Expenses
{
    public partial class ExpenseReports : Page
    {
        /// <summary>
        /// Table behind the grid; fillDataGrid replaces it on each call.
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
            // The default range is the current month, from its first day to one month later minus
            // a day, e.g. the 1st to the 30th in a 30-day month.
            var first = new DateTime(date.Year, date.Month, 1);
            dateFrom.Text = first.ToString();
            DateTime firstday = Convert.ToDateTime(dateFrom.Text);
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
            DateTime first = new DateTime(firstDayOfMonth.Year, firstDayOfMonth.Month, 1);
            // E.g. a From date on the 15th of a 31-day month sets To to the 31st.
            DateTime lastDayOfMonth = first.AddMonths(1).AddDays(-1);
            dateTo.Text = lastDayOfMonth.ToString();
        }
        void fillDataGrid()
        {
            // Every report is loaded; filtering happens afterwards on the view, not in SQL.
            dt = dbSqlite.ExecuteReader("SELECT ReportID, ExpenseCode, ReportDate, BusinessPurpose, Status, TotalCost FROM tblexpenses;");
            // With no rows, ItemsSource keeps its earlier value, null after a delete, and
            // CalculateItems then shows zero.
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
            string statusFilter;
            switch (selectedIndex)
            {
                case 0:
                    // Each filter text follows 'Status ', so this one reads Status = 'New' OR
                    // Status='Pending' OR Status='Paid'; a report with any other status is hidden
                    // even under this choice.
                    statusFilter = "= 'New' OR Status='Pending' OR Status='Paid'";
                    break;
                case 1:
                    statusFilter = "= 'New'";
                    break;
                case 2:
                    statusFilter = "= 'Pending'";
                    break;
                case 3:
                    statusFilter = "= 'Paid'";
                    break;
                // Any index outside 1 to 3, including -1 for no selection, means all three
                // statuses.
                default:
                    statusFilter = "= 'New' OR Status='Pending' OR Status='Paid'";
                    break;
            }
            // With no view or an empty date box, the filter and totals stay as they were.
            if (dv != null && !string.IsNullOrEmpty(dateFrom.Text) && !string.IsNullOrEmpty(dateTo.Text))
            {
                // Both ends are widened by a day because the comparisons are strict: a From date
                // on the 1st gives a startDate on the last day of the month before, so reports
                // dated the 1st still pass.
                DateTime startDate = Convert.ToDateTime(dateFrom.Text).AddDays(-1);
                DateTime endDate = Convert.ToDateTime(dateTo.Text).AddDays(1);
                // The status part sits in parentheses so its ORs stay inside the AND with the date
                // range; dates go between # signs in invariant dd-MMM-yyyy form.
                dv.RowFilter = "(Status " + statusFilter + ") AND (ReportDate > #" + startDate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "# AND ReportDate < #" + endDate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "#)";
                CalculateItems(dv);
            }
        }
        void CalculateItems(DataView dv)
        {
            int count = 0;
            double cost = 0;
            if (dv != null)
            {
                // Only rows that pass the current RowFilter are enumerated, so the count and total
                // follow the filter.
                foreach (DataRowView row in dv)
                {
                    count++;
                    cost = cost + double.Parse(row.Row["TotalCost"].ToString());
                }
            }
            txtTotalItems.Text = count.ToString();
            // Shown with group separators, e.g. 1234.5 becomes 1,234.50 in a culture that uses
            // comma and dot.
            txtTotalCost.Text = MainWindow.Currency + " " + string.Format("{0:#,##0.00}", cost);
        }
        void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                DataView dv = dgExpenses.ItemsSource as DataView;
                if (dv != null)
                {
                    // E.g. typing 50% becomes 50[%], which matches a literal percent sign.
                    string find = Regex.Replace(txtFind.Text.Replace("'", "''"), @"[\*%\[\]]", "[$0]");
                    // Matches the text anywhere in the code or the purpose, and an empty box
                    // matches every row; wildcards and brackets are matched as typed. This
                    // replaces any status or date filter.
                    dv.RowFilter = "ExpenseCode LIKE '%" + find + "%' OR BusinessPurpose LIKE '%" + find + "%'";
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
            // The confirmation comes before the selection check, so with no row selected a Yes
            // does nothing.
            drv = dgExpenses.SelectedItem as DataRowView;
            if (drv == null)
            {
                return;
            }
            string code = drv["ExpenseCode"].ToString().Replace("'", "''");
            // The header, item and attachment rows are all removed by expense code.
            dbSqlite.ExecuteNonQuery("DELETE FROM tblexpenses WHERE ExpenseCode = '" + code + "';");
            dbSqlite.ExecuteNonQuery("DELETE FROM tblexpenseitems WHERE ExpenseCode = '" + code + "';");
            dbSqlite.ExecuteNonQuery("DELETE FROM tblexpenseattachements WHERE ExpenseCode = '" + code + "';");
            // Clearing the source first leaves the grid empty when no reports remain, since
            // fillDataGrid sets ItemsSource only when rows exist.
            dgExpenses.ItemsSource = null;
            fillDataGrid();
        }
        void cmbReport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event is skipped while dgExpenses does not exist yet.
            if (null == dgExpenses)
            {
                return;
            }

            // Errors from setting the filter are swallowed, leaving the grid as it was.
            try
            {
                DataView dv = dgExpenses.ItemsSource as DataView;
                int selectedIndex = cmbReport.SelectedIndex;
                string statusFilter;
                switch (selectedIndex)
                {
                    case 0:
                        statusFilter = "= 'New' OR Status='Pending' OR Status='Paid'";
                        break;
                    case 1:
                        statusFilter = "= 'New'";
                        break;
                    case 2:
                        statusFilter = "= 'Pending'";
                        break;
                    case 3:
                        statusFilter = "= 'Paid'";
                        break;
                    default:
                        statusFilter = "= 'New' OR Status='Pending' OR Status='Paid'";
                        break;
                }
                if (dv != null)
                {
                    // Status only: this drops any date range or search filter set earlier.
                    dv.RowFilter = "Status " + statusFilter;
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
            // The details page rereads the report from the database by this code when it loads.
            string code = drv["ExpenseCode"].ToString();
            NavigationService.Navigate(new ExpenseReportDetails(code));
        }
        void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintExpenses print = new PrintExpenses();
            print.header = "Expense Report";
            print.dg = dgExpenses;
            // The totals follow the current filter, as CalculateItems last computed them.
            print.Totals = new string[] { txtTotalItems.Text, txtTotalCost.Text };
            print.Main(sender, e);
        }
    }
}
