/*
 * Lists every inventory item with its available quantity and an Add or Added marker, and puts a
 * chosen item with the typed quantity on the given invoice page. The UPC list is the caller's own
 * object: each add appends to it, so the caller sees every item this window added. Typing in the
 * search box filters the grid's DataView by UPC, code or description.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace EasyInvoice.POSales
{
    /// <summary>
    /// Interaction logic for SelectFromInventory.xaml. Lists the inventory with its available
    /// quantity; picking an item puts it on the invoice of po.
    /// </summary>
    public partial class SelectFromInventory : Window
    {
        /// <summary>
        /// The invoice page whose boxes and AddItem receive the chosen item.
        /// </summary>
        PO po;
        /// <summary>
        /// The UPCs on the invoice; their rows show "Added".
        /// </summary>
        List<string> upcsOnInvoice;

        public SelectFromInventory(PO po, List<string> upcsOnInvoice)
        {
            InitializeComponent();
            this.po = po;
            this.upcsOnInvoice = upcsOnInvoice;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The available quantity as the Inventory page computes it.
                DataTable dt = dbSqlite.ExecuteReader(@"SELECT tblinventory.ItemCode, tblinventory.ItemUPC, tblinventory.ItemDescription, tblinventory.ItemAttribute, tblinventory.ItemSize, tblinventory.ItemQty, tblinventory.ItemCost, tblinventory.ItemPrice, tblinventory.ItemDiscount, tblinventory.ItemVendorName, tblinventory.ItemTaxCode, tblinventory.ItemTax, tblinventory.ItemNetSales, tblinventory.ItemQty - ifnull(Sum(tblpos.ItemQty),0) AS ItemAvlQty FROM tblinventory LEFT JOIN tblpos ON tblinventory.ItemUPC = tblpos.ItemUPC GROUP BY tblinventory.ItemUPC;");
                // ItemAvlQty above is ItemQty less the summed tblpos quantities for that UPC, with
                // 0 when no row joins; 10 in stock with entries of 2 and 1 gives 7. ItemAdd exists
                // only in this table, to mark rows already on the invoice.
                dt.Columns.Add("ItemAdd", typeof(string));
                foreach (DataRow row in dt.Rows)
                {
                    // Contains compares the UPC text exactly, including case.
                    row["ItemAdd"] = upcsOnInvoice.Contains(row["ItemUPC"].ToString()) ? "Added" : "Add";
                }
                dgInv.ItemsSource = dt.DefaultView;
                txtFind.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Inventory", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void txtFind_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataView dataView = dgInv.ItemsSource as DataView;
            if (dataView == null)
            {
                return;
            }
            string selectedItem = cmbSearch.Text;
            // Any option other than UPC or Code No. searches the description.
            string column = (selectedItem == "UPC") ? "ItemUPC" : (selectedItem == "Code No.") ? "ItemCode" : "ItemDescription";
            // Quotes are doubled so that a UPC or description containing ' still forms a valid
            // RowFilter.
            dataView.RowFilter = column + " like '%" + txtFind.Text.Replace("'", "''") + "%'";
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // The button's own text, set from ItemAdd or by an earlier add, blocks adding the same
            // item twice.
            if ((string)button.Content == "Added")
            {
                MessageBox.Show("Item is already added.", "Inventory", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            DataRowView row = button.DataContext as DataRowView;
            // The quantity must be a whole number of at least 1, so 0, -2 or 1.5 are refused.
            if (!int.TryParse(txtQty.Text, out int qty) || qty < 1)
            {
                MessageBox.Show("Quantity Error.", "Easy Invoice", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // AddItem reads the UPC and quantity boxes of the invoice, so both are set first.
            po.txtUPC.Text = row["ItemUPC"].ToString();
            po.txtQty.Text = qty.ToString();
            po.AddItem(row["ItemUPC"].ToString(), qty);
            // The invoice's quantity box goes back to 1 after the add.
            po.txtQty.Text = "1";

            // Marked on the button and in the shared list, so a window later built with the same
            // list shows this item as Added.
            button.Content = "Added";
            upcsOnInvoice.Add(row["ItemUPC"].ToString());
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
