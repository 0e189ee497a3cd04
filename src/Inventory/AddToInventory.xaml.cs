/*
 * Fills in and saves one tblinventory item, new or edited, then returns to the previous page. For
 * an edit, Page_Loaded copies the first CurrentItems entry into the fields. Price_TextChanged
 * recomputes the shown net price as the user types, through NetSales. btnSave_Click validates the
 * input, checks that the UPC is unused, then updates the row by its original UPC or inserts a new
 * one. Discount and tax show as percents and are stored as fractions, so 5 on screen is saved as
 * 0.05 and 0.05 loads as 5.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EasyInvoice.Inventory
{
    /// <summary>
    /// Interaction logic for AddToInventory.xaml. Adds a new item (loadFor "New") or edits the one
    /// it is given (loadFor "Edit"); discount and tax are typed as percents and stored as fractions.
    /// </summary>
    public partial class AddToInventory : Page
    {
        /// <summary>
        /// The item being added or edited. Its ItemUPC is the key the update matches, even after
        /// the UPC box is changed.
        /// </summary>
        CurrentItems item;

        /// <summary>
        /// The page goes back to the Inventory page, which reloads when it shows again.
        /// </summary>
        public AddToInventory(Inventory page, List<CurrentItems> items)
        {
            InitializeComponent();
            // Only items[0] is used, so the list must hold at least one entry.
            this.item = items[0];
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty title or button name falls back to the add wording.
            txtTitle.Text = string.IsNullOrEmpty(item.title) ? "Add to inventory" : item.title;
            btnSave.Content = string.IsNullOrEmpty(item.buttonName) ? "Save" : item.buttonName;
            // Any loadFor other than "Edit" leaves the fields empty for a new item.
            if (item.loadFor != "Edit")
            {
                return;
            }
            txtCode.Text = item.ItemCode;
            txtUPC.Text = item.ItemUPC;
            txtDescription.Text = item.ItemDescription;
            txtAttribute.Text = item.ItemAttribute;
            txtSize.Text = item.ItemSize;
            txtQty.Text = item.ItemQty;
            txtCost.Text = item.ItemCost;
            txtPrice.Text = item.ItemPrice;
            // A stored fraction shows as a percent, so 0.1 becomes 10. A stored value that is not
            // a number makes double.Parse throw.
            txtDiscount.Text = (double.Parse(item.ItemDiscount) * 100).ToString();
            chkTaxable.IsChecked = item.ItemTaxCode;
            txtTax.Text = (double.Parse(item.ItemTax) * 100).ToString();
            txtVendorName.Text = item.ItemVendorName;
        }

        /// <summary>
        /// Net sales as the shop settings compute it: price less discount, plus tax on the
        /// discounted price when the item is taxable. Gives NaN while a field is not a number.
        /// </summary>
        private double NetSales()
        {
            // The % sign is stripped, so "10%" and "10" read the same. Any field that does not
            // parse makes the result NaN.
            if (!double.TryParse(txtPrice.Text, out double price) || !double.TryParse(txtDiscount.Text.Replace("%", ""), out double discountPercent)
                || !double.TryParse(txtTax.Text.Replace("%", ""), out double taxPercent))
            {
                return double.NaN;
            }
            // With Qty 1 the result is the net price of one unit. For example, price 100, 10%
            // discount, taxable at 5%: 100 less 10 is 90, plus 4.5 tax gives 94.5.
            Calculations calculations = new Calculations
            {
                Qty = 1,
                Price = price,
                Discount = discountPercent / 100,
                Tax = chkTaxable.IsChecked == true ? taxPercent / 100 : 0
            };
            return calculations.NetPrice();
        }

        private void Price_TextChanged(object sender, RoutedEventArgs e)
        {
            // TextChanged can fire while the page's controls are still being created, before
            // txtNetSales exists, and the null check skips that call.
            if (txtNetSales != null)
            {
                double net = NetSales();
                // N2 gives two decimals with group separators, for example 1,234.50 for 1234.5 in
                // an English culture.
                txtNetSales.Text = double.IsNaN(net) ? "" : net.ToString("N2");
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string upc = txtUPC.Text.Trim();
                double net = NetSales();
                // NaN means the price, discount or tax did not parse. Quantity and cost are not
                // checked here.
                if (upc == "" || double.IsNaN(net))
                {
                    mbx msgInvalid = new mbx();
                    msgInvalid.ShowMessage("Please fill in the UPC, price, discount and tax.", "Inventory", mbx.buttons.Ok);
                    return;
                }
                // A blank quantity or cost becomes 0, while non-numeric text makes Parse throw
                // into the catch below.
                Dictionary<string, object> values = new Dictionary<string, object>
                {
                    ["@code"] = txtCode.Text.Trim(),
                    ["@upc"] = upc,
                    ["@description"] = txtDescription.Text.Trim(),
                    ["@attribute"] = txtAttribute.Text.Trim(),
                    ["@size"] = txtSize.Text.Trim(),
                    ["@qty"] = string.IsNullOrEmpty(txtQty.Text) ? 0 : int.Parse(txtQty.Text),
                    ["@cost"] = string.IsNullOrEmpty(txtCost.Text) ? 0 : double.Parse(txtCost.Text),
                    ["@price"] = double.Parse(txtPrice.Text),
                    ["@discount"] = double.Parse(txtDiscount.Text.Replace("%", "")) / 100,
                    ["@taxcode"] = chkTaxable.IsChecked == true ? 1 : 0,
                    ["@tax"] = double.Parse(txtTax.Text.Replace("%", "")) / 100,
                    ["@net"] = net,
                    ["@vendor"] = txtVendorName.Text.Trim(),
                    ["@original"] = item.ItemUPC
                };

                // A UPC may stand only once in the inventory.
                if (upc != item.ItemUPC && dbSqlite.ExecuteScalar<int>("SELECT COUNT(*) FROM tblinventory WHERE ItemUPC = @upc;", values) > 0)
                {
                    // This is reached only when the UPC differs from the item's own, so an edit
                    // that keeps its UPC does not count its own row as a duplicate.
                    mbx msgDuplicated = new mbx();
                    msgDuplicated.ShowMessage("UPC " + upc + " is already in the inventory.", "Inventory", mbx.buttons.Ok);
                    return;
                }

                // The update finds the row by its original UPC, so changing the UPC rewrites that
                // same row's key.
                if (item.loadFor == "Edit")
                {
                    dbSqlite.ExecuteNonQuery("UPDATE tblinventory SET ItemCode=@code, ItemUPC=@upc, ItemDescription=@description, ItemAttribute=@attribute, "
                        + "ItemSize=@size, ItemQty=@qty, ItemCost=@cost, ItemPrice=@price, ItemDiscount=@discount, ItemTaxCode=@taxcode, ItemTax=@tax, "
                        + "ItemNetSales=@net, ItemVendorName=@vendor WHERE ItemUPC=@original;", values);
                }
                else
                {
                    dbSqlite.ExecuteNonQuery("INSERT INTO tblinventory (ItemCode, ItemUPC, ItemDescription, ItemAttribute, ItemSize, ItemQty, ItemCost, ItemPrice, "
                        + "ItemDiscount, ItemTaxCode, ItemTax, ItemNetSales, ItemVendorName) VALUES (@code, @upc, @description, @attribute, @size, @qty, @cost, "
                        + "@price, @discount, @taxcode, @tax, @net, @vendor);", values);
                }
                // Back on the Inventory page, its Loaded handler reloads the grid.
                NavigationService.GoBack();
            }
            catch (Exception ex)
            {
                // Parse errors and database errors both land here, and the user stays on the page
                // with the typed values.
                mbx msgError = new mbx();
                msgError.ShowMessage(ex.Message, "Inventory", mbx.buttons.Ok);
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
