/*
 * Lets an admin view and edit five shop settings, stored as rows of tblsettings with SettingsID 1
 * to 5, and pushes tax, discount and markup changes into every inventory row. Page_Loaded fills
 * the text boxes, seeding the table when it is empty, and keeps a snapshot of their text. Each
 * LostFocus handler compares its box with that snapshot and, on a difference, raises a per-setting
 * flag and shows the saved-changes panel. btnApply_Click runs the save method for each raised
 * flag. The percentage saves call UpdateInventory, which reads the same flags, so the flags are
 * cleared only after every save has run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace EasyInvoice.Admin
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Page
    {
        #region Variables
        /// <summary>
        /// One flag per setting, set by the LostFocus handlers and cleared by btnApply_Click;
        /// UpdateInventory also reads markup, discount and tax to decide what to recalculate.
        /// </summary>
        bool maxDays = false;
        bool currency = false;
        bool tax = false;
        bool discount = false;
        bool markup= false;
        /// <summary>
        /// Text of each box as it stood at the end of Page_Loaded. Apply does not refresh these, so
        /// a box whose text still differs from the loaded value raises its flag again the next time
        /// it loses focus.
        /// </summary>
        string strMaxDay;
        string strCurrency;
        string strTax;
        string strDiscount;
        string strMarkup;
        #endregion

        public Settings()
        {
            InitializeComponent();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        #region TextBox
        private void txtMaxDaysToRefund_LostFocus(object sender, RoutedEventArgs e)
        {
            // The comparison is on raw text, so typing "07" against a loaded "7" still counts as a
            // change.
            if (txtMaxDaysToRefund.Text != strMaxDay)
            {
                maxDays = true;
                stackSaved.Visibility = Visibility.Visible;
            }
        }
        private void txtCurrency_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtCurrency.Text != strCurrency)
            {
                currency = true;
                stackSaved.Visibility = Visibility.Visible;

            }
        }
        private void txtTax_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTax.Text != strTax)
            {
                tax = true;
                stackSaved.Visibility = Visibility.Visible;

            }
        }
        private void txtDiscount_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtDiscount.Text != strDiscount)
            {
                discount = true;
                stackSaved.Visibility = Visibility.Visible;

            }
        }
        private void txtMarkup_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMarkup.Text != strMarkup)
            {
                markup = true;
                stackSaved.Visibility = Visibility.Visible;

            }
        } 
        #endregion
        /// <summary>
        /// Saves run in a fixed order: refund days, currency, tax, discount, markup. Tax, discount
        /// and markup each call UpdateInventory while all the flags are still set, so one Apply can
        /// recalculate the inventory more than once.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            if (maxDays)
                MaxDaysToRefund();
            if (currency)
                Currency();
            if (tax)
                Tax();
            if (discount)
                Discount();
            if (markup)
                Markup();
            // Flags are reset here, after all saves, including any save whose error was shown and
            // whose row was left unchanged.
            maxDays = false;
            currency = false;
            tax = false;
            discount = false;
            markup = false;
            stackSaved.Visibility = Visibility.Hidden;
            // Clears a wait cursor left set when an exception stopped UpdateInventory or
            // UpdateDefaultMarkup before they could reset it.
            Mouse.OverrideCursor = null;

        }


        private void MaxDaysToRefund()
        {
            try
            {
                // int.Parse throws on text such as "" or "3.5"; the catch shows the message and
                // the row stays unchanged. The parsed int is what gets formatted into the SQL, so
                // only the number's own text reaches the statement.
                int value = int.Parse(txtMaxDaysToRefund.Text);
               dbSqlite.ExecuteNonQuery(
                     "UPDATE tblsettings SET "
                     + string.Format("SettingInt={0}", value)
                     + " " + "WHERE SettingsID=2;"
                     );
            }
            catch (Exception ex)
            {

                MessageBox.Show("Error: " + ex.Message, "Admin", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Currency()
        {
            try
            {
                // Single quotes are doubled to keep the text inside the SQL literal, so R'S is
                // sent as R''S.
                dbSqlite.ExecuteNonQuery("UPDATE tblsettings SET "
                     + "SettingValue='" + txtCurrency.Text.Replace("'", "''") + "' WHERE SettingsID=1");
            }
            catch (Exception ex)
            {

                MessageBox.Show("Error: " + ex.Message, "Admin", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Tax()
        {
            try
            {
                // Every "%" is stripped and the number is stored as a fraction, so "8%" and "8"
                // both give 0.08 in row 3.
                double value = (double.Parse(txtTax.Text.Replace("%", "")) / 100);           
                dbSqlite.ExecuteNonQuery("UPDATE tblsettings SET SettingPercent=@value WHERE SettingsID= 3;",
                     new Dictionary<string, object> { ["@value"] = value });
                // Rewrites the box with a trailing "%", so "8" shows as "8%". UpdateInventory
                // parses this box again afterwards.
                txtTax.Text = (value * 100).ToString() + "%";
                UpdateInventory();
            }
            catch (Exception ex)
            {

                MessageBox.Show("Error: " + ex.Message, "Admin", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void Markup()
        {
            try
            {
                // Stored as a fraction in row 5, so "40%" gives 0.4. UpdateDefaultMarkup then
                // reprices items from this box.
                double value = (double.Parse(txtMarkup.Text.Replace("%", "")) / 100);                
                dbSqlite.ExecuteNonQuery("UPDATE tblsettings SET SettingPercent=@value WHERE SettingsID=5;",
                     new Dictionary<string, object> { ["@value"] = value });
                txtMarkup.Text = (value * 100).ToString() + "%";
               UpdateInventory();
            }
            catch (Exception ex)
            {

                MessageBox.Show("Error: " + ex.Message, "Admin", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void Discount()
        {
            try
            {
                // Stored as a fraction in row 4, so "10%" gives 0.1.
                double value = double.Parse(txtDiscount.Text.Replace("%", "")) / 100;               
                dbSqlite.ExecuteNonQuery("UPDATE tblsettings SET SettingPercent=@value WHERE SettingsID=4;",
                     new Dictionary<string, object> { ["@value"] = value });
                txtDiscount.Text = (value * 100).ToString() + "%";
                UpdateInventory();
            }
            catch (Exception ex)
            {

                MessageBox.Show("Error: " + ex.Message, "Admin", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void txtMaxDaysToRefund_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int keyValue = (int)e.Key;
            // The key is marked handled, which drops it, unless it is a top-row or keypad digit or
            // Backspace. Every other key, including Delete and the arrow keys, is dropped. The
            // range checks work because D0 to D9 and NumPad0 to NumPad9 are contiguous in the Key
            // enum.
            e.Handled = !((keyValue >= (int)Key.D0 && keyValue <= (int)Key.D9)
                || (keyValue >= (int)Key.NumPad0 && keyValue <= (int)Key.NumPad9)
                || keyValue == (int)Key.Back);
        }

        /// <summary>
        /// The snapshot is taken after the boxes are filled from the database, so only an edit
        /// counts as a change.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            #region initial settings
            try
            {
                DataTable tbl = dbSqlite.ExecuteReader("SELECT * FROM tblsettings;");
                // When the table has no rows, the five settings are inserted with fixed IDs 1 to
                // 5, and the boxes get the same defaults the rows hold.
                if (tbl.Rows.Count < 1 || tbl == null)
                {
                    string cols = "SettingsID, SettingName, SettingInt, SettingPercent, SettingValue";
                    dbSqlite.ExecuteNonQuery("INSERT INTO tblsettings (" + cols + ") VALUES (1, 'Currency', 0, 0, '$');");
                    dbSqlite.ExecuteNonQuery("INSERT INTO tblsettings (" + cols + ") VALUES (2, 'MaxDaysToRefund', 0, 0, 'N');");
                    dbSqlite.ExecuteNonQuery("INSERT INTO tblsettings (" + cols + ") VALUES (3, 'Tax', 0, 0, 'N');");
                    dbSqlite.ExecuteNonQuery("INSERT INTO tblsettings (" + cols + ") VALUES (4, 'Discount', 0, 0, 'N');");
                    dbSqlite.ExecuteNonQuery("INSERT INTO tblsettings (" + cols + ") VALUES (5, 'Markup', 0, 0, 'N');");
                    txtCurrency.Text = "$";
                    txtMaxDaysToRefund.Text = "0";

                    txtTax.Text = "0%";
                    txtDiscount.Text = "0%";
                    txtMarkup.Text = "0%";
                }
                else
                {
                    // The first five rows are taken as currency, refund days, tax, discount and
                    // markup, so the code relies on the rows coming back in SettingsID order 1 to
                    // 5. With fewer rows, the index throws IndexOutOfRangeException into the
                    // catch.
                    var rows = tbl.Select("SettingsID > 0");
                    txtCurrency.Text = rows[0]["SettingValue"].ToString();
                    txtMaxDaysToRefund.Text = rows[1]["SettingInt"].ToString();
                    // SettingPercent is cast straight to double, so the column value must be a
                    // double. A stored 0.25 displays as "25%".
                    txtTax.Text = ((double)rows[2]["SettingPercent"] * 100).ToString() + "%";
                    txtDiscount.Text = ((double)rows[3]["SettingPercent"] * 100).ToString() + "%";
                    txtMarkup.Text = ((double)rows[4]["SettingPercent"] * 100).ToString() + "%";
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show("Error: " + ex.Message, "Admin", MessageBoxButton.OK, MessageBoxImage.Information);
            } 
            #endregion
            // The snapshot is taken even after an error, so it holds whatever the boxes show at
            // that point, whether blank or default.
            strMaxDay = txtMaxDaysToRefund.Text;
            strCurrency = txtCurrency.Text;
            strTax = txtTax.Text;
            strDiscount = txtDiscount.Text;
            strMarkup = txtMarkup.Text;

        }

      
        /// <summary>
        /// Markup is handled first and rewrites ItemPrice from ItemCost. Then, when discount or tax
        /// is flagged, net sales are recomputed from ItemPrice using the current percentages in
        /// both boxes, not only the one that changed.
        /// </summary>
        private void UpdateInventory()
        {
            if (markup)
                UpdateDefaultMarkup();
            if (!discount && ! tax)
                return;
           DataTable dt =dbSqlite.ExecuteReader("SELECT * FROM tblinventory");
            string UPC = "";
            double cost = 0;
            // The boxes are read back as whole percentages, so "10%" gives 10.
            double discountPercent = double.Parse(txtDiscount.Text.Replace("%", ""));
            double taxPercent = double.Parse(txtTax.Text.Replace("%", ""));

            // The wait cursor covers the loop. If an exception ends the loop early, the cursor
            // stays set until btnApply_Click clears it.
            Mouse.OverrideCursor = Cursors.Wait;
            foreach (DataRow row in dt.Rows)
            {
                UPC = row["ItemUPC"].ToString();
                cost = double.Parse(row["ItemPrice"].ToString());
                int taxCode = int.Parse( row["ItemTaxCode"].ToString());

                // Tax applies only to items with ItemTaxCode 1 and is charged on the discounted
                // price. For ItemPrice 100, discount 10 and tax 8, the discount is 10, the tax is
                // 90 × 8 / 100 = 7.2 and the net is 97.2. With any other tax code the net is 90.
                double itemDiscount = cost * discountPercent / 100;
                double itemTax = taxCode == 1? ((cost - itemDiscount) * taxPercent / 100):0;

                double NetPrice = cost - itemDiscount + itemTax;
                // The row stores the discount and tax rates as fractions (0.1 and 0.08), not the
                // amounts just computed; only the net is an amount.
                dbSqlite.ExecuteNonQuery(
                        "UPDATE tblinventory SET ItemNetSales= @net, ItemDiscount= @discount, ItemTax=@tax WHERE ItemUPC=@upc;",
                        new Dictionary<string, object> { ["@net"] = NetPrice, ["@discount"] = discountPercent / 100, ["@tax"] = taxPercent / 100, ["@upc"] = UPC });

               
            }
            Mouse.OverrideCursor = null;

        }

        /// <summary>
        /// Sets every item's ItemPrice to ItemCost plus the markup percentage. A cost of 50 at
        /// "40%" gives 50 + 50 × 40 / 100 = 70.
        /// </summary>
        private void UpdateDefaultMarkup()
        {
            DataTable dt = dbSqlite.ExecuteReader("SELECT * FROM tblinventory;");
            double Markup = double.Parse(txtMarkup.Text.Replace("%", ""));
            Mouse.OverrideCursor = Cursors.Wait;
            foreach (DataRow row in dt.Rows)
            {
                double cost = double.Parse(row["ItemCost"].ToString());
                double price = cost + cost * Markup / 100;
                   dbSqlite.ExecuteNonQuery(
                        "UPDATE tblinventory SET ItemPrice= @price WHERE ItemUPC=@upc;",
                        new Dictionary<string, object> { ["@price"] = price, ["@upc"] = row["ItemUPC"].ToString() });
            }
            Mouse.OverrideCursor = null;
        }
    }


}
