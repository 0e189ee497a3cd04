/*
 * Loads the active user's print settings and security questions from tblusers into the page, along
 * with the local printer list, and writes them back on save. Page_Loaded fills cmbPrinter, selects
 * the saved UsePrinter and then sets the other controls from the user's row, using Select for the
 * combos. btnSave_Click reads the same controls, updates the row, saves the printer choice and
 * copies the print values into MainWindow's static fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace EasyInvoice.User
{
    /// <summary>
    /// Interaction logic for UserSettings.xaml: the logged-in user's print settings and security
    /// questions in tblusers, and this computer's printer in the UsePrinter setting.
    /// </summary>
    public partial class UserSettings : Page
    {
        public UserSettings()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The blank first entry stands for no chosen printer; picking it saves UsePrinter
                // as an empty string.
                List<string> printers = new List<string> { "" };
                printers.AddRange(new LocalPrintServer().GetPrintQueues().Select(q => q.FullName));
                cmbPrinter.ItemsSource = printers;
            }
            catch (Exception)
            {
                // If the print queues can't be listed, only the blank entry is offered, so the
                // rest of the page still loads.
                cmbPrinter.ItemsSource = new List<string> { "" };
            }
            cmbPrinter.SelectedItem = Properties.Settings.Default.UsePrinter;

            DataTable dt = dbSqlite.ExecuteReader("SELECT * FROM tblusers WHERE Username = @user;",
                new Dictionary<string, object> { ["@user"] = MainWindow.ActiveUser });
            if (dt.Rows.Count == 0)
            {
                return;
            }
            DataRow row = dt.Rows[0];
            Select(cmbPaperSize, row["PaperSize"].ToString());
            Select(cmbThermalSize, row["ThermalSize"].ToString());
            // Flags are stored as 1 or 0; any other stored text leaves the box unchecked.
            chkPrintHeader.IsChecked = row["PrintHeader"].ToString() == "1";
            chkPrintFooter.IsChecked = row["PrintFooter"].ToString() == "1";
            txtQ1.Text = row["Q1"].ToString();
            txtA1.Text = row["A1"].ToString();
            txtQ2.Text = row["Q2"].ToString();
            txtA2.Text = row["A2"].ToString();
        }

        /// <summary>
        /// Selects the item whose Content text equals value. It starts from index 0, so an empty or
        /// unknown value falls back to the first item, and if several items match, the last one
        /// wins. Every item must be a ComboBoxItem, or the loop's cast throws.
        /// </summary>
        private static void Select(ComboBox comboBox, string value)
        {
            comboBox.SelectedIndex = 0;
            foreach (ComboBoxItem item in comboBox.Items)
            {
                if (item.Content.ToString() == value)
                {
                    comboBox.SelectedItem = item;
                }
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string paperSize = ((ComboBoxItem)cmbPaperSize.SelectedItem).Content.ToString();
            string thermalSize = ((ComboBoxItem)cmbThermalSize.SelectedItem).Content.ToString();
            // IsChecked is a nullable bool, so an indeterminate box saves as 0.
            string printHeader = chkPrintHeader.IsChecked == true ? "1" : "0";
            string printFooter = chkPrintFooter.IsChecked == true ? "1" : "0";
            try
            {
                // Header and footer are written as the integers 1 or 0, while MainWindow keeps the
                // string forms.
                dbSqlite.ExecuteNonQuery("UPDATE tblusers SET PaperSize=@paper, ThermalSize=@thermal, PrintHeader=@header, PrintFooter=@footer, "
                    + "Q1=@q1, A1=@a1, Q2=@q2, A2=@a2 WHERE Username=@user;",
                    new Dictionary<string, object>
                    {
                        ["@paper"] = paperSize,
                        ["@thermal"] = thermalSize,
                        ["@header"] = int.Parse(printHeader),
                        ["@footer"] = int.Parse(printFooter),
                        ["@q1"] = txtQ1.Text,
                        ["@a1"] = txtA1.Text,
                        ["@q2"] = txtQ2.Text,
                        ["@a2"] = txtA2.Text,
                        ["@user"] = MainWindow.ActiveUser
                    });
                // With nothing selected, the setting becomes an empty string rather than null.
                Properties.Settings.Default.UsePrinter = cmbPrinter.SelectedItem as string ?? "";
                Properties.Settings.Default.Save();

                // Applied at once, as Login would set them at the next log in.
                MainWindow.PaperSize = paperSize;
                MainWindow.ThermalSize = thermalSize;
                MainWindow.PrintHeader = printHeader;
                MainWindow.PrintFooter = printFooter;

                // Shown only after both the update and the settings save succeed. A throw from
                // Save comes after the row was updated, so the database changes while MainWindow
                // keeps its old values.
                mbx msg = new mbx();
                msg.ShowMessage("Your settings have been saved.", "Settings", mbx.buttons.Ok);
            }
            catch (Exception ex)
            {
                mbx msg = new mbx();
                msg.ShowMessage(ex.Message, "Settings", mbx.buttons.Ok);
            }
        }
    }
}
