using EasyInvoice.Orders;
using System;
using System.Text.RegularExpressions;
using System.Windows;

namespace EasyInvoice.Dialogs
{
    /// <summary>
    /// Interaction logic for InputBoxWindow.xaml
    /// </summary>
    public partial class InputBoxWindow : Window
    {
        private string title;
        private string msg;

        public InputBoxWindow(string title, string msg)
        {
            InitializeComponent();

            this.title = title;
            this.msg = msg;
            // Starts from 0, so Cancel or closing the window reads as no quantity.
            OrdersPage.OrderQty = 0;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setup:
            this.Title = title;
            txtTitle.Text = msg;
            txtInput.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Rejects any character that is not a digit, including a minus sign or spaces, so only
            // non-negative whole numbers get through.
            Regex regex = new Regex("[^0-9]+");
            int qty;
            // TryParse also fails on an empty box or on a number too big for an int.
            if (regex.IsMatch(txtInput.Text) || !Int32.TryParse(txtInput.Text, out qty))
            {
                mbx m = new mbx();
                m.ShowMessage("Wrong Criteria! Please insert a correct number.", "POS", mbx.buttons.Ok);
                // The input is reset to "0" and the window stays open so the user can enter a new
                // number.
                txtInput.Text = "0";
                return;
            }
            // The result is returned through a static property, since the window has no return
            // value; Cancel leaves it at 0.
            OrdersPage.OrderQty = qty;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
