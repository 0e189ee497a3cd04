/*
 * Lists, adds, opens and deletes files stored as binary blobs in tblexpenseattachements for the
 * one expense code given to the constructor. Every query filters on that code, with single quotes
 * doubled before the code is placed in the SQL text. Selecting a grid row copies its ID and file
 * name into fields that the open and delete handlers read later, so both act on the last row
 * selected. Adding a file inserts it through its own SQLite connection and then reloads the grid.
 */
using Microsoft.Win32;
using System;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace EasyInvoice.Expenses
{
    /// <summary>
    /// Interaction logic for ExpenseAttachement.xaml
    /// </summary>
    public partial class ExpenseAttachement : Page
    {
        string ExpCode;
        /// <summary>
        /// ID of the last selected row, -1 until a row is selected; open and delete put it straight
        /// into their WHERE clauses.
        /// </summary>
        int id = -1;
        /// <summary>
        /// Name the opened attachment is saved under; replaced by the selected row's file name
        /// column.
        /// </summary>
        string fileName = "FileName";

        public ExpenseAttachement(string ExpCode)
        {
            InitializeComponent();
            this.ExpCode = ExpCode;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            txtCode.Text = ExpCode;
            LoadDG();
        }

        private void LoadDG()
        {
            // A null code gives an empty literal, so only rows with ExpenseCode '' match; a code
            // like A'1 becomes A''1 so the literal stays closed.
            DataTable dt = dbSqlite.ExecuteReader($"SELECT * FROM tblexpenseattachements WHERE ExpenseCode='{ExpCode?.Replace("'", "''")}';");
            // A null result leaves whatever the grid showed before.
            if (dt != null)
            {
                dgAttachements.ItemsSource = dt.DefaultView;
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Files allowed (pdf, bmp, jpg, gif, png, tif)|*.pdf;*.bmp;*.jpg;*.gif;*.png;*.tif|All files|*.*";
            // FilterIndex is 1-based, so the allowed-types filter is chosen first rather than All
            // files.
            openFileDialog.FilterIndex = 1;
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    string dbFile = Properties.Settings.Default.DBFile;
                    byte[] document = File.ReadAllBytes(openFileDialog.FileName);
                    using SQLiteConnection cn = new SQLiteConnection($"Data Source={dbFile};Version=3");
                    using SQLiteCommand cmd = new SQLiteCommand(cn);
                    // Code and bytes go in as parameters; the file name, without its folder, is
                    // spliced into the text with quotes doubled.
                    cmd.CommandText = "INSERT INTO tblexpenseattachements (ExpenseCode, ExpenseAttachment, FileName) VALUES (@code, @photo, '" 
                        + openFileDialog.SafeFileName.Replace("'", "''") + "')";
                    cmd.Parameters.Add("@code", DbType.String).Value = ExpCode;
                    cmd.Parameters.Add("@photo", DbType.Binary).Value = document;
                    if (cn.State != ConnectionState.Open)
                    {
                        cn.Open();
                    }
                    cmd.ExecuteNonQuery();
                    if (cn.State != ConnectionState.Closed)
                    {
                        cn.Close();
                    }
                    LoadDG();
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
            }
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string folder = Environment.ExpandEnvironmentVariables(@"%AppData%\EasyInvoice\Attachments");
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                folder += @"\";
                // Reads the blob again by code and last selected ID; when no row matches, Rows[0]
                // throws and the catch below shows the message.
                byte[] attachment = (byte[])dbSqlite.ExecuteReader($"SELECT * FROM tblexpenseattachements WHERE ExpenseCode='{ExpCode?.Replace("'", "''")}' AND ID={id};").Rows[0]["ExpenseAttachment"];
                // FileMode.Create overwrites an earlier copy of the same name.
                using (FileStream stream = new FileStream(folder + fileName, FileMode.Create, FileAccess.ReadWrite))
                {
                    stream.Write(attachment, 0, attachment.Length);
                }
                Process.Start(folder + fileName);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Delete selected file?", "Expenses", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;
            dbSqlite.ExecuteNonQuery($"DELETE FROM tblexpenseattachements WHERE ExpenseCode='{ExpCode?.Replace("'", "''")}' AND ID={id};");
            LoadDG();
        }

        private void dgAttachements_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection leaves the previous ID and file name in place.
            if (!(dgAttachements.SelectedItem is DataRowView row)) return;
            // Column positions follow the table's SELECT * order: 0 is read as the ID and 3 as the
            // file name.
            id = int.Parse(row.Row[0].ToString());
            fileName = row.Row[3].ToString();
        }
    }
}
