/*
 * A calculator drives the text box txtOpt: keypad buttons and keystrokes add digits and operators,
 * equals evaluates the text as an expression, and percent divides its value by 100. Two fields
 * carry state between events. `equal` marks that the text currently ends in "=result". `dotCount`
 * records whether the number being entered already has a decimal point. After a result, an
 * operator continues from the result through CheckEqual, while other input clears the text first.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Z.Expressions;

namespace EasyInvoice.POSales
{
    public partial class Calculator : UserControl
    {
        /// <summary>
        /// Set once a result is shown, and cleared by CheckEqual, by Clear, or when new
        /// non-operator input replaces the result.
        /// </summary>
        bool equal;
        /// <summary>
        /// Either 0 or 1: whether the number being entered already holds a point.
        /// </summary>
        int dotCount;

        public Calculator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Maps the button captions "x" and "÷" to C# operators so the text stays evaluable by
        /// Eval.Execute.
        /// </summary>
        private void Cal_Click(object sender, RoutedEventArgs e)
        {
            Button currentButton = sender as Button;

            string sign;

            if (currentButton.Content.ToString() == "x")
            {
                sign = "*";
            }
            else if (currentButton.Content.ToString() == "÷")
            {
                sign = "/";
            }
            else
            {
                sign = currentButton.Content.ToString();
            }

            // An operator after a result keeps the result as its left operand, so "2+3=5" followed
            // by "+" gives "5+". Any other button after a result starts from empty text.
            if (sign == "/" || sign == "*" || sign == "+" || sign == "-")
            {
                //check e
                CheckEqual();
                //reset dot
                dotCount = 0;
            }
            else
            {
                //check e，如果有clear掉
                if (equal)
                {
                    txtOpt.Text = "";
                    equal = false;
                    dotCount = 0;
                }
            }

            //dot is 0
            if (currentButton.Content.ToString() == "." && dotCount == 0)
            {
                txtOpt.Text += ".";
                dotCount = 1;
            }
            else if (currentButton.Content.ToString() == "." && dotCount == 1)
            {
                //blocked input
            }
            else
            {
                txtOpt.Text += sign;
            }

            //deal with sign
            CheckSign(sign);
        }

        private void CheckSign(string sign)
        {
            if (sign == "*" || sign == "/" || sign == "+" || sign == "-")
            {
                dotCount = 0;//it is the new number
            }

        }

        private void txtEqual_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Text containing '=' (a shown result) or any other foreign character is not
                // evaluated.
                if (Regex.IsMatch(txtOpt.Text, @"[^0-9\*\-\+\/\.]"))
                {
                    return;
                }

                // Every whole number is made a double: "7/2+1" becomes "7d/2d+1d", giving 4.5
                // rather than 4 from the integer quotient. Text ending in an operator fails here
                // and the catch leaves it unchanged.
                double result = Eval.Execute<double>(Regex.Replace(txtOpt.Text, @"(?<![0-9.])[0-9]+(?![0-9.])", "$0d"));

                //round to two places
                string s = result.ToString("0.00");
                string[] data = s.Split('.');//we need break the data

                // The result is appended after the expression. For example, "7/2+1" becomes
                // "7/2+1=4.50", and "2*3" becomes "2*3=6" once ".00" is dropped.
                txtOpt.Text += data[1] == "00" ? "=" + s.Replace(".00", "") : "=" + s;

                equal = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keeps only the text after '=', so "7/2+1=4.50" becomes "4.50". The text is unchanged
        /// when `equal` is false.
        /// </summary>
        private void CheckEqual()
        {
            try
            {
                if (equal)
                {
                    string[] data = txtOpt.Text.Split(new char[] { '=' });
                    txtOpt.Text = data[1];
                    equal = false;
                }
            }
            catch (Exception)
            {
            }
        }

        private void txtClear_Click(object sender, RoutedEventArgs e)
        {
            txtOpt.Text = "";
            equal = false;
            dotCount = 0;
            txtOpt.Focus();
        }

        private void txtPlusMinus_Click(object sender, RoutedEventArgs e)
        {
            //Check E
            CheckEqual();

            try
            {
                // This works only when the text is a single number. An expression like "3+4" fails
                // to parse and is left as it is, while a result such as "=6" is first reduced to
                // "6" and becomes "-6".
                double result = double.Parse(txtOpt.Text) * (-1);
                txtOpt.Text = result.ToString();
            }
            catch (Exception)
            {
            }

        }

        private void txtPerc_Click(object sender, RoutedEventArgs e)
        {
            //Check E
            CheckEqual();

            try
            {
                if (Regex.IsMatch(txtOpt.Text, @"[^0-9\*\-\+\/\.]"))
                {
                    return;
                }

                // Divides the whole expression's value by 100, so "50+25" gives 0.75.
                double result = Eval.Execute<double>(Regex.Replace(txtOpt.Text, @"(?<![0-9.])[0-9]+(?![0-9.])", "$0d")) / 100;

                string s = result.ToString("0.0000");
                string[] data = s.Split('.');

                // The text is replaced rather than appended. For example, "200" becomes "=2",
                // while 0.75 shows as "=0.7500" because only ".0000" is trimmed.
                txtOpt.Text = data[1] == "0000" ? "=" + s.Replace(".0000", "") : "=" + s;

                equal = true;
            }
            catch (Exception)
            {
            }
        }

        private void txtOpt_KeyDown(object sender, KeyEventArgs e)
        {
            // A new number after a result may take its own decimal point.
            if (equal) dotCount = 0;
            if (e.Key == Key.Return)
            {
                // Enter runs the same evaluation as the equals button. After a result, the '=' in
                // the text makes that evaluation return without change.
                txtEqual_Click(sender, e);//we add the = automatically
                MoveCursor();//move the cursor
                return;
            }
            else if (e.Key == Key.Decimal || e.Key == Key.OemPeriod)
            {
                // The first point in a number goes through. Marking the key handled suppresses a
                // second one.
                if (dotCount == 0)
                {
                    MoveCursor();
                    dotCount = 1;
                }
                else
                {
                    e.Handled = true;
                }
            }

            // Only the numeric keypad operator keys continue from a result. Any other key after a
            // result empties the text.
            if (e.Key == Key.Divide || e.Key == Key.Multiply || e.Key == Key.Add || e.Key == Key.Subtract)
            {
                //check e
                CheckEqual();
                //reset dot
                dotCount = 0;
            }
            else
            {
                //check e，如果有clear掉
                if (equal)
                {
                    txtOpt.Text = "";
                    equal = false;
                }
            }

            MoveCursor();
        }

        private void MoveCursor()
        {
            // Places the caret at the end, so typed input always extends the expression.
            txtOpt.SelectionStart = txtOpt.Text.Length;
            txtOpt.SelectionLength = 0;
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text that holds a character other than digits, the four operators
            // or a point.
            Regex regex = new Regex(@"[^0-9\*\-\+\/\.]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
