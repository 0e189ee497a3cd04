/*
 * Shows one saved invoice in a grid, lets the user enter refund quantities per line, and totals
 * what would be refunded before handing the result to a refund preview page. On load, each line's
 * amounts are copied into a snapshot list whose positions match the rows of the invoice table.
 * Refunding a line rewrites that row's amounts as its snapshot minus a proportional share, and the
 * refund totals are snapshot minus row, summed over the visible rows. The quantity reaches
 * Refund_Item through the shared txtRefundQty field, which the refund text box handlers or
 * refund-all set first. A UPC row filter can narrow the grid, so grid positions and table
 * positions differ, and the code maps between them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EasyInvoice.POSales;

namespace EasyInvoice.Invoices
{
    /// <summary>
    /// Snapshot of one invoice line as it stood when the page loaded, used as the baseline for
    /// refund sums. btnApplyChanges_Click also builds these, but filled with the reduced,
    /// post-refund values.
    /// </summary>
    public class RefundItem
    {
        // 1 UPC
        public string UPC { get; set; }

        // 2 Item Quantity
        public double Qty { get; set; }

        // 3 Item Refund Quantity
        public double RefundQty { get; set; }

        // 4 Item Refunded Quantity
        public double RefundedQty { get; set; }

        // 5 Item Price
        public double Price { get; set; }

        // 6 Item Total Price
        public double TotalPrice { get; set; }

        // 7 Item Discount
        public double Discount { get; set; }

        // 8 Item Tax
        public double Tax { get; set; }

        // 9 Item Net
        public double NetPrice { get; set; }
    }

    /// <summary>
    /// One refunded line as shown on the refund preview, with every value kept as text; NetPrice is
    /// the net amount taken off the line, not the line's remaining net.
    /// </summary>
    public class ApplyRefundItem
    {
        // 1 UPC
        public string UPC { get; set; }

        // 2 Item Description
        public string Description { get; set; }

        // 3 Item Attribute
        public string Attribute { get; set; }

        // 4 Item Size
        public string Size { get; set; }

        // 5 Item Refund Quantity
        public string RefundQty { get; set; }

        // 6 Item Net
        public string NetPrice { get; set; }
    }

    public partial class InvoiceDetails
    {
        // create refund item list
        private List<RefundItem> listToRefund = new List<RefundItem>();

        /// <summary>
        /// Lines passed to PreviewRefund; Refund_Item keeps at most one entry per UPC, and
        /// InitializeSums empties it.
        /// </summary>
        private List<ApplyRefundItem> ApplyRefund = new List<ApplyRefundItem>();

        /// <summary>
        /// Quantity text read by Refund_Item in place of a parameter; the refund text box handlers
        /// and hRefundAll_Click set it just before each call.
        /// </summary>
        public string txtRefundQty = "0";

        /// <summary>
        /// Invoice lines bound to the grid; its amount columns are overwritten as refunds are
        /// entered, so the amounts as loaded live only in listToRefund.
        /// </summary>
        private DataTable dtSub;

        /// <summary>
        /// Header values by position: 0 number, 1 date, 2 time, 3 customer, 4 total, 5 discount, 6
        /// taxes; 9 goes to the thermal printout.
        /// </summary>
        private string[] invoice;

        public InvoiceDetails(DataTable dtSub, string[] invoice)
        {
            InitializeComponent();
            this.dtSub = dtSub;
            this.invoice = invoice;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeSums();

            // listToRefund is filled in table order, so index i in it matches row i of dtSub.
            // SumRefunds and Refund_Item find a grid row's entry through that index.
            dgInvoice.ItemsSource = dtSub.DefaultView;
            foreach (DataRowView row in dgInvoice.Items)
            {
                // The snapshot quantity is ItemQty plus RefundQty, so ItemQty 2 with RefundQty 1
                // gives Qty 3; RefundQty must hold a number.
                var refundqty = double.Parse(row["RefundQty"].ToString());
                // update model list
                listToRefund.Add(new RefundItem
                {
                    UPC = row["ItemUPC"].ToString(),
                    Qty = double.Parse(row["ItemQty"].ToString()) + refundqty,
                    RefundQty = 0,
                    Price = double.Parse(row["ItemPrice"].ToString()),
                    TotalPrice = double.Parse(row["ItemTTLPrice"].ToString()),
                    Discount = double.Parse(row["ItemDiscount"].ToString()),
                    Tax = double.Parse(row["ItemTax"].ToString()),
                    NetPrice = double.Parse(row["ItemNet"].ToString())
                });
            }
            // Right after loading every row equals its snapshot, so every refund box shows 0.00.
            SumRefunds();
            txtUPC.Focus();
        }

        /// <summary>
        /// Resets the refund boxes and fills the header. With total 100, discount 10 and taxes 9,
        /// subtotal is 90.00 and grand total and balance are 99.00.
        /// </summary>
        private void InitializeSums()
        {
            ApplyRefund.Clear();
            txtTotalRefund.Text = "0.00";
            txtTotalDiscountRefund.Text = "0.00";
            txtSubTotalRefund.Text = "0.00";
            txtTotalTaxesRefund.Text = "0.00";
            txtGrandTotalRefund.Text = "0.00";

            txtInvNo.Text = invoice[0];
            txtDate.Text = invoice[1];
            txtTime.Text = invoice[2];
            txtCustomer.Text = invoice[3];
            txtTotal.Text = double.Parse(invoice[4]).ToString("0.00");
            txtTotalDiscount.Text = double.Parse(invoice[5]).ToString("0.00");
            txtTotalTaxes.Text = double.Parse(invoice[6]).ToString("0.00");
            txtSubTotal.Text = (double.Parse(invoice[4]) - double.Parse(invoice[5])).ToString("0.00");
            txtGrandTotal.Text = (double.Parse(invoice[4]) - double.Parse(invoice[5]) + double.Parse(invoice[6])).ToString("0.00");
            txtBalance.Text = txtGrandTotal.Text;
        }

        private void btnPreviewInvoice_Click(object sender, RoutedEventArgs e)
        {
            if ((dgInvoice.Items.Count == 0) || (dgInvoice == null))
            {
                MessageBox.Show("Invoice has no itmes.", "Invoices", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Thermal paper prints through PrintToThermal; if that throws, its message is shown
            // and the standard preview opens instead.
            if (MainWindow.PaperSize == "Thermal")
            {
                try
                {
                    PrintToThermal pt = new PrintToThermal(txtInvNo.Text, txtDate.Text, invoice[9]);
                    pt.Window_Loaded(sender, e);
                    txtUPC.Focus();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Invoices", MessageBoxButton.OK, MessageBoxImage.Information);
                    // fall back to the standard preview
                    PreviewInvoice fallback = new PreviewInvoice(invoice[0]);
                    fallback.Main(sender, e);
                }
            }
            else
            {
                PreviewInvoice pr = new PreviewInvoice(invoice[0]);
                pr.Main(sender, e);
            }
        }

        private void btnRefund_Click(object sender, RoutedEventArgs e)
        {
            SumRefunds();
        }

        /// <summary>
        /// Each refund figure is snapshot minus current row amount, summed over the grid rows.
        /// Example: a line loaded at total 30, discount 3, tax 2.7 and now at 20, 2, 1.8 adds 10, 1
        /// and 0.9, giving subtotal refund 9.00 and grand refund 9.90. Rows hidden by the UPC
        /// filter are left out of these sums.
        /// </summary>
        public void SumRefunds()
        {
            var index = 0;
            double TotalRefund = 0;
            double TotalDiscountRefund = 0;
            double TotalTaxesRefund = 0;

            // Items honours the UPC row filter, so each row's loaded line is found by its place in
            // the table, not in the grid.
            foreach (DataRowView row in dgInvoice.Items)
            {
                index = dtSub.Rows.IndexOf(row.Row);
                TotalRefund += listToRefund[index].TotalPrice - double.Parse(row["ItemTTLPrice"].ToString());
                TotalDiscountRefund += listToRefund[index].Discount - double.Parse(row["ItemDiscount"].ToString());
                TotalTaxesRefund += listToRefund[index].Tax - double.Parse(row["ItemTax"].ToString());
            }

            txtTotalRefund.Text = TotalRefund.ToString("0.00");

            txtTotalDiscountRefund.Text = TotalDiscountRefund.ToString("0.00");

            // Worked from the already rounded texts, so the subtotal matches the two displayed
            // figures.
            txtSubTotalRefund.Text = (double.Parse(txtTotalRefund.Text) - double.Parse(txtTotalDiscountRefund.Text)).ToString("0.00");

            txtTotalTaxesRefund.Text = TotalTaxesRefund.ToString("0.00");

            txtGrandTotalRefund.Text = (double.Parse(txtSubTotalRefund.Text.Replace(MainWindow.Currency + " ", "")) + double.Parse(txtTotalTaxesRefund.Text)).ToString("0.00");
            // Same grand refund with the currency prefix; btnApplyChanges_Click passes this text
            // to PreviewRefund.
            txtTotalToRefund.Text = MainWindow.Currency + " " + (double.Parse(txtSubTotalRefund.Text.Replace(MainWindow.Currency + " ", "")) + double.Parse(txtTotalTaxesRefund.Text)).ToString("0.00");

        }

        private void txtRefund_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter runs the same check and refund as leaving the box; the handler is given
                // null event args, which it does not read.
                txtRefund_LostFocus(sender, null);
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text holding any character other than 0 to 9, so decimal points and
            // minus signs cannot be typed; txtRefund_LostFocus checks the whole text again.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void btnResetInvoice_Click(object sender, RoutedEventArgs e)
        {
            dgInvoice.ItemsSource = null;

            // Reloads the lines from the database, with single quotes in the invoice number
            // doubled. The new table's view has no UPC filter.
            dtSub = dbSqlite.ExecuteReader("SELECT * FROM tblpos WHERE ItemInv = '" + txtInvNo.Text.Replace("'", "''") + "';");
            // The untyped RefundQty column is set to 0 on every row, as Page_Loaded and SumRefunds
            // expect.
            dtSub.Columns.Add("RefundQty");    // add empty column RefundQty to DataTable
            foreach (DataRow row in dtSub.Rows)
            {
                row["RefundQty"] = 0;
            }

            dgInvoice.ItemsSource = dtSub.DefaultView;

            // listToRefund is not rebuilt, so SumRefunds pairs the reloaded rows with the first
            // snapshot by table position; this needs the query to return the lines in the same
            // count and order.
            InitializeSums();
            SumRefunds();

            txtUPC.Focus();
        }

        private void btnApplyChanges_Click(object sender, RoutedEventArgs e)
        {
            var refundItems = new List<RefundItem>();
            foreach (DataRowView row in dgInvoice.Items)
            {
                // Only visible rows with a positive RefundQty are sent; their amounts were already
                // reduced by Refund_Item, and Qty is ItemQty less the refund.
                if (double.Parse(row["RefundQty"].ToString()) > 0)
                {
                    refundItems.Add(
                          new RefundItem
                          {
                              UPC = row["ItemUPC"].ToString(),
                              Qty = double.Parse(row["ItemQty"].ToString()) - double.Parse(row["RefundQty"].ToString()),
                              RefundQty = double.Parse(row["RefundQty"].ToString()),
                              RefundedQty = double.Parse(row["ItemRefundedQty"].ToString()),
                              TotalPrice = double.Parse(row["ItemTTLPrice"].ToString()),
                              Discount = double.Parse(row["ItemDiscount"].ToString()),
                              Tax = double.Parse(row["ItemTax"].ToString()),
                              NetPrice = double.Parse(row["ItemNet"].ToString())
                          });
                }
            }

            if (refundItems.Count > 0)
            {
                // This local array hides the field and holds only the number and customer.
                string[] invoice = { txtInvNo.Text, txtCustomer.Text };
                // Amounts left on the invoice after the refund, in the order total, subtotal,
                // discount, taxes, grand total; e.g. grand total 99.00 less grand refund 9.90
                // gives 89.10.
                double[] refund = { double.Parse(txtTotal.Text) - double.Parse(txtTotalRefund.Text),
                                double.Parse(txtSubTotal.Text) - double.Parse(txtSubTotalRefund.Text),
                                double.Parse(txtTotalDiscount.Text) - double.Parse(txtTotalDiscountRefund.Text),
                                double.Parse(txtTotalTaxes.Text) - double.Parse(txtTotalTaxesRefund.Text),
                                double.Parse(txtGrandTotal.Text) - double.Parse(txtGrandTotalRefund.Text)};

                NavigationService.Navigate(new PreviewRefund(ApplyRefund, txtTotalToRefund.Text, invoice, refundItems, refund));
            }
            else
            {
                MessageBox.Show("No items to refund.", "Invoices", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void txtUPC_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (dgInvoice.ItemsSource is DataView dv)
                {
                    // Matches any UPC containing the typed text, and empty text shows every row;
                    // the filter changes dgInvoice.Items, so grid positions stop matching table
                    // positions.
                    dv.RowFilter = "ItemUPC like '%" + txtUPC.Text.Replace("'", "''") + "%'";
                }
            }
        }

        private void txtRefund_LostFocus(object sender, RoutedEventArgs e)
        {
            // The edited box sits in the selected row, so the selected item is the line being
            // refunded.
            var row = dgInvoice.SelectedItem as DataRowView;

            var txtBox = sender as TextBox;

            // check empty field
            if (string.IsNullOrEmpty(txtBox.Text))
            {
                txtRefundQty = "0";
                txtBox.Text = "0";
            }

            // check Text is numeric
            Regex regex = new Regex("[^0-9]+");
            // On non-digit text the box is reset to 0 and the method returns without recomputing
            // the line.
            if (regex.IsMatch(txtBox.Text))
            {
                var showMessage = new mbx() { Height = 240 };
                showMessage.ShowMessage("Wrong Criteria! Please insert a correct number.", "POS", mbx.buttons.Ok);
                txtRefundQty = "0";
                txtBox.Text = "0";
                return;
            }
            txtRefundQty = txtBox.Text;
            // Compared as integers, so ItemQty must hold a whole number. A quantity above ItemQty
            // is reset to 0 and Refund_Item still runs, which restores the line's loaded amounts
            // and drops its preview entry.
            if (int.Parse(row["ItemQty"].ToString()) >= int.Parse(txtBox.Text))
            {
                Refund_Item(dgInvoice.SelectedIndex);
            }
            else
            {
                txtRefundQty = "0";
                txtBox.Text = "0";
                Refund_Item(dgInvoice.SelectedIndex);
                MessageBox.Show("Requested refund quantity is greater than the purchased quantity.",
                                "Invoices",
                                MessageBoxButton.OK);
            }
        }

        private void hRefundAll_Click(object sender, RoutedEventArgs e)
        {
            if (dgInvoice.Items.Count == 0) return;

            // exclude items after MaxDayToRefund
            var dateinvoice = Convert.ToDateTime(txtDate.Text + " " + txtTime.Text);
            // The refund window ends MaxDayToRefund days after the invoice date and time; past it
            // nothing is refunded.
            dateinvoice = dateinvoice.AddDays(int.Parse(MainWindow.MaxDayToRefund));
            if (DateTime.Now > dateinvoice)
            {
                MessageBox.Show(string.Format("Max day to refund: {0}", dateinvoice));
                return;
            }

            int index = 0;
            foreach (DataRowView row in dgInvoice.Items)
            {
                // Selection follows each line as Refund_Item refunds it.
                dgInvoice.SelectedIndex = index;
                // Each visible line is refunded in full with its ItemQty, and index is its grid
                // position, which is what Refund_Item takes.
                var quantity = int.Parse(row["ItemQty"].ToString());
                txtRefundQty = quantity.ToString();
                Refund_Item(index);
                index++;
            }
        }

        /// <summary>
        /// Recomputes one line from its snapshot and the quantity in txtRefundQty, so entering a
        /// line again replaces its refund instead of stacking it. Exceptions, such as a number or
        /// date that fails to parse, are shown in a message box.
        /// </summary>
        private void Refund_Item(int selectedRow)
        {
            try
            {
                // selectedRow indexes the grid items; the row's place in the table indexes
                // listToRefund.
                var row = dgInvoice.Items[selectedRow] as DataRowView;

                string refundText = txtRefundQty;
                // check empty field
                if (string.IsNullOrEmpty(refundText))
                {
                    refundText = "0";
                }

                // exclude items after MaxDayToRefund
                var dateinvoice = Convert.ToDateTime(txtDate.Text + " " + txtTime.Text);
                // Checked here as well, so refunds typed into a line are held to the same window
                // as refund-all.
                dateinvoice = dateinvoice.AddDays(int.Parse(MainWindow.MaxDayToRefund));
                if (DateTime.Now > dateinvoice)
                {
                    MessageBox.Show(string.Format("Max day to refund: {0}", dateinvoice));
                    return;
                }

                // current row UPC
                var UPC = row["ItemUPC"].ToString();
                // current row quantity
                var quantity = int.Parse(row["ItemQty"].ToString());
                // request refund
                var refundQuantity = int.Parse(refundText);

                // Earlier entries for this UPC are removed, so entering a line again replaces its
                // refund instead of adding to it.
                while (ApplyRefund.FindIndex(r => r.UPC == UPC) > -1)
                {
                    ApplyRefund.RemoveAt(ApplyRefund.FindIndex(r => r.UPC == UPC));
                }

                // if requested quantity to refund is less or equal to quantity
                if (refundQuantity <= quantity)
                {
                    // The row is reset to its snapshot amounts, then reduced by the share for
                    // refundQuantity: total 30 for quantity 3 with 1 refunded gives 30 - 30 / 3 *
                    // 1 = 20.
                    var item = listToRefund[dtSub.Rows.IndexOf(row.Row)];
                    // check item exists in list
                    if (item != null)
                    {
                        row["ItemTTLPrice"] = item.TotalPrice;
                        row["ItemDiscount"] = item.Discount;
                        row["ItemTax"] = item.Tax;
                        row["ItemNet"] = item.NetPrice;

                        // A refund of 0 leaves the row at its snapshot amounts with no preview
                        // entry. Division happens only here, where refundQuantity is at least 1
                        // and not above quantity, so quantity is never 0.
                        if (refundQuantity > 0)
                        {
                            // update current row values
                            row["ItemTTLPrice"] = double.Parse(row["ItemTTLPrice"].ToString()) - (item.TotalPrice / quantity * refundQuantity);
                            row["ItemDiscount"] = double.Parse(row["ItemDiscount"].ToString()) - (item.Discount / quantity * refundQuantity);
                            row["ItemTax"] = double.Parse(row["ItemTax"].ToString()) - (item.Tax / quantity * refundQuantity);
                            row["ItemNet"] = double.Parse(row["ItemNet"].ToString()) - (item.NetPrice / quantity * refundQuantity);

                            // update quantity refund
                            row["RefundQty"] = refundQuantity;

                            // update ApplyRefundItem
                            ApplyRefund.Add(new ApplyRefundItem { UPC = row["ItemUPC"].ToString(), Description = row["ItemDescription"].ToString(), Attribute = row["ItemAttribute"].ToString(), Size = row["ItemSize"].ToString(), RefundQty = refundQuantity.ToString(), NetPrice = (item.NetPrice - double.Parse(row["ItemNet"].ToString())).ToString() });
                        }
                    }

                    // update Sums box
                    SumRefunds();
                    // Balance is what the invoice keeps after the refund, e.g. 99.00 - 9.90 =
                    // 89.10.
                    txtBalance.Text = (double.Parse(txtGrandTotal.Text) - double.Parse(txtGrandTotalRefund.Text)).ToString("0.00");
                }
                else // if refund quantity is greater than quantity, refund quantity = 0
                {
                    // The row's amounts stay as they were; beyond the UPC entries already removed,
                    // only totals and balance are refreshed.
                    SumRefunds();
                    txtBalance.Text = (double.Parse(txtGrandTotal.Text) - double.Parse(txtGrandTotalRefund.Text)).ToString("0.00");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Page_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F12)
            {
                // Moves focus to the button first, as a click does, so a refund box still being
                // typed in loses focus and its line's refund is worked out before applying.
                btnApplyChanges.Focus();
                // apply refund changes
                btnApplyChanges_Click(sender, new RoutedEventArgs());
            }
        }
    }
}
