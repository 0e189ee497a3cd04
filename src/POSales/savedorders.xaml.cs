/*
 * Lists the active user's saved orders from the SQLite table, lets the user filter them, and loads
 * a chosen order back into the PO window passed to the constructor. Retrieving an order clears the
 * PO invoice, sets the customer, and replays each saved line through PO.AddItem, then offers to
 * delete the saved rows. Delete and clear-all remove rows and then call Window_Loaded again to
 * rebind the grid. Values placed in SQL pass through Quote first, and filter text passes through
 * EscapeLike.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyInvoice.POSales
{
    /// <summary>
    /// Interaction logic for SavedOrders.xaml
    /// </summary>
    public partial class SavedOrders : Window
    {
        /// <summary>
        /// The window that retrieved orders are written into.
        /// </summary>
        PO po;
        public SavedOrders(PO po)
        {
            InitializeComponent();
            this.po = po;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a single-quoted SQL literal, so O'Neil
        /// becomes O''Neil.
        /// </summary>
        private static string Quote(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Builds text for a DataView RowFilter LIKE pattern: brackets, '*' and '%' are wrapped in
        /// brackets so they match literally, and quotes are doubled. For example, "50%" becomes
        /// "50[%]". Null input gives an empty string, which matches every row once it sits between
        /// the surrounding % wildcards.
        /// </summary>
        private static string EscapeLike(string value)
        {
            var sb = new StringBuilder();
            foreach (var c in value ?? string.Empty)
            {
                if (c == '[' || c == ']' || c == '*' || c == '%')
                    sb.Append('[').Append(c).Append(']');
                else if (c == '\'')
                    sb.Append("''");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The table holds one row per item, and DISTINCT over the header columns folds
                // rows that share these values into one grid row. If the query fails, the grid
                // keeps its previous source.
                this.dgSavedOrders.ItemsSource = dbSqlite.ExecuteReader("SELECT DISTINCT Ref, CompanyName, SavedDate, TotalItems, NetPrice FROM tblsavedorders WHERE Username='" + Quote(MainWindow.ActiveUser) + "';").DefaultView;
            }
            catch (Exception)
            {

            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            // Filtering works only once Window_Loaded has bound a DataView; if none is bound, the
            // click does nothing.
            var dgView = this.dgSavedOrders.ItemsSource as DataView;

            if (dgView != null)
            {
                var find = EscapeLike(this.txtFind.Text);
                dgView.RowFilter = "CompanyName like '%" + find + "%' OR Ref like '%" + find + "%'";
            }
        }

        private void btnShowAll_Click(object sender, RoutedEventArgs e)
        {
            var dgView = this.dgSavedOrders.ItemsSource as DataView;

            if (dgView != null)
            {
                // Resets the filter to a pattern that matches any company name.
                dgView.RowFilter = "CompanyName like '%'";
            }
        }

        private void btnRetrieve_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a selected row, and this also covers a double-click on an
            // empty part of the grid.
            if (!(this.dgSavedOrders.SelectedItem is DataRowView))
            {
                return;
            }

            // Asks only when the invoice already has items, and answering No leaves it untouched.
            if (po.dgInvoice.Items.Count > 0)
            {
                var msg = new mbx();
                msg.ShowMessage("Clear current items?", "Saved Orders", mbx.buttons.YesNo);
                if (msg.result == mbx.results.No)
                {
                    return;
                }
            }

            po.ClearInvoice();

            var drv = this.dgSavedOrders.SelectedItem as DataRowView;

            // Fetches every item row for the selected reference; this query is not limited to the
            // current user.
            var dtSavedOrders = dbSqlite.ExecuteReader(string.Format("SELECT * FROM tblsavedorders WHERE Ref='{0}'", Quote(drv["Ref"])));

            po.txtCustomer.Text = drv["CompanyName"].ToString();

            foreach (DataRow rw in dtSavedOrders.Rows)
            {
                // Fills the PO's UPC and quantity boxes before each AddItem call. int.Parse throws
                // if a stored Qty is not an integer.
                po.txtUPC.Text = rw["UPC"].ToString();
                po.txtQty.Text = rw["Qty"].ToString();
                po.AddItem(rw["UPC"].ToString(), int.Parse(rw["Qty"].ToString()));
            }

            // Leaves the PO ready for the next scan, with quantity 1 and focus on UPC.
            po.txtQty.Text = "1";
            po.txtUPC.Focus();

            var msg1 = new mbx();
            msg1.ShowMessage("Order has been retrieved.\nDo you wish to remove it from the saved list?", "Saved Orders", mbx.buttons.YesNo);

            if (msg1.result == mbx.results.Yes)
            {
                try
                {
                    dbSqlite.ExecuteReader(string.Format("DELETE FROM tblsavedorders WHERE Ref='{0}';", Quote(drv["Ref"])));
                    // Reloads the list after the delete. If the delete fails, the method returns
                    // and this window stays open.
                    Window_Loaded(sender, e);
                }
                catch (Exception)
                {
                    return;
                }
            }

            this.Close();
        }

        private void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            var msg = new mbx();
            msg.ShowMessage("Do you wish to delete all saved orders?\nYou will not be able to undo.", "Saved Orders", mbx.buttons.YesNo);

            if (msg.result == mbx.results.Yes)
            {
                try
                {
                    // Removes only the active user's saved orders.
                    dbSqlite.ExecuteReader("DELETE FROM tblsavedorders WHERE Username='" + Quote(MainWindow.ActiveUser) + "';");
                    Window_Loaded(sender, e);
                }
                catch (Exception)
                {
                    return;
                }

            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var drv = this.dgSavedOrders.SelectedItem as DataRowView;

            // drv is null when no row is selected, and nothing is deleted.
            if (drv == null) return;
            var reference = drv["Ref"].ToString();

            var msg = new mbx();
            msg.ShowMessage("Delete the selected saved order?\nYou will not be able to undo.", "Saved Orders", mbx.buttons.YesNo);

            if (msg.result == mbx.results.Yes)
            {
                try
                {
                    dbSqlite.ExecuteReader("DELETE FROM tblsavedorders WHERE Ref='" + Quote(reference) + "';");
                    Window_Loaded(sender, e);
                }
                catch (Exception ex)
                {
                    // Unlike the other delete paths, a failure here is reported in a message box.
                    msg = new mbx() { Height = 240 };
                    msg.ShowMessage(ex.Message, "Saved Orders", mbx.buttons.Ok);
                }

            }
        }

        private void dgSavedOrders_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a row retrieves it just as the Retrieve button does.
            btnRetrieve_Click(sender, e);
        }
    }
}
