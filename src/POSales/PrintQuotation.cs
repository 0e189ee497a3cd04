/*
 * Builds a paged print preview of a quotation from the rows of an on-screen DataGrid and shows it
 * in a maximized window holding a DocumentViewer. Print stores the page size, customer and totals
 * in static fields, splits the grid's items into fixed-size chunks, and passes a styled copy of
 * the grid for each chunk to fixedPage. fixedPage lays out a page from StackHeader, the chunk,
 * StackFooter and a page counter, and all of these read the static fields. They therefore give
 * correct output only while Print's loop is running and has set currentpage. Company details and
 * the logo come from the tblcompany table.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EasyInvoice.POSales
{
    static class PrintQuotation
    {
        /// <summary>
        /// Layout heights are in device-independent units. pageWidth, pageHeight and gridHeight are
        /// overwritten by each Print call before they are used.
        /// </summary>
        private static double headerHeight = 200, footerHeight = 240, pageWidth = 0, pageHeight = 0, gridHeight = 100;
        /// <summary>
        /// currentpage is the 1-based page being built and pagenumbers is the total. fixedPage
        /// prints them as "current/total", and StackFooter compares them to find the last page.
        /// </summary>
        private static int currentpage = 1, pagenumbers = 1;
        private static string Customer;
        /// <summary>
        /// StackFooter reads Totals at indexes 0 to 3 (discounts, taxes, net price, optional note),
        /// so the array passed to Print needs at least four entries.
        /// </summary>
        private static string[] Totals;

        public static void Print(string customer, DataGrid grid, string[] totals)
        {
            Window window = new Window();
            DocumentViewer viewer = new DocumentViewer();
            viewer.FitToHeight();
            window.Content = viewer;
            // A4 at 96 units per inch is about 793.7 by 1122.5. Any other setting falls back to
            // 816 by 1056, which is 8.5 by 11 inches.
            if (MainWindow.PaperSize == "A4")
            {
                pageWidth = 793.70;
                pageHeight = 1122.5;
            }
            else
            {
                pageWidth = 816;
                pageHeight = 1056;
            }
            Customer = customer;
            Totals = totals;

            // i indexes the source grid's items and carries over between pages, so each page
            // continues where the previous one stopped.
            int i = 0; currentpage = 1;
            // Rows per page are the space left after the header, the footer and 180 further units,
            // divided by the 22-unit row height and rounded up. For A4, 1122.5 - 200 - 240 - 180 =
            // 502.5 and 502.5 / 22 = 22.8, giving 23 rows; 50 items then give ceil(50 / 23) = 3
            // pages. With no items, pagenumbers is 0 and no pages are built.
            gridHeight = pageHeight - headerHeight - footerHeight - 180;
            double rows = Math.Ceiling(gridHeight / 22);
            pagenumbers = (int)Math.Ceiling(grid.Items.Count / rows);

            FixedDocument document = new FixedDocument();
            for (int ii = 0; ii < pagenumbers; ii++)
            {
                DataGrid dataGr = new DataGrid();
                dataGr.Width = pageWidth - 50;
                dataGr.Margin = new Thickness(0, 10, 0, 10);
                dataGr.BorderBrush = Brushes.Black;
                dataGr.Background = Brushes.White;
                dataGr.BorderThickness = new Thickness(1);
                dataGr.HorizontalAlignment = HorizontalAlignment.Center;
                dataGr.AutoGenerateColumns = false;
                dataGr.AlternatingRowBackground = Brushes.WhiteSmoke;
                dataGr.AlternationCount = 1;
                dataGr.RowHeight = 22;
                dataGr.RowHeaderWidth = 0;
                dataGr.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                dataGr.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                Style hStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
                hStyle.Setters.Add(new Setter(Control.FontSizeProperty, 12.0));
                hStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
                hStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0.5, 0, 2)));
                hStyle.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.WhiteSmoke));
                hStyle.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.Black));
                hStyle.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.SemiBold));
                dataGr.ColumnHeaderStyle = hStyle;
                Style rStyle = new Style(typeof(DataGridRow));
                rStyle.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.White));
                rStyle.Setters.Add(new Setter(Control.FontSizeProperty, 11.0));
                rStyle.Setters.Add(new Setter(Control.HeightProperty, 22.0));
                dataGr.RowStyle = rStyle;

                DataGrid resultDataGrid = new DataGrid();
                resultDataGrid.AutoGenerateColumns = false;

                Style rightTextStyle = new Style();
                rightTextStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
                // Copies only text columns whose header is one of the seven listed names, in their
                // source-grid order. Each copy reuses the source column's binding, so it shows the
                // same values as the source grid.
                for (int j = 0; j < grid.Columns.Count; j++)
                {
                    if (grid.Columns[j].GetType() == typeof(DataGridTextColumn))
                    {
                        DataGridTextColumn column = (DataGridTextColumn)grid.Columns[j];
                        if ((string)column.Header == "Code" || (string)column.Header == "Description" || (string)column.Header == "Qty" || (string)column.Header == "U.Price" || (string)column.Header == "Discount" || (string)column.Header == "Tax" || (string)column.Header == "Net Price")
                        {
                            dataGr.Columns.Add(new DataGridTextColumn()
                            {
                                Header = column.Header,
                                Binding = column.Binding
                            });
                        }
                    }
                }

                // The widths below address columns 0 to 6 by position, so the source grid must
                // supply all seven matching columns or indexing throws. The fractions (0.10, 0.40
                // and five times 0.10) add up to the full grid width, and columns 2 to 6 are
                // right-aligned.
                dataGr.Columns[0].Width = dataGr.Width * 0.10;
                dataGr.Columns[1].Width = dataGr.Width * 0.40;
                dataGr.Columns[2].Width = dataGr.Width * 0.10;
                dataGr.Columns[2].CellStyle = rightTextStyle;
                dataGr.Columns[3].Width = dataGr.Width * 0.10;
                dataGr.Columns[3].CellStyle = rightTextStyle;
                dataGr.Columns[4].Width = dataGr.Width * 0.10;
                dataGr.Columns[4].CellStyle = rightTextStyle;
                dataGr.Columns[5].Width = dataGr.Width * 0.10;
                dataGr.Columns[5].CellStyle = rightTextStyle;
                dataGr.Columns[6].Width = dataGr.Width * 0.10;
                dataGr.Columns[6].CellStyle = rightTextStyle;

                // Takes up to rows items. i still advances past the end of the items, but the
                // check stops adding, so the last page may hold fewer rows.
                for (int j = 0; j < rows; j++)
                {
                    if (i < grid.Items.Count)
                    {
                        dataGr.Items.Add(grid.Items[i]);
                    }
                    i++;
                }

                // fixedPage reads currentpage, so it must run before the increment below; the
                // first page is labelled 1/N.
                PageContent pageContent = new PageContent();
                ((IAddChild)pageContent).AddChild(fixedPage(dataGr));
                document.Pages.Add(pageContent);
                currentpage++;
            }
            try
            {
                // ApplyTemplate has to run before FindName so the viewer's template parts exist;
                // the find toolbar is then hidden. Any exception here is shown in a message box,
                // and the window is not opened.
                viewer.Document = document;
                viewer.ApplyTemplate();
                ((ContentControl)viewer.Template.FindName("PART_FindToolBarHost", viewer)).Visibility = Visibility.Collapsed;
                window.WindowState = WindowState.Maximized;
                window.Show();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Lays out one page as a four-row grid: the header sized to its content, the item grid in
        /// gridHeight plus 48, the footer in footerHeight, and 24 units for the page counter. On
        /// every page but the last, StackFooter returns null and row 2 stays empty, so the counter
        /// stays at the same position.
        /// </summary>
        private static FixedPage fixedPage(DataGrid dataGr)
        {
            FixedPage page = new FixedPage();
            page.Width = pageWidth;
            page.Height = pageHeight;
            TextBlock pageNums = new TextBlock();
            pageNums.Height = 22;
            pageNums.Text = string.Format("{0}/{1}", currentpage, pagenumbers);
            pageNums.TextAlignment = TextAlignment.Right;
            pageNums.Margin = new Thickness(0, 10, 40, 0);

            Grid grid = new Grid();
            grid.Width = pageWidth - 25;
            grid.Margin = new Thickness(10, 25, 10, 10);

            RowDefinition r0 = new RowDefinition();
            RowDefinition r1 = new RowDefinition();
            RowDefinition r2 = new RowDefinition();
            RowDefinition r3 = new RowDefinition();
            r0.Height = new GridLength(1, GridUnitType.Auto);
            r1.Height = new GridLength(gridHeight + 48);
            r2.Height = new GridLength(footerHeight);
            r3.Height = new GridLength(24);
            grid.RowDefinitions.Add(r0);
            grid.RowDefinitions.Add(r1);
            grid.RowDefinitions.Add(r2);
            grid.RowDefinitions.Add(r3);
            Grid.SetRow(dataGr, 1);
            Grid.SetRow(pageNums, 3);
            grid.Children.Add(StackHeader());
            grid.Children.Add(dataGr);
            StackPanel footer = StackFooter();
            if (footer != null)
                grid.Children.Add(footer);
            grid.Children.Add(pageNums);
            page.Children.Add(grid);

            return page;
        }

        /// <summary>
        /// Takes the logo from the tblcompany row with CoID 1, and the name and contact lines from
        /// the row chosen by the DefaultBranch setting (1 when that setting is empty). Each of
        /// those rows must exist, because the code indexes the first match directly. A non-numeric
        /// DefaultBranch makes int.Parse throw. The database is queried again for every page.
        /// </summary>
        public static StackPanel StackHeader()
        {
            StackPanel panel = new StackPanel();
            // Create Company Info Section (Logo + Details + Header)
            StackPanel stackComp = new StackPanel();
            stackComp.Orientation = Orientation.Horizontal;
            DataTable db = dbSqlite.ExecuteReader("SELECT * FROM tblcompany;");
            DataRow[] dbCompTable = db.Select("CoID = 1");
            // LOGO
            StackPanel stackLogo = new StackPanel();
            stackLogo.Width = 100;
            stackLogo.Height = 100;
            Image imgCompLogo = new Image();
            imgCompLogo.Stretch = Stretch.Fill;
            imgCompLogo.StretchDirection = StretchDirection.Both;
            // The logo panel is added only when CoLogo has data; without a logo, the details start
            // at the left edge.
            if (dbCompTable[0]["CoLogo"] != DBNull.Value)
            {
                byte[] imageData = (byte[])dbCompTable[0]["CoLogo"];
                imgCompLogo.Source = LoadImage(imageData);
                stackLogo.Children.Add(imgCompLogo);
                stackComp.Children.Add(stackLogo);
            } else imgCompLogo.Width = 0;
            // Company details
            int coID = !string.IsNullOrEmpty(Properties.Settings.Default.DefaultBranch) ? int.Parse(Properties.Settings.Default.DefaultBranch) : 1;
            DataRow[] dbTable = db.Select(string.Format("CoID = {0}", coID));
            StackPanel stackCompDetails = new StackPanel();
            stackCompDetails.Width = 400;
            stackCompDetails.Margin = new Thickness(25, 0, 0, 0);
            TextBlock txtName = new TextBlock();
            TextBlock txtAddress = new TextBlock();
            TextBlock txtTel = new TextBlock();
            TextBlock txtCr = new TextBlock();
            TextBlock txtVAT = new TextBlock();
            TextBlock txtEmail = new TextBlock();
            txtName.FontWeight = FontWeights.Bold;
            txtName.FontSize = 14;
            txtName.Text = dbTable[0]["CoName"].ToString();
            txtAddress.Text = dbTable[0]["CoAddress"].ToString();
            txtTel.Text = "TEL\t" + dbTable[0]["CoTel"].ToString();
            txtCr.Text = "CR\t" + dbTable[0]["CoCr"].ToString();
            txtVAT.Text = "VAT No.\t" + dbTable[0]["CoVAT"].ToString();
            txtEmail.Text = "Email\t" + dbTable[0]["CoEmail"].ToString();
            stackCompDetails.Children.Add(txtName);
            stackCompDetails.Children.Add(txtAddress);
            stackCompDetails.Children.Add(txtTel);
            stackCompDetails.Children.Add(txtCr);
            stackCompDetails.Children.Add(txtVAT);
            stackCompDetails.Children.Add(txtEmail);
            stackComp.Children.Add(stackCompDetails);
            TextBlock txtInv = new TextBlock();
            txtInv.Text = "Quotation";
            txtInv.FontSize = 24;
            txtInv.FontWeight = FontWeights.Bold;
            txtInv.VerticalAlignment = VerticalAlignment.Center;
            txtInv.TextAlignment = TextAlignment.Right;
            txtInv.Margin = new Thickness(0, 0, 20, 0);
            stackComp.Children.Add(txtInv);

            panel.Children.Add(stackComp);

            Border brd = new Border();
            brd.Width = 750;
            brd.BorderThickness = new Thickness(0, 0, 0, 2);
            brd.BorderBrush = Brushes.Black;
            brd.Margin = new Thickness(0, 10, 0, 10);
            brd.Height = 1;
            panel.Children.Add(brd);

            TextBlock txtCustomer = new TextBlock();
            txtCustomer.Margin = new Thickness(25, 5, 0, 25);
            txtCustomer.FontWeight = FontWeights.Bold;
            txtCustomer.Text = "Bill To:";
            // Customer is split on '|'. With two or more parts, the first two are shown on two
            // lines; otherwise only the first part is shown. For "Name|Phone" the block shows the
            // name, then the phone on the next line. An empty Customer leaves only the label.
            if (!string.IsNullOrEmpty(Customer))
            {
                string[] customerParts = Customer.Split('|');
                txtCustomer.Text = customerParts.Length > 1 ? "Bill To:\t\t" + customerParts[0] + "\n\t\t" + customerParts[1] : "Bill To:\t\t" + customerParts[0];
            }
            // The printed date is taken as each page is built and uses the current culture's
            // default format.
            txtCustomer.Text = txtCustomer.Text + "\nPrinted Date:\t" + DateTime.Now.ToString();
            panel.Children.Add(txtCustomer);

            Grid.SetRow(panel, 0);
            return panel;
        }

        /// <summary>
        /// Discounts and taxes are prefixed with MainWindow.Currency; the net price is not. The
        /// note block appears only when Totals[3] is non-empty.
        /// </summary>
        public static StackPanel StackFooter()
        {
            if (currentpage == pagenumbers)
            {
                StackPanel panel = new StackPanel();
                panel.Margin = new Thickness(25, 15, 10, 10);
                TextBlock textBlock = new TextBlock();
                textBlock.FontSize = 12;
                textBlock.LineHeight = 25;
                string sign = MainWindow.Currency;
                textBlock.Text = "Total Discounts\t\t" + sign + " " + Totals[0] + "\nTotal Taxes\t\t" + sign + " " + Totals[1] + "\nNet Price\t\t" + Totals[2];
                textBlock.FontWeight = FontWeights.Bold;
                panel.Children.Add(textBlock);
                if (!string.IsNullOrEmpty(Totals[3]))
                {
                    TextBlock note = new TextBlock();
                    note.Text = "\nNote:";
                    note.FontWeight = FontWeights.Bold;
                    panel.Children.Add(note);
                    TextBlock noteText = new TextBlock();
                    noteText.Text = "\n" + Totals[3];
                    noteText.TextWrapping = TextWrapping.Wrap;
                    panel.Children.Add(noteText);
                }
                Grid.SetRow(panel, 2);
                return panel;
            }
            return null;
        }

        /// <summary>
        /// OnLoad caching makes EndInit read the whole stream, so the MemoryStream can be disposed
        /// straight after. Freeze makes the image read-only and usable from other threads. Any
        /// decoding error returns null, which leaves the logo blank.
        /// </summary>
        private static BitmapImage LoadImage(byte[] imageData)
        {
            try
            {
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
