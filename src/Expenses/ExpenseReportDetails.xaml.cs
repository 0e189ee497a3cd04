/*
 * Edits one expense report, made of a header row in tblexpenses and its items in tblexpenseitems,
 * both keyed by the report's expense code. Page_Loaded either starts a blank report with a
 * generated code or loads a stored one through readData, which fills the boxes and the grid from
 * the database. Pending item changes are held in three lists, additions, updates and removals,
 * which updateDB turns into SQL on later saves. The first save instead inserts the header and
 * every grid item at once. Both save paths reload the report afterwards, so grid items carry their
 * database IDs.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;

namespace EasyInvoice.Expenses
{
    public partial class ExpenseReportDetails : Page
    {
        /// <summary>
        /// Static, so these lists outlive the page and every instance shares them; Page_Loaded
        /// empties both when a new report starts. listAdd holds items not yet in the database,
        /// which updateDB inserts.
        /// </summary>
        public static List<ExpenseRecords> listAdd = new List<ExpenseRecords>();
        public static List<ExpenseRecords> listUpdate = new List<ExpenseRecords>();
        /// <summary>
        /// Items taken out of the grid since the last save; only those with an ExpID lead to a
        /// DELETE.
        /// </summary>
        List<ExpenseRecords> listRemove = new List<ExpenseRecords>();
        /// <summary>
        /// Code of the report shown; null or empty at construction means a new report.
        /// </summary>
        public string expCode;
        public string[] currentRow = new string[6];
        /// <summary>
        /// While true, loading a stored report rereads it from the database and rebuilds the grid.
        /// </summary>
        public bool isFirstRun = true;
        public ExpenseReportDetails(string expCode)
        {
            InitializeComponent();
            this.expCode = expCode;
        }
        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(expCode))
            {
                // '(New)' marks an unsaved report: btnSave_Click tests for it to choose insert
                // over update, and readData replaces it with the stored ReportID.
                txtID.Text = "(New)";
                DateTime date = DateTime.Now;
                txtReportDate.Text = date.ToString();
                Random random = new Random();
                int randomNumber = random.Next(100, 999);
                // The code is 'Exp-', then day, month and two-digit year, then minutes and
                // seconds, then '-' and a number from 100 to 998, since the upper bound of Next is
                // exclusive; the hour is not part of it.
                expCode = string.Format("Exp-{0}-{1}", date.ToString("ddMMyy") + date.ToString("mmss"), randomNumber);
                txtCode.Text = expCode;
                txtBusinessPurpose.Clear();
                txtDescription.Clear();
                if (dgItems != null)
                {
                    for (int i = 0; i < dgItems.Items.Count; i++)
                    {
                        dgItems.Items.RemoveAt(i);
                    }
                }
                cmbStatus.SelectedIndex = 0;
                txtCountHyp.Text = "0";
                txtTotalItems.Text = "0";
                txtTotalCost.Text = MainWindow.Currency + " 0.00";
                // The lists are static, so leftovers from an earlier report must go before this
                // one is edited.
                listAdd.Clear();
                listUpdate.Clear();
                listRemove.Clear();
                txtBusinessPurpose.Focus();
            }
            else
            {
                dgItems.Items.Refresh();
                if (isFirstRun)
                {
                    readData(expCode);
                    calculateCost();
                    calculateItems();
                }
                // Runs on every load of a stored report, including returns from other pages, so
                // the attachment count stays current.
                int count = dbSqlite.ExecuteScalar<int>("SELECT COUNT(ID) FROM tblexpenseattachements WHERE ExpenseCode = '" + txtCode.Text.Replace("'", "''") + "';");
                txtCountHyp.Text = count.ToString();
            }
        }
        void btnAttach_Click(object sender, RoutedEventArgs e)
        {
            // Attachement
            int reportCount = dbSqlite.ExecuteScalar<int>("SELECT COUNT(*) FROM tblexpenses WHERE ExpenseCode='" + txtCode.Text.Replace("'", "''") + "';");
            // Attachments are stored under the report's code, so its header row must already
            // exist.
            if (reportCount < 1)
            {
                MessageBox.Show("Please create and save the expense record before adding attachements.", "Expenses", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            NavigationService.Navigate(new ExpenseAttachement(txtCode.Text));
        }
        void btnAddItem_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new ExpenseItems(this, txtCode.Text, "New"));
        }
        void btnClose_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
        void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Every header field must be non-empty before anything is written.
            if (string.IsNullOrEmpty(txtCode.Text) || string.IsNullOrEmpty(txtReportDate.Text) || string.IsNullOrEmpty(txtBusinessPurpose.Text) || string.IsNullOrEmpty(txtDescription.Text) || string.IsNullOrEmpty(cmbStatus.Text) || string.IsNullOrEmpty(txtTotalCost.Text))
            {
                MessageBox.Show("All fields are required. Please ensure all are inserted correctly.", "Expense Report", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // A report with no items is not saved.
            if (dgItems.Items.Count < 1)
            {
                MessageBox.Show("Please add expense amount.", "Expense Report", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            try
            {
                // The total text has the form 'currency amount', as calculateCost writes it;
                // removing the currency and trimming leaves a number parsed in the current
                // culture, e.g. '$ 42.50' gives 42.5.
                double amt = double.Parse(txtTotalCost.Text.Replace(MainWindow.Currency, "").Trim());
                if (txtID.Text == "(New)")
                {
                    // The date box text is parsed back into a date and stored as dd-MMM-yyyy.
                    DateTime date = Convert.ToDateTime(txtReportDate.Text);
                    // Single quotes are doubled inside each text literal, and the amount is
                    // written unquoted as a number in the invariant form SQL reads.
                    string exp = string.Format(CultureInfo.InvariantCulture, "'{0}','{1}','{2}','{3}','{4}',{5}", txtCode.Text.Replace("'", "''"), date.ToString("dd-MMM-yyyy"), txtBusinessPurpose.Text.Replace("'", "''"), txtDescription.Text.Replace("'", "''"), cmbStatus.Text.Replace("'", "''"), amt);
                    dbSqlite.ExecuteNonQuery("INSERT INTO tblexpenses (ExpenseCode, ReportDate, BusinessPurpose, BusinessDescription, Status, TotalCost) VALUES (" + exp + ");");
                    string expenses = "";
                    // All grid items go into one multi-row INSERT: each adds '(...),' and the last
                    // comma is cut off, so two items give '(a),(b)'.
                    foreach (ExpenseRecords er in dgItems.Items)
                    {
                        DateTime dte = Convert.ToDateTime(er.ExpDate);
                        expenses += string.Format(CultureInfo.InvariantCulture, "('{0}', '{1}', '{2}', '{3}', {4}),", (er.ExpCode ?? "").Replace("'", "''"), dte.ToString("dd-MMM-yyyy"), er.ExpTitle.Replace("'", "''"), er.ExpCategory.Replace("'", "''"), er.ExpCost);
                    }
                    if (!string.IsNullOrEmpty(expenses))
                    {
                        expenses = expenses.Substring(0, expenses.Length - 1);
                        dbSqlite.ExecuteNonQuery("INSERT INTO tblexpenseitems (ExpenseCode, ExpenseDate, ExpenseTitle, Category, ExpenseCost) VALUES " + expenses + ";");
                    }
                    // Reloading puts the new ReportID into txtID, so the next save takes the
                    // update path, and gives the grid items their database IDs.
                    readData(txtCode.Text);
                    stackSaved.Visibility = Visibility.Visible;
                    // ContinueWith runs off the UI thread, so hiding the banner after two seconds
                    // goes through the Dispatcher.
                    Task.Delay(2000).ContinueWith(_ => Dispatcher.Invoke(new Action(() => stackSaved.Visibility = Visibility.Collapsed)));
                }
                else
                {
                    updateDB();
                }
                // listUpdate is emptied only inside updateDB, not here.
                listAdd.Clear();
                listRemove.Clear();
            }
            catch (Exception ex)
            {
                // Any parse or database failure ends up here as a message; statements already run
                // before it stay in the database.
                MessageBox.Show(ex.Message, "Expense Report", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        /// <summary>
        /// Writes the header first, then applies pending removals, additions and updates, in that
        /// order, and reloads the report.
        /// </summary>
        void updateDB()
        {
            double amt = double.Parse(txtTotalCost.Text.Replace(MainWindow.Currency, "").Trim());
            DateTime date = Convert.ToDateTime(txtReportDate.Text);
            // The header row is matched by expense code; text fields have single quotes doubled
            // and the total goes in unquoted, in invariant form.
            dbSqlite.ExecuteNonQuery("UPDATE tblexpenses SET ReportDate = '" + date.ToString("dd-MMM-yyyy") + "', BusinessPurpose='" + txtBusinessPurpose.Text.Replace("'", "''") + "', " +
                string.Format(CultureInfo.InvariantCulture, "BusinessDescription='{0}', Status = '{1}', TotalCost={2} WHERE ExpenseCode='{3}';", txtDescription.Text.Replace("'", "''"), cmbStatus.Text.Replace("'", "''"), amt, txtCode.Text.Replace("'", "''")));
            // Remove old items
            if (listRemove.Count > 0)
            {
                foreach (ExpenseRecords er in listRemove)
                {
                    // Items without an ExpID were never saved, so there is no row to delete.
                    if (er.ExpID != null)
                    {
                        // Matching on both code and ID limits the delete to this report's row.
                        dbSqlite.ExecuteNonQuery("DELETE FROM tblexpenseitems WHERE ExpenseCode= '" + (er.ExpCode ?? "").Replace("'", "''") + "' AND ID=" + er.ExpID + ";");
                    }
                }
                listRemove.Clear();
            }
            // Add new items
            if (listAdd.Count > 0)
            {
                string expenses = "";
                // Builds the same multi-row VALUES list as the first save, then cuts off its
                // trailing comma.
                foreach (ExpenseRecords er in listAdd)
                {
                    DateTime expdate = Convert.ToDateTime(er.ExpDate);
                    expenses += string.Format(CultureInfo.InvariantCulture, "('{0}', '{1}', '{2}', '{3}', {4}),", (er.ExpCode ?? "").Replace("'", "''"), expdate.ToString("dd-MMM-yyyy"), er.ExpTitle.Replace("'", "''"), er.ExpCategory.Replace("'", "''"), er.ExpCost);
                }
                expenses = expenses.Substring(0, expenses.Length - 1);
                dbSqlite.ExecuteNonQuery("INSERT INTO tblexpenseitems (ExpenseCode, ExpenseDate, ExpenseTitle, Category, ExpenseCost) VALUES " + expenses + ";");
                listAdd.Clear();
            }
            // Update list
            if (listUpdate.Count > 0)
            {
                foreach (ExpenseRecords er in listUpdate)
                {
                    // Items that were never saved have no ExpID; they are inserted from listAdd
                    // with their edits, so there is no row to update for them.
                    if (er.ExpID == null) continue;
                    DateTime expdate = Convert.ToDateTime(er.ExpDate);
                    // Each saved item is rewritten in full from its current values, matched by
                    // code and ID.
                    dbSqlite.ExecuteNonQuery(string.Format(CultureInfo.InvariantCulture, "UPDATE tblexpenseitems SET ExpenseDate='{0}', ExpenseTitle='{1}', Category='{2}', ExpenseCost={3} ", expdate.ToString("dd-MMM-yyyy"), er.ExpTitle.Replace("'", "''"), (er.ExpCategory ?? "").Replace("'", "''"), er.ExpCost) + "WHERE ExpenseCode= '" + (er.ExpCode ?? "").Replace("'", "''") + "' AND ID=" + er.ExpID + ";");
                }
                listUpdate.Clear();
            }
            // As on the first save, reloading gives the newly added items their database IDs.
            readData(txtCode.Text);
            stackSaved.Visibility = Visibility.Visible;
            Task.Delay(2000).ContinueWith(_ => Dispatcher.Invoke(new Action(() => stackSaved.Visibility = Visibility.Collapsed)));
        }
        void readData(string code)
        {
            // With no matching header row the boxes keep their current text.
            DataRow[] drows = dbSqlite.ExecuteReader("SELECT * FROM tblexpenses WHERE ExpenseCode = '" + code.Replace("'", "''") + "';").Select();
            if (drows.Length != 0)
            {
                // Once txtID holds the ReportID rather than '(New)', later saves use updateDB.
                txtID.Text = drows[0]["ReportID"].ToString();
                txtCode.Text = drows[0]["ExpenseCode"].ToString();
                // The stored date is reparsed and shown as dd-MMM-yyyy, the form the save paths
                // convert back.
                txtReportDate.Text = Convert.ToDateTime(drows[0]["ReportDate"].ToString()).ToString("dd-MMM-yyyy");
                txtBusinessPurpose.Text = drows[0]["BusinessPurpose"].ToString();
                txtDescription.Text = drows[0]["BusinessDescription"].ToString();
                cmbStatus.Text = drows[0]["Status"].ToString();
                txtTotalCost.Text = drows[0]["TotalCost"].ToString();
            }
            // These run before the grid is refilled below, so they count the items it held until
            // now; Page_Loaded recomputes both after readData returns.
            calculateCost();
            calculateItems();
            // fill saved expense items
            dgItems.Items.Clear();
            DataTable dt = dbSqlite.ExecuteReader("SELECT * FROM tblexpenseitems WHERE ExpenseCode = '" + expCode.Replace("'", "''") + "';");
            if (dt.Rows.Count > 0)
            {
                // Serials restart at 1 and follow the order in which the query returns rows.
                int serial = 1;
                foreach (DataRow row in dt.Rows)
                {
                    ExpenseRecords er = new ExpenseRecords();
                    er.ExpSN = serial;
                    er.ExpID = row["ID"].ToString();
                    er.ExpCode = row["ExpenseCode"].ToString();
                    er.ExpDate = Convert.ToDateTime(row["ExpenseDate"]).ToString("dd-MMM-yyyy");
                    er.ExpTitle = row["ExpenseTitle"].ToString();
                    er.ExpCategory = row["Category"].ToString();
                    // The cost is read as text and parsed in the current culture.
                    er.ExpCost = double.Parse(row["ExpenseCost"].ToString());
                    addItemToDG(er);
                    serial++;
                }
            }
            // The attachment count is refreshed on every read, including the reload after a save.
            int count = dbSqlite.ExecuteScalar<int>("SELECT COUNT(ID) FROM tblexpenseattachements WHERE ExpenseCode = '" + txtCode.Text.Replace("'", "''") + "';");
            txtCountHyp.Text = count.ToString();
        }
        /// <summary>
        /// dgItems is filled through its Items collection, which WPF allows only while no
        /// ItemsSource is set.
        /// </summary>
        public void addItemToDG(ExpenseRecords er)
        {
            dgItems.Items.Add(er);
        }
        void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removing an item from the grid also drops it from the selection, so the loop
                // ends once each selected item is handled.
                while (dgItems.SelectedItems.Count >= 1)
                {
                    ExpenseRecords er = (ExpenseRecords)dgItems.SelectedItem;
                    // Queued for deletion on save, and taken out of listAdd so an item added but
                    // not yet saved is not inserted.
                    listRemove.Add(er);
                    listAdd.Remove(er);
                    dgItems.Items.Remove(er);
                }
                calculateItems();
                calculateCost();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Expense Report", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public void calculateCost()
        {
            double cost = 0;
            foreach (ExpenseRecords er in dgItems.Items)
            {
                cost = cost + er.ExpCost;
            }
            // Written as '0.00' with no group separators; both save paths parse this text back
            // into the stored total.
            txtTotalCost.Text = MainWindow.Currency + " " + cost.ToString("0.00");
        }
        public void calculateItems()
        {
            txtTotalItems.Text = dgItems.Items.Count.ToString();
        }
        void dgItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ExpenseRecords er = dgItems.SelectedItem as ExpenseRecords;
            if (er == null)
            {
                return;
            }
            // Order of values: code, date, title, category, cost as text, serial.
            currentRow = new string[] { er.ExpCode, er.ExpDate, er.ExpTitle, er.ExpCategory, er.ExpCost.ToString(), er.ExpSN.ToString() };
            // The item page opens in 'Update' mode with the item's expense code, not its ID.
            NavigationService.Navigate(new ExpenseItems(this, currentRow[0], "Update"));
        }
        void btnNew_Click(object sender, RoutedEventArgs e)
        {
            mbx msg = new mbx();
            msg.ShowMessage("Start new expense record?\nPlease make sure to save the current record first.", "Expenses", mbx.buttons.YesNo);
            // Any answer other than No goes ahead.
            if (msg.result == mbx.results.No)
            {
                return;
            }
            // An empty code makes Page_Loaded take the new-report branch, which generates a fresh
            // code and clears the lists.
            expCode = "";
            dgItems.Items.Clear();
            Page_Loaded(sender, e);
        }
        void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PrintExpenseDetails print = new PrintExpenseDetails();
                print.header = "Expense Report Details";
                // Labels and values are paired by index, so both arrays must keep the same order.
                print.txtBlocks = new string[] { "ID", "Expense Code", "Report Date", "Status", "Business Purpose", "Description" };
                print.txtBoxes = new string[] { txtID.Text, txtCode.Text, txtReportDate.Text, cmbStatus.Text, txtBusinessPurpose.Text, txtDescription.Text };
                print.dg = dgItems;
                // Totals are the item count, then the formatted total cost.
                print.Totals = new string[] { txtTotalItems.Text, txtTotalCost.Text };
                print.Main(sender, e);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Expense Report", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
