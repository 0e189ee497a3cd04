/*
 * Renders a sales receipt for a thermal printer and prints it as soon as the window loads. The
 * constructor stores the invoice number, date and payment text. Window_Loaded then fills company
 * data and item lines into named XAML elements, sizes the layout for the configured roll width and
 * prints the gdPrint element. Company rows come from tblcompany, and line items come from the
 * tblpos rows matching the invoice number.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace EasyInvoice.POSales
{
    public partial class PrintToThermal : Window
    {
        public string InvNo { get; set; }
        public string InvDate { get; set; }
        public string FOP { get; set; }

        public PrintToThermal(string InvNo, string InvDate, string FOP)
        {
            InitializeComponent();
            this.InvNo = InvNo;
            this.InvDate = InvDate;
            this.FOP = FOP;
        }

        public void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadCompanyData();
            LoadItems();
            // A ThermalSize of "57" gives the narrow layout, and any other value gives the wider
            // one. The description widths 125 and 171 must match descWidth in LoadItems so that
            // item rows and totals line up.
            if(MainWindow.ThermalSize == "57")
            {
                Width = 215.40;
                gdPrint.Width = 181.4;
                txtDesc.Width = 125;
                brd.Width = 180;
            }
            else
            {
                Width = 298.58;
                gdPrint.Width = 226.7;
                txtDesc.Width = 171;
                brd.Width = 226;
            }
            // PrintVisual runs without ShowDialog, so printing starts with no user prompt. When
            // UsePrinter is set, that queue on the local print server is used; otherwise the
            // dialog's default queue is used.
            PrintDialog printDialog = new PrintDialog();
            if (!string.IsNullOrEmpty(Properties.Settings.Default.UsePrinter))
            {
                printDialog.PrintQueue = new PrintQueue(new PrintServer(), Properties.Settings.Default.UsePrinter);
            }
            printDialog.PrintVisual(gdPrint, "Invoice");
        }

        private void LoadCompanyData()
        {
            // Details come from the DefaultBranch row (CoID 1 when that setting is empty), but the
            // logo always comes from CoID 1. A missing or null logo makes the row access or cast
            // throw, which is caught, so the image is simply left empty.
            int coID = !string.IsNullOrEmpty(Properties.Settings.Default.DefaultBranch) ? int.Parse(Properties.Settings.Default.DefaultBranch) : 1;
            DataTable dbTable = dbSqlite.ExecuteReader(string.Format("SELECT * FROM tblcompany WHERE CoID = {0};", coID));
            DataTable logo = dbSqlite.ExecuteReader("SELECT CoLogo FROM tblcompany WHERE CoID = 1;");
            if (dbTable.Rows.Count > 0)
            {
                try
                {
                    DataRow logoRow = logo.Rows[0];
                    imgCompany.Source = LoadImage((byte[])logoRow["CoLogo"]);
                }
                catch (Exception) { }
                DataRow[] rows = dbTable.Select();
                txtCompanyName.Text = rows[0]["CoName"].ToString();
                txtCompanyAddress.Text = rows[0]["CoAddress"].ToString();
                txtTel.Text = "Tel. " + rows[0]["CoTel"].ToString();
                txtVAT.Text = "VAT No. " + rows[0]["CoVAT"].ToString();
                txtInvTitle.Text = rows[0]["CoInvTitle"].ToString();
                txtInvNo.Text = InvNo;
                // The barcode text is the third dash-separated part of InvNo wrapped in asterisks,
                // so "A-B-123" gives "*123*". An InvNo with fewer than three parts throws here.
                string[] num = InvNo.Split('-');
                barcode.Content = "*" + num[2] + "*";
                txtDate.Text = InvDate;
                txtPolicy.Text = rows[0]["CoPolicy"].ToString();
                txtFooter.Text = rows[0]["CoFooterLine"].ToString();
            }
        }

        /// <summary>
        /// Adds one numbered line for each tblpos row of this invoice and sums price, discount, tax
        /// and net as it goes. Single quotes in InvNo are doubled so the value stays one SQL string
        /// literal. Each amount is parsed from text with double.Parse, so a null or non-numeric
        /// value throws. With no rows nothing is added, including the totals and payment sections.
        /// </summary>
        private void LoadItems()
        {
            DataTable dbTable = dbSqlite.ExecuteReader("SELECT * FROM tblpos WHERE ItemInv = '" + (this.InvNo ?? "").Replace("'", "''") + "';");
            double TTLPrice = 0, TTLDiscount = 0, TTLTax = 0, TTLNetPrice = 0;
            double[] prices = new double[3];

            double descWidth = MainWindow.ThermalSize == "57" ? 125 : 171;

            if (dbTable.Rows.Count > 0)
            {
                DataRow[] rows = dbTable.Select();
                int i = 1;
                foreach (DataRow row in rows)
                {
                    StackPanel stack = new StackPanel();
                    stack.Orientation = Orientation.Horizontal;
                    stack.Margin = new Thickness(0, 2, 0, 2);
                    TextBlock num = new TextBlock();
                    num.Width = 15;
                    num.Text = i.ToString();
                    i++;
                    TextBlock item = new TextBlock();
                    item.Width = descWidth;
                    item.Text = row["ItemDescription"].ToString() + "\n" + row["ItemAttribute"].ToString()
                                    + " - " + row["ItemSize"].ToString() + "\n Qty " + row["ItemQty"].ToString() 
                                    + " @ " + row["ItemPrice"].ToString();
                    TextBlock total = new TextBlock();
                    total.Width = 40;
                    total.TextAlignment = TextAlignment.Right;
                    var itemTotal = double.Parse(row["ItemTTLPrice"].ToString());
                    // The two leading line breaks put the amount on the third line, beside the
                    // "Qty ... @ price" line of the description.
                    total.Text = "\n\n" + itemTotal.ToString("N2");
                    TTLPrice += double.Parse(row["ItemTTLPrice"].ToString());
                    TTLDiscount += double.Parse(row["ItemDiscount"].ToString());
                    TTLTax += double.Parse(row["ItemTax"].ToString());
                    TTLNetPrice += double.Parse(row["ItemNet"].ToString());                    
                    stack.Children.Add(num);
                    stack.Children.Add(item);
                    stack.Children.Add(total);
                    stackBody.Children.Add(stack);
                }

                prices = new double[] { TTLPrice, TTLDiscount, TTLTax, TTLNetPrice };

                string[] label = new string[] { "Total Price", "Discount", "Tax", "Net Price (" + MainWindow.Currency + ")" };

                StackPanel panelPrice = new StackPanel();
                panelPrice.Margin = new Thickness(0, 5, 0, 10);

                // Each total is formatted with two decimals and shown only when that text parses
                // back above zero. A zero discount, or any total below 0.005 (which formats as
                // "0.00"), is left out. Labels are descWidth + 15 wide, spanning the number and
                // description columns, so the amounts line up under the item totals.
                for (int k = 0; k < label.Length; k++)
                {
                    StackPanel stackInner = new StackPanel();
                    stackInner.Orientation = Orientation.Horizontal;
                    stackInner.Margin = new Thickness(0, 2, 0, 0);
                    TextBlock lab = new TextBlock();
                    lab.Text = label[k];
                    lab.FontWeight = FontWeights.Bold;
                    lab.Width = descWidth + 15;
                    TextBlock num = new TextBlock();
                    num.Width = 40;
                    num.Text = prices[k].ToString("N2");
                    num.TextAlignment = TextAlignment.Right;
                    num.FontWeight = FontWeights.Bold;
                    if (double.Parse(num.Text) > 0)
                    {
                        stackInner.Children.Add(lab);
                        stackInner.Children.Add(num);
                        stackBody.Children.Add(stackInner);
                    }
                }
                // panelPrice stays empty and only adds vertical space.
                stackBody.Children.Add(panelPrice);
                // FOP :::::::::::::::::::::::::::::::::::::::::::::::::::::::::
                StackPanel panelFOP = new StackPanel();
                panelFOP.Margin = new Thickness(0, 10, 0, 10);
                TextBlock header = new TextBlock();
                header.FontWeight = FontWeights.Bold;
                header.TextDecorations = TextDecorations.Underline;
                header.Text = "FOP Description";
                panelFOP.Children.Add(header);
                header = new TextBlock();
                header.Text = this.FOP;
                header.TextWrapping = TextWrapping.Wrap;
                panelFOP.Children.Add(header);
                stackBody.Children.Add(panelFOP);
            }
        }

        /// <summary>
        /// Returns null for null or empty input before any decoding. OnLoad caching reads the
        /// stream fully before it is disposed, and any decoding error also returns null.
        /// </summary>
        private static BitmapImage LoadImage(byte[] imageData)
        {
            try
            {
                if (imageData == null || imageData.Length == 0)
                {
                    return null;
                }
                BitmapImage img = new BitmapImage();
                using (MemoryStream ms = new MemoryStream(imageData))
                {
                    ms.Position = 0;
                    img.BeginInit();
                    img.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.UriSource = null;
                    img.StreamSource = ms;
                    img.EndInit();
                }
                img.Freeze();
                return img;
            }
            catch (Exception) { return null; }
        }
    }

}
