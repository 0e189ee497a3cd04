/*
 * Lets the user set a new quantity for an item already on the PO invoice. The window receives the
 * UPC and the current quantity. On update, it passes PO.AddItem the difference between the typed
 * quantity and the current one, not the new total. Closing, by either button, resets the PO's
 * quantity and UPC boxes and returns focus to the PO's UPC box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace EasyInvoice.POSales
{
    /// <summary>
    /// Interaction logic for UpdateItem.xaml
    /// </summary>
    public partial class UpdateItem : Window
    {
        PO po;
        /// <summary>
        /// The item's quantity when the window opened, used as the baseline for the change.
        /// </summary>
        int qty;
        public UpdateItem(PO po, string upc, int qty)
        {
            InitializeComponent();
            this.po = po;
            this.txtUPC.Text = upc;
            this.qty = qty;
        }

        private void txtNewQty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text that contains a non-digit, so minus signs and decimal points
            // can't be entered. Pasted text is not filtered here, which is why btnUpdateQty_Click
            // checks again.
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void btnUpdateQty_Click(object sender, RoutedEventArgs e)
        {
            int qtyChange;
            var regex = new Regex("[^0-9]+");
            if (regex.IsMatch(this.txtNewQty.Text))
            {
                var msg = new mbx();
                msg.ShowMessage("Wrong Criteria! Please insert a correct number.","POS", mbx.buttons.Ok);
                return;
            }

            // An empty box means a change of zero, not a new quantity of zero.
            if(string.IsNullOrEmpty(this.txtNewQty.Text))
            {
                qtyChange = 0;
            }
            else
            {
                // Example: current 5 and typed 3 give qtyChange -2. int.Parse throws for digit
                // strings beyond the int range.
                qtyChange = int.Parse(this.txtNewQty.Text) - this.qty;
            }
            po.txtUPC.Text = this.txtUPC.Text;
            po.AddItem(this.txtUPC.Text, qtyChange);

            // Finishes through the same path as Close, so the PO fields are reset.
            btnClose_Click(sender, e);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            po.txtQty.Text = "1";
            po.txtUPC.Text = "";
            this.Close();
            // Focus moves to the PO only after this window has closed.
            po.txtUPC.Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtNewQty.Focus();
            this.txtNewQty.SelectAll();
        }

        private void txtNewQty_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the quantity box acts as the Update button.
            if (e.Key == Key.Return)
                btnUpdateQty_Click(sender, e);
        }
    }
}
