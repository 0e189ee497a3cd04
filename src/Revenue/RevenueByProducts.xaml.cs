/*
 * Builds a WPF page that reports point-of-sale revenue per product from the tblpos table, using
 * the year typed in txtYear and the month check boxes held in cmbMonths. Apply runs on page load
 * and on Enter in the year box. With the text "All" it totals every year; with a four-digit year
 * it compares that year with the year before, narrowed to the checked months. Double-clicking a
 * product row re-queries that product month by month against the previous year. Each Load method
 * clears dgRevenue, rebuilds its columns in code, runs the SQL through dbSqlite.ExecuteReader,
 * turns the rows into DgRevenueHeaders objects with a trailing Grand Total row, and binds that
 * list; search, print and copy then work on whatever the grid holds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Printing;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace EasyInvoice.Revenue
{
    public partial class RevenueByProducts : Page
    {
        public RevenueByProducts()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only "All" or "all" takes the all-years path, and any other spelling falls through to
        /// the year check. A four-digit year runs the current-against-previous-year query. Any
        /// other text only shows a message and leaves the grid as it was.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            if (txtYear.Text == "All" || txtYear.Text == "all")
            {
                // cmbMonths.Items contains cbAllMonths as well, so it is checked too.
                foreach (CheckBox ci in cmbMonths.Items)
                {
                    ci.IsChecked = true;
                }
                LoadAll();
                return;
            }

            Regex year = new Regex(@"^\d{4}$");

            if (year.IsMatch(txtYear.Text))
            {
                List<string> monthSel = new List<string>();
                // Collects the content of each checked month box, skipping cbAllMonths by name.
                // Each content must equal the three characters at positions 4–6 of ItemDate for
                // the IN filter to match.
                foreach (CheckBox ci in cmbMonths.Items)
                {
                    if (ci.IsChecked == true && ci.Name != "cbAllMonths")
                        monthSel.Add(ci.Content.ToString());
                }

                string stringIn = "";

                // Twelve months checked and none checked both drop the month filter, so an empty
                // selection reports the whole year rather than nothing.
                if (monthSel.Count == 12 || monthSel.Count == 0)
                    stringIn = "";
                else
                {
                    foreach (string s in monthSel)
                    {
                        stringIn += "'" + s + "'" + ",";
                    }

                    // SQLite substr is 1-based, so (4,3) reads characters 4–6 and (8,4) reads
                    // characters 8–11 of ItemDate. Example: Jan and Mar checked build
                    // "'Jan','Mar',"; the last comma is cut, giving " AND
                    // substr(tblpos.ItemDate,4,3) IN ('Jan','Mar')".
                    stringIn = " AND substr(tblpos.ItemDate,4,3) IN (" + stringIn.Substring(0, stringIn.Length - 1) + ")";
                }

                int currentYear = int.Parse(txtYear.Text);
                int pastYear = currentYear - 1;

                // The outer query sums this year's sales per UPC and description. PASTYEAR sums
                // last year's sales per UPC with the same month filter, and the LEFT JOIN on UPC
                // keeps products without last-year sales, whose IPYTax and IPYNet become 0.0
                // through ifnull. Products sold only last year do not appear, because rows start
                // from this year's tblpos.
                string revenueSql = @"SELECT
                        substr(tblpos.ItemDate,8,4) AS IDate,
                        tblpos.ItemUPC,
                        tblpos.ItemDescription,
                        SUM(tblpos.ItemQty) as IQty,
                        SUM(tblpos.ItemTTLPrice) AS IPrice,
                        SUM(tblpos.ItemDiscount) AS IDiscount, 
                        SUM(tblpos.ItemTax) AS ITax,
                        SUM(tblpos.ItemNet) AS INet,
                        ifnull(IPYTax, 0.0) AS IPYTax,
                        ifnull(IPYNet,0.0) AS IPYNet
                        FROM
                        tblpos 

                        LEFT JOIN
                        (
	                        SELECT
	                        substr(tblpos.ItemDate,8,4) AS IPYDate,
	                        tblpos.ItemUPC AS IUPC,
                            SUM(tblpos.ItemQty) as IPQty,
                            SUM(tblpos.ItemTax) AS IPYTax,
	                        SUM(tblpos.ItemNet) AS IPYNet
	                        FROM
	                        tblpos 
	                        WHERE
	                        substr(tblpos.ItemDate,8,4) = " + String.Format("'{0}'  {1}",pastYear,stringIn) + @"
	                        GROUP BY
	                        substr(tblpos.ItemDate,8,4), 
	                        tblpos.ItemUPC
                        )  AS PASTYEAR

                        ON tblpos.ItemUPC = IUPC

                        WHERE
                        substr(tblpos.ItemDate,8,4) = " + String.Format("'{0}' {1}",currentYear,stringIn) + @"
                        GROUP BY
                        substr(tblpos.ItemDate,8,4), 
                        tblpos.ItemUPC,
                        tblpos.ItemDescription,
                        IPYNet;";

                // LoadDGByYear reads the columns ItemUPC, ItemDescription, IQty, IPrice,
                // IDiscount, ITax, INet, IPYTax and IPYNet from this result, so renaming an alias
                // here breaks it.
                LoadDGByYear(revenueSql);
            }
            else
            {
                // Reached for an empty box or for any text that is neither "All" nor four digits;
                // the current grid is kept.
                MessageBox.Show("Please insert a correct year, e.g. 2020", "Revenue", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            string monthForPrint = "";

            try
            {
                // IsChecked == true skips an indeterminate Select All, so a partial choice lists
                // only the month names.
                foreach (CheckBox ci in cmbMonths.Items)
                {
                    if (ci.IsChecked == true)
                    {
                        monthForPrint += ci.Content.ToString() + ",";
                    }
                }

                // A list starting with "Sel" means Select All was checked and came first, so the
                // months are summarised as "Jan - Dec". Otherwise any "Select All," entry is
                // removed. Example: Jan and Feb checked give "Jan,Feb," at this point.
                if (monthForPrint.Length > 2 && monthForPrint.Substring(0, 3) == "Sel")
                    monthForPrint = "Jan - Dec";
                else
                    monthForPrint = monthForPrint.Replace("Select All,", "");

                // Drops the trailing comma, so "Jan,Feb," becomes "Jan,Feb".
                if (monthForPrint.Length > 2 && monthForPrint.Substring(monthForPrint.Length - 1, 1) == ",")
                    monthForPrint = monthForPrint.Substring(0, monthForPrint.Length - 1);

                // No month checked reads as the full year, which matches btnApply_Click dropping
                // the month filter when no month is selected.
                if (monthForPrint == "")
                    monthForPrint = "Jan - Dec";
            }
            catch (Exception)
            {
                // On any error the subtitle shows an empty month list instead of aborting the
                // print.
                monthForPrint = "";
            }

            PrintRevenueForProducts print = new PrintRevenueForProducts();
            print.dg = dgRevenue;
            print.header = "Sales and Revenue";
            // The raw year text is used, so the all-years view prints "Year: All".
            print.subTitle = "[Year: " + txtYear.Text + " | Months: " + monthForPrint + "]";

            print.Main(sender, e);
        }

        /// <summary>
        /// Drills down into one product month by month. The Grand Total row is no product, so a
        /// double-click on it does nothing.
        /// </summary>
        private void dgRevenue_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The as cast yields null both when nothing is selected and when the item is not a
            // DgRevenueHeaders.
            DgRevenueHeaders selected = dgRevenue.SelectedItem as DgRevenueHeaders;
            if (selected == null || selected.UPC == "Grand Total")
                return;

            int year = 0;
            Regex yearReg = new Regex(@"^\d{4}$");

            // When the year box holds "All" or other non-year text, YearDialog asks for a year,
            // and a result of 0 stops the drill-down.
            if (!yearReg.IsMatch(txtYear.Text))
            {
                YearDialog yearDg = new YearDialog();
                yearDg.ShowDialog();
                year = yearDg.SelectedYear();

                if (year == 0)
                    return;
            }
            else
            {
                year = int.Parse(txtYear.Text);
            }

            // Single quotes are doubled so the UPC can sit inside a SQL string literal; a null UPC
            // becomes an empty string.
            string UPC = (selected.UPC ?? "").Replace("'", "''");
            int pastyear = year - 1;

            // The outer query sums the product's sales per month of the chosen year. POS2 sums the
            // same product per month of the previous year and is joined on the month text, so a
            // month without last-year sales gets 0.0 from ifnull. The month check boxes are not
            // applied here, and months with no sales this year are absent. Example: year 2021
            // compares the product's '2021' rows against its '2020' rows.
            string sql = @"SELECT
	                 substr(ItemDate,4,3) AS IMonth,
                     substr(ItemDate,8,4) AS IYear,
	                 ItemUPC AS IUPC,
	                 ItemDescription AS IDescription,
                     SUM(tblpos.ItemQty) as IQty,
                     SUM(ItemTTLPrice) AS IPrice,
                     SUM(ItemDiscount) AS IDiscount, 
                     SUM(ItemTax) AS ITax,
                     SUM(ItemNet) AS INet,
                     ifnull(IPTax,0.0) AS IPTax,
	                 ifnull(IPNet,0.0) AS IPNet
	
	            FROM
	                tblpos
	
	            LEFT JOIN(
	            SELECT
		            substr(ItemDate,4,3) AS IPMonth,
                    substr(ItemDate,8,4) AS IPYear,
		            ItemUPC AS IPUPC,
                    SUM(tblpos.ItemQty) as IPQty,
                    SUM(ItemDiscount) AS IPDiscount,
                    SUM(ItemTax) AS IPTax,
		            SUM(ItemNet) AS IPNet
		
		        FROM
		            tblpos
		
                WHERE
		            substr(ItemDate,8,4) = '" + pastyear + @"' AND ItemUPC = '" + UPC + @"'
		
		            GROUP BY
		            IPMonth,
                    IPYear,
		            IPUPC) AS POS2
	
	            ON substr(ItemDate,4,3) = POS2.IPMonth
                    WHERE
	                substr(ItemDate,8,4) = '" + year + @"' AND ItemUPC = '" + UPC + @"'
	
	            GROUP BY
	                IMonth,
                    IYear,
	                IUPC,
                    IDescription;";
            
            // LoadDGByMonth reads the columns IMonth, IUPC, IDescription, IQty, IPrice, IDiscount,
            // ITax, INet, IPTax and IPNet from this result.
            LoadDGByMonth(sql);
        }

        /// <summary>
        /// Totals every sale per UPC and description across all years, with no year or month filter
        /// and no previous-year columns.
        /// </summary>
        private void LoadAll()
        {
            string sql = @"SELECT
                            tblpos.ItemUPC,
                            tblpos.ItemDescription,
                            SUM(tblpos.ItemQty) as IQty,
                            SUM(tblpos.ItemTTLPrice) AS IPrice,
                            SUM(tblpos.ItemDiscount) AS IDiscount, 
                            SUM(tblpos.ItemTax) AS ITax,
                            SUM(tblpos.ItemNet) AS INet
                            FROM
                            tblpos 
                            GROUP BY 
                            tblpos.ItemUPC,
                            tblpos.ItemDescription;";

            LoadDG(sql, "All");
        }

        /// <summary>
        /// Columns and rows are built only when dgCol is "All", which is the value LoadAll passes.
        /// </summary>
        private void LoadDG(string sql, string dgCol)
        {
            // Each Load method starts by dropping the source and the columns, because the three
            // views use different column sets.
            dgRevenue.ItemsSource = null;
            dgRevenue.Columns.Clear();
            DataTable dtPOS = dbSqlite.ExecuteReader(sql);
           
            if (dgCol == "All")
            {
                List<DataGridTextColumn> col = new List<DataGridTextColumn>();
                // Binding paths must match DgRevenueHeaders properties; the Description column is
                // twice as wide as the others.
                col.Add(new DataGridTextColumn { Header = "UPC", Binding = new Binding("UPC"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
                col.Add(new DataGridTextColumn { Header = "Description", Binding = new Binding("Description"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
                col.Add(new DataGridTextColumn { Header = "Total Qty", Binding = new Binding("TTLQty"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
                col.Add(new DataGridTextColumn { Header = "Total Price", Binding = new Binding("TTLPrice") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
                col.Add(new DataGridTextColumn { Header = "Total Discount", Binding = new Binding("TTLDiscounts") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
                col.Add(new DataGridTextColumn { Header = "Total Tax", Binding = new Binding("TTLTaxes") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
                col.Add(new DataGridTextColumn { Header = "Total Income", Binding = new Binding("TTLNet") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });

                for (int i = 0; i < col.Count; i++)
                {
                    dgRevenue.Columns.Add(col[i]);
                }

                List<DgRevenueHeaders> dg = new List<DgRevenueHeaders>();

                foreach (DataRow row in dtPOS.Rows)
                {
                    // Income is INet minus twice ITax: INet 110 with ITax 10 gives TTLNet 90. The
                    // year and month views use the same formula. int.Parse on IQty expects a
                    // whole-number text.
                    dg.Add(new DgRevenueHeaders
                    {
                        UPC = row["ItemUPC"].ToString(),
                        Description = row["ItemDescription"].ToString(),
                        TTLQty = int.Parse(row["IQty"].ToString()),
                        TTLPrice = double.Parse(row["IPrice"].ToString()),
                        TTLDiscounts = double.Parse(row["IDiscount"].ToString()),
                        TTLTaxes = double.Parse(row["ITax"].ToString()),
                        TTLNet = (double.Parse(row["INet"].ToString()) - (double.Parse(row["ITax"].ToString()) * 2))
                    });
                }

                // Sums the product rows into one trailing Grand Total row; itemCount is the number
                // of product rows.
                int grandTQty = 0;
                double grandTPrice = 0, grandTDiscount = 0, grandTTax = 0, grandTNet = 0;
                int itemCount = 0;

                foreach (DgRevenueHeaders dgr in dg)
                {
                    grandTQty += dgr.TTLQty;
                    grandTPrice += dgr.TTLPrice;
                    itemCount += 1;
                    grandTDiscount += dgr.TTLDiscounts;
                    grandTTax += dgr.TTLTaxes;
                    grandTNet += dgr.TTLNet;
                }

                // The text "Grand Total" in UPC is what dgRevenue_MouseDoubleClick checks to
                // ignore this row.
                dg.Add(new DgRevenueHeaders
                {
                    UPC = "Grand Total",
                    Description = string.Format("Total Items {0}", itemCount),
                    TTLQty = grandTQty,
                    TTLPrice = grandTPrice,
                    TTLDiscounts = grandTDiscount,
                    TTLTaxes = grandTTax,
                    TTLNet = grandTNet
                });

                dgRevenue.ItemsSource = dg;

                // DG_CellStyle from the shared dictionary is applied from index 2, that is from
                // Total Qty to the last column, leaving UPC and Description unstyled.
                ResourceDictionary dictionary = (ResourceDictionary)Application.LoadComponent(new Uri("/Dictionaries/DataGridDictionary.xaml", UriKind.Relative));

                for (int i = 2; i < dgRevenue.Columns.Count; i++)
                {
                    dgRevenue.Columns[i].CellStyle = (Style)dictionary["DG_CellStyle"];
                }  
            }            
        }

        /// <summary>
        /// Builds the eleven-column year view. It shows this year's totals per product beside last
        /// year's income, the change, its percentage and each product's share of the year's income,
        /// followed by a Grand Total row.
        /// </summary>
        private void LoadDGByYear(string sql)
        {
            dgRevenue.ItemsSource = null;
            dgRevenue.Columns.Clear();
            DataTable dtPOS = dbSqlite.ExecuteReader(sql);

            List<DataGridTextColumn> col = new List<DataGridTextColumn>();
            col.Add(new DataGridTextColumn { Header = "UPC", Binding = new Binding("UPC"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Description", Binding = new Binding("Description"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Total Qty", Binding = new Binding("TTLQty"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Total Price", Binding = new Binding("TTLPrice") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Total Discount", Binding = new Binding("TTLDiscounts") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Total Tax", Binding = new Binding("TTLTaxes") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Total Income", Binding = new Binding("TTLNet") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Total PY Income", Binding = new Binding("TTLPYNet") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Difference", Binding = new Binding("TTLDiff") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "%", Binding = new Binding("TTLPer") { StringFormat = "P" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Item Share", Binding = new Binding("TTLShare") { StringFormat = "P" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });

            for (int i = 0; i < col.Count; i++)
            {
                dgRevenue.Columns.Add(col[i]);
            }

            // The first pass totals the adjusted income of all rows, because every row's share
            // needs this sum before the rows are built.
            double grandTNetCol = 0;

            foreach (DataRow row in dtPOS.Rows)
            {
                grandTNetCol += (double.Parse(row["INet"].ToString()) - (double.Parse(row["ITax"].ToString()) * 2));
            }

            List<DgRevenueHeaders> dg = new List<DgRevenueHeaders>();

            foreach (DataRow row in dtPOS.Rows)
            {
                double crrNet = double.Parse(row["INet"].ToString()) - (double.Parse(row["ITax"].ToString()) * 2);
                // lyNet is 0 for a product without last-year sales, since the query turns the
                // missing values into 0.0.
                double lyNet = double.Parse(row["IPYNet"].ToString()) - (double.Parse(row["IPYTax"].ToString()) * 2);

                double diff = crrNet - lyNet;
                double percent = 0;

                // No previous-year income shows as 100%, because percent is set to 1. Otherwise,
                // for example, 150 this year against 100 last year gives diff 50 and percent 0.5,
                // which format P shows as 50 %.
                if (lyNet == 0)
                    percent = 1;
                else
                    percent = diff / lyNet;

                // The TTLShare set here (0 when the total is 0) is overwritten by the final pass
                // below.
                dg.Add(new DgRevenueHeaders
                {
                    UPC = row["ItemUPC"].ToString(),
                    Description = row["ItemDescription"].ToString(),
                    TTLQty = int.Parse(row["IQty"].ToString()),
                    TTLPrice = double.Parse(row["IPrice"].ToString()),
                    TTLDiscounts = double.Parse(row["IDiscount"].ToString()),
                    TTLTaxes = double.Parse(row["ITax"].ToString()),
                    TTLNet = crrNet,
                    TTLPYNet = lyNet,
                    TTLDiff = diff,
                    TTLPer = percent,
                    TTLShare = grandTNetCol == 0 ? 0 : crrNet / grandTNetCol
                });
            }
            
            // This pass sums the built rows. grandTPer and grandTShare are recomputed on each
            // iteration, so only the values after the last row reach the Grand Total row.
            int grandTQty = 0, itemCount = 0;
            double grandTPrice = 0, grandTDisc = 0, grandTTax = 0, grandTNet = 0, grandTPYNet = 0, grandTDiff = 0, grandTPer = 0, grandTShare = 0;

            foreach (DgRevenueHeaders row in dg)
            {
                grandTQty += row.TTLQty;
                grandTPrice += row.TTLPrice;
                itemCount += 1;
                grandTDisc += row.TTLDiscounts;
                grandTTax += row.TTLTaxes;
                grandTNet += row.TTLNet;
                grandTPYNet += row.TTLPYNet;
                grandTDiff += row.TTLDiff;

                grandTPer = grandTPYNet != 0 ? grandTDiff / grandTPYNet : 0;
                grandTShare = grandTNetCol != 0 ? grandTNet / grandTNetCol : 0;
            }

            dg.Add(new DgRevenueHeaders
            {
                UPC = "Grand Total",
                Description = string.Format("Total Items {0}", itemCount),
                TTLQty = grandTQty,
                TTLPrice = grandTPrice,
                TTLDiscounts = grandTDisc,
                TTLTaxes = grandTTax,
                TTLNet = grandTNet,
                TTLPYNet = grandTPYNet,
                TTLDiff = grandTDiff,
                TTLPer = grandTPer,
                TTLShare = grandTShare
            });

            // The final pass runs after the Grand Total row is in the list. Only that row's
            // percentage is recomputed, now as 1 when last year's total is 0. Every row, the total
            // included, gets TTLShare = TTLNet / grandTNet, or 1 when grandTNet is 0. Example:
            // products with 30 and 70 get shares 0.3 and 0.7, and the total row gets 1.
            foreach (DgRevenueHeaders row in dg)
            {
                if (row.UPC == "Grand Total")
                {
                    grandTPer = row.TTLPYNet == 0 ? 1 : row.TTLDiff / row.TTLPYNet;
                    row.TTLPer = grandTPer;
                }

                grandTShare = grandTNet == 0 ? 1 : row.TTLNet / grandTNet;
                row.TTLShare = grandTShare;
            }


            dgRevenue.ItemsSource = dg;            
            ResourceDictionary dictionary = (ResourceDictionary)Application.LoadComponent(new Uri("/Dictionaries/DataGridDictionary.xaml", UriKind.Relative));
            // Styling starts at index 2, the Total Qty column.
            for (int i = 2; i < dgRevenue.Columns.Count; i++)
            {
                dgRevenue.Columns[i].CellStyle = (Style)dictionary["DG_CellStyle"];
            }
        }

        /// <summary>
        /// Uses the same columns and arithmetic as LoadDGByYear, for one product's months, with a
        /// leading Month column. The Grand Total row is marked by its Month value, and its UPC cell
        /// shows the number of month rows.
        /// </summary>
        private void LoadDGByMonth(string sql)
        {
            dgRevenue.ItemsSource = null;
            dgRevenue.Columns.Clear();
            DataTable dtPOS = dbSqlite.ExecuteReader(sql);

            List<DataGridTextColumn> col = new List<DataGridTextColumn>();

            col.Add(new DataGridTextColumn { Header = "Month", Binding = new Binding("Month"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "UPC", Binding = new Binding("UPC"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Description", Binding = new Binding("Description"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Total Qty", Binding = new Binding("TTLQty"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Total Price", Binding = new Binding("TTLPrice") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Total Discount", Binding = new Binding("TTLDiscounts") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Total Tax", Binding = new Binding("TTLTaxes") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Total Income", Binding = new Binding("TTLNet") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Total PY Income", Binding = new Binding("TTLPYNet") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Difference", Binding = new Binding("TTLDiff") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "%", Binding = new Binding("TTLPer") { StringFormat = "P" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn { Header = "Item Share", Binding = new Binding("TTLShare") { StringFormat = "P" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });

            for (int i = 0; i < col.Count; i++)
            {
                dgRevenue.Columns.Add(col[i]);
            }

            double grandTNetCol = 0;

            foreach (DataRow row in dtPOS.Rows)
            {
                grandTNetCol += (double.Parse(row["INet"].ToString()) - (double.Parse(row["ITax"].ToString()) * 2));
            }

            List<DgRevenueHeaders> dg = new List<DgRevenueHeaders>();

            foreach (DataRow row in dtPOS.Rows)
            {
                double crrNet = double.Parse(row["INet"].ToString()) - (double.Parse(row["ITax"].ToString()) * 2);
                // IPNet and IPTax come from the previous-year join on the month; ifnull makes them
                // 0.0 for months without last-year sales.
                double lyNet = double.Parse(row["IPNet"].ToString()) - (double.Parse(row["IPTax"].ToString()) * 2);

                double diff = crrNet - lyNet;
                double percent = 0;

                if (lyNet == 0 )
                    percent = 1;
                else
                    percent = diff / lyNet;

                dg.Add(new DgRevenueHeaders
                {
                    Month = row["IMonth"].ToString(),
                    UPC = row["IUPC"].ToString(),
                    Description = row["IDescription"].ToString(),
                    TTLQty = int.Parse(row["IQty"].ToString()),
                    TTLPrice = double.Parse(row["IPrice"].ToString()),
                    TTLDiscounts = double.Parse(row["IDiscount"].ToString()),
                    TTLTaxes = double.Parse(row["ITax"].ToString()),
                    TTLNet = crrNet,
                    TTLPYNet = lyNet,
                    TTLDiff = diff,
                    TTLPer = percent,
                    TTLShare = grandTNetCol == 0 ? 0 : crrNet / grandTNetCol
                });
            }            
            
            int grandTQty = 0, itemCount = 0;
            double grandTPrice = 0, grandTDisc = 0, grandTTax = 0, grandTNet = 0, grandTPYNet = 0, grandTDiff = 0, grandTPer = 0, grandTShare = 0;

            foreach (DgRevenueHeaders row in dg)
            {
                grandTQty += row.TTLQty;
                grandTPrice += row.TTLPrice;
                itemCount += 1;
                grandTDisc += row.TTLDiscounts;
                grandTTax += row.TTLTaxes;
                grandTNet += row.TTLNet;
                grandTPYNet += row.TTLPYNet;
                grandTDiff += row.TTLDiff;

                grandTPer = grandTPYNet != 0 ? grandTDiff / grandTPYNet : 0;
                grandTShare = grandTNetCol != 0 ? grandTNet / grandTNetCol : 0;                
            }

            // Month carries "Grand Total" here, so the final pass below must match on Month rather
            // than UPC.
            dg.Add(new DgRevenueHeaders
            {
                Month = "Grand Total",
                UPC = String.Format("Total Items: {0}", itemCount),
                Description = "-",
                TTLQty = grandTQty,
                TTLPrice = grandTPrice,
                TTLDiscounts = grandTDisc,
                TTLTaxes = grandTTax,
                TTLNet = grandTNet,
                TTLPYNet = grandTPYNet,
                TTLDiff = grandTDiff,
                TTLPer = grandTPer,
                TTLShare = grandTShare
            });

            // As in the year view, only the total row's percentage is recomputed, and every share
            // becomes TTLNet / grandTNet, or 1 when that sum is 0.
            foreach (DgRevenueHeaders row in dg)
            {
                if (row.Month == "Grand Total")
                {
                    grandTPer = row.TTLPYNet == 0 ? 1 : row.TTLDiff / row.TTLPYNet;
                    row.TTLPer = grandTPer;
                }

                grandTShare = grandTNet == 0 ? 1 : row.TTLNet / grandTNet;
                row.TTLShare = grandTShare;
            }


            dgRevenue.ItemsSource = dg;
            ResourceDictionary dictionary = (ResourceDictionary)Application.LoadComponent(new Uri("/Dictionaries/DataGridDictionary.xaml", UriKind.Relative));
            // Styling starts at index 3 because the Month column shifts the numeric columns one
            // place to the right.
            for (int i = 3; i < dgRevenue.Columns.Count; i++)
            {
                dgRevenue.Columns[i].CellStyle = (Style)dictionary["DG_CellStyle"];
            }
        }

        private void txtYear_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the year box runs Apply as if the button were clicked.
            if(e.Key == Key.Enter){

                btnApply_Click(sender, e);
            }
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            DataGrid dataGrid = dgRevenue;

            // Selects every cell so that the whole grid, header row included, goes to the
            // clipboard through the Copy command; the selection is then cleared again.
            dataGrid.SelectAllCells();
            dataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            ApplicationCommands.Copy.Execute(null, dataGrid);
            dataGrid.UnselectAllCells();

            MessageBox.Show("Data has been copied to the clipboard.\nYou can paste it right away at MS Excel Program.", "Hint", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// "Select All" sets every month box to its own state, read once before the loop, since
        /// each month's change updates it.
        /// </summary>
        private void cbAllMonths_CheckedChanged(object sender, RoutedEventArgs e)
        {
            bool? state = cbAllMonths.IsChecked;
            foreach (CheckBox month in cmbMonths.Items)
            {
                // cmbMonths.Items contains cbAllMonths itself, which must not be set from its own
                // state.
                if (month != cbAllMonths)
                {
                    month.IsChecked = state;
                }
            }
        }

        /// <summary>
        /// Keeps Select All in step with the twelve month boxes: indeterminate by default, checked
        /// when all twelve are checked and unchecked when none are. IsThreeState is switched on so
        /// the null state can show; for example, checking Jan alone leaves it indeterminate.
        /// </summary>
        private void cbMonth_CheckedChanged(object sender, RoutedEventArgs e)
        {
            cbAllMonths.IsThreeState = true;
            cbAllMonths.IsChecked = null;

            if (cbJan.IsChecked == true && cbFeb.IsChecked == true && cbMar.IsChecked == true && cbApr.IsChecked == true
                && cbMay.IsChecked == true && cbJun.IsChecked == true && cbJul.IsChecked == true && cbAug.IsChecked == true
                && cbSep.IsChecked == true && cbOct.IsChecked == true && cbNov.IsChecked == true && cbDec.IsChecked == true)
                cbAllMonths.IsChecked = true;


            if (cbJan.IsChecked == false && cbFeb.IsChecked == false && cbMar.IsChecked == false && cbApr.IsChecked == false
                && cbMay.IsChecked == false && cbJun.IsChecked == false && cbJul.IsChecked == false && cbAug.IsChecked == false
                && cbSep.IsChecked == false && cbOct.IsChecked == false && cbNov.IsChecked == false && cbDec.IsChecked == false)
                cbAllMonths.IsChecked = false;

            cmbMonths.SelectedIndex = 0;
        }

        /// <summary>
        /// Checks every box, Select All included, so the default month choice is the whole year.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {   
            foreach (CheckBox ci in cmbMonths.Items)
            {
                ci.IsChecked = true;
            }
        }

        /// <summary>
        /// Enter filters the rows now in the grid, matching UPC as a case-sensitive substring and
        /// description case-insensitively. An empty box reruns Apply instead, which rebuilds the
        /// all-years or year view even after a month drill-down.
        /// </summary>
        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Enter)
            {
                if (string.IsNullOrEmpty(txtSearch.Text))
                {
                    btnApply_Click(sender, e);
                    return;
                }
                else
                {
                    List<DgRevenueHeaders> filtered = new List<DgRevenueHeaders>();

                    // dgRevenue.Items is the current list, so each search narrows the previous
                    // result. The Grand Total row stays only if its own text matches, and it keeps
                    // the totals of the unfiltered list.
                    foreach (DgRevenueHeaders item in dgRevenue.Items)
                    {
                        string descLower = item.Description.ToLower();
                        if (item.UPC.Contains(txtSearch.Text))
                            filtered.Add(item);

                        else if (descLower.Contains(txtSearch.Text.ToLower()))
                            filtered.Add(item);
                    }

                    // With no match the grid keeps its current rows.
                    if (filtered == null || filtered.Count == 0)
                    {
                        return;
                    }

                    dgRevenue.ItemsSource = filtered;
                }
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads the report as soon as the page appears, using the year box's starting text;
            // text that is neither "All" nor four digits brings up the year message.
            btnApply_Click(sender, e);
        }
    }
}
