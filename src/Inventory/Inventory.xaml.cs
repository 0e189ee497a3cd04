/*
 * Shows tblinventory in a grid together with each UPC's quantity left after the sales recorded in
 * tblpos, and handles search, edit, delete, clipboard copy and paste. The grid is loaded only
 * through loadDataGrid, which binds a fresh DataView; searching then filters that view in memory
 * rather than querying again. Adding and editing both navigate to AddToInventory, passing this
 * page and a one-item CurrentItems list whose loadFor marks the mode. Paste parses tab-separated
 * clipboard lines, skips UPCs already shown, and inserts the rest in one multi-row INSERT.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using EasyInvoice.Dialogs;

namespace EasyInvoice.Inventory
{
    /// <summary>
    /// Interaction logic for Inventory.xaml
    /// </summary>
    public partial class Inventory : Page
    {
        public Inventory()
        {
            InitializeComponent();
        }

        private void AddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only loadFor is set; every other field stays null.
                List<CurrentItems> currentItems = new List<CurrentItems>();
                currentItems.Add(new CurrentItems
                {
                    loadFor = "New"                   
                });
                NavigationService.Navigate(new AddToInventory(this, currentItems));
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void RefreshPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Available quantity is stock minus everything sold under the same UPC in tblpos,
                // e.g. 10 in stock and sales of 3 and 2 give 5. The LEFT JOIN keeps unsold items,
                // and ifnull turns their missing sum into 0; GROUP BY shows one row per UPC.
                string SqlCommand = @"SELECT tblinventory.ItemCode, tblinventory.ItemUPC, tblinventory.ItemDescription, tblinventory.ItemAttribute, tblinventory.ItemSize, tblinventory.ItemQty, tblinventory.ItemCost, tblinventory.ItemPrice, tblinventory.ItemDiscount, tblinventory.ItemVendorName, tblinventory.ItemTaxCode, tblinventory.ItemTax, tblinventory.ItemNetSales, tblinventory.ItemQty - ifnull(Sum(tblpos.ItemQty),0) AS ItemAvlQty FROM tblinventory LEFT JOIN tblpos ON tblinventory.ItemUPC = tblpos.ItemUPC GROUP BY tblinventory.ItemUPC;";
                loadDataGrid(SqlCommand);
                Mouse.OverrideCursor = null;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                // Clears the wait cursor even when loading throws.
                Mouse.OverrideCursor = null;
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            string message = "Selected record will be deleted. Continue?";
            mbx msgbx = new mbx { Height = 240 };
            msgbx.ShowMessage(message, "Delete current record", mbx.buttons.YesNo);
            if (msgbx.result == mbx.results.Yes)
            {
                // Rows are removed by UPC, so every inventory row sharing this UPC goes, not only
                // the selected one. With no row selected nothing is removed.
                if (dgInventory.SelectedItem == null) return;
                string UPC = (dgInventory.SelectedItem as DataRowView)["ItemUPC"].ToString();
                string cmd = "DELETE FROM tblinventory WHERE ItemUPC='" + UPC.Replace("'", "''") + "';";
                try
                {
                    dbSqlite.ExecuteNonQuery(cmd);
                    // Reloads through the refresh handler, which also drops any search filter
                    // because a new view is bound.
                    RefreshPage_Click(sender, e);
                }
                catch (Exception ex)
                {
                    mbx error = new mbx { Height = 240 };
                    error.ShowMessage(ex.Message, "Delete current record", mbx.buttons.Ok);
                }
            }
        }

        private void cmbSearch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Queued at Render priority so it runs after the selection change. Focusing clears a
            // "Search" placeholder through GotFocus, so the placeholder is set again afterwards
            // and stays visible until the first key press.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() =>
            {
                this.txtSearch.Focus();
                this.txtSearch.Text = "Search";
            }));
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // The placeholder is cleared on any key, before that key's character reaches the
                // box.
                if (txtSearch.Text == "Search")
                {
                    txtSearch.Text = "";
                }

                if (e.Key == Key.Return)
                {
                    // dtv is null when nothing is bound, and then no filter is applied.
                    DataView dtv = dgInventory.ItemsSource as DataView;
                    string searchIn = cmbSearch.Text;
                    string column;
                    // Maps the combo text to a column; any other choice searches by UPC.
                    switch (searchIn)
                    {
                        case "Product Name":
                            column = "ItemDescription";
                            break;
                        case "Vendor Name":
                            column = "ItemVendorName";
                            break;
                        case "Code No.":
                            column = "ItemCode";
                            break;
                        default:
                            column = "ItemUPC";
                            break;
                    }

                    if (dtv != null)
                    {
                        // Filters the bound view in memory with a contains match, e.g. "bolt"
                        // under Product Name gives ItemDescription like '%bolt%'.
                        dtv.RowFilter = column + " like " + "'%" + txtSearch.Text.Replace("'", "''") + "%'";
                    }

                    // The clear button shows only while a real search term is in place.
                    if (txtSearch.Text != "Search" && txtSearch.Text != "")
                    {
                        cancelSearch.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        cancelSearch.Visibility = Visibility.Collapsed;
                    }
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        public void loadDataGrid(string SqlCommand)
        {
            try
            {
                // The grid is cleared first, so if the query throws or returns null the grid stays
                // empty and the error is shown.
                dgInventory.ItemsSource = null;
                dgInventory.ItemsSource = dbSqlite.ExecuteReader(SqlCommand).DefaultView;
                dgInventory.Items.Refresh();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void txtSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtSearch.Text == "Search")
            {
                this.txtSearch.Text = "";
            }
        }

        private void txtSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtSearch.Text == "" || this.txtSearch.Text == null)
            {
                this.txtSearch.Text = "Search";
            }
        }

        private void cancelSearch_Click(object sender, RoutedEventArgs e)
        {
            // Clears the filter by binding a fresh, unfiltered view rather than by resetting
            // RowFilter.
            this.txtSearch.Text = "Search";
            this.cancelSearch.Visibility = Visibility.Collapsed;
            string SqlCommand = @"SELECT tblinventory.ItemCode, tblinventory.ItemUPC, tblinventory.ItemDescription, tblinventory.ItemAttribute, tblinventory.ItemSize, tblinventory.ItemQty, tblinventory.ItemCost, tblinventory.ItemPrice, tblinventory.ItemDiscount, tblinventory.ItemVendorName, tblinventory.ItemTaxCode, tblinventory.ItemTax, tblinventory.ItemNetSales, tblinventory.ItemQty - ifnull(Sum(tblpos.ItemQty),0) AS ItemAvlQty FROM tblinventory LEFT JOIN tblpos ON tblinventory.ItemUPC = tblpos.ItemUPC GROUP BY tblinventory.ItemUPC;";
            loadDataGrid(SqlCommand);
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            DataGrid grid = dgInventory;
            // Selecting all cells with IncludeHeader copies the whole grid, header line first, as
            // tab-separated text; the selection is removed afterwards.
            grid.SelectAllCells();
            grid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            // ApplicationCommands.Copy is executed on the grid itself, which copies its selected
            // cells.
            ApplicationCommands.Copy.Execute(null, grid);
            grid.UnselectAllCells();
            mbx msgbx = new mbx();
            msgbx.ShowMessage("Data has been copied to the clipboard.\nYou can paste it right away at MS Excel Program.", "Hint", mbx.buttons.Ok);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshPage_Click(sender, e);
        }

        private void btnPaste_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Msg Confirmation
                string message = "If yes, please be sure to match all columns without the headers starting from codes column.";
                mbx msgbx = new mbx { Height = 260 };
                msgbx.ShowMessage(message, "Add copied records to the inventory?", mbx.buttons.YesNo);
                if (msgbx.result == mbx.results.No)
                {
                    return;
                }

                // Change cursor
                Mouse.OverrideCursor = Cursors.Wait;

                // Create inventories string
                int duplicated = 0;
                string Columns = "ItemCode, ItemUPC, ItemDescription, ItemAttribute, ItemSize, ItemQty, ItemCost, ItemPrice, ItemDiscount, ItemTaxCode, ItemTax, ItemNetSales, ItemVendorName";
                string rows = string.Empty;
                // Trim drops the trailing line break, so no empty last line is split off; the
                // appended "\t." adds one extra field to the last line only.
                string excelText = Clipboard.GetText().Trim() + "\t.";
                // Splitting on \n leaves a \r at the end of every line but the last; the per-field
                // Trim calls remove it.
                string[] lines = excelText.Split('\n');
                foreach (var line in lines)
                {
                    string[] items = line.Split('\t');
                    // Fields map to Columns in order with field 6 not read, so a line needs at
                    // least 14 fields. One short line stops the whole paste before anything is
                    // inserted.
                    if (items.Length < 14)
                    {
                        mbx msgColumns = new mbx { Height = 260 };
                        msgColumns.ShowMessage($"Columns don't match with the required inventory fields. Required columns: {items.Length}.", "Paste from MS Excel", mbx.buttons.Ok);
                        return;
                    }

                    // Check if UPC is already exists in the inventory
                    bool exists = false;
                    // Only rows in the grid's current view are compared, so UPCs hidden by an
                    // active search are not counted as existing; repeats within the pasted text
                    // are not compared with each other.
                    foreach (var item in dgInventory.Items)
                    {
                        if ((item as DataRowView).Row[1].ToString() == items[1].Trim())
                        {
                            exists = true;
                        }
                    }
                    if (exists) duplicated++;
                    // Append records to the inventory only if UPC isn't there already
                    if (!exists)
                    {
                        try
                        {                            
                            // Quantity is truncated, e.g. "12.7" becomes 12; all numbers parse in
                            // the current culture.
                            int qty = (int)double.Parse(items[5].Trim());
                            double cost = double.Parse(items[7].Trim());
                            double price = double.Parse(items[8].Trim());
                            // Both "15%" and "15" give 0.15, the fraction stored for discount and
                            // likewise for tax below.
                            double discount = double.Parse(items[9].Trim().Replace("%", "")) / 100;
                            string tCode = items[10].Trim();
                            int taxCode;
                            // Only these spellings count as taxable; "true" in lower case or any
                            // other text gives 0.
                            if (tCode == "TRUE" || tCode == "True" || tCode == "YES" || tCode == "Yes" || tCode == "1")
                                taxCode = 1;
                            else
                                taxCode = 0;
                            double tax = double.Parse(items[11].Trim().Replace("%", "")) / 100;
                            double netsales = double.Parse(items[12].Trim());
                            // Values must stay in the same order as Columns, numbers in the invariant
                            // form SQL reads. Each row ends with a comma that is cut before the insert.
                            rows += FormattableString.Invariant($"('{items[0].Trim().Replace("'", "''")}', '{items[1].Trim().Replace("'", "''")}', '{items[2].Trim().Replace("'", "''")}', '{items[3].Trim().Replace("'", "''")}', '{items[4].Trim().Replace("'", "''")}', {qty}, {cost}, {price}") +
                                    FormattableString.Invariant($", {discount}, {taxCode}, {tax}, {netsales}, '{items[13].Trim().Replace("'", "''")}'),");
                        }
                        catch (Exception err)
                        {
                            // A line that fails to parse is reported and skipped, and the
                            // remaining lines are still processed.
                            mbx msgError = new mbx { Height = 240 };
                            msgError.ShowMessage(err.Message + "\nYou may need to convert text-formatted numbers first.", "Inventory", mbx.buttons.Ok);
                        }                        
                    }
                }
                // When every line was skipped as a duplicate or as unparsable, rows stays empty
                // and no INSERT is sent.
                if (rows.Length > 0)
                {
                    rows = rows.Substring(0, rows.Length - 1);
                    // All new rows go in one statement, so SQLite adds either every row or none.
                    dbSqlite.ExecuteNonQuery("INSERT INTO tblinventory (" + Columns + ") VALUES " + rows + ";");
                }
                // Refreshes even when nothing was inserted, which also clears any search filter.
                RefreshPage_Click(sender, e);
                if (duplicated > 0)
                {
                    mbx msgDuplicated = new mbx { Height = 240 };
                    // The count covers only lines skipped because their UPC was already in the
                    // grid; unparsable lines are not included.
                    msgDuplicated.ShowMessage($"Note: {duplicated} of these items were excluded due to duplication.", "Paste from MS Excel", mbx.buttons.Ok);
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception err)
            {
                Mouse.OverrideCursor = null;
                mbx msgbx = new mbx { Height = 240 };
                msgbx.ShowMessage(err.Message, "Inventory", mbx.buttons.Ok);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            string message = "Warning: Delete all items from the inventory?\nYou will not be able to undo this action!";
            mbx msgbx = new mbx();
            msgbx.ShowMessage(message, "Inventory", mbx.buttons.YesNo);
            if (msgbx.result == mbx.results.Yes)
            {
                // Only tblinventory is emptied; the sales rows in tblpos stay.
                dbSqlite.ExecuteNonQuery("DELETE FROM tblinventory;");
                string SqlCommand = @"SELECT tblinventory.ItemCode, tblinventory.ItemUPC, tblinventory.ItemDescription, tblinventory.ItemAttribute, tblinventory.ItemSize, tblinventory.ItemQty, tblinventory.ItemCost, tblinventory.ItemPrice, tblinventory.ItemDiscount, tblinventory.ItemVendorName, tblinventory.ItemTaxCode, tblinventory.ItemTax, tblinventory.ItemNetSales, tblinventory.ItemQty - ifnull(Sum(tblpos.ItemQty),0) AS ItemAvlQty FROM tblinventory LEFT JOIN tblpos ON tblinventory.ItemUPC = tblpos.ItemUPC GROUP BY tblinventory.ItemUPC;";
                loadDataGrid(SqlCommand);
            }
        }

        private void btnHint_Click(object sender, RoutedEventArgs e)
        {
            string title = "PASTE FROM MS EXCEL";
            string msg = "Please be sure to match all columns excatly as they appear without the header\nat the mentioned data grid starting from the Item Code till the Vendor's Name.\nNote, duplicate items will be excluded.";
            Hints h = new Hints(title, msg);
            h.ShowDialog();
        }

        /// <summary>
        /// Opens the clicked row, or the selected one on a double-click, for editing.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Only a sender deriving from FrameworkContentElement, such as a Hyperlink, supplies
            // its row through DataContext; a Button or the grid itself is a FrameworkElement, so
            // those fall back to the selected row.
            DataRowView row = (sender as FrameworkContentElement)?.DataContext as DataRowView ?? dgInventory.SelectedItem as DataRowView;
            // With nothing clicked or selected, the page stays as it is.
            if (row == null)
            {
                return;
            }
            // Values are copied as strings; the tax flag becomes true only when the stored code
            // reads "1".
            List<CurrentItems> currentItems = new List<CurrentItems>();
            currentItems.Add(new CurrentItems
            {
                loadFor = "Edit",
                ItemCode = row["ItemCode"].ToString(),
                ItemUPC = row["ItemUPC"].ToString(),
                ItemDescription = row["ItemDescription"].ToString(),
                ItemAttribute = row["ItemAttribute"].ToString(),
                ItemSize = row["ItemSize"].ToString(),
                ItemQty = row["ItemQty"].ToString(),
                ItemAvlQty = row["ItemAvlQty"].ToString(),
                ItemCost = row["ItemCost"].ToString(),
                ItemPrice = row["ItemPrice"].ToString(),
                ItemDiscount = row["ItemDiscount"].ToString(),
                ItemTaxCode = row["ItemTaxCode"].ToString() == "1",
                ItemTax = row["ItemTax"].ToString(),
                ItemNetSales = row["ItemNetSales"].ToString(),
                ItemVendorName = row["ItemVendorName"].ToString(),
                buttonName = "Apply",
                title = "Edit item"
            });
            NavigationService.Navigate(new AddToInventory(this, currentItems));
        }

        private void dgInventory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The grid is the sender here, so the selected row is the one edited.
            btnUpdate_Click(sender, e);
        }
    }

    /// <summary>
    /// Item class
    /// </summary>
    public class CurrentItems
    {
        /// <summary>
        /// This page sets "New" for a blank item and "Edit" for a grid row.
        /// </summary>
        public string loadFor { get; set; } // [Edit] - [Copy] for loading items to allow actions with
        public string ItemCode { get; set; }
        public string ItemUPC { get; set; }
        public string ItemDescription { get; set; }
        public string ItemAttribute { get; set; }
        public string ItemSize { get; set; }
        public string ItemQty { get; set; }
        public string ItemAvlQty { get; set; }
        public string ItemCost { get; set; }
        public string ItemPrice { get; set; }
        public string ItemDiscount { get; set; }
        /// <summary>
        /// Nullable: set from the row on edit, left null for a new item.
        /// </summary>
        public bool? ItemTaxCode { get; set; }
        public string ItemTax { get; set; }
        public string ItemNetSales { get; set; }
        public string ItemVendorName { get; set; }
        /// <summary>
        /// Left null for a new item, like title.
        /// </summary>
        public string buttonName { get; set; } // [Save] for new Item - [Apply] for editing existing item
        public string title { get; set; } // Add to inventory [or] Edit item

    }
}
