/*
 * Edits one company row of tblcompany. Page_Loaded picks the CoID and fills the form and logo from
 * that row. btnLogo_Click can swap the logo bytes for a picked image file, and btnSave_Click
 * writes every field back under the same CoID. coID and logo are set by loading and picking and
 * are read by saving, so saving without a loaded row creates one with that ID. The other three
 * buttons only navigate to the users, settings and performance pages.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace EasyInvoice.Admin
{
    /// <summary>
    /// Interaction logic for Admin.xaml: the way to users, shop settings and users' performance,
    /// and the company details that every printout reads (the tblcompany row of the DefaultBranch
    /// setting).
    /// </summary>
    public partial class Admin : Page
    {
        /// <summary>
        /// The company ID that loading reads and saving writes. It comes from the DefaultBranch
        /// setting, else 1.
        /// </summary>
        int coID;
        /// <summary>
        /// Logo bytes as last loaded or picked. Saving passes them on as they are, even when no
        /// logo was ever found.
        /// </summary>
        byte[] logo;

        public Admin()
        {
            InitializeComponent();
        }

        private void btnUsers_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Users());
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Settings());
        }

        private void btnPerformance_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new UsersPerformance());
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty setting selects company 1, and a setting of "3" selects CoID 3. A setting
            // that is not a whole number makes int.Parse throw.
            coID = !string.IsNullOrEmpty(Properties.Settings.Default.DefaultBranch) ? int.Parse(Properties.Settings.Default.DefaultBranch) : 1;
            DataTable dt = dbSqlite.ExecuteReader("SELECT * FROM tblcompany WHERE CoID = @id;", new Dictionary<string, object> { ["@id"] = coID });
            // With no matching row this method fills nothing and logo stays unset, so the next
            // save inserts a new row with this coID.
            if (dt.Rows.Count == 0)
            {
                return;
            }
            DataRow row = dt.Rows[0];
            txtName.Text = row["CoName"].ToString();
            txtAddress.Text = row["CoAddress"].ToString();
            txtTel.Text = row["CoTel"].ToString();
            txtEmail.Text = row["CoEmail"].ToString();
            txtWebsite.Text = row["CoWebsite"].ToString();
            txtCR.Text = row["CoCR"].ToString();
            txtVAT.Text = row["CoVAT"].ToString();
            txtInvTitle.Text = row["CoInvTitle"].ToString();
            txtFooterLine.Text = row["CoFooterLine"].ToString();
            txtPolicy.Text = row["CoPolicy"].ToString();
            // The as-cast yields null for DBNull or any non-byte-array value, which ShowLogo
            // treats as no logo.
            ShowLogo(row["CoLogo"] as byte[]);
        }

        private void ShowLogo(byte[] image)
        {
            // The field is set before the null check, so the bytes to be saved always follow the
            // last value given here.
            logo = image;
            if (image == null)
            {
                return;
            }
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = new MemoryStream(image);
            bitmap.EndInit();
            imgLogo.Source = bitmap;
        }

        private void btnLogo_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Images (png, jpg, bmp, gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
            // ShowDialog returns a nullable bool, and only an explicit true, meaning a file was
            // chosen, goes on.
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // The file is read fully into memory first, so decoding does not hold it open.
                    // Read or decode errors appear as a message box.
                    ShowLogo(File.ReadAllBytes(openFileDialog.FileName));
                }
                catch (Exception ex)
                {
                    mbx msg = new mbx();
                    msg.ShowMessage(ex.Message, "Admin", mbx.buttons.Ok);
                }
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // INSERT OR REPLACE keyed on CoID serves both a first save and later edits. All
                // twelve columns are written from the form each time, including unchanged ones.
                dbSqlite.ExecuteNonQuery("INSERT OR REPLACE INTO tblcompany (CoID, CoName, CoAddress, CoTel, CoEmail, CoWebsite, CoCR, CoVAT, "
                    + "CoInvTitle, CoFooterLine, CoPolicy, CoLogo) VALUES (@id, @name, @address, @tel, @email, @website, @cr, @vat, "
                    + "@title, @footer, @policy, @logo);",
                    new Dictionary<string, object>
                    {
                        ["@id"] = coID,
                        ["@name"] = txtName.Text,
                        ["@address"] = txtAddress.Text,
                        ["@tel"] = txtTel.Text,
                        ["@email"] = txtEmail.Text,
                        ["@website"] = txtWebsite.Text,
                        ["@cr"] = txtCR.Text,
                        ["@vat"] = txtVAT.Text,
                        ["@title"] = txtInvTitle.Text,
                        ["@footer"] = txtFooterLine.Text,
                        ["@policy"] = txtPolicy.Text,
                        ["@logo"] = logo
                    });
                mbx msg = new mbx();
                msg.ShowMessage("Company details have been saved.", "Admin", mbx.buttons.Ok);
            }
            catch (Exception ex)
            {
                mbx msg = new mbx();
                msg.ShowMessage(ex.Message, "Admin", mbx.buttons.Ok);
            }
        }
    }
}
