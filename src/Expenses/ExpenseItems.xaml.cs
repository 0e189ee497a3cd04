/*
 * Form for adding or editing one line item of an expense report kept on the ExpenseReportDetails
 * page the caller passes in. The mode string picks the path: "New" prefills the code and current
 * time, and "Update" prefills from that page's currentRow strings. Saving validates the cost and
 * required fields. It then either appends a record to the details grid and its static listAdd, or
 * edits the grid row whose serial number equals currentRow[5] and queues it in listUpdate. Finally
 * it asks the details page to recalculate and goes back to it.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyInvoice.Expenses
{
    /// <summary>
    /// Interaction logic for ExpenseItems.xaml
    /// </summary>
    public partial class ExpenseItems : Page
    {
        string expCode;
        ExpenseReportDetails expDetails;
        /// <summary>
        /// Compared with "New" and "Update"; any other value leaves the form blank on load and
        /// takes the update branch on save.
        /// </summary>
        string isNewOrUpdate;

        public ExpenseItems(ExpenseReportDetails expDetails, string expCode, string isNewOrUpdate)
        {
            InitializeComponent();
            this.expDetails = expDetails;
            this.expCode = expCode;
            this.isNewOrUpdate = isNewOrUpdate;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // condition for checking if the textbox value is number or not.
            Regex check = new Regex(@"^[.][0-9]+$|^[0-9]+[.]{0,1}[0-9]*$|^$");
            // The pattern also accepts an empty string, which the required-field check below then
            // catches. "12.", ".5" and "12.34" all pass; a lone "." does not.
            if (!check.IsMatch(txtCost.Text))
            {
                mbx msgmbx = new mbx();
                msgmbx.ShowMessage("Wrong Criteria! Please insert a correct number.", "POS", mbx.buttons.Ok);
                return;
            }

            if (string.IsNullOrEmpty(txtExpCode.Text)  || string.IsNullOrEmpty(txtDate.Text) ||
                string.IsNullOrEmpty(txtTitle.Text)    || string.IsNullOrEmpty(cmbCategory.Text) ||
                string.IsNullOrEmpty(txtCost.Text))
            {
                // Yes keeps the form open; No goes back and drops what was typed.
                if (MessageBox.Show("All fields are required. Do you wish to try again?", "Expense Report", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    return;
                }
                else
                {
                    this.NavigationService.GoBack();
                }
            }
            else
            {
                // if its the first row means, there is no items in the datagrid
                expDetails.isFirstRun = false;
                // The next serial number is the current row count plus one, e.g. 3 rows give 4.
                int SN = expDetails.dgItems.Items.Count + 1;

                ExpenseRecords record = new ExpenseRecords();
                record.ExpSN = SN;
                record.ExpCode = txtExpCode.Text;
                record.ExpDate = Convert.ToDateTime(txtDate.Text).ToString("dd-MMM-yyyy");
                record.ExpTitle = txtTitle.Text;
                record.ExpCategory = cmbCategory.Text;
                // Cost is rounded to two places, e.g. 12.3456 becomes 12.35.
                record.ExpCost = Math.Round(double.Parse(txtCost.Text), 2);

                // adding a new row
                if (isNewOrUpdate == "New")
                {
                    expDetails.addItemToDG(record);
                    ExpenseReportDetails.listAdd.Add(record);
                }
                else // update the selected row
                {
                    // Every grid row whose serial number matches is changed in place and added to
                    // listUpdate; its code is left as it was.
                    foreach (ExpenseRecords row in expDetails.dgItems.Items)
                    {
                        if (row.ExpSN == int.Parse(expDetails.currentRow[5]))
                        {
                            row.ExpDate = Convert.ToDateTime(txtDate.Text).ToString("dd-MMM-yyyy");
                            row.ExpTitle = txtTitle.Text;
                            row.ExpCategory = cmbCategory.Text;
                            row.ExpCost = Math.Round(double.Parse(txtCost.Text), 2);
                            ExpenseReportDetails.listUpdate.Add(row);
                        }
                    }
                }

                // update calculations
                expDetails.calculateItems();
                expDetails.calculateCost();

                this.NavigationService.GoBack();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Checks the text as it would look with the typed characters inserted at the caret,
            // allowing at most four decimals, e.g. "12.345" plus "6" passes but a fifth decimal is
            // refused.
            Regex regex = new Regex(@"^[.][0-9]{0,4}$|^[0-9]*[.]{0,1}[0-9]{0,4}$");
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // for new row
            if (isNewOrUpdate == "New")
            {
                this.txtExpCode.Text = expCode;
                // Written in the current culture's format, which Convert.ToDateTime reads back on
                // save.
                this.txtDate.Text = DateTime.Now.ToString();
                txtTitle.Focus();
            }

            // for update current row
            else if (isNewOrUpdate == "Update")
            {
                this.txtExpCode.Text = expDetails.currentRow[0];
                this.txtDate.Text = expDetails.currentRow[1];
                this.txtTitle.Text = expDetails.currentRow[2];
                this.cmbCategory.Text = expDetails.currentRow[3];
                // Drops the currency text so the cost passes the number check, e.g. with "$" as
                // Currency, "$ 12.50" becomes "12.50".
                this.txtCost.Text = expDetails.currentRow[4].Replace(MainWindow.Currency, "").Trim();
            }
        }
    }
}
