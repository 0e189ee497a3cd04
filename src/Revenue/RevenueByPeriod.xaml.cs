/*
 * Shows sales and revenue from SQLite in one data grid, first as yearly totals and, after a
 * double-click on a year, as monthly totals for that year. Each view builds a query that sums
 * invoice amounts per period and left-joins expenses summed for the same period. A loader then
 * turns each result row into a Revenue item, computes revenue, the prior period's revenue and a
 * variance, and appends a Grand Total row. The yearly view finds the prior year inside its own
 * result, while the monthly view runs a second query for the year stored in PYear. The
 * double-click sets PYear before the monthly query runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace EasyInvoice.Revenue
{
    /// <summary>
    /// Interaction logic for RevenueByPeriod.xaml
    /// </summary>
    public partial class RevenueByPeriod : Page
    {
        /// <summary>
        /// Previous year as text, written by the double-click handler and read by
        /// LoadMonthlyDataGrid to query and match prior-year months.
        /// </summary>
        private string PYear { set; get; }

        public RevenueByPeriod()
        {
            InitializeComponent();
        }

        #region Events

        /// <summary>
        /// Page Loaded
        /// Load revenue in yearly total
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            SqlByYear();
        }

        /// <summary>
        /// Double Click
        /// Load monthly total details
        /// </summary>
        private void dgRevenue_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A null selection or the Grand Total row, whose period is not numeric, throws
                // here or in int.Parse, and the empty catch leaves the grid as it is.
                string period = (dgRevenue.SelectedItem as Revenue).Period;

                // PYear must be set before SqlByMonth runs, because the monthly loader reads it.
                // For example, period "2021" gives PYear "2020".
                PYear = (int.Parse(period) - 1).ToString();
                // Summary of sales by month
                SqlByMonth(period);
            }
            catch (Exception) { }
        }

        #endregion

        #region SQLite

        /// <summary>
        /// Sales and Revenue By Year from SQLite
        /// </summary>
        private void SqlByYear()
        {
            // The filter must be exactly four digits, a hyphen and four digits. Otherwise the
            // widest range, 0000-9999, is used.
            var regex = new Regex(@"^\d{4}-\d{4}$");
            string[] period;

            if (regex.IsMatch(txtYears.Text))
                period = txtYears.Text.Split('-');
            else
                period = new string[] { "0000", "9999" };

            // Expenses are summed per year inside the subquery first, so there is one cost value
            // per year. That keeps the join from repeating expense rows for every invoice row.
            // ifnull turns a year with no expenses into 0.0 cost. int.Parse drops leading zeros,
            // so the fallback range becomes the bounds '0' and '9999', which are compared as text.
            string sql = string.Format(@"SELECT 
                      substr(tblposmain.InvDate, 8,4) as IDate, 
                      SUM(tblposmain.InvPrice) AS IPrice, 
                      SUM(tblposmain.InvDiscount) AS IDiscount, 
                      SUM(tblposmain.InvTax) AS ITax, 
                      SUM(tblposmain.InvNet) AS INet,
                      ifnull(B.TTLCost,0.0) AS ICost

                      FROM
                      tblposmain

                      LEFT JOIN
                      (
	                    SELECT
	                    substr(tblexpenses.ReportDate, 8,4) AS ExpDate,
	                    SUM(tblexpenses.TotalCost) AS TTLCost
	                    FROM tblexpenses
	                    GROUP BY substr(tblexpenses.ReportDate, 8,4)
                      ) AS B

                      ON
                      substr(tblposmain.InvDate, 8,4) = B.ExpDate

                      GROUP BY
                      substr(tblposmain.InvDate, 8,4) " +
                           $@"HAVING IDate BETWEEN '{int.Parse(period[0])}' AND '{int.Parse(period[1])}';");
            LoadYearlyDataGrid(sql);
        }

        /// <summary>
        /// Monthly Sales and Revenue By Year from SQLite
        /// </summary>
        private void SqlByMonth(string year)
        {
            // Same shape as the yearly query, but keyed on the eight characters from position 4 of
            // the date, with the year taken from position 8 for the HAVING filter. Doubling single
            // quotes keeps a quote in the year from ending the SQL literal.
            string sql = @"SELECT 
                      substr(tblposmain.InvDate, 4,8) as IDate,
                      substr(tblposmain.InvDate, 8,4) as IYear,
                      SUM(tblposmain.InvPrice) AS IPrice, 
                      SUM(tblposmain.InvDiscount) AS IDiscount, 
                      SUM(tblposmain.InvTax) AS ITax, 
                      SUM(tblposmain.InvNet) AS INet,
                      ifnull(B.TTLCost,0.0) AS ICost

                      FROM
                      tblposmain

                      LEFT JOIN
                      (
	                    SELECT
	                    substr(tblexpenses.ReportDate, 4,8) AS ExpDate,
	                    SUM(tblexpenses.TotalCost) AS TTLCost
	                    FROM tblexpenses
	                    GROUP BY substr(tblexpenses.ReportDate, 4,8)
                      ) AS B

                      ON
                      substr(tblposmain.InvDate, 4,8) = B.ExpDate

                      GROUP BY
                      substr(tblposmain.InvDate, 4,8) HAVING IYear = '" + year?.Replace("'", "''") + "';";

            LoadMonthlyDataGrid(sql);
        }

        /// <summary>
        /// Builds, without running it, the same monthly query for the given year.
        /// LoadMonthlyDataGrid uses it to fetch the previous year's months.
        /// </summary>
        string SqlByPreviousMonth(string year)
        {
            return @"SELECT 
                      substr(tblposmain.InvDate, 4,8) as IDate,
                      substr(tblposmain.InvDate, 8,4) as IYear,
                      SUM(tblposmain.InvPrice) AS IPrice, 
                      SUM(tblposmain.InvDiscount) AS IDiscount, 
                      SUM(tblposmain.InvTax) AS ITax, 
                      SUM(tblposmain.InvNet) AS INet,
                      ifnull(B.TTLCost,0.0) AS ICost

                      FROM
                      tblposmain

                      LEFT JOIN
                      (
	                    SELECT
	                    substr(tblexpenses.ReportDate, 4,8) AS ExpDate,
	                    SUM(tblexpenses.TotalCost) AS TTLCost
	                    FROM tblexpenses
	                    GROUP BY substr(tblexpenses.ReportDate, 4,8)
                      ) AS B

                      ON
                      substr(tblposmain.InvDate, 4,8) = B.ExpDate

                      GROUP BY
                      substr(tblposmain.InvDate, 4,8) HAVING IYear = '" + year?.Replace("'", "''") + "';";
        }

        private void LoadYearlyDataGrid(string sql)
        {
            try
            {
                // The grid is cleared first, so a null result or an exception leaves it empty
                // rather than showing the old rows.
                dgRevenue.ItemsSource = null;
                DataTable dt = dbSqlite.ExecuteReader(sql);

                if (dt == null)
                    return;

                List<Revenue> rows = new List<Revenue>();

                double totalSales = 0, totalCost = 0, totalDiscounts = 0, totalTaxes = 0, totalRevenue = 0;
                double totalPYPeriod = 0, totalDifferences = 0;

                foreach (DataRow r in dt.Rows)
                {
                    // Revenue is net minus cost minus twice the tax. For example, INet 1000, ICost
                    // 300 and ITax 50 give 1000 - 300 - 100 = 600.
                    var revenue = double.Parse(r["INet"].ToString()) - double.Parse(r["ICost"].ToString()) - (double.Parse(r["ITax"].ToString()) * 2);
                    var period = (int.Parse(r["IDate"].ToString()) - 1).ToString();
                    // The prior year is looked up only among the rows already returned. If it lies
                    // outside the years filter, pyRevenue stays 0.
                    var pyRows = dt.Select("IDate = '" + period + "'");

                    double pyRevenue = 0;

                    if (pyRows.Length > 0)
                        pyRevenue = double.Parse(pyRows[0]["INet"].ToString()) - double.Parse(pyRows[0]["ICost"].ToString()) - (double.Parse(pyRows[0]["ITax"].ToString()) * 2);

                    var difference = revenue - pyRevenue;
                    double variance = 0;

                    // A row with zero revenue keeps variance 0 instead of dividing by zero. For
                    // example, revenue 600 and prior 500 give a difference of 100 and a variance
                    // of 100 / 600 ≈ 0.167.
                    if (revenue != 0)
                        variance = difference / revenue;
                    

                    rows.Add(new Revenue()
                    {
                        Period = r["IDate"].ToString(),
                        TotalSales = double.Parse(r["IPrice"].ToString()),
                        TotalCost = double.Parse(r["ICost"].ToString()),
                        TotalDiscounts = double.Parse(r["IDiscount"].ToString()),
                        TotalTaxes = double.Parse(r["ITax"].ToString()),
                        TotalRevenue = revenue,
                        TotalPYRevenue = pyRevenue,
                        TotalDifferences = difference,
                        TotalVariance = variance
                    });
                }

                // Totals are summed from the built Revenue rows before Grand Total is added, so
                // the total row never counts itself.
                foreach (var r in rows)
                {
                    totalSales += r.TotalSales;
                    totalCost += r.TotalCost;
                    totalDiscounts += r.TotalDiscounts;
                    totalTaxes += r.TotalTaxes;
                    totalRevenue += r.TotalRevenue;
                    totalPYPeriod += r.TotalPYRevenue;
                    totalDifferences += r.TotalDifferences;
                }

                // When total revenue is zero, the divisor is 1 and the variance equals the total
                // difference. Individual rows give 0 in the same case.
                var divisor = totalRevenue != 0 ? totalRevenue : 1;
                var totalVariance = totalDifferences / divisor;

                rows.Add(new Revenue()
                {
                    Period = "Grand Total",
                    TotalSales = totalSales,
                    TotalCost = totalCost,
                    TotalDiscounts = totalDiscounts,
                    TotalTaxes = totalTaxes,
                    TotalRevenue = totalRevenue,
                    TotalPYRevenue = totalPYPeriod,
                    TotalDifferences = totalDifferences,
                    TotalVariance = totalVariance
                });
                dgRevenue.ItemsSource = rows;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void LoadMonthlyDataGrid(string sql)
        {
            try
            {
                dgRevenue.ItemsSource = null;
                DataTable dt = dbSqlite.ExecuteReader(sql);

                if (dt == null)
                    return;

                List<Revenue> rows = new List<Revenue>();

                // A second query fetches the previous year's months. If PYear is null, the year
                // literal becomes empty.
                var previousYear = dbSqlite.ExecuteReader(SqlByPreviousMonth(PYear));
                // Keeps only rows whose month key ends with the previous year, for example
                // '%2020'.
                var pyRows = previousYear.Select($"IDate Like '%{PYear}'");

                double totalSales = 0, totalCost = 0, totalDiscounts = 0, totalTaxes = 0, totalRevenue = 0;
                double totalPYPeriod = 0, totalDifferences = 0;

                foreach (DataRow r in dt.Rows)
                {
                    var revenue = double.Parse(r["INet"].ToString()) - double.Parse(r["ICost"].ToString()) - (double.Parse(r["ITax"].ToString()) * 2);
                    // Months are matched on the first three characters of the month key. Column 0
                    // of the prior-year rows is that same IDate key.
                    string period = r["IDate"].ToString().Substring(0,3);
                    double pyRevenue = 0;
                    if (pyRows.Length > 0)
                    {
                        // All rows are scanned and the last match wins; when no prior-year month
                        // matches, pyRevenue stays 0.
                        for (int i = 0; i < pyRows.Length; i++)
                        {
                            if (pyRows[i][0].ToString().Substring(0, 3) == period)
                                pyRevenue = double.Parse(pyRows[i]["INet"].ToString()) - double.Parse(pyRows[i]["ICost"].ToString()) - (double.Parse(pyRows[i]["ITax"].ToString()) * 2);
                        }
                    }                        

                    var difference = revenue - pyRevenue;
                    double variance = 0;

                    // Same zero-revenue guard and variance formula as the yearly rows.
                    if (revenue != 0)
                        variance = difference / revenue;

                    rows.Add(new Revenue()
                    {
                        Period = r["IDate"].ToString(),
                        TotalSales = double.Parse(r["IPrice"].ToString()),
                        TotalCost = double.Parse(r["ICost"].ToString()),
                        TotalDiscounts = double.Parse(r["IDiscount"].ToString()),
                        TotalTaxes = double.Parse(r["ITax"].ToString()),
                        TotalRevenue = revenue,
                        TotalPYRevenue = pyRevenue,
                        TotalDifferences = difference,
                        TotalVariance = variance
                    });
                }

                foreach (var r in rows)
                {
                    totalSales += r.TotalSales;
                    totalCost += r.TotalCost;
                    totalDiscounts += r.TotalDiscounts;
                    totalTaxes += r.TotalTaxes;
                    totalRevenue += r.TotalRevenue;
                    totalPYPeriod += r.TotalPYRevenue;
                    totalDifferences += r.TotalDifferences;
                }

                // The same divisor fallback as the yearly grand total. A year whose months net to
                // zero revenue shows the raw total difference.
                var divisor = totalRevenue != 0 ? totalRevenue : 1;
                var totalVariance = totalDifferences / divisor;

                rows.Add(new Revenue()
                {
                    Period = "Grand Total",
                    TotalSales = totalSales,
                    TotalCost = totalCost,
                    TotalDiscounts = totalDiscounts,
                    TotalTaxes = totalTaxes,
                    TotalRevenue = totalRevenue,
                    TotalPYRevenue = totalPYPeriod,
                    TotalDifferences = totalDifferences,
                    TotalVariance = totalVariance
                });

                dgRevenue.ItemsSource = rows;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region Buttons

        /// <summary>
        /// Back to yearly total
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            SqlByYear();
        }

        /// <summary>
        /// Apply years filter
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            var regex = new Regex(@"^\d{4}-\d{4}$");

            // An empty box is filled with the full range, and the caret is moved to the end so
            // typing continues after it.
            if (string.IsNullOrEmpty(txtYears.Text)) { txtYears.Text = "0000-9999"; txtYears.CaretIndex = txtYears.Text.Length; }

            // Only the pattern is checked. A start year above the end year passes and simply
            // yields no rows.
            if (!regex.IsMatch(txtYears.Text))
            {
                MessageBox.Show("Please check input years.\nE.g. 2015-2020", "Revenue",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            SqlByYear();
        }

        /// <summary>
        /// Apply years filter
        /// </summary>
        private void txtYears_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter reuses the Apply handler, passing the key event as its routed event arguments.
            if (e.Key == Key.Return)
                btnApply_Click(sender, e);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Hands the grid as it currently stands, yearly or monthly, to PrintRevenue together
            // with a header.
            var print = new PrintRevenue
            {
                header = "Sales and Revenue",
                dg = dgRevenue
            };
            print.Main(sender, e);
        }

        #endregion

    }

    /// <summary>
    /// One grid row, either a year, a month or Grand Total. Period holds the period key, or "Grand
    /// Total" for the total row.
    /// </summary>
    public class Revenue
    {
        public string Period { get; set; }
        public double TotalSales { get; set; }
        public double TotalCost { get; set; }
        public double TotalDiscounts { get; set; }
        public double TotalTaxes { get; set; }
        public double TotalRevenue { get; set; }
        /// <summary>
        /// Revenue of the matching prior period, or 0 when none was found.
        /// </summary>
        public double TotalPYRevenue { get; set; }
        public double TotalDifferences { get; set; }
        /// <summary>
        /// Difference divided by this period's revenue, or 0 when revenue is zero. On the Grand
        /// Total row it is total difference over total revenue, with a divisor of 1 when that is
        /// zero.
        /// </summary>
        public double TotalVariance { get; set; }
    }
}
