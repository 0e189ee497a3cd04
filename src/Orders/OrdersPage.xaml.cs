/*
 * Keeps a pending order list in the `tblorders` SQLite table beside a filterable inventory grid,
 * and moves ordered quantities into `tblinventory`. The `orderedUPCs` list is shared state:
 * `LoadOrdersList` fills it from the orders table, and `LoadInventory` reads it to mark each
 * inventory row "Added" or "Add". Because of this, the orders list must load before the inventory
 * whenever both refresh. Every change goes straight to the database and then reloads the affected
 * grid, so the grids always show fresh query results rather than edited rows. Clipboard copy and
 * paste move tab-separated rows in and out of the grids.
 */
using EasyInvoice.Dialogs;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Packaging;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyInvoice.Orders
{
    /// <summary>
    /// Interaction logic for OrdersPage.xaml
    /// </summary>
    public partial class OrdersPage : Page
    {
        /// <summary>
        /// Read right after each quantity dialog closes; zero or less means no quantity was given
        /// and the action is skipped.
        /// </summary>
        public static int OrderQty;

        public OrdersPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// UPCs currently on the order list. `LoadOrdersList` only ever adds to it, so removals
        /// must be done here by hand.
        /// </summary>
        List<string> orderedUPCs = new List<string>();

        /// <summary>
        /// Replaces the whole order list with one row per inventory row visible under the current
        /// filter, each with the same quantity. The old orders are deleted before the quantity is
        /// asked for, so a zero quantity leaves the list empty.
        /// </summary>
        private void btnAddAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("Add all items in the inventory to the orders list?\nAny listed items in the order list will be overwritten.",
                    "Inventory", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                dbSqlite.ExecuteNonQuery("DELETE FROM tblorders;");
                // Cleared together with the table so that no inventory row stays marked "Added".
                orderedUPCs.Clear();

                string values = "";

                InputBoxWindow inputBoxWindow = new InputBoxWindow("Inventory", "Quantity:");
                inputBoxWindow.ShowDialog();

                if (OrderQty > 0)
                {
                    //Foreach row in Inventory Datagrid

                    foreach (DataRowView row in dgInv.Items) //enumerate rows
                    {
                        // Single quotes are doubled so that text values stay inside their SQL
                        // string literals. Each row adds a "(...)," group, so that all rows go
                        // into one multi-row INSERT.
                        values += $"('{row["ItemCode"].ToString().Replace("'", "''")}', '{row["ItemUPC"].ToString().Replace("'", "''")}', " +
                            $"'{row["ItemDescription"].ToString().Replace("'", "''")}'," +
                            $"'{row["ItemAttribute"].ToString().Replace("'", "''")}'," +
                            $"'{row["ItemSize"].ToString().Replace("'", "''")}', {OrderQty}),";
                    }
                }
                if (values != "")
                {
                    // Drops the comma after the last group; for two rows, "(a),(b)," becomes
                    // "(a),(b)".
                    values = values.Substring(0, values.Length - 1);

                    dbSqlite.ExecuteNonQuery("INSERT INTO tblorders (ItemCode, ItemUPC, ItemDescription, ItemAttribute, ItemSize, ItemQty) " +
                        "VALUES " + values + ";");
                }

                LoadOrdersList();
                // Reloads the inventory so that every row now shows "Added".
                btnApply_Click(sender, e);
            }
            catch (Exception ex)
            {
                mbx msgbox = new mbx();
                msgbox.Height = 240;
                msgbox.ShowMessage(ex.Message, "Orders List", mbx.buttons.Ok);
            }
        }

        /// <summary>
        /// Re-runs the inventory query and applies the current search text and quantity expression.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            LoadInventory();
        }

        /// <summary>
        /// Adds the selected inventory row to the orders with a quantity from the dialog. The row
        /// comes from the grid's current selection, not from the button.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            // A button's caption comes from the row's `ItemAdd` column, which `LoadInventory` sets
            // from `orderedUPCs`.
            if ((string)button.Content == "Added")
            {
                MessageBox.Show("Item is already added.", "Inventory", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            DataRowView row = dgInv.SelectedItem as DataRowView;

            InputBoxWindow inputBoxWindow = new InputBoxWindow("Inventory", "Quantity:");
            inputBoxWindow.ShowDialog();

            if (OrderQty == 0)
                return;

            string values = $"'{row["ItemCode"].ToString().Replace("'", "''")}', '{row["ItemUPC"].ToString().Replace("'", "''")}', '{row["ItemDescription"].ToString().Replace("'", "''")}','{row["ItemAttribute"].ToString().Replace("'", "''")}','{row["ItemSize"].ToString().Replace("'", "''")}', {OrderQty}";

            dbSqlite.ExecuteNonQuery("INSERT INTO tblorders (ItemCode, ItemUPC, ItemDescription, ItemAttribute, ItemSize, ItemQty) VALUES (" + values + ");");
            // Updates the caption at once, without reloading the whole inventory.
            button.Content = "Added";

            orderedUPCs.Add(row["ItemUPC"].ToString());
            LoadOrdersList();
        }

        /// <summary>
        /// Filters the orders grid in memory through its `DataView`, by a chosen column and an
        /// optional quantity expression.
        /// </summary>
        private void btnApplyOrders_Click(object sender, RoutedEventArgs e)
        {
            string selectedItem = cmbSearchOrders.Text;
            string column = (selectedItem == "Product Name") ? "ItemDescription" :
                (selectedItem == "Vendor Name") ? "ItemVendorName" :
                (selectedItem == "Code No.") ? "ItemCode" : "ItemUPC";

            // With no expression, only rows with a quantity above zero are shown.
            string sExpr = string.IsNullOrEmpty(txtExprOrders.Text) ? ">0" : txtExprOrders.Text;
            sExpr = sExpr.Replace("and", "AND");
            // Each "AND" gets the column name after it, so that a chained expression compares
            // `ItemQty` each time. For example, ">20 and <100" becomes ">20 AND ItemQty<100", and
            // the filter ends in "AND ItemQty >20 AND ItemQty<100".
            sExpr = sExpr.Replace("AND", "AND ItemQty");

            try
            {
                // The cast gives null while the grid has no source, for example after Delete All,
                // and then no filter is set.
                DataView dv = dgOrders.ItemsSource as DataView;
                if (dv != null)
                    dv.RowFilter = column + " like '%" + txtSearchOrders.Text.Replace("'", "''") + "%' AND ItemQty " + sExpr;
            }
            catch (Exception ex)
            {
                // A malformed expression makes the `RowFilter` setter throw, and the user sees the
                // error together with examples.
                MessageBox.Show(ex.Message + "\nWritten Expression examples: Example 1: > 20. Example 2: >20 and <100",
                    "Orders", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Remove current order from list?", "Orders", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                RemoveItemFromOrders();
            }
        }

        /// <summary>
        /// Deletes every order row with the selected UPC and then refreshes both grids.
        /// </summary>
        private void RemoveItemFromOrders()
        {
            DataRowView row = dgOrders.SelectedItem as DataRowView;
            if (row == null) return;

            dbSqlite.ExecuteNonQuery(string.Format("DELETE FROM tblorders WHERE ItemUPC = '{0}';", row["ItemUPC"].ToString().Replace("'", "''")));

            // Must happen before the reloads, because `LoadOrdersList` never drops UPCs and the
            // inventory would keep showing "Added".
            orderedUPCs.Remove(row["ItemUPC"].ToString());

            LoadOrdersList();
            LoadInventory();
        }

        private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            if (dgOrders.Items.Count < 1)
            {
                return;
            }
            if (MessageBox.Show("Remove all orders from list?", "Orders", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                dbSqlite.ExecuteNonQuery("DELETE FROM tblorders;");
                // Clears the grid without querying, since the table is now empty.
                dgOrders.ItemsSource = null;
                orderedUPCs.Clear();
                LoadInventory();
            }
        }

        private void btnApplyQt_Click(object sender, RoutedEventArgs e)
        {
            // Matches any non-digit, so a sign, a space or a decimal point is rejected. Only a
            // non-empty run of digits passes.
            Regex regex = new Regex("[^0-9]+");
            if (txtApplyQty.Text == "" || regex.IsMatch(txtApplyQty.Text))
            {
                new mbx().ShowMessage("Wrong Criteria! Please insert a correct number.", "POS", mbx.buttons.Ok);
                return;
            }

            // No WHERE clause, so the quantity is set on every order row.
            dbSqlite.ExecuteNonQuery(string.Format("UPDATE tblorders SET ItemQty= {0};", int.Parse(txtApplyQty.Text)));
            LoadOrdersList();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Orders load first so that `orderedUPCs` is filled before the inventory rows are
            // marked.
            LoadOrdersList();
            btnApply_Click(sender, e);
        }

        private void LoadOrdersList()
        {
            // Rebuilds the grid from the table each time; the rows' UPCs are merged into
            // `orderedUPCs` without duplicates.
            DataTable dt = dbSqlite.ExecuteReader("SELECT * FROM tblorders;");
            dgOrders.ItemsSource = dt.DefaultView;

            foreach (DataRow row in dt.Rows)
            {
                if (!orderedUPCs.Contains(row["ItemUPC"].ToString()))
                    orderedUPCs.Add(row["ItemUPC"].ToString());
            }
        }

        /// <summary>
        /// Loads the inventory with the stock still available, marks the rows already ordered, and
        /// applies the inventory search filter.
        /// </summary>
        private void LoadInventory()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Available quantity is stock minus the summed `tblpos` quantities for that UPC; for
            // example, a stock of 50 with sales of 3 and 7 gives 40. `ifnull` covers items with no
            // `tblpos` rows, whose LEFT JOIN sum is null.
            DataTable dt = dbSqlite.ExecuteReader(
                "SELECT tblinventory.ItemCode, " +
                "tblinventory.ItemUPC, " +
                "tblinventory.ItemDescription, " +
                "tblinventory.ItemAttribute, " +
                "tblinventory.ItemSize, " +
                "tblinventory.ItemQty, " +
                "tblinventory.ItemCost, " +
                "tblinventory.ItemPrice, " +
                "tblinventory.ItemDiscount, " +
                "tblinventory.ItemVendorName, " +
                "tblinventory.ItemTaxCode, " +
                "tblinventory.ItemTax, " +
                "tblinventory.ItemNetSales, " +
                "tblinventory.ItemQty - ifnull(Sum(tblpos.ItemQty),0) AS ItemAvlQty " +
                "FROM tblinventory " +
                "LEFT JOIN tblpos " +
                "ON tblinventory.ItemUPC = tblpos.ItemUPC " +
                "GROUP BY tblinventory.ItemUPC;"
                );

            // An extra column that exists only in memory and holds the caption of each row's add
            // button.
            dt.Columns.Add("ItemAdd", typeof(string));

            foreach (DataRow row in dt.Rows)
            {
                // `Contains<object>` compares the boxed cell value with the stored strings through
                // `Equals`.
                row["ItemAdd"] = orderedUPCs.Contains<object>(row["ItemUPC"]) ? "Added" : "Add";
            }

            DataView dataView = dt.DefaultView;
            string selectedItem = cmbSearch.Text;
            string column = (selectedItem == "Product Name") ? "ItemDescription" :
                (selectedItem == "Vendor Name") ? "ItemVendorName" :
                (selectedItem == "Code No.") ? "ItemCode" : "ItemUPC";

            // The default bound is low enough that, in practice, no row is filtered out by
            // quantity.
            string sExpr = string.IsNullOrEmpty(txtExpr.Text) ? ">-1000000000" : txtExpr.Text;
            sExpr = sExpr.Replace("and", "AND");
            // Same rewriting as in the orders filter, but against `ItemAvlQty`.
            sExpr = sExpr.Replace("AND", "AND ItemAvlQty");

            try
            {
                if (dataView != null)
                    dataView.RowFilter = column + " like '%" + txtSearch.Text.Replace("'", "''") + "%' AND ItemAvlQty " + sExpr;

                // The grid is bound only after the filter is set, so it never shows the unfiltered
                // rows.
                dgInv.ItemsSource = dt.DefaultView;

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\nWritten Expression examples: Example 1: > 20. Example 2: >20 and <100",
                    "Inventory", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Sets a new quantity on all order rows with the selected UPC.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = dgOrders.SelectedItem as DataRowView;
            if (row == null) return;

            InputBoxWindow inputBoxWindow = new InputBoxWindow("Orders", "Quantity:");
            inputBoxWindow.ShowDialog();

            // A zero quantity, or Cancel, leaves the row as it is.
            if (OrderQty == 0)
                return;

            dbSqlite.ExecuteNonQuery(string.Format("UPDATE tblorders SET ItemQty= {0} WHERE ItemUPC='{1}';", OrderQty, row["ItemUPC"].ToString().Replace("'", "''")));
            LoadOrdersList();
        }

        /// <summary>
        /// Adds the selected order's quantity to the matching inventory stock, then removes that
        /// order.
        /// </summary>
        private void btnAppend_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Append quantity to the inventory and remove from order list?", "Orders", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DataRowView row = dgOrders.SelectedItem as DataRowView;
                if (row == null) return;
                DataTable dt = dbSqlite.ExecuteReader(
                   String.Format("SELECT ItemUPC, ItemQty FROM tblinventory WHERE ItemUPC='{0}';", row["ItemUPC"].ToString().Replace("'", "''")));
                //Check if UPC exist in inventory
                if (dt.Rows.Count > 0)
                {
                    // The new stock is the old stock plus the ordered amount; 12 in stock plus an
                    // order of 5 gives 17.
                    int ItemQty = int.Parse(dt.Rows[0]["ItemQty"].ToString()) + int.Parse(row["ItemQty"].ToString());
                    dbSqlite.ExecuteNonQuery(string.Format(
                        "UPDATE tblinventory SET ItemQty = {0} WHERE ItemUPC='{1}';", ItemQty, row["ItemUPC"].ToString().Replace("'", "''")));

                    RemoveItemFromOrders();

                    LoadOrdersList();
                    LoadInventory();
                }
                else
                {
                    MessageBox.Show("Item does not exist in inventory!", "Inventory", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        /// <summary>
        /// Copies every inventory row, with headers, to the clipboard as tab-separated text, and
        /// shows "Copied" on the button for a short time.
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (dgInv.Items.Count < 1)
            {
                return;
            }

            DataGrid dataGrid = dgInv;

            dataGrid.SelectAllCells();
            dataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            ApplicationCommands.Copy.Execute(null, dataGrid);
            dataGrid.UnselectAllCells();

            btnCopy.Content = "Copied";

            // The continuation runs on a thread-pool thread, so the button caption is reset
            // through the `Dispatcher`.
            Task.Delay(1500).ContinueWith(_ =>
            {
                Dispatcher.Invoke(() => { btnCopy.Content = "Copy to clipboard"; });
            });
        }

        /// <summary>
        /// Same as the inventory copy, for the orders grid.
        /// </summary>
        private void btnCopyOrder_Click(object sender, RoutedEventArgs e)
        {
            if (dgOrders.Items.Count < 1)
            {
                return;
            }

            DataGrid dataGrid = dgOrders;

            dataGrid.SelectAllCells();
            dataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            ApplicationCommands.Copy.Execute(null, dataGrid);
            dataGrid.UnselectAllCells();

            btnCopyOrder.Content = "Copied";

            Task.Delay(1500).ContinueWith(_ =>
            {
                Dispatcher.Invoke(() => { btnCopyOrder.Content = "Copy table"; });
            });
        }

        /// <summary>
        /// The wait cursor stays in place until `PasteOrder`, including its closing delay, has
        /// finished.
        /// </summary>
        private async void btnPasteOrder_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            await PasteOrder();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Reads the clipboard lines as tab-separated cells in this order: code, UPC, description,
        /// attribute, size and quantity. Each line becomes one order unless its UPC is already on
        /// the list.
        /// </summary>
        private async Task PasteOrder()
        {
            // The whole body runs on the UI thread, because it uses the clipboard and the grids.
            Dispatcher.Invoke(() =>
            {
                // Splitting on '\n' leaves a '\r' at the end of the quantity cell, which
                // `int.Parse` accepts as trailing white space.
                string[] lines = Clipboard.GetText().Split(new[] { '\n' });
                // Built once from the grid before the paste.
                List<string> existingUPCs = new List<string>();

                foreach (DataRowView row in dgOrders.Items)
                {
                    existingUPCs.Add(row["ItemUPC"].ToString());
                }

                int countDuplicate = 0;

                foreach (string line in lines)
                {
                    String[] cells = line.Split(new[] { '\t' });
                    try
                    {
                        // The UPC is trimmed for this check, but it is stored untrimmed.
                        if (!existingUPCs.Contains(cells[1].Trim()))
                        {
                            // A line that fails here is skipped silently by the empty catch. This
                            // covers a copied header row, where `int.Parse` fails on the header
                            // text, and a trailing empty line, which has too few cells.
                            string values = "'" + cells[0].Replace("'", "''") + "','" + cells[1].Replace("'", "''") + "','" + cells[2].Replace("'", "''") + "','" + cells[3].Replace("'", "''") + "','" + cells[4].Replace("'", "''") + "'," + int.Parse(cells[5]);
                            dbSqlite.ExecuteNonQuery("INSERT INTO tblorders (ItemCode, ItemUPC, ItemDescription, ItemAttribute, ItemSize, ItemQty) VALUES (" + values + ");");
                        }
                        else
                        {
                            countDuplicate++;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                LoadOrdersList();
                LoadInventory();

                if (countDuplicate > 0)
                {
                    // Only lines skipped for a repeated UPC are counted; lines that failed to
                    // parse are not reported.
                    MessageBox.Show(String.Format("{0} duplicate(s) haven't been copied.", countDuplicate));
                }
            });

            await Task.Delay(51);
        }

        /// <summary>
        ///  Disable Textbox input to none-numeric character
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Marks the input as handled, and so blocks it, when the typed text holds any
            // non-digit.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Adds every order's quantity to its inventory stock and deletes the orders that were
        /// applied. Orders whose UPC is not in the inventory are counted.
        /// </summary>
        private void btnAppendAll_Click(object sender, RoutedEventArgs e)
        {
            if (dgOrders.Items.Count < 1)
            {
                return;
            }

            int itemCount = dgOrders.Items.Count;
            int countInv = 0;
            // The deletes wait until the loop ends, and they cover only these UPCs.
            List<string> appendedUPCs = new List<string>();

            //Check the sure with the user
            if (MessageBox.Show("Append all to the inventory and remove items from list?", "Orders", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                foreach (DataRowView order in dgOrders.Items)
                {
                    DataTable dt = dbSqlite.ExecuteReader(
                   String.Format("SELECT ItemUPC, ItemQty FROM tblinventory WHERE ItemUPC='{0}';", order["ItemUPC"].ToString().Replace("'", "''")));
                    //Check if UPC exist in inventory
                    if (dt.Rows.Count > 0)
                    {
                        int ItemQty = int.Parse(dt.Rows[0]["ItemQty"].ToString()) + int.Parse(order["ItemQty"].ToString());
                        dbSqlite.ExecuteNonQuery(String.Format(
                            "UPDATE tblinventory SET ItemQty = {0} WHERE ItemUPC='{1}'", ItemQty, order["ItemUPC"].ToString().Replace("'", "''")));

                        appendedUPCs.Add(order["ItemUPC"].ToString());
                    }
                    else
                    {
                        countInv++;
                    }
                }

                // Delete updated data from order list
                foreach (string upc in appendedUPCs)
                {
                    dbSqlite.ExecuteNonQuery(
                        "DELETE FROM tblorders WHERE ItemUPC='" + upc.Replace("'", "''") + "'");
                }

                // With 10 orders and 3 UPCs missing from the inventory, this gives the "7 out of
                // 10" message.
                int appended = itemCount - countInv;

                // If there is item not updated delete all added and get DataGrid data again
                if (countInv > 0)
                {
                    if (MessageBox.Show(string.Format("{0} out of {1} have been appended.\nDo you wish to clear the un-appended orders list?", appended, itemCount), "Order list", MessageBoxButton.YesNo,
                        MessageBoxImage.Question) ==
                        MessageBoxResult.Yes)
                        dbSqlite.ExecuteNonQuery("DELETE FROM tblorders;");
                }

                dgOrders.ItemsSource = null;
                LoadOrdersList();

                orderedUPCs.Clear();
                LoadInventory();
            }
            // Runs on both the Yes and the No path; on No it clears a cursor that was never set.
            Mouse.OverrideCursor = null;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Hands the page heading and the orders grid to `PrintOrder`.
            new PrintOrder { header = "List of Orders", dg = dgOrders }.Main(sender, e);
        }

        /// <summary>
        /// Pressing Enter applies the typed quantity to all orders, after the user confirms it.
        /// </summary>
        private void TextBlock_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (MessageBox.Show("Apply " + txtApplyQty.Text + " quantity to all orders?",
                    "Orders", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                btnApplyQt_Click(sender, e);
            }
        }
    }
}
