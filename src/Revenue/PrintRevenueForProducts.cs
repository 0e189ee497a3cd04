/*
 * Renders the product revenue rows of a DataGrid as a paged, landscape print preview. Main copies
 * every DgRevenueHeaders row of the source grid into a queue, cuts it into pages of at most 20
 * rows and passes each page to fPage. fPage builds one fixed page with a title, date and subtitle
 * header, a read-only grid and a page-number footer. It defines twelve columns, then drops some
 * when the source grid has 7 or 11 columns, so the printout follows the source layout. header,
 * subTitle and dg must be set before Main, and the page size follows MainWindow.PaperSize.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace EasyInvoice.Revenue
{
    class PrintRevenueForProducts
    {
        /// <summary>
        /// Bold title at the top of every page.
        /// </summary>
        public string header { get; set; }
        /// <summary>
        /// Small third header line under the date, with 5 units of space above it.
        /// </summary>
        public string subTitle { get; set; }
        /// <summary>
        /// Source grid; its items are cast to DgRevenueHeaders, and its column count decides which
        /// printed columns fPage removes.
        /// </summary>
        public DataGrid dg { get; set; }

        /// <summary>
        /// Has the shape of an event handler; sender and e are not read.
        /// </summary>
        public void Main(object sender, EventArgs e)
        {
            Window window = new Window();
            DocumentViewer dv = new DocumentViewer();
            dv.FitToHeight();
            window.Content = dv;

            // An empty source grid ends the method here, so no document or window is produced.
            if (dg.Items.Count < 1)
            {
                return;
            }

            FixedDocument doc = new FixedDocument();

            Queue<DgRevenueHeaders> q = new Queue<DgRevenueHeaders>();

            foreach (DgRevenueHeaders item in dg.Items)
            {
                // All twelve fields are copied into a new object for each row, so paging dequeues
                // copies and not the grid's items.
                q.Enqueue(new DgRevenueHeaders()
                {
                    Month = item.Month
                    , UPC = item.UPC
                    , Description = item.Description
                    , TTLQty = item.TTLQty
                    , TTLPrice = item.TTLPrice
                    , TTLDiscounts = item.TTLDiscounts
                    , TTLTaxes = item.TTLTaxes
                    , TTLNet = item.TTLNet
                    , TTLPYNet = item.TTLPYNet
                    , TTLDiff = item.TTLDiff
                    , TTLPer = item.TTLPer
                    , TTLShare = item.TTLShare

                });
            }


            List<DgRevenueHeaders> pageRows = new List<DgRevenueHeaders>();
            // Twenty rows per page, rounded up: 40 rows give 2 pages, and 41 rows give 3 pages
            // with one row on the last.
            var pages = (int)Math.Ceiling(q.Count / 20.0);
            var pageNo = 1;

            for (int k = 0; k < pages; k++)
            {
                // The same list is refilled for every page; fPage has already copied the previous
                // page's rows into its own grid before this Clear.
                pageRows.Clear();
                //Filling of List
                for (int i = 0; i < 20; i++)
                {
                    // Keeps the final, shorter page from dequeuing an empty queue.
                    if (q.Count > 0)
                    {
                        pageRows.Add(q.Dequeue());
                    }
                }

                // Pages are attached through IAddChild and appended in order, so page k (from 0)
                // holds queue rows 20k to 20k+19.
                PageContent pageContent = new PageContent();
                ((System.Windows.Markup.IAddChild)pageContent).AddChild(fPage(pageRows, pageNo, pages));
                doc.Pages.Add(pageContent);
                pageNo = pageNo + 1;
            }

            dv.Document = doc;

            // Applying the template first lets FindName locate the find toolbar host, which is
            // then hidden.
            dv.ApplyTemplate();
            var toolbarTray = dv.Template.FindName("PART_FindToolBarHost", dv) as ContentControl;
            toolbarTray.Visibility = Visibility.Collapsed;
            window.WindowState = WindowState.Maximized;
            window.Show();
        }

        /// <summary>
        /// Builds one landscape page; the local dg below hides the dg property, which this method
        /// reaches only through this.dg.
        /// </summary>
        private FixedPage fPage(List<DgRevenueHeaders> q, int pageNo, int ttlPages)
        {
            FixedPage page = new FixedPage();

            // These are the portrait A4 and 8.5 by 11 inch sizes in 1/96-inch units, with width
            // and height swapped for landscape.
            if (MainWindow.PaperSize == "A4")
            {
                page.Width = 1122.5;
                page.Height = 793.7;
            }
            else
            {
                page.Width = 1056;
                page.Height = 816;
            }

            Grid pageGrid = new Grid();
            // 25 units on each side, hence the 50 taken from each dimension so the grid fits the
            // page.
            pageGrid.Margin = new Thickness(25);
            pageGrid.HorizontalAlignment = HorizontalAlignment.Center;
            pageGrid.Width = page.Width - 50;
            pageGrid.Height = page.Height - 50;
            pageGrid.Background = Brushes.Transparent;

            //Header height
            RowDefinition r1 = new RowDefinition();
            RowDefinition rMid = new RowDefinition();
            RowDefinition rLast = new RowDefinition();

            // An 80-unit header and a 50-unit footer leave the rest for the rows; on the non-A4
            // size that is 816 − 50 − 130 = 636 units.
            r1.Height = new GridLength(80);
            rMid.Height = new GridLength(1, GridUnitType.Star);
            rLast.Height = new GridLength(50);

            //Rows
            pageGrid.RowDefinitions.Add(r1);
            pageGrid.RowDefinitions.Add(rMid);
            pageGrid.RowDefinitions.Add(rLast);


            //Header
            StackPanel panel = new StackPanel();

            List<TextBlock> lstTxtBlock = new List<TextBlock>();
            lstTxtBlock.Add(new TextBlock() { Text = header, FontSize = 18, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center });
            // The date the preview is built, as day, abbreviated month name and four-digit year.
            lstTxtBlock.Add(new TextBlock() { Text = DateTime.Now.ToString("dd-MMM-yyyy"), FontSize = 16, TextAlignment = TextAlignment.Center });
            lstTxtBlock.Add(new TextBlock() { Text = subTitle, FontSize = 11, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 5, 0, 0) });

            foreach (var item in lstTxtBlock)
            {
                panel.Children.Add(item);
            }

            Grid.SetRow(panel, 0);
            pageGrid.Children.Add(panel);

            DataGrid dg = new DataGrid();
            dg.AutoGenerateColumns = false;
            dg.IsReadOnly = true;


            List<DataGridTextColumn> lstColHeaders = new List<DataGridTextColumn>();
            lstColHeaders.Clear();

            // Star widths split the grid width by weight: UPC gets 1.5 parts and Description 2,
            // against 1 for each other column, or 13.5 parts with all twelve columns.
            lstColHeaders.Add(new DataGridTextColumn() { Header = "Month", Binding = new Binding("Month"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            lstColHeaders.Add(new DataGridTextColumn() { Header = "UPC", Binding = new Binding("UPC"), Width = new DataGridLength(1.5, DataGridLengthUnitType.Star) });
            lstColHeaders.Add(new DataGridTextColumn() { Header = "Description", Binding = new Binding("Description"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
            // TTLQty has no StringFormat, so it prints in the value's default text form.
            lstColHeaders.Add(new DataGridTextColumn() { Header = "TTL Qty", Binding = new Binding("TTLQty"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            lstColHeaders.Add(new DataGridTextColumn() { Header = "TTL Price", Binding = new Binding("TTLPrice") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            lstColHeaders.Add(new DataGridTextColumn() { Header = "TTL Discount", Binding = new Binding("TTLDiscounts") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            lstColHeaders.Add(new DataGridTextColumn() { Header = "TTL Tax", Binding = new Binding("TTLTaxes") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            lstColHeaders.Add(new DataGridTextColumn() { Header = "TTL Income", Binding = new Binding("TTLNet") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            lstColHeaders.Add(new DataGridTextColumn() { Header = "TTL PY Income", Binding = new Binding("TTLPYNet") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            lstColHeaders.Add(new DataGridTextColumn() { Header = "Diff.", Binding = new Binding("TTLDiff") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            // The P format multiplies by 100 and adds the current culture's percent sign, with two
            // decimals by default, so 0.25 shows as twenty-five percent.
            lstColHeaders.Add(new DataGridTextColumn() { Header = "%", Binding = new Binding("TTLPer") { StringFormat = "P" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            lstColHeaders.Add(new DataGridTextColumn() { Header = "Item Share", Binding = new Binding("TTLShare") { StringFormat = "P" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });


            //Set style to columns
            for (var i = 3; i < lstColHeaders.Count; i++)
            {
                // The loop starts at index 3, so Month, UPC and Description keep the default
                // style, and TTL Qty onward gets DG_CellStyle.
                var resourceDictionary = (ResourceDictionary)Application.LoadComponent(new Uri("/Dictionaries/DataGridDictionary.xaml", UriKind.Relative));
                lstColHeaders[i].CellStyle = (Style)resourceDictionary["DG_CellStyle"];
            }

            for (var i = 0; i < lstColHeaders.Count; i++)
            {
                dg.Columns.Add(lstColHeaders[i]);
            }

            //Bind Datagrid
            foreach (var item in q)
            {
                // Copies the rows again, so this page's grid keeps them after Main clears
                // pageRows.
                dg.Items.Add(new DgRevenueHeaders()
                {
                    Month = item.Month
                    , UPC = item.UPC
                    , Description = item.Description
                    , TTLQty = item.TTLQty
                    , TTLPrice = item.TTLPrice
                    , TTLDiscounts = item.TTLDiscounts
                    , TTLTaxes = item.TTLTaxes
                    , TTLNet = item.TTLNet
                    , TTLPYNet = item.TTLPYNet
                    , TTLDiff = item.TTLDiff
                    , TTLPer = item.TTLPer
                    , TTLShare = item.TTLShare

                });
            }

            // Checks the source grid's column count, not this page's. For 7, indexes are removed
            // from highest down so earlier positions do not shift: Item Share, %, Diff., TTL PY
            // Income, then Month, leaving UPC through TTL Income, which is 7 columns.
            if (this.dg.Columns.Count == 7)
            {
                dg.Columns.RemoveAt(11);
                dg.Columns.RemoveAt(10);
                dg.Columns.RemoveAt(9);
                dg.Columns.RemoveAt(8);
                dg.Columns.RemoveAt(0);
            }

            // With 11 source columns only Month is dropped, leaving 11; any other count keeps all
            // twelve.
            if (this.dg.Columns.Count == 11)
            {
                dg.Columns.RemoveAt(0);
            }

            Grid.SetRow(dg, 1);
            pageGrid.Children.Add(dg);

            //Footer
            TextBlock footer = new TextBlock();
            // Page label such as "1 / 4".
            footer.Text = string.Format("{0} / {1}", pageNo, ttlPages);
            footer.TextAlignment = TextAlignment.Center;
            footer.VerticalAlignment = VerticalAlignment.Center;
            footer.FontSize = 12;

            Grid.SetRow(footer, 2);
            pageGrid.Children.Add(footer);
            page.Children.Add(pageGrid);

            return page;
        }
    }
}
