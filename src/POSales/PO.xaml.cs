/*
 * Runs a point-of-sale order screen. Items are looked up in the tblinventory table by UPC, priced
 * with discount and tax, and held as newItem objects directly in the dgInvoice grid, which is the
 * only store of the current order. Every change to the grid ends in sumColumn, which recomputes
 * the total fields from the lines. Issuing an invoice, saving an order and printing a quotation
 * all read back those lines and the formatted total text boxes. Several dialogs are constructed
 * with this control as an argument, and AddItem, sumColumn and ClearInvoice are public.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyInvoice.POSales
{
    public partial class PO : UserControl
    {
        /// <summary>
        /// Serial number for the next new line. It grows only when a line is appended, is not
        /// reduced when a line is deleted, and goes back to 1 when the grid is cleared.
        /// </summary>
        int count = 1;
        public PO()
        {
            InitializeComponent();
        }

        #region Events
        private void pgPOS_Loaded(object sender, RoutedEventArgs e)
        {
            // This text is later copied into the invoice header and into saved orders.
            txtDate.Text = DateTime.Today.ToString("dd-MMM-yyyy");
            // Stays "New" until CreateInvoiceNo replaces it when an invoice is issued.
            txtInvoiceNo.Text = "New";
            sumColumn();
            txtUPC.Focus();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgInvoice.SelectedItem != null)
                {
                    // Only the selected line goes. Remaining lines keep their serial numbers and
                    // count is unchanged, so numbering can have gaps.
                    dgInvoice.Items.RemoveAt(dgInvoice.SelectedIndex);
                    sumColumn();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Customer Orders", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnSelectItem_Click(object sender, RoutedEventArgs e)
        {
            // UPCs already in the grid are handed to the selection dialog.
            List<string> existingUPC = new List<string>();
            if (dgInvoice != null)
            {
                foreach (newItem item in dgInvoice.Items)
                {
                    existingUPC.Add(item.ItemUPC);
                }
            }

            SelectFromInventory selectFromInventory = new SelectFromInventory(this, existingUPC);
            selectFromInventory.ShowDialog();
        }

        /// <summary>
        /// Looks the product up by the text in txtUPC, prices qty units, then either merges into a
        /// line whose UPC equals upc or appends a new line. Example: price 10 and qty 3 give a
        /// total of 30; a discount rate of 0.1 gives 3; with tax code 1 and rate 0.05 the tax is
        /// (30 - 3) * 0.05 = 1.35, so net is 28.35. A tax code other than 1 makes the tax zero.
        /// </summary>
        public void AddItem(string upc, int qty)
        {
            // An empty UPC box returns silently, without a message.
            if (txtUPC.Text == "")
                return;

            // Zero passes this check; a quantity text that is not a whole number fails it.
            if (string.IsNullOrEmpty(txtQty.Text) || int.TryParse(txtQty.Text, out int enteredQty) == false || enteredQty < 0)
            {
                MessageBox.Show("Quantity Error.", "Easy Invoice", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Single quotes are doubled so that a UPC containing one stays inside the SQL string
            // literal.
            DataTable dt = dbSqlite.ExecuteReader(string.Format("SELECT * FROM tblinventory WHERE ItemUPC='{0}';", txtUPC.Text.Replace("'", "''")));
            newItem item = new newItem();

            DataRow[] foundRows = dt.Select();
            // With no matching row, nothing is added and the grid and totals are left untouched.
            if (foundRows.Length < 1)
            {
                MessageBox.Show("Item does not exist.", "Inventory", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Numeric columns are parsed from their text form; a value that does not parse throws
            // out of this method to its caller.
            double itemPrice = double.Parse(foundRows[0]["ItemPrice"].ToString());
            double itemTTLPrice = itemPrice * qty;
            // ItemDiscount is applied as a fraction of the line total, and ItemTax as a fraction
            // of the discounted total.
            double itemDiscount = itemTTLPrice * double.Parse(foundRows[0]["ItemDiscount"].ToString());
            double itemTax = int.Parse(foundRows[0]["ItemTaxCode"].ToString()) == 1 ? (itemTTLPrice - itemDiscount) * double.Parse(foundRows[0]["ItemTax"].ToString()) : 0;
            double itemNetSales = (itemTTLPrice - itemDiscount) + itemTax;

            item.ItemSN = count;
            item.ItemUPC = foundRows[0]["ItemUPC"].ToString();
            item.ItemCode = foundRows[0]["ItemCode"].ToString();
            item.ItemDescription = foundRows[0]["ItemDescription"].ToString();
            item.ItemAttribute = foundRows[0]["ItemAttribute"].ToString();
            item.ItemSize = foundRows[0]["ItemSize"].ToString();
            item.ItemQty = qty;
            item.ItemRefundedQty = 0;
            item.ItemCost = double.Parse(foundRows[0]["ItemCost"].ToString());
            item.ItemPrice = itemPrice;
            item.ItemTTLPrice = itemTTLPrice;
            item.ItemDiscount = itemDiscount;
            item.ItemTaxCode = int.Parse(foundRows[0]["ItemTaxCode"].ToString());
            item.ItemTax = itemTax;
            item.ItemNetSales = itemNetSales;
            item.ItemVendor = foundRows[0]["ItemVendorName"].ToString();

            if (dgInvoice.HasItems)
            {
                foreach (newItem line in dgInvoice.Items)
                {
                    // A matching line absorbs the new quantity and is fully repriced from its
                    // stored unit price at the combined quantity, using the current database
                    // rates. The prepared item is discarded and count does not advance.
                    if (line.ItemUPC == upc)
                    {
                        //increase the quantity
                        line.ItemQty += qty;
                        line.ItemTTLPrice = line.ItemPrice * line.ItemQty;
                        line.ItemDiscount = line.ItemTTLPrice * double.Parse(foundRows[0]["ItemDiscount"].ToString());
                        line.ItemTax = int.Parse(foundRows[0]["ItemTaxCode"].ToString()) == 1 ? (line.ItemTTLPrice - line.ItemDiscount) * double.Parse(foundRows[0]["ItemTax"].ToString()) : 0;
                        line.ItemNetSales = (line.ItemTTLPrice - line.ItemDiscount) + line.ItemTax;
                        // newItem raises no change notifications, so without this refresh the grid
                        // would keep showing the old values.
                        dgInvoice.Items.Refresh();
                        sumColumn();
                        return;
                    }
                }
            }

            // The new line takes the current serial number; count advances only here.
            dgInvoice.Items.Add(item);
            count += 1;
            sumColumn();
        }

        /// <summary>
        /// Recomputes the five total fields from the grid lines. The subtotal comes from the
        /// already rounded total and discount texts, and the grand total parses the subtotal back
        /// after stripping the currency prefix, so these fields depend on each other's formatting.
        /// Example: lines at 30 and 20 with discounts 3 and 0 and tax 1.35 give total 50.00,
        /// discount 3.00, subtotal 47, taxes 1.35 and grand total 48.35.
        /// </summary>
        public void sumColumn()
        {
            double ttlPrice = 0;
            double ttlDiscount = 0;
            double ttlTaxes = 0;

            // An empty grid shows zeros and returns before the UPC box is cleared.
            if (dgInvoice.HasItems == false)
            {
                txtTotal.Text = "0.00";
                txtTotalDiscount.Text = "0.00";
                txtSubTotal.Text = MainWindow.Currency + " 0.00";
                txtTotalTaxes.Text = "0.00";
                txtGrandTotal.Text = MainWindow.Currency + " 0.00";
                return;
            }

            foreach (newItem line in dgInvoice.Items)
            {
                // Gross is recomputed from price and quantity rather than by summing ItemTTLPrice.
                ttlPrice += (line.ItemPrice * line.ItemQty);
                ttlDiscount += line.ItemDiscount;
                ttlTaxes += line.ItemTax;
            }

            txtTotal.Text = ttlPrice.ToString("0.00");
            txtTotalDiscount.Text = ttlDiscount.ToString("0.00");
            // Subtotal and grand total use the default double ToString, not the two-decimal format
            // of the other fields.
            txtSubTotal.Text = MainWindow.Currency + " " + (double.Parse(txtTotal.Text) - double.Parse(txtTotalDiscount.Text)).ToString();
            txtTotalTaxes.Text = ttlTaxes.ToString("0.00");
            txtGrandTotal.Text = MainWindow.Currency + " " + (double.Parse(txtSubTotal.Text.Replace(MainWindow.Currency + " ", "")) + double.Parse(txtTotalTaxes.Text)).ToString();

            // Every non-empty recalculation empties the UPC box and focuses it for the next entry.
            txtUPC.Text = "";
            txtUPC.Focus();
        }

        private void btnClearOrders_Click(object sender, RoutedEventArgs e)
        {
            if (dgInvoice.HasItems)
            {
                mbx m = new mbx() { Height = 240 };
                m.ShowMessage("Clear Customer Orders?", "Easy Invoice", mbx.buttons.YesNo);
                if (m.result == mbx.results.Yes)
                {
                    dgInvoice.Items.Clear();
                    sumColumn();
                    // Serial numbers restart for the next order.
                    count = 1;
                    txtUPC.Focus();
                }
            }
        }

        private void txtUPC_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                int qty;
                // A quantity that does not parse leaves qty at 0, but AddItem checks txtQty itself
                // and reports the error.
                int.TryParse(txtQty.Text, out qty);
                AddItem(txtUPC.Text, qty);
            }
        }

        /// <summary>
        /// Builds a branch-date-sequence number. For example, a branch setting of "2" and a highest
        /// InvID of 41 give "002-yyMMdd-00042", with the current date in the middle. An empty table
        /// yields sequence 1 through ifnull, and a DefaultBranch that is not an integer throws.
        /// </summary>
        private string CreateInvoiceNo()
        {
            DateTime date = DateTime.Now;
            int sequence = 1 + dbSqlite.ExecuteScalar<int>("SELECT ifnull(MAX(InvID),0) FROM tblposmain;");
            return string.Format("{0:000}-{1}-{2:00000}", int.Parse(Properties.Settings.Default.DefaultBranch), date.ToString("yyMMdd"), sequence);
        }

        private void btnIssueInvoice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An ActiveUser of "Unknown" cannot issue invoices; the method returns without a
                // message.
                if (MainWindow.ActiveUser == "Unknown") return;

                if (dgInvoice.Items.Count < 1) return;

                // The number is written to the screen before the confirmation dialog opens.
                txtInvoiceNo.Text = CreateInvoiceNo();

                // Customer text is split as "name|contact". An empty box gives "-" for both parts,
                // and text without a bar gives an empty contact.
                string[] customer = txtCustomer.Text != "" ? txtCustomer.Text.Split('|') : "-|-".Split('|');
                // Totals are passed as their display text, so InvTTLPrice and InvNet include the
                // currency prefix.
                MainInvoice mainInv = new MainInvoice
                {
                    InvNo = txtInvoiceNo.Text,
                    InvDate = txtDate.Text,
                    InvTime = DateTime.Now.ToString("HH:mm:ss"),
                    InvCustomerName = customer[0].Trim(),
                    InvCustomerContact = customer.Length > 1 ? customer[1].Trim() : "",
                    InvPrice = txtTotal.Text,
                    InvTTLPrice = txtSubTotal.Text,
                    InvDiscount = txtTotalDiscount.Text,
                    InvTax = txtTotalTaxes.Text,
                    InvNet = txtGrandTotal.Text,
                    InvCreatedBy = MainWindow.ActiveUser,
                };

                // The list holds the same newItem objects as the grid, not copies.
                List<newItem> itemsInv = new List<newItem>();
                foreach (newItem itm in dgInvoice.Items)
                {
                    itemsInv.Add(itm);
                }

                ConfirmIssueInvoice confirmIssueInvoice = new ConfirmIssueInvoice(this, mainInv, itemsInv);
                confirmIssueInvoice.ShowDialog();

            }
            catch (Exception ex)
            {
                mbx m2 = new mbx() { Height = 240 };
                m2.ShowMessage(ex.Message, "Issue Invoice", mbx.buttons.Ok);
            }
        }

        private void PO_Control_KeyDown(object sender, KeyEventArgs e)
        {
            // F12 anywhere in this control issues the invoice through the same path as the button.
            if (e.Key == Key.F12) btnIssueInvoice_Click(sender, new RoutedEventArgs());
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Any typed text containing a non-digit is swallowed, so minus signs and decimal
            // points cannot be typed into the box.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in either the quantity box or the UPC box adds the item.
            if (e.Key == Key.Return)
            {
                int qty;
                int.TryParse(txtQty.Text, out qty);
                AddItem(txtUPC.Text, qty);
            }
        }

        private void dgInvoice_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            newItem item = dgInvoice.SelectedItem as newItem;
            // Double-clicking with nothing selected does nothing.
            if (item == null) return;
            UpdateItem updateItem = new UpdateItem(this, item.ItemUPC, item.ItemQty);
            updateItem.ShowDialog();
        }

        private void btnSelectCustomer_Click(object sender, RoutedEventArgs e)
        {
            AddCustomer addCustomer = new AddCustomer(this);
            // Show is non-modal, so this screen stays usable while the customer window is open.
            addCustomer.Show();
        }

        private void btnClearInvoice_Click(object sender, RoutedEventArgs e)
        {
            mbx m = new mbx() { Height = 240 };
            m.ShowMessage("Clear invoice and start a new one?", "Easy Invoice", mbx.buttons.YesNo);
            if (m.result == mbx.results.Yes)
            {
                ClearInvoice();
            }
        }

        /// <summary>
        /// Unlike clearing orders, this also empties the customer and invoice number and resets the
        /// quantity to 1, without asking. sumColumn runs on the emptied grid, so every total
        /// becomes zero.
        /// </summary>
        public void ClearInvoice()
        {
            txtCustomer.Clear();
            txtQty.Text = "1";
            txtInvoiceNo.Text = "";
            dgInvoice.Items.Clear();
            sumColumn();
            count = 1;
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(txtInvoiceNo.Text);
            btnCopy.Content = "Copied";
            // The continuation runs off the UI thread, so Dispatcher.Invoke is required to touch
            // the button.
            Task.Delay(1000).ContinueWith(_ =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    btnCopy.Content = "Copy";
                }));
            });
        }

        private void btnSaveOrder_Click(object sender, RoutedEventArgs e)
        {
            mbx m = new mbx() { Height = 240 };
            m.ShowMessage("Save current order?", "Easy Invoice", mbx.buttons.YesNo);
            if (m.result == mbx.results.Yes)
            {
                // TotalItems and NetPrice are sums over the whole order, not per line.
                int TotalItems = 0;
                double NetPrice = 0;
                DateTime saved = DateTime.Now;
                // The timestamp has second precision and is written as "S-" plus it on every row
                // of this order.
                string reference = saved.ToString("ddMMyyHHmmss");
                string values = "";
                foreach (newItem item in dgInvoice.Items)
                {
                    TotalItems += item.ItemQty;
                    NetPrice += item.ItemNetSales;
                }
                // Writes one row per grid line. Each row carries the same reference, customer
                // text, date, order totals and user; only UPC and Qty vary.
                foreach (newItem item in dgInvoice.Items)
                {
                    values += string.Format("('S-{0}', '{1}', '{2}', {3}, {4}, '{5}', {6}, '{7}'),", reference, txtCustomer.Text.Replace("'", "''"), txtDate.Text.Replace("'", "''"), TotalItems, NetPrice, (item.ItemUPC ?? "").Replace("'", "''"), item.ItemQty, (MainWindow.ActiveUser ?? "").Replace("'", "''"));
                }
                // An empty grid leaves values empty, so nothing is written.
                if (values == "") return;
                // Drops the trailing comma after the last tuple.
                values = values.Substring(0, values.Length - 1);
                string SQLQuery = "INSERT INTO tblsavedorders (Ref, CompanyName, SavedDate, TotalItems, NetPrice, UPC, Qty, Username) VALUES " + values + ";";
                try
                {
                    dbSqlite.ExecuteNonQuery(SQLQuery);
                    // The label changes only after the insert has succeeded.
                    btnSaveOrder.Content = "Saving";
                    Task.Delay(1000).ContinueWith(_ =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            btnSaveOrder.Content = "Save";
                        }));
                    });
                }
                catch (Exception ex)
                {
                    mbx m2 = new mbx() { Height = 240 };
                    m2.ShowMessage(ex.Message, "Saving Orders", mbx.buttons.Ok);
                }
            }
        }

        private void btnRetrieveOrder_Click(object sender, RoutedEventArgs e)
        {
            SavedOrders savedOrders = new SavedOrders(this);
            savedOrders.ShowDialog();
        }

        private void btnQuotation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same guards as issuing an invoice: an unknown user or an empty grid returns
                // silently.
                if (MainWindow.ActiveUser == "Unknown") return;

                if (dgInvoice.Items.Count < 1) return;

                AddNoteToQuotation addNote = new AddNoteToQuotation();
                addNote.ShowDialog();

                // Cancelling the note dialog prints nothing.
                if (!addNote.proceed) return;

                string note = addNote.note;
                string quotationTo = txtCustomer.Text;
                // Positions in this array are discount, taxes, grand total, then the note.
                string[] TotalAmounts = new string[] { txtTotalDiscount.Text, txtTotalTaxes.Text, txtGrandTotal.Text, note };

                PrintQuotation.Print(quotationTo, dgInvoice, TotalAmounts);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                newItem item = dgInvoice.SelectedItem as newItem;
                if (item != null)
                {
                    // The order of this list matters, because OrderDetails reads it by index 0 to
                    // 11. Numbers go out through default ToString and are parsed back there with
                    // the same culture.
                    OrderDetails details = new OrderDetails(new List<string>
                        {
                            item.ItemSN.ToString(),
                            item.ItemCode,
                            item.ItemUPC,
                            item.ItemDescription,
                            item.ItemSize,
                            item.ItemAttribute,
                            item.ItemQty.ToString(),
                            item.ItemPrice.ToString(),
                            item.ItemTTLPrice.ToString(),
                            item.ItemDiscount.ToString(),
                            item.ItemTax.ToString(),
                            item.ItemNetSales.ToString(),
                        });
                    details.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }

    #region Classes
    /// <summary>
    /// One order line as shown in the grid and passed to invoice confirmation. ItemPrice is per
    /// unit, while ItemDiscount, ItemTax and ItemNetSales are amounts for the whole line. AddItem
    /// sets ItemRefundedQty to 0 and leaves the customer fields unset.
    /// </summary>
    public class newItem
    {
        public int ItemSN { get; set; }
        public string ItemCode { get; set; }
        public string ItemUPC { get; set; }
        public string ItemDescription { get; set; }
        public string ItemAttribute { get; set; }
        public string ItemSize { get; set; }
        public int ItemQty { get; set; }
        public int ItemRefundedQty { get; set; }
        public double ItemCost { get; set; }
        public double ItemPrice { get; set; }
        public double ItemTTLPrice { get; set; }
        public double ItemDiscount { get; set; }
        public int ItemTaxCode { get; set; }
        public double ItemTax { get; set; }
        public double ItemNetSales { get; set; }
        public string ItemCustomerID { get; set; }
        public string ItemCustomerName { get; set; }
        public string ItemCustomerContact { get; set; }
        public string ItemVendor { get; set; }
    }

    /// <summary>
    /// Invoice header built from this screen's text boxes, with amounts kept as the displayed
    /// strings. This screen does not set InvFOP.
    /// </summary>
    public class MainInvoice
    {
        public string InvNo { get; set; }
        public string InvDate { get; set; }
        public string InvTime { get; set; }
        public string InvPrice { get; set; }
        public string InvTTLPrice { get; set; }
        public string InvDiscount { get; set; }
        public string InvTax { get; set; }
        public string InvNet { get; set; }
        public string InvCustomerName { get; set; }
        public string InvCustomerContact { get; set; }
        public string InvCreatedBy { get; set; }
        public string InvFOP { get; set; }
    }
    #endregion
}
