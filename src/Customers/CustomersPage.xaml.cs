/*
 * Lists the tblcustomers table in a data grid and handles the buttons around it: filtering by a
 * chosen column, copying the grid with headers to the clipboard, deleting one or all rows, and
 * pasting tab-separated rows as new records. Adding and editing go through AddEditCustomers, which
 * receives an id and, for an existing row, its eight field values. Page_Loaded and
 * btnShowAll_Click both reload every row and are called again after deletes and pastes to refresh
 * the grid. Errors while loading or filtering are caught and ignored, leaving the grid as it was.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;


namespace EasyInvoice.Customers
{
    public partial class CustomersPage : Page
    {
        public CustomersPage()
        {
            InitializeComponent();
        }
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // Id 0 tells AddEditCustomers to start a blank, new record.
            NavigationService.Navigate(new AddEditCustomers(0, null));
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            string SQL = "SELECT * FROM tblcustomers;";
            try
            {
                dgCustomers.ItemsSource = dbSqlite.ExecuteReader(SQL).DefaultView;
            }
            catch (Exception) { }

        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            DataRowView drv = dgCustomers.SelectedItem as DataRowView;
            if (drv == null)
                return;
            // Column 0 is taken as Id and columns 1 to 8 as the eight fields, so this depends on
            // SELECT * returning the table's columns in that order.
            int id = int.Parse(drv[0].ToString());
            string[] customerData = { drv[1].ToString(), drv[2].ToString(), drv[3].ToString(), drv[4].ToString(), drv[5].ToString(), drv[6].ToString(), drv[7].ToString(), drv[8].ToString() };
            NavigationService.Navigate(new AddEditCustomers(id, customerData));
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            string SQL;
            if (string.IsNullOrEmpty(txtFind.Text))
                SQL = "SELECT * FROM tblcustomers";
            else
                SQL = $"SELECT * FROM tblcustomers WHERE [{cmbList.Text.Replace("]", "]]")}] LIKE '%{txtFind.Text.Trim().Replace("'", "''")}%';";
            try
            {
                dgCustomers.ItemsSource = dbSqlite.ExecuteReader(SQL).DefaultView;
            }
            catch (Exception) { }

        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            var dataGrid = this.dgCustomers;
            // All cells are selected so the copy takes the whole grid, not the current selection;
            // the selection is cleared again afterwards.
            dataGrid.SelectAllCells();
            dataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            ApplicationCommands.Copy.Execute(null, dataGrid);
            dataGrid.UnselectAllCells();
            mbx mbx = new mbx();
            mbx.ShowMessage("Data has been copied to the clipboard.\nYou can paste it right away at MS Excel Program.", "Hint", mbx.buttons.Ok);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            string msg = "Selected record will be deleted.\nContinue?";
            mbx mbx = new mbx { Height = 260 };
            mbx.ShowMessage(msg, "Delete current record", mbx.buttons.YesNo);
            // Confirmation comes before the selection check, so answering Yes with no row selected
            // does nothing.
            if (mbx.result == mbx.results.Yes)
            {
                DataRowView drv = dgCustomers.SelectedItem as DataRowView;
                if (drv == null) return;
                int id = int.Parse(drv[0].ToString());
                string SQL = string.Format("DELETE FROM tblcustomers WHERE Id={0};", id);
                try
                {
                    dbSqlite.ExecuteNonQuery(SQL);
                    // Reruns the load to refresh the grid after the delete.
                    Page_Loaded(sender, e);
                }
                catch (Exception ex)
                {
                    mbx error = new mbx() { Height = 240 };
                    error.ShowMessage(ex.Message, "Delete current record", mbx.buttons.Ok);
                }
            }
        }

        private void btnShowAll_Click(object sender, RoutedEventArgs e)
        {
            string SQL = "SELECT * FROM tblcustomers;";
            try
            {
                dgCustomers.ItemsSource = dbSqlite.ExecuteReader(SQL).DefaultView;
            }
            catch (Exception) { }

        }

        private void btnQuestion_Click(object sender, RoutedEventArgs e)
        {
            string msg = "Please be sure to match all columns excatly as they appear " +
                "without the headers starting from Names to Notes.";
            mbx mbx = new mbx();
            mbx.ShowMessage(msg, "Paste from MS Excel", mbx.buttons.Ok);
        }

        private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            string msg = "All records will be completely deleted from the database. However, you will not be able to undo.\nContinue deleting all record?";
            if (MessageBox.Show(msg, "Delete all records", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                string SQL = "DELETE FROM tblcustomers;";
                try
                {
                    dbSqlite.ExecuteNonQuery(SQL);
                    Page_Loaded(sender, e);
                }
                catch (Exception) { }
            }
        }

        private void btnPaste_Click(object sender, RoutedEventArgs e)
        {
            string msg = "Add copied records to database?\nIf yes, please be sure to match all columns without the header starting from Names.";
            mbx msg1 = new mbx();
            msg1.ShowMessage(msg, "Add records to database", mbx.buttons.YesNo);
            if (msg1.result == mbx.results.No)
                return;

            // Trim also strips trailing tabs, so the appended tab and dot give the last row one
            // extra cell; when that row trimmed down to seven cells, cells[7] becomes a dot.
            string allClipboard = Clipboard.GetText().Trim() + "\t.";
            // Rows split on \n only; a trailing \r from Windows line ends stays in a row's last
            // cell and is removed by the Trim when that cell is used.
            string[] lines = allClipboard.Split('\n');
            string[] cells;
            foreach (string row in lines)
            {
                cells = row.Split('\t');
                // A short row stops the paste; rows inserted earlier in this loop stay in the
                // table, and cells beyond the eighth are ignored.
                if (cells.Length < 8)
                {
                    MessageBox.Show($"Columns don't match with data grid. {cells.Length}", "Paste from MS Excel", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string columns = "Name, Title, Company, Address, Tel, Mobile, Email, Note";
                string values = $"'{cells[0].Trim().Replace("'", "''")}', " +
                    $"'{cells[1].Trim().Replace("'", "''")}', " +
                    $"'{cells[2].Trim().Replace("'", "''")}', " +
                    $"'{cells[3].Trim().Replace("'", "''")}', " +
                    $"'{cells[4].Trim().Replace("'", "''")}', " +
                    $"'{cells[5].Trim().Replace("'", "''")}', " +
                    $"'{cells[6].Trim().Replace("'", "''")}', " +
                    $"'{cells[7].Trim().Replace("'", "''")}'";

                dbSqlite.ExecuteNonQuery($"INSERT INTO tblcustomers ({columns}) VALUES ({values});");
            }
            btnShowAll_Click(sender, e);

        }
    }
}
