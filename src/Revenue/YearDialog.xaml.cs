/*
 * Asks for a year in txtYear and closes once a four-digit value is accepted by Enter or Apply.
 * SelectedYear then returns that value. Cancel closes without setting it, so SelectedYear returns
 * 0 unless a year was accepted.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace EasyInvoice.Revenue
{
    public partial class YearDialog : Window
    {
        /// <summary>
        /// Stays 0 until a valid year is accepted.
        /// </summary>
        private int year;

        public YearDialog()
        {
            InitializeComponent();
        }

        private void txtYear_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Requires exactly four digits, so "0999" is accepted and parses to 999.
                Regex yearRegex = new Regex(@"^\d{4}$");
                if (yearRegex.IsMatch(txtYear.Text) == false)
                {
                    MessageBox.Show("Wrong year.\nPlease select a valid year.", "Hint", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                year = int.Parse(txtYear.Text);
                Close();
            }
        }

        public int SelectedYear()
        {
            return year;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Regex yearRegex = new Regex(@"^\d{4}$");

            if (yearRegex.IsMatch(txtYear.Text) == false)
            {
                MessageBox.Show("Wrong year.\nPlease select a valid year.", "Hint", MessageBoxButton.OK, MessageBoxImage.Hand);
                // Returns focus to the box so the user can correct the year.
                txtYear.Focus();
                return;
            }

            year = int.Parse(txtYear.Text);
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing on load lets the user type the year straight away.
            txtYear.Focus();
        }
    }
}
