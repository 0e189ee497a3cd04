/*
 * Builds a print preview of one sales invoice as a WPF FixedDocument and shows it in a maximized
 * DocumentViewer window. The constructor runs LoadCompanyData, which reads the company profile,
 * the invoice totals row and the invoice's line items from SQLite into fields. Main then splits
 * the line items into 15-row pages and builds each page through Page, which stacks Header, Body
 * and Footer in a three-row grid. The fields pageNo, ttlPages and serial are shared state: Main
 * sets them as it loops, and Body and Footer read them to number rows, stripe them, and decide
 * whether the current page is the last one.
 */
using System;
using System.IO;
using System.Data;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Printing;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EasyInvoice.POSales
{
    class PreviewInvoice : Window
    {
        /// <summary>
        /// Current 1-based page number. Main's loop sets it, and Body and Footer compare it with
        /// ttlPages while that page is being built.
        /// </summary>
        int pageNo;
        /// <summary>
        /// Page count as a double from Math.Ceiling. Comparisons with the int pageNo convert pageNo
        /// to double, so pageNo == ttlPages holds exactly on the last page.
        /// </summary>
        double ttlPages;
        /// <summary>
        /// Running serial number of the line items. Main resets it to 1 and Body increments it per
        /// row, so numbering and row striping carry on across pages instead of restarting at 1.
        /// </summary>
        int serial;

        /// <summary>
        /// Holds the company row first. LoadCompanyData then replaces it with the invoice's line
        /// items from tblpos, which Main paginates.
        /// </summary>
        DataTable dt;
        DataTable dtLogo;
        /// <summary>
        /// Rows of tblposmain for the invoice. Its first row supplies customer, date, payment and
        /// total fields.
        /// </summary>
        DataTable dtTotals = new DataTable();

        /// <summary>
        /// The 10-slot array is replaced by dtTotals.Select() during loading. Only index 0 is read
        /// afterwards.
        /// </summary>
        DataRow[] mainPOS = new DataRow[10];
        string InvNo { get; set; }
        string CoCR { get; set; }
        string CoVAT { get; set; }
        string CoName { get; set; }
        string CoAddress { get; set; }
        string CoTel { get; set; }
        string CoEmail { get; set; }
        string CoWebsite { get; set; }
        string CoInvTitle { get; set; }
        byte[] CoLogo { get; set; }
        string CoFooterLine { get; set; }

        /// <summary>
        /// The constructor loads all data right away, so the database must be reachable before Main
        /// is called.
        /// </summary>
        public PreviewInvoice(string InvNo)
        {
            Title = "Preview Invoice";

            this.InvNo = InvNo;
            LoadCompanyData();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL string
        /// literal. For example, O'Neil becomes O''Neil. Null passes through unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Fills the company fields, dtTotals/mainPOS and the line-item table dt. Later steps
        /// depend on the order here: dt holds the company row while the foreach reads it, and is
        /// only then overwritten with the line items.
        /// </summary>
        private void LoadCompanyData()
        {
            // Uses the DefaultBranch setting as the company ID, or 1 when the setting is empty.
            // int.Parse throws if the setting is not numeric.
            int branchId = !string.IsNullOrEmpty(Properties.Settings.Default.DefaultBranch) ? int.Parse(Properties.Settings.Default.DefaultBranch) : 1;
            dt = dbSqlite.ExecuteReader(string.Format("SELECT * FROM tblcompany WHERE CoID = {0};", branchId));
            // The logo is always read from company ID 1, whichever branch supplied the other
            // company details.
            dtLogo = dbSqlite.ExecuteReader("SELECT CoID, CoLogo FROM tblcompany WHERE CoID = 1;");

            dtTotals = dbSqlite.ExecuteReader("SELECT * FROM tblposmain WHERE InvNo = '" + EscapeSql(InvNo) + "';");
            mainPOS = dtTotals.Select();

            // If more than one company row matched, each pass overwrites the fields, so the last
            // row's values are the ones kept.
            foreach (DataRow row in dt.Rows)
            {
                CoCR = row["CoCR"].ToString();
                CoVAT = row["CoVAT"].ToString();
                CoName = row["CoName"].ToString();
                CoAddress = row["CoAddress"].ToString();
                CoTel = row["CoTel"].ToString();
                CoEmail = row["CoEmail"].ToString();
                CoWebsite = row["CoWebsite"].ToString();
                // The invoice title is kept only when the PrintHeader flag is "1". Otherwise it is
                // an empty string, so Header's title block prints nothing.
                CoInvTitle = MainWindow.PrintHeader == "1" ? row["CoInvTitle"].ToString() : "";
                CoFooterLine = row["CoFooterLine"].ToString();

                // Any failure reading the logo is swallowed and leaves CoLogo null. Examples are
                // no logo row (IndexOutOfRange) or a DBNull value that can't be cast to byte[].
                // Header then leaves the logo out, because LoadImage returns null for null data.
                try
                {
                    var drLogo = dtLogo.Rows[0];
                    if (drLogo.Table.Rows.Count > 1 || drLogo != null)
                    {
                        CoLogo = (byte[])drLogo["CoLogo"];
                    }
                }
                catch (Exception)
                {
                }
            }

            //Check for incorrect Invoice No.
            dt = dbSqlite.ExecuteReader("SELECT * FROM tblpos WHERE ItemInv = '" + EscapeSql(InvNo) + "';");
            // With zero line items, a message is shown, but dt stays a non-null empty table. Main
            // then computes ttlPages = 0, its page loop never runs, and an empty document is
            // shown.
            if (dt.Rows.Count < 1)
            {
                MessageBox.Show("Incorrect Inovice No.\nPlease correct and try again.", "POS", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
        }

        /// <summary>
        /// Has the signature of an event handler. It builds and shows a separate new Window holding
        /// the viewer; the PreviewInvoice window itself is not displayed here.
        /// </summary>
        public void Main(object sender, EventArgs e)
        {
            var window = new Window();
            var viewer = new DocumentViewer();
            viewer.FitToHeight();
            window.Content = viewer;

            // Returns before anything is shown when no line-item table was loaded, so the window
            // created above is never displayed.
            if (dt == null) return;

            int ttlRows = dt.Rows.Count;
            // rowCount is the exclusive upper index for the page being filled. It starts at 15 and
            // grows by 15 per page.
            int rowCount = 15;
            // Example: 32 line items give ceil(32 / 15) = 3 pages.
            ttlPages = Math.Ceiling((double)ttlRows / (double)rowCount);
            serial = 1;

            // n is the index of the next line item still to be placed. It persists across pages,
            // so no row is copied twice.
            int n = 0;
            FixedDocument doc = new FixedDocument();
            for (pageNo = 1; pageNo <= ttlPages; pageNo++)
            {
                var page = new PageContent();
                // Clone copies only the column schema, so each page gets an empty table with the
                // same columns to fill.
                DataTable subTable = dt.Clone();
                foreach (DataRow row in dt.Rows)
                {
                    // A row is copied only when its index equals n and is below rowCount, so each
                    // page takes the next consecutive block. Tracing 32 rows: page 1 takes indexes
                    // 0–14, page 2 takes 15–29 (rowCount 30), page 3 takes 30–31 (rowCount 45,
                    // limited by ttlRows).
                    if (dt.Rows.IndexOf(row) < rowCount && dt.Rows.IndexOf(row) == n && dt.Rows.IndexOf(row) < ttlRows)
                    {
                        // ItemArray copies the values into a new row, because a DataRow already
                        // belonging to dt cannot be added to another table.
                        subTable.Rows.Add(row.ItemArray);
                        n++;
                    }
                }

                ((System.Windows.Markup.IAddChild)page).AddChild(Page(subTable));
                doc.Pages.Add(page);
                rowCount = rowCount + 15;
            }

            viewer.Document = doc;

            // The template has to be applied before Template.FindName can find a named part.
            // Without ApplyTemplate the lookup would return null and the next line would throw.
            viewer.ApplyTemplate();
            (viewer.Template.FindName("PART_FindToolBarHost", viewer) as ContentControl).Visibility = Visibility.Collapsed;
            window.WindowState = WindowState.Maximized;
            window.Show();
        }

        /// <summary>
        /// Lays out one printed page. Its size comes from MainWindow.PaperSize, with a 25-unit
        /// margin on every side. It holds a three-row grid of header, item table and footer, split
        /// by star heights.
        /// </summary>
        private FixedPage Page(DataTable dataTable)
        {
            var page = new FixedPage();
            if (MainWindow.PaperSize == "A4")
            {
                // A4 at 96 DPI: 210 mm / 25.4 × 96 ≈ 793.7 and 297 mm / 25.4 × 96 ≈ 1122.5.
                page.Width = 793.7;//96dpi
                page.Height = 1122.5;//96dpi
            }
            else
            {
                // Any paper size other than "A4" gets 8.5 × 11 inches at 96 DPI, which is 816 ×
                // 1056 units.
                page.Width = 8.5 * 96;
                page.Height = 11 * 96;
            }

            // Width and Height subtract 50 to match the 25-unit margin on both sides, so the grid
            // exactly fills the area inside the margins.
            var container = new Grid()
            {
                Margin = new Thickness(25),
                Width = page.Width - 50,
                Height = page.Height - 50,
                Background = Brushes.Transparent
            };

            var r1 = new RowDefinition();
            var r2 = new RowDefinition();
            var r3 = new RowDefinition();

            var border = new Border()
            {
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.Black
            };

            // Star heights 1.8 : 7 : 1.2 out of 10 give the header 18%, the body 70% and the
            // footer 12% of the grid. On A4 the grid is 1072.5 units high, which gives about 193,
            // 751 and 129 units.
            r1.Height = new GridLength(1.8, GridUnitType.Star);
            r2.Height = new GridLength(7, GridUnitType.Star);
            r3.Height = new GridLength(1.2, GridUnitType.Star);

            container.RowDefinitions.Add(r1);
            container.RowDefinitions.Add(r2);
            container.RowDefinitions.Add(r3);

            var header = Header();
            Grid.SetRow(header, 0);

            var body = Body(dataTable);
            Grid.SetRow(body, 1);
            // The border shares the body's row and is added last, so it draws a one-unit black
            // frame on top of the item table.
            Grid.SetRow(border, 1);

            container.Children.Add(header);
            container.Children.Add(body);

            // When the footer flag is not "1", an empty Grid still occupies row 2. In that case no
            // page counter, footer line or signature appears.
            var footer = new Grid();
            if (MainWindow.PrintFooter == "1")
            {
                footer = Footer();
            }
            Grid.SetRow(footer, 2);
            container.Children.Add(footer);

            container.Children.Add(border);

            page.Children.Add(container);

            return page;
        }

        /// <summary>
        /// Builds the page header as a 2×2 grid with equal columns and rows split 60:40. The
        /// top-left cell holds the logo and company details, the top-right the title and barcode,
        /// and the bottom row the customer and invoice number/date over a full-width top border
        /// line. It reads mainPOS[0], so the invoice must have a row in tblposmain.
        /// </summary>
        private Grid Header()
        {
            Grid container = new Grid();
            ColumnDefinition c1 = new ColumnDefinition();
            ColumnDefinition c2 = new ColumnDefinition();
            c1.Width = new GridLength(1, GridUnitType.Star);
            c2.Width = new GridLength(1, GridUnitType.Star);
            container.ColumnDefinitions.Add(c1);
            container.ColumnDefinitions.Add(c2);

            RowDefinition r1 = new RowDefinition();
            RowDefinition r2 = new RowDefinition();
            r1.Height = new GridLength(60, GridUnitType.Star);
            r2.Height = new GridLength(40, GridUnitType.Star);
            container.RowDefinitions.Add(r1);
            container.RowDefinitions.Add(r2);

            StackPanel sp = new StackPanel() { Orientation = Orientation.Horizontal };

            // The logo is drawn in a fixed 100×100 box with Stretch.Fill, so any image is scaled
            // to that square whatever its aspect ratio.
            StackPanel imgSp = new StackPanel() { Width = 100, Height = 100 };
            var imgLogo = new Image
            {
                Stretch = Stretch.Fill,
                StretchDirection = StretchDirection.Both,
            };
            // The logo panel is added only when the stored bytes decode to an image. Otherwise the
            // company text moves to the left edge of the horizontal panel.
            if (LoadImage(CoLogo) != null)
            {
                imgLogo.Source = LoadImage(CoLogo);
                imgSp.Children.Add(imgLogo);
                sp.Children.Add(imgSp);
            }
            else
            {
                imgLogo.Width = 0;
            }

            StackPanel sp1 = new StackPanel() { Margin = new Thickness(10, 2, 0, 2) };
            TextBlock companyName = new TextBlock()
            {
                Text = CoName,
                FontSize = 16,
                FontWeight = FontWeights.Bold
            };
            sp1.Children.Add(companyName);
            string address = CoAddress;
            TextBlock companyAddress = new TextBlock()
            {
                MinHeight = 30,
                TextWrapping = TextWrapping.Wrap,
                Text = address
            };
            sp1.Children.Add(companyAddress);
            TextBlock companyContact = new TextBlock()
            {
                Text = "TEL.:\t" + CoTel + "\nCR:\t" + CoCR + "\nVAT:\t" + CoVAT
            };
            sp1.Children.Add(companyContact);
            sp.Children.Add(sp1);

            Grid.SetColumn(sp, 0);
            Grid.SetRow(sp, 0);
            // The company block is added only when the PrintHeader flag is "1". The title text was
            // already blanked in the same case, but the barcode below is added either way.
            if (MainWindow.PrintHeader == "1")
            {
                container.Children.Add(sp);
            }

            // Only a top edge is drawn. Spanning both columns of the lower row, it forms one
            // horizontal rule between the company block and the customer/invoice details.
            var border = new Border()
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0, 1, 0, 0)
            };
            Grid.SetColumn(border, 0);
            Grid.SetRow(border, 1);
            Grid.SetColumnSpan(border, 2);
            container.Children.Add(border);


            StackPanel customer = new StackPanel() { Margin = new Thickness(0, 10, 0, 10) };
            TextBlock billTo = new TextBlock()
            {
                Text = "Bill To",
                FontWeight = FontWeights.Bold,
            };
            customer.Children.Add(billTo);
            TextBlock customerName = new TextBlock()
            {
                Text = mainPOS[0]["InvCustomerName"].ToString(),
                Margin = new Thickness(10, 0, 0, 0)
            };
            customer.Children.Add(customerName);
            TextBlock customerContact = new TextBlock()
            {
                Text = mainPOS[0]["InvCustomerContact"].ToString(),
                Margin = new Thickness(10, 0, 0, 0)
            };
            customer.Children.Add(customerContact);
            Grid.SetColumn(customer, 0);
            Grid.SetRow(customer, 1);
            container.Children.Add(customer);

            StackPanel spInvDetail = new StackPanel()
            {
                Margin = new Thickness(0, 10, 0, 10)
            };
            // The 150-unit left margin shifts the invoice number and date toward the right side of
            // the right-hand column. The leading newline pushes the number down one line.
            TextBlock invNumber = new TextBlock()
            {
                Margin = new Thickness(150, 0, 0, 0),
                Text = "\nInv#\t" + InvNo,
                FontWeight = FontWeights.Bold
            };
            spInvDetail.Children.Add(invNumber);
            TextBlock invDate = new TextBlock()
            {
                Margin = new Thickness(150, 0, 0, 0),
                Text = string.Format("Date\t{0} at {1}", mainPOS[0]["InvDate"], mainPOS[0]["InvTime"]),
                FontWeight = FontWeights.Bold
            };
            spInvDetail.Children.Add(invDate);
            Grid.SetColumn(spInvDetail, 1);
            Grid.SetRow(spInvDetail, 1);
            container.Children.Add(spInvDetail);

            StackPanel spTitle = new StackPanel()
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            TextBlock invTitle = new TextBlock()
            {
                Text = CoInvTitle,
                FontSize = 20,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.Gray,
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            spTitle.Children.Add(invTitle);
            // Takes the third dash-separated part of the invoice number and wraps it in asterisks.
            // For example, "A-B-123" gives "*123*". An invoice number with fewer than two dashes
            // makes Split(...)[2] throw.
            ContentPresenter barcodePre = new ContentPresenter()
            {
                Margin = new Thickness(0, 10, 0, 0),
                Content = "*" + InvNo.Split('-')[2] + "*",
                ContentTemplate = (DataTemplate)this.FindResource("BarcodeTemplate")
            };
            spTitle.Children.Add(barcodePre);
            Grid.SetColumn(spTitle, 1);
            Grid.SetRow(spTitle, 0);
            container.Children.Add(spTitle);

            return container;
        }

        /// <summary>
        /// Builds the item table for one page's rows. It is an eight-column grid: fixed widths for
        /// every column except Description, which takes the remaining width by star sizing. There
        /// is a 35-unit heading row, a star-sized row of per-column StackPanels filled with one
        /// TextBox per item, and a fixed 80-unit row. Totals are appended only on the last page.
        /// </summary>
        private Grid Body(DataTable dataTable)
        {
            Grid container = new Grid();
            ColumnDefinition c1 = new ColumnDefinition();
            ColumnDefinition c2 = new ColumnDefinition();
            ColumnDefinition c3 = new ColumnDefinition();
            ColumnDefinition c4 = new ColumnDefinition();
            ColumnDefinition c5 = new ColumnDefinition();
            ColumnDefinition c6 = new ColumnDefinition();
            ColumnDefinition c7 = new ColumnDefinition();
            ColumnDefinition c8 = new ColumnDefinition();
            // The fixed columns add up to 30 + 65 × 5 + 100 = 455 units. On A4 (743.7 wide inside
            // the margins) that leaves about 288.7 for Description.
            c1.Width = new GridLength(30);
            c2.Width = new GridLength(65);
            c3.Width = new GridLength(1, GridUnitType.Star);
            c4.Width = new GridLength(65);
            c5.Width = new GridLength(65);
            c6.Width = new GridLength(65);
            c7.Width = new GridLength(65);
            c8.Width = new GridLength(100);
            container.ColumnDefinitions.Add(c1);
            container.ColumnDefinitions.Add(c2);
            container.ColumnDefinitions.Add(c3);
            container.ColumnDefinitions.Add(c4);
            container.ColumnDefinitions.Add(c5);
            container.ColumnDefinitions.Add(c6);
            container.ColumnDefinitions.Add(c7);
            container.ColumnDefinitions.Add(c8);

            RowDefinition r1 = new RowDefinition();
            RowDefinition r2 = new RowDefinition();
            RowDefinition r3 = new RowDefinition();

            r1.Height = new GridLength(35);
            r2.Height = new GridLength(1, GridUnitType.Star);
            r3.Height = new GridLength(80);
            container.RowDefinitions.Add(r1);
            container.RowDefinitions.Add(r2);
            container.RowDefinitions.Add(r3);

            // Each heading draws only its right and bottom border edges, so adjacent cells form
            // single grid lines. Net, the last column, has no right edge because the page border
            // supplies it.
            Label sno = new Label() { Content = "SN", BorderThickness = new Thickness(0, 0, 1, 1) };
            Label code = new Label() { Content = "Code", BorderThickness = new Thickness(0, 0, 1, 1) };
            Label description = new Label() { Content = "Discription", BorderThickness = new Thickness(0, 0, 1, 1) };
            Label qty = new Label() { Content = "Qty", BorderThickness = new Thickness(0, 0, 1, 1) };
            Label price = new Label() { Content = "U.Price", BorderThickness = new Thickness(0, 0, 1, 1) };
            Label discount = new Label() { Content = "Discount", BorderThickness = new Thickness(0, 0, 1, 1) };
            Label tax = new Label() { Content = "Tax", BorderThickness = new Thickness(0, 0, 1, 1) };
            Label net = new Label() { Content = "Net", BorderThickness = new Thickness(0, 0, 0, 1) };

            Grid.SetRow(sno, 0);
            Grid.SetColumn(sno, 0);
            Grid.SetRow(code, 0);
            Grid.SetColumn(code, 1);
            Grid.SetRow(description, 0);
            Grid.SetColumn(description, 2);
            Grid.SetRow(qty, 0);
            Grid.SetColumn(qty, 3);
            Grid.SetRow(price, 0);
            Grid.SetColumn(price, 4);
            Grid.SetRow(discount, 0);
            Grid.SetColumn(discount, 5);
            Grid.SetRow(tax, 0);
            Grid.SetColumn(tax, 6);
            Grid.SetRow(net, 0);
            Grid.SetColumn(net, 7);

            container.Children.Add(sno);
            container.Children.Add(code);
            container.Children.Add(description);
            container.Children.Add(qty);
            container.Children.Add(price);
            container.Children.Add(discount);
            container.Children.Add(tax);
            container.Children.Add(net);

            // This runs while the container holds only the eight labels. After that point, casting
            // each child to Control would fail on the StackPanels added below, so this loop must
            // stay before them.
            foreach (Control control in container.Children)
            {
                if (control is Label)
                {
                    control.BorderBrush = Brushes.Black;
                    control.Background = Brushes.AliceBlue;
                    control.FontWeight = FontWeights.Bold;
                    control.HorizontalContentAlignment = HorizontalAlignment.Center;
                    control.VerticalContentAlignment = VerticalAlignment.Center;
                }
            }


            // Each column gets its own vertical StackPanel in the star row. Item i's cells line up
            // across the columns only because every cell is given the same fixed height of 35.
            StackPanel spSerial = new StackPanel();
            Grid.SetColumn(spSerial, 0);
            Grid.SetRow(spSerial, 1);
            container.Children.Add(spSerial);

            StackPanel spCode = new StackPanel();
            Grid.SetColumn(spCode, 1);
            Grid.SetRow(spCode, 1);
            container.Children.Add(spCode);
            StackPanel spDesc = new StackPanel();
            Grid.SetColumn(spDesc, 2);
            Grid.SetRow(spDesc, 1);
            container.Children.Add(spDesc);
            StackPanel spQty = new StackPanel();
            Grid.SetColumn(spQty, 3);
            Grid.SetRow(spQty, 1);
            container.Children.Add(spQty);
            StackPanel spPrice = new StackPanel();
            Grid.SetColumn(spPrice, 4);
            Grid.SetRow(spPrice, 1);
            container.Children.Add(spPrice);
            StackPanel spDiscount = new StackPanel();
            Grid.SetColumn(spDiscount, 5);
            Grid.SetRow(spDiscount, 1);
            container.Children.Add(spDiscount);
            StackPanel spTax = new StackPanel();
            Grid.SetColumn(spTax, 6);
            Grid.SetRow(spTax, 1);
            container.Children.Add(spTax);
            StackPanel spNet = new StackPanel();
            Grid.SetColumn(spNet, 7);
            Grid.SetRow(spNet, 1);
            container.Children.Add(spNet);

            foreach (DataRow row in dataTable.Rows)
            {
                TextBox tSno = new TextBox()
                {
                    Height = 35,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    BorderThickness = new Thickness(0, 0, 1, 1)
                };
                // Even serial numbers get an AliceBlue background, striping alternate rows.
                // Because serial continues across pages, the stripes don't restart on a new page.
                if (serial % 2 == 0)
                {
                    tSno.Background = Brushes.AliceBlue;
                }
                tSno.Text = serial.ToString();
                spSerial.Children.Add(tSno);
                TextBox tCode = new TextBox()
                {
                    Height = 35,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    BorderThickness = new Thickness(0, 0, 1, 1)
                };
                if (serial % 2 == 0)
                {
                    tCode.Background = Brushes.AliceBlue;
                }
                tCode.Text = row["ItemCode"].ToString();
                spCode.Children.Add(tCode);
                TextBox tDesc = new TextBox()
                {
                    Height = 35,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    BorderThickness = new Thickness(0,0,1,1)
                };
                if (serial % 2 == 0)
                {
                    tDesc.Background = Brushes.AliceBlue;
                }
                // The description cell shows two lines: the item description, then the attribute
                // and size joined by " - ". Both share the 35-unit height.
                tDesc.Text = row["ItemDescription"].ToString() + "\n" + row["ItemAttribute"].ToString()+" - "+row["ItemSize"].ToString();
                spDesc.Children.Add(tDesc);
                TextBox tQty = new TextBox()
                {
                    Height = 35,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    BorderThickness = new Thickness(0, 0, 1, 1)
                };
                if (serial % 2 == 0)
                {
                    tQty.Background = Brushes.AliceBlue;
                }
                tQty.Text = row["ItemQty"].ToString();
                spQty.Children.Add(tQty);
                TextBox tPrice = new TextBox()
                {
                    Height = 35,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    BorderThickness = new Thickness(0, 0, 1, 1)
                };
                if (serial % 2 == 0)
                {
                    tPrice.Background = Brushes.AliceBlue;
                }
                // Money columns parse the stored value as a double and format it with "N2": two
                // decimals and group separators in the current culture. For example, 1234.5 shows
                // as 1,234.50. A value that isn't numeric makes double.Parse throw.
                tPrice.Text = double.Parse(row["ItemPrice"].ToString()).ToString("N2");
                spPrice.Children.Add(tPrice);
                TextBox tDiscount = new TextBox()
                {
                    Height = 35,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    BorderThickness = new Thickness(0, 0, 1, 1)
                };
                if (serial % 2 == 0)
                {
                    tDiscount.Background = Brushes.AliceBlue;
                }
                tDiscount.Text = double.Parse(row["ItemDiscount"].ToString()).ToString("N2");
                spDiscount.Children.Add(tDiscount);
                TextBox tTax = new TextBox()
                {
                    Height = 35,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    BorderThickness = new Thickness(0, 0, 1, 1)
                };
                if (serial % 2 == 0)
                {
                    tTax.Background = Brushes.AliceBlue;
                }
                tTax.Text = double.Parse(row["ItemTax"].ToString()).ToString("N2");
                spTax.Children.Add(tTax);
                TextBox tNet = new TextBox()
                {
                    Height = 35,
                    FontWeight = FontWeights.Bold,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    BorderThickness = new Thickness(0, 0, 0, 1)
                };
                if (serial % 2 == 0)
                {
                    tNet.Background = Brushes.AliceBlue;
                }
                tNet.Text = double.Parse(row["ItemNet"].ToString()).ToString("N2");
                spNet.Children.Add(tNet);

                // Advanced once per item after all eight cells are added, so every cell in a row
                // is striped by the same serial value.
                serial++;
            }

            // The totals row appears only on the final page, below the last item in each column
            // stack. The 4-unit top margin separates it from the item rows. Its values come from
            // the invoice's tblposmain row, not from summing the item rows.
            if (pageNo == ttlPages)
            {
                TextBox tSnoF = new TextBox()
                {
                    Height = 35,
                    Background = Brushes.AliceBlue,
                    BorderThickness = new Thickness(0,1,0,1),
                    Margin = new Thickness(0,4,0,0)
                };
                spSerial.Children.Add(tSnoF);
                TextBox tCodeF = new TextBox()
                {
                    Text = "Total",
                    Background = Brushes.AliceBlue,
                    FontWeight = FontWeights.Bold,
                    BorderThickness = new Thickness(0, 1, 0, 1),
                    Margin = new Thickness(0, 4, 0, 0),
                    Height = 35,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Center
                };
                spCode.Children.Add(tCodeF);
                TextBox tQtyF = new TextBox()
                {
                    Background = Brushes.AliceBlue,
                    Height = 35,
                    BorderThickness = new Thickness(0, 1, 0, 1),
                    Margin = new Thickness(0, 4, 0, 0)
                };
                spQty.Children.Add(tQtyF);
                TextBox tPriceF = new TextBox()
                {
                    Height = 35,
                    Background = Brushes.AliceBlue,
                    BorderThickness = new Thickness(0, 1, 0, 1),
                    Margin = new Thickness(0, 4, 0, 0)
                };
                spPrice.Children.Add(tPriceF);

                // The Description column of the totals row shows the invoice's InvFOP value,
                // wrapped to fit the 35-unit height.
                TextBox tFopF = new TextBox()
                {
                    TextWrapping = TextWrapping.Wrap,
                    Text = mainPOS[0]["InvFOP"].ToString(),
                    Background = Brushes.AliceBlue,
                    FontWeight = FontWeights.Bold,
                    BorderThickness = new Thickness(0, 1, 0, 1),
                    Margin = new Thickness(0, 4, 0, 0),
                    Height = 35,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Left
                };
                spDesc.Children.Add(tFopF);

                TextBox discountF = new TextBox();
                TextBox taxF = new TextBox();
                TextBox netF = new TextBox();
                double invDiscount = double.Parse(mainPOS[0]["InvDiscount"].ToString());
                double invTax = double.Parse(mainPOS[0]["InvTax"].ToString());
                double invNet = double.Parse(mainPOS[0]["InvNet"].ToString());
                discountF.Text = invDiscount.ToString("N2");
                discountF.Height = 35;
                discountF.Background = Brushes.AliceBlue;
                discountF.BorderThickness = new Thickness(1, 1, 0, 1);
                discountF.Margin = new Thickness(0, 4, 0, 0);
                discountF.FontWeight = FontWeights.Bold;
                discountF.VerticalContentAlignment = VerticalAlignment.Center;
                discountF.HorizontalContentAlignment = HorizontalAlignment.Right;
                taxF.Text = invTax.ToString("N2");
                taxF.Background = Brushes.AliceBlue;
                taxF.Height = 35;
                taxF.BorderThickness = new Thickness(1, 1, 0, 1);
                taxF.Margin = new Thickness(0, 4, 0, 0);
                taxF.FontWeight = FontWeights.Bold;
                taxF.VerticalContentAlignment = VerticalAlignment.Center;
                taxF.HorizontalContentAlignment = HorizontalAlignment.Right;
                // Only the net total carries the currency prefix. For example, currency "USD" and
                // net 1500 give "USD 1,500.00".
                netF.Text = MainWindow.Currency + " " + invNet.ToString("N2");
                netF.Background = Brushes.AliceBlue;
                netF.Height = 35;
                netF.BorderThickness = new Thickness(1, 1, 0, 1);
                netF.Margin = new Thickness(0, 4, 0, 0);
                netF.FontWeight = FontWeights.Bold;
                netF.VerticalContentAlignment = VerticalAlignment.Center;
                netF.HorizontalContentAlignment = HorizontalAlignment.Right;
                spDiscount.Children.Add(discountF);
                spTax.Children.Add(taxF);
                spNet.Children.Add(netF);
            }

            return container;
        }

        /// <summary>
        /// Builds the footer as a 2×3 grid with rows split 75:25 and columns of 25, star and 25.
        /// The signature caption, contact line and footer line show only on the last page. The page
        /// counter shows on every page.
        /// </summary>
        private Grid Footer()
        {
            Grid container = new Grid();
            RowDefinition r1 = new RowDefinition();
            RowDefinition r2 = new RowDefinition();
            r1.Height = new GridLength(75, GridUnitType.Star);
            r2.Height = new GridLength(25, GridUnitType.Star);
            container.RowDefinitions.Add(r1);
            container.RowDefinitions.Add(r2);

            ColumnDefinition c1 = new ColumnDefinition();
            ColumnDefinition c2 = new ColumnDefinition();
            ColumnDefinition c3 = new ColumnDefinition();
            c1.Width = new GridLength(25);
            c2.Width = new GridLength(1, GridUnitType.Star);
            c3.Width = new GridLength(25);
            container.ColumnDefinitions.Add(c1);
            container.ColumnDefinitions.Add(c2);
            container.ColumnDefinitions.Add(c3);


            // Spanning all three columns, this shows "Salesman Signature:" followed by the company
            // email and website on the last page only. Other pages get an empty string, so the
            // space stays blank.
            TextBlock signature = new TextBlock()
            {
                Text = pageNo == ttlPages ? "Salesman Signature:\n" + CoEmail + " | " + CoWebsite : "",
                Margin = new Thickness(80, 20, 0, 0),
                FontWeight = FontWeights.Bold
            };
            Grid.SetColumn(signature, 0);
            Grid.SetRow(signature, 0);
            Grid.SetColumnSpan(signature, 3);
            container.Children.Add(signature);

            TextBlock printLine = new TextBlock()
            {
                Text = pageNo == ttlPages ? CoFooterLine : "",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                FontWeight = FontWeights.Bold
            };
            Grid.SetColumn(printLine, 1);
            Grid.SetRow(printLine, 1);
            container.Children.Add(printLine);

            // Shows pageNo/ttlPages, for example "2/3". ttlPages is a whole-valued double, so its
            // ToString prints no decimals.
            TextBlock pageCount = new TextBlock()
            {
                Text = pageNo.ToString() + "/" + ttlPages.ToString(),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            Grid.SetColumn(pageCount, 2);
            Grid.SetRow(pageCount, 1);
            container.Children.Add(pageCount);

            return container;
        }

        /// <summary>
        /// Decodes stored image bytes into a frozen BitmapImage. It returns null for null or empty
        /// data and for any decoding failure, and Header checks for that null.
        /// </summary>
        private static BitmapImage LoadImage(byte[] imageData)
        {
            try
            {
                if (imageData == null || imageData.Length == 0) return null;
                var image = new BitmapImage();
                using (var mem = new MemoryStream(imageData))
                {
                    mem.Position = 0;
                    image.BeginInit();
                    image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // With OnLoad, the image is fully decoded during EndInit. That lets the using
                    // block dispose the stream right after while the bitmap stays usable.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = null;
                    image.StreamSource = mem;
                    image.EndInit();

                }
                // Freezing makes the bitmap read-only, so it can be shared and used from threads
                // other than the one that created it.
                image.Freeze();
                return image;
            }
            catch (Exception)
            {

                return null;
            }
        }


    }
}
