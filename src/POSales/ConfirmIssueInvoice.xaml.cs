/*
 * Shows the invoice a point-of-sale screen built, collects refund vouchers and forms of payment
 * (FOP) against its net amount, and then saves and prints it. Amounts are kept as text in the
 * window's boxes, usually with the currency prefix, and each calculation strips the prefix and
 * parses them again. Applying or removing a voucher, setting a payback and adding FOP rows all
 * feed the residual check that issuing needs. Issuing writes one header row, one row per item and
 * one update per applied voucher to SQLite. It then locks the form so a later click only reprints.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using EasyInvoice.Invoices;
using EasyInvoice.Properties;



namespace EasyInvoice.POSales
{
    /// <summary>
    /// Interaction logic for ConfirmIssueInvoice.xaml
    /// </summary>
    public partial class ConfirmIssueInvoice : Window
    {
        /// <summary>
        /// Vouchers applied so far, in the order they were applied. When the invoice is issued, the
        /// net is used up against them in this order, so the earlier ones are redeemed first.
        /// </summary>
        List<VoucherList> vList = new List<VoucherList>();

        #region Implementions
        private PO po;
        private MainInvoice m;
        /// <summary>
        /// Set once the invoice rows have been written. From then on the Yes button skips the
        /// database writes and only reprints.
        /// </summary>
        private bool executeNonQuery;
        /// <summary>
        /// Payment summary printed on the invoice and stored in InvFOP. It starts as the selected
        /// default FOP and is rebuilt from the FOP grid when the invoice is issued.
        /// </summary>
        private string FopString;
        /// <summary>
        /// Sum of vAmount over vList. Apply and Remove both recompute it.
        /// </summary>
        double voucherAmount;
        #endregion

        #region Properties
        List<newItem> Items { get; set; }
        #endregion

        /// <summary>
        /// The PO window is kept so focus can go back to its UPC box and so it can be cleared after
        /// printing.
        /// </summary>
        public ConfirmIssueInvoice(PO po, MainInvoice mainInvoice, List<newItem> items)
        {
            InitializeComponent();
            this.po = po;
            m = mainInvoice;
            Items = items;
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            Close();
            po.txtUPC.Focus();
        }

        /// <summary>
        /// Fills the summary from the invoice, selects the saved default FOP and starts a
        /// five-minute auto-close. Any exception here is swallowed, which leaves the boxes partly
        /// filled.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                txtInvoiceNo.Text = m.InvNo;
                txtCustomer.Text = m.InvCustomerName;
                txtTotalPrice.Text = $"{MainWindow.Currency} {m.InvPrice}";
                txtTotalDiscounts.Text = $"{MainWindow.Currency} {m.InvDiscount}";
                txtTotalTaxes.Text = $"{MainWindow.Currency} {m.InvTax}";
                txtVoucherAmount.Text = $"{MainWindow.Currency} 0.00";
                txtPayBack.Text = $"{MainWindow.Currency} 0.00";
                // The net may carry the currency prefix, so the prefix is stripped and the value
                // is reformatted to two decimals. For example, "USD 12.5" shows as "USD 12.50".
                txtTotalNet.Text = $"{MainWindow.Currency} {double.Parse(m.InvNet.Replace(MainWindow.Currency, "").Trim()).ToString("0.00")}";
                txtNet.Text = $"{MainWindow.Currency} {double.Parse(m.InvNet.Replace(MainWindow.Currency, "").Trim()).ToString("0.00")}";
                // The saved default is a list index stored as text. It is written by
                // btnSetDefault_Click.
                lstFOP.SelectedIndex = int.Parse(Settings.Default.Fop);
                txtUserName.Text = "Created by: " + m.InvCreatedBy + ".";
                txtNote.Text = m.InvCustomerName == "-" ? "Note: Customer name is missing!" : "Ok to issue.";
                // Used as the payment text if the user adds no FOP rows and nothing rebuilds the
                // summary.
                FopString = lstFOP.Text;

                SumOfFOP();
                CalResidual();
                txtVoucher.Focus();
                StartCloseTimer();
            }
            catch (Exception)
            {
            }
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // The whole save block runs once per window. A second press, through the relabelled
            // "Re-Print Invoice" button or F12, goes straight to printing.
            if (executeNonQuery == false)
            {
                // Once FOP rows exist, they plus the vouchers must cover the net exactly. For
                // example, a net of 100 with a 30 voucher and 50 in FOP leaves a residual of 20,
                // which blocks issuing.
                if (dgFOP.Items.Count > 0 && double.Parse(txtTotalFOPResidual.Text) != 0)
                {
                    mbx mcbx = new mbx();
                    mcbx.ShowMessage("FOP Amount is either greater or less than the net amount!", "Form of Payments", mbx.buttons.Ok);
                    return;
                }

                // With no FOP rows, one row is built for the selected FOP covering whatever the
                // vouchers leave unpaid.
                if (dgFOP.Items.Count == 0)
                {
                    double totalNet = double.Parse(txtTotalNet.Text.Replace(MainWindow.Currency, "").Trim());
                    double voucher = double.Parse(txtVoucherAmount.Text.Replace(MainWindow.Currency, "").Trim());
                    // When vouchers exceed the net, the row carries the payback instead, negated
                    // below. For example, a net of 100, vouchers of 150 and a payback of 50 give
                    // an FOP amount of -50. With no payback the amount is 0.
                    double net = totalNet - voucher < 0 ? double.Parse(txtPayBack.Text.Replace(MainWindow.Currency, "").Trim()) : totalNet - voucher;

                    if (string.IsNullOrEmpty(txtPayBack.Text))
                    {
                        txtPayBack.Text = $"{MainWindow.Currency} 0.00";
                    }

                    if (double.Parse(txtPayBack.Text.Replace(MainWindow.Currency, "").Trim()) > 0)
                    {
                        net *= -1;
                    }

                    dgFOP.Items.Add(new FOP { fop = lstFOP.Text, amount = net });
                    SumOfFOP();
                }

                if (dgFOP.Items.Count > 0)
                {
                    FopString = "";
                    foreach (FOP item in dgFOP.Items)
                    {
                        // Builds text such as "Cash: 60, Card: 40, ". The next line cuts the
                        // trailing comma and space.
                        FopString += $"{item.fop}: {item.amount}, ";
                    }
                    FopString = FopString.Substring(0, FopString.Length - 2);
                }

                if (dgVouchers.Items.Count > 0)
                {
                    double vAmount = 0;
                    foreach (VoucherList item in dgVouchers.Items)
                    {
                        vAmount += item.vAmount;
                    }

                    // The voucher total is appended after the FOP list, for example "...,
                    // Vouchers: 150.00".
                    if (vAmount > 0)
                    {
                        FopString += $", Vouchers: {vAmount.ToString("N2")}";
                    }
                }

                // Long FOP names are shortened anywhere in the summary before it is stored and
                // printed.
                FopString = FopString.Replace("Cash On Delivery", "COD");
                FopString = FopString.Replace("Electronic Bank Transfer", "EBT");
                FopString = FopString.Replace("Other Form of Payments", "Other FOP");

                // One timestamp is taken so the header, the item rows and the voucher updates all
                // get the same date.
                DateTime now = DateTime.Now;
                string fields = "InvNo, InvDate, InvTime, InvPrice, InvTTLPrice, InvDiscount, InvTax, InvNet, InvCustomerName, InvCustomerContact, InvCreatedBy, InvRefundVoucher," +
                                " InvRefundVoucherAmount, InvFOP";
                // Values go into the SQL as text. Strings have single quotes doubled; numbers are
                // read in the current culture's format and written in the invariant one SQL reads.
                string value = string.Format(CultureInfo.InvariantCulture, "'{0}', '{1}', '{2}', {3}, {4}, ", EscapeSql(m.InvNo), now.ToString("dd-MMM-yyyy"), EscapeSql(m.InvTime), double.Parse(m.InvPrice), double.Parse(m.InvTTLPrice.Replace(MainWindow.Currency, "").Trim()));
                value += string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, ", double.Parse(m.InvDiscount), double.Parse(m.InvTax), double.Parse(m.InvNet.Replace(MainWindow.Currency, "")));
                value += "'" + m.InvCustomerName.Replace("'", "''") + "', '" + m.InvCustomerContact.Replace("'", "''") + "', '" + EscapeSql(m.InvCreatedBy) + "', '" + txtVoucher.Text.Replace("'", "''") + "', " + double.Parse(txtVoucherAmount.Text.Replace(MainWindow.Currency, "").Trim()).ToString(CultureInfo.InvariantCulture) + ", '" + EscapeSql(FopString) + "'";

                // The header row goes first. Each item row below links to it through ItemInv =
                // InvNo.
                dbSqlite.ExecuteNonQuery("INSERT INTO tblposmain (" + fields + ") VALUES (" + value + ");");

                foreach (newItem item in Items)
                {
                    string field = "ItemInv, ItemDate, ItemCode, ItemUPC, ItemDescription, ItemAttribute, ItemSize, ItemQty, ItemRefundedQty, ItemCost, ItemPrice, ";
                    field += "ItemTTLPrice, ItemDiscount, ItemTaxCode, ItemTax, ItemNet, ItemCustomerID, ItemCustomerName, ItemVendorName";

                    string description = item.ItemDescription.Replace("'", "''");
                    string attribute = item.ItemAttribute.Replace("'", "''");
                    string size = item.ItemSize.Replace("'", "''");
                    // A missing customer name stays null, and string.Format writes null as an
                    // empty string. The other text fields here are assumed non-null.
                    string customerName = item.ItemCustomerName?.Replace("'", "''");
                    string vendorName = item.ItemVendor.Replace("'", "''");

                    string fValue = "'" + EscapeSql(m.InvNo) + "', '" + now.ToString("dd-MMM-yyyy") + "', '" + EscapeSql(item.ItemCode) + "', '" + EscapeSql(item.ItemUPC) + "', '" + description + "', ";

                    fValue += string.Format(CultureInfo.InvariantCulture, "'{0}', '{1}', {2}, {3}, {4}, {5}, {6}, {7}, ", attribute, size, item.ItemQty, item.ItemRefundedQty, item.ItemCost, item.ItemPrice, item.ItemTTLPrice, item.ItemDiscount);
                    fValue += string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, '{3}', '{4}', '{5}'", item.ItemTaxCode, item.ItemTax, item.ItemNetSales, EscapeSql(item.ItemCustomerID), customerName, vendorName);

                    dbSqlite.ExecuteNonQuery("INSERT INTO tblpos (" + field + ") VALUES (" + fValue + ");");
                }

                //----------------------------------------------
                //update all vouchers
                //----------------------------------------------
                double TTLNet = double.Parse(txtTotalNet.Text.Replace(MainWindow.Currency, "").Trim());
                if (string.IsNullOrEmpty(txtPayBack.Text))
                {
                    txtPayBack.Text = $"{MainWindow.Currency} 0.00";
                }
                double PayBack = double.Parse(txtPayBack.Text.Replace(MainWindow.Currency, "").Trim());
                // The amount available to consume vouchers is the net plus any payback, because
                // the payback returns the excess to the customer.
                double ResidualNet = TTLNet + PayBack;

                foreach (VoucherList voucher in vList)
                {
                    // Each voucher is fully redeemed ("R") while the residual covers it. Otherwise
                    // it stays open ("O") with the uncovered part left. For example, a net of 100
                    // against vouchers of 60 and then 70: the first becomes R and 40 remains; the
                    // second becomes O with 30 available.
                    if (ResidualNet >= voucher.vAmount)
                    {
                        voucher.vAvlAmount = 0;
                        voucher.vStatus = "R";
                    }
                    else
                    {
                        voucher.vAvlAmount = voucher.vAmount - ResidualNet;
                        voucher.vStatus = "O";
                    }
                    ResidualNet -= voucher.vAmount;
                    dbSqlite.ExecuteNonQuery($"UPDATE tblrefundvouchers SET AvlAmount = {voucher.vAvlAmount.ToString(CultureInfo.InvariantCulture)}, Status = '{EscapeSql(voucher.vStatus)}', ChangedBy = '{EscapeSql(MainWindow.ActiveUser)}', NewInvNo = '{EscapeSql(m.InvNo)}'," +
                                        " NewDate= '" + now.ToString("dd-MMM-yyyy") + "' WHERE RefundVoucher = '" + EscapeSql(voucher.vNo) + "';");
                }

                // Set only after every insert and update has run. An exception before this point
                // propagates out of the handler, and this block runs again on the next press.
                executeNonQuery = true;
            }

            try
            {
                // From here on the form is read-only, and the Yes button becomes a reprint of the
                // saved invoice.
                fopExpander.IsExpanded = false;
                dgExpander.IsExpanded = false;
                dgFOP.IsEnabled = false;
                lstMultiFOP.IsEnabled = false;
                txtFOPAmount.IsEnabled = false;
                btnAdd.IsEnabled = false;
                txtVoucher.IsEnabled = false;
                btnApply.IsEnabled = false;
                btnRemove.IsEnabled = false;
                dgVouchers.IsEnabled = false;
                btnYes.Content = "Re-Print Invoice";
                btnNo.Content = "Close";
                btnNo.Focus();

                // The printer path depends on the configured paper size. The PO screen is cleared
                // in both branches, after the print object has been given the invoice number.
                switch (MainWindow.PaperSize)
                {
                    case "Thermal":
                        PrintToThermal pt = new PrintToThermal(m.InvNo, m.InvDate, FopString);
                        po.ClearInvoice();
                        pt.Window_Loaded(sender, e);
                        break;

                    default:
                        PreviewInvoice pi = new PreviewInvoice(m.InvNo);
                        po.ClearInvoice();
                        pi.Main(sender, e);
                        break;
                }

                // Each voucher left open with a balance gets a new slip printed showing its
                // remaining amount. The slip carries the voucher's original invoice number.
                foreach (VoucherList voucher in vList)
                {
                    if (voucher.vStatus == "O")
                    {
                        string[] vouchers = new string[]
                        {
                            voucher.vCustomerName, voucher.invNo, voucher.vNo, voucher.vStatus
                        };

                        PrintVouchers pv = new PrintVouchers();
                        pv.PrintVoucher(vouchers, voucher.vAvlAmount);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Invoices", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Doubles single quotes so that a value can sit inside a quoted SQL string literal. Any
        /// object is first turned into text.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return Convert.ToString(value)?.Replace("'", "''");
        }

        /// <summary>
        /// The timer closes the window after 300 seconds (five minutes) whether or not the invoice
        /// was issued.
        /// </summary>
        private void StartCloseTimer()
        {
            DispatcherTimer closeTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(300)
            };
            closeTimer.Tick += TimerTick;
            closeTimer.Start();
        }

        /// <summary>
        /// Stops and detaches the timer so it fires only once.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            var timer = (DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= TimerTick;
            Close();
        }

        /// <summary>
        /// Looks up the entered voucher, adds it if it is open and not yet applied, and recomputes
        /// the voucher total, net and residual. Any payback is reset first, because it depends on
        /// the voucher total.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtVoucher.Text))
            {
                return;
            }

            txtPayBack.Text = $"{MainWindow.Currency} 0.00";
            RecalculateNet(false);

            // If the net is already negative, the vouchers already exceed the invoice, and no
            // further voucher is accepted.
            if (double.Parse(txtNet.Text.Replace(MainWindow.Currency, "").Trim()) < 0)
            {
                mbx mcbx = new mbx
                {
                    Height = 240
                };

                mcbx.ShowMessage("No vouchers are required for negative net amount.", "Invoices", mbx.buttons.Ok);
                return;
            }

            // The search is a suffix LIKE match on the entered text. When several rows match, the
            // first open one is applied.
            DataTable data = dbSqlite.ExecuteReader("SELECT * FROM tblrefundvouchers WHERE RefundVoucher LIKE '%" + txtVoucher.Text.Replace("'", "''") + "';");
            // Only open vouchers can be applied. A voucher that is redeemed or unknown falls
            // through to the message below.
            DataRow[] openRows = data.Select("[Status] = 'O'");
            if (openRows.Length > 0)
            {
                // A voucher already in the list is ignored, so the same balance cannot be counted
                // twice.
                if (vList.Any(p => p.vNo == openRows[0]["RefundVoucher"].ToString()))
                {
                    txtVoucher.Clear();
                    return;
                }
                vList.Add(new VoucherList
                {
                    vCustomerName = openRows[0]["CustomerName"].ToString(),
                    vNo = openRows[0]["RefundVoucher"].ToString(),
                    invNo = openRows[0]["InvoiceNo"].ToString(),
                    vAmount = double.Parse(openRows[0]["AvlAmount"].ToString()),
                    vAvlAmount = double.Parse(openRows[0]["AvlAmount"].ToString())
                });

                // List<T> sends no change notifications, so the grid is unbound and rebound to
                // show the new row.
                dgVouchers.ItemsSource = null;
                dgVouchers.ItemsSource = vList;
                voucherAmount = 0;

                foreach (VoucherList voucher in vList)
                {
                    voucherAmount += voucher.vAmount;
                }

                txtVoucher.Clear();
                txtVoucherAmount.Text = $"{MainWindow.Currency} {voucherAmount}";

                double Net = double.Parse(txtTotalNet.Text.Replace(MainWindow.Currency, "")) - voucherAmount;
                txtNet.Text = $"{MainWindow.Currency} {Net}";
                CalResidual();

                // Payback can only be entered when vouchers exceed the net, that is, when there is
                // money to return.
                if (Net < 0)
                {
                    txtPayBack.IsEnabled = true;
                }
                else
                {
                    txtPayBack.IsEnabled = false;
                }
            }
            else
            {
                txtVoucher.Clear();
                MessageBox.Show("Voucher is either used or it doesn't exist.", "Invoices", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Residual = net − vouchers − FOP total, as N2 text. For example, 100 − 30 − 50 gives
        /// "20.00". The Yes button needs this to be zero once FOP rows exist.
        /// </summary>
        void CalResidual()
        {
            double TTLNet = double.Parse(txtTotalNet.Text.Replace(MainWindow.Currency, "").Trim());
            double TTLVoucher = double.Parse(txtVoucherAmount.Text.Replace(MainWindow.Currency, "").Trim());
            double TTLFOP = double.Parse(txtTotalFOP.Text.Replace(MainWindow.Currency, "").Trim());
            txtTotalFOPResidual.Text = (TTLNet - TTLVoucher - TTLFOP).ToString("N2");
        }

        private void txtVoucher_KeyDown(object sender, KeyEventArgs e)
        {
            if (string.IsNullOrEmpty(txtVoucher.Text))
            {
                return;
            }

            if (e.Key == Key.Return)
            {
                btnApply_Click(sender, e);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F12)
            {
                btnYes_Click(sender, e);
            }
        }

        /// <summary>
        /// Removes the voucher whose number is in the voucher box, which the grid selection fills.
        /// It then recomputes the totals and resets the payback.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // SingleOrDefault relies on Apply having refused duplicate voucher numbers.
            VoucherList item = vList.SingleOrDefault(x => x.vNo == txtVoucher.Text);
            if (item != null)
                vList.Remove(item);

            txtPayBack.Text = $"{MainWindow.Currency} 0.00";
            RecalculateNet(false);

            dgVouchers.ItemsSource = null;
            dgVouchers.ItemsSource = vList;
            voucherAmount = 0;

            foreach (VoucherList voucher in vList)
            {
                voucherAmount += voucher.vAmount;
            }

            txtVoucherAmount.Text = $"{MainWindow.Currency} {voucherAmount}";

            double Net = double.Parse(txtTotalNet.Text.Replace(MainWindow.Currency, "")) - voucherAmount;
            txtNet.Text = MainWindow.Currency + " " + Net;

            if (Net < 0)
            {
                txtPayBack.IsEnabled = true;
            }
            else
            {
                txtPayBack.IsEnabled = false;
                // The box is cleared here, and RecalculateNet then refills it with the zero
                // amount.
                txtPayBack.Text = "";
            }

            // Called again because the first call ran before txtVoucherAmount held the new total.
            RecalculateNet(false);
            txtVoucher.Clear();

            CalResidual();
        }

        /// <summary>
        /// Copies the selected voucher number into the voucher box so that Remove or the Delete key
        /// knows which one to drop.
        /// </summary>
        private void dgVouchers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VoucherList selectedItem = dgVouchers.SelectedItem as VoucherList;
            if (selectedItem != null)
            {
                txtVoucher.Text = selectedItem.vNo;
            }
        }

        private void dgVouchers_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                btnRemove_Click(sender, e);
            }
        }

        private void txtPayBack_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                RecalculateNet(true);
            }
        }

        /// <summary>
        /// Checks the payback against the excess of vouchers over the net and updates the shown
        /// net. With ask set, from Enter in the payback box, a payback that is too large also
        /// raises a message.
        /// </summary>
        void RecalculateNet(bool ask)
        {
            if (string.IsNullOrEmpty(txtPayBack.Text))
            {
                txtPayBack.Text = $"{MainWindow.Currency} 0.00";
            }

            double TTLNet = double.Parse(txtTotalNet.Text.Replace(MainWindow.Currency, "").Trim());
            double TTLVoucher = double.Parse(txtVoucherAmount.Text.Replace(MainWindow.Currency, "").Trim());

            try
            {
                double PayBack = double.Parse(txtPayBack.Text.Replace(MainWindow.Currency, "").Trim());
                txtPayBack.Text = $"{MainWindow.Currency} " + txtPayBack.Text.Replace(MainWindow.Currency, "").Trim();

                // A valid payback keeps Net at zero or below. For example, a net of 100, vouchers
                // of 150 and a payback of 30 give −20, which is shown. A payback of 60 gives 10,
                // so the payback is reset and the net text is left as it was.
                double Net = TTLNet - TTLVoucher + PayBack;
                if (Net > 0)
                {
                    if (ask)
                    {
                        mbx mcbx = new mbx();
                        mcbx.ShowMessage("Payback amount is greater than the residual amount", "Invoices", mbx.buttons.Ok);
                    }
                    txtPayBack.Text = $"{MainWindow.Currency} 0.00";
                }
                else
                {
                    txtNet.Text = $"{MainWindow.Currency} {Net.ToString("0.00")}";
                }
            }
            catch (Exception ex)
            {
                mbx mcbx = new mbx();
                mcbx.ShowMessage(ex.Message, "Invoices", mbx.buttons.Ok);
                txtPayBack.Text = $"{MainWindow.Currency} 0.00";
                txtNet.Text = $"{MainWindow.Currency} {(TTLNet - TTLVoucher)}";
            }
            finally
            {
                txtPayBack.CaretIndex = txtPayBack.Text.Length;
                txtPayBack.ScrollToEnd();
            }
        }

        /// <summary>
        /// Selected text is cleared first, so typing over a selection replaces it. The character
        /// itself is then inserted normally.
        /// </summary>
        private void txtPayBack_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (txtPayBack.SelectionLength > 0)
            {
                txtPayBack.Clear();
                return;
            }

            // Accepts the text as it would be after this keystroke only if it is digits with at
            // most one dot, such as "12", "12." or ".5". Otherwise the input is blocked.
            Regex regex = new Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            e.Handled = !regex.IsMatch(((TextBox)sender).Text.Insert(((TextBox)sender).SelectionStart, e.Text));
        }

        private void btnSetDefault_Click(object sender, RoutedEventArgs e)
        {
            int index = lstFOP.SelectedIndex;

            // Stored as the index text that Window_Loaded parses back with int.Parse.
            Settings.Default.Fop = index.ToString();
            Settings.Default.Save();

            btnSetDefault.Content = "Saved";
            // The delay continues on a thread-pool thread, so the label reset is marshalled back
            // through the Dispatcher.
            Task.Delay(1000).ContinueWith(_ => Dispatcher.Invoke(() => btnSetDefault.Content = "Set Default"));
        }

        //----------------------------------------------
        //Save FOP in temp dgFOP and increase total amount
        //----------------------------------------------
        void AddFOPAmount()
        {
            if (string.IsNullOrEmpty(txtFOPAmount.Text))
            {
                return;
            }

            try
            {
                if (double.Parse(txtFOPAmount.Text) > 0)
                {
                    foreach (FOP x in dgFOP.Items)
                    {
                        if (x.fop == lstMultiFOP.Text)
                        {
                            mbx mcbx = new mbx();
                            mcbx.ShowMessage("FOP " + lstMultiFOP.Text + " is already added.", "Form of Payments", mbx.buttons.Ok);
                            return;
                        }
                    }

                    dgFOP.Items.Add(new FOP { fop = lstMultiFOP.Text, amount = double.Parse(txtFOPAmount.Text) });
                    SumOfFOP();
                }
            }
            catch (Exception ex)
            {
                mbx mcbx = new mbx();
                mcbx.ShowMessage(ex.Message, "Form of Payments", mbx.buttons.Ok);
            }
        }

        /// <summary>
        /// SumOfFOP resets the residual to zero when no positive FOP total exists. CalResidual is
        /// run after it so that the residual shown is always the real one.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            AddFOPAmount();
            SumOfFOP();
            CalResidual();
        }

        /// <summary>
        /// Writes the net and the FOP total into the FOP panel. The null check covers a call made
        /// before the grid exists.
        /// </summary>
        void SumOfFOP()
        {
            txtTotalFOPNet.Text = txtTotalNet.Text.Replace(MainWindow.Currency, "").Trim();

            if (dgFOP == null)
            {
                return;
            }

            double amount = 0;
            foreach (FOP item in dgFOP.Items)
            {
                amount += item.amount;
            }

            // A zero or negative total, such as a single payback row, shows 0.00 for both the
            // total and the residual.
            if (amount > 0)
            {
                txtTotalFOP.Text = amount.ToString("N2");
                txtTotalFOPResidual.Text = (double.Parse(txtTotalFOPNet.Text) - amount - double.Parse(txtVoucherAmount.Text.Replace(MainWindow.Currency, "").Trim())).ToString("N2");
            }
            else
            {
                txtTotalFOP.Text = "0.00";
                txtTotalFOPResidual.Text = "0.00";
            }
        }

        private void txtFOPAmount_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AddFOPAmount();
                SumOfFOP();
                CalResidual();
            }
        }

        /// <summary>
        /// Clears all FOP rows. The residual is then recomputed from the invoice net and the
        /// vouchers alone.
        /// </summary>
        private void hypRemAllFOP_Click(object sender, RoutedEventArgs e)
        {
            dgFOP.Items.Clear();

            txtTotalFOP.Text = "0.00";
            txtTotalFOPNet.Text = "0.00";
            CalResidual();
        }

        private void hypRemFOP_Click(object sender, RoutedEventArgs e)
        {
            // Removes the row selected in the FOP grid.
            dgFOP.Items.RemoveAt(dgFOP.SelectedIndex);
            SumOfFOP();
            CalResidual();
        }

        /// <summary>
        /// The two expanders are kept mutually exclusive. Opening one collapses the other.
        /// </summary>
        private void dgExpander_Expanded(object sender, RoutedEventArgs e)
        {
            fopExpander.IsExpanded = false;
        }

        private void fopExpander_Expanded(object sender, RoutedEventArgs e)
        {
            dgExpander.IsExpanded = false;
        }

        private void txtFOPAmount_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (txtFOPAmount.SelectionLength > 0)
            {
                txtFOPAmount.Clear();
                return;
            }

            Regex regex = new Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            e.Handled = !regex.IsMatch(((TextBox)sender).Text.Insert(((TextBox)sender).SelectionStart, e.Text));
        }
    }

    /// <summary>
    /// One applied voucher. vAmount is the balance it had when it was applied. vAvlAmount and
    /// vStatus ("R" redeemed, "O" open) are set when the invoice is issued.
    /// </summary>
    public class VoucherList
    {
        public string vCustomerName { get; set; }
        public string vNo { get; set; }
        public string invNo { get; set; }
        public double vAmount { get; set; }
        public double vAvlAmount { get; set; }
        public string vStatus { get; set; }
    }

    /// <summary>
    /// One payment line. The amount is negative when it records a payback to the customer.
    /// </summary>
    public class FOP
    {
        public string fop { get; set; }
        public double amount { get; set; }
    }
}
