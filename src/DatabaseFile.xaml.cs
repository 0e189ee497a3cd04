/*
 * Points the program at a database file, either an existing one or a new one created at a chosen
 * path, and records the choice in the DBFile setting. Both buttons end in UseFile, which saves the
 * setting, confirms the path in a message and closes the window.
 */
using Microsoft.Win32;
using System;
using System.Windows;

namespace EasyInvoice
{
    /// <summary>
    /// Interaction logic for DatabaseFile.xaml. Selects an existing database file or creates a
    /// new one, and stores it in the DBFile setting, which dbSqlite uses from then on.
    /// </summary>
    public partial class DatabaseFile : Window
    {
        /// <summary>
        /// The .db files are listed first, and the all-files choice allows other names.
        /// </summary>
        const string Filter = "SQLite database (*.db)|*.db|All files|*.*";

        public DatabaseFile()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty setting shows "None" instead of a blank box.
            txtFile.Text = string.IsNullOrEmpty(Properties.Settings.Default.DBFile) ? "None" : Properties.Settings.Default.DBFile;
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog { Filter = Filter };
            if (openFileDialog.ShowDialog() == true)
            {
                UseFile(openFileDialog.FileName);
            }
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog { Filter = Filter, FileName = "EasyInvoice.db" };
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // The current connection is closed before the new file is made and becomes the
                    // setting.
                    dbSqlite.CloseConnection();
                    dbSqlite.CreateDatabase(saveFileDialog.FileName);
                    // UseFile runs only when creation did not throw, so a failed create leaves
                    // DBFile as it was.
                    UseFile(saveFileDialog.FileName);
                }
                catch (Exception ex)
                {
                    mbx msg = new mbx();
                    msg.ShowMessage(ex.Message, "Database", mbx.buttons.Ok);
                }
            }
        }

        private void UseFile(string file)
        {
            Properties.Settings.Default.DBFile = file;
            // Save keeps the setting for later runs; without it the change would last only for
            // this session.
            Properties.Settings.Default.Save();
            mbx msg = new mbx();
            msg.ShowMessage("The database is now:\n" + file, "Database", mbx.buttons.Ok);
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
