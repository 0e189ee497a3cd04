/*
 * Shows one order line read-only. The caller passes twelve strings in a fixed order: serial, code,
 * UPC, description, size, attribute, quantity, unit price, total, discount, tax and net.
 * Window_Loaded formats them into the text boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace EasyInvoice.POSales
{
    public partial class OrderDetails : Window
    {
        List<string> order;
        public OrderDetails(List<string> order)
        {
            InitializeComponent();
            this.order = order;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Serial is zero-padded to four digits, so "7" becomes "0007". Any parse failure
                // stops filling the remaining boxes and shows the exception message instead.
                txtSN.Text = string.Format("{0:0000}", int.Parse(order[0]));
                txtCode.Text = order[1];
                txtUPC.Text = order[2];
                txtDescription.Text = order[3];
                txtSize.Text = order[4];
                txtAttribute.Text = order[5];
                txtQty.Text = order[6];
                txtUPrice.Text = string.Format("{0:N}", double.Parse(order[7]));
                txtTTLPrice.Text = string.Format("{0:N}", double.Parse(order[8]));
                txtDiscount.Text = string.Format("{0:N}", double.Parse(order[9]));
                txtTax.Text = string.Format("{0:N}", double.Parse(order[10]));
                // N format gives group separators and two decimals; only the net amount gets the
                // currency prefix.
                txtNetPrice.Text = MainWindow.Currency + " " + string.Format("{0:N}", double.Parse(order[11]));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
