/*
 * Renders the revenue rows of a DataGrid as a paged print preview. Main copies every row of the
 * source grid into a queue, cuts it into pages of at most 35 rows and passes each page to fPage.
 * fPage lays out one fixed page with a title and date header, a read-only grid of those rows and a
 * page-number footer. The pages are gathered into a FixedDocument and shown in a DocumentViewer
 * inside a new maximized window. header and dg must be set before Main runs, and the page size
 * follows MainWindow.PaperSize.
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
    class PrintRevenue
    {
        /// <summary>
        /// Title text printed in bold at the top of every page.
        /// </summary>
        public string header { get; set; }
        /// <summary>
        /// Source grid; each of its items is cast to Revenue in Main.
        /// </summary>
        public DataGrid dg { get; set; }

        /// <summary>
        /// Has the shape of an event handler, but sender and e are never read.
        /// </summary>
        public void Main(object sender, EventArgs e)
        {
            Window window = new Window();
            DocumentViewer dv = new DocumentViewer();
            dv.FitToHeight();
            window.Content = dv;

            // An empty source grid ends the method here, before any document is built, so no
            // window is shown.
            if (dg.Items.Count < 1)
            {
                return;
            }

            FixedDocument doc = new FixedDocument();
            Queue<Revenue> q = new Queue<Revenue>();


            foreach (Revenue item in dg.Items)
            {
                // Each row's nine fields are copied into a newly built Revenue, so paging dequeues
                // copies rather than the grid's own items.
                q.Enqueue(new Revenue()
                {
                    Period = item.Period
                    , TotalSales = item.TotalSales
                    , TotalCost = item.TotalCost
                    , TotalDiscounts = item.TotalDiscounts
                    , TotalTaxes = item.TotalTaxes
                    , TotalRevenue = item.TotalRevenue
                    , TotalPYRevenue = item.TotalPYRevenue
                    , TotalDifferences = item.TotalDifferences
                    , TotalVariance = item.TotalVariance
                });
            }


            List<Revenue> pageRows = new List<Revenue>();
            // The page count rounds up so a partial last page is kept: 70 rows give 2 pages, and
            // 71 rows give 3 pages with one row on the last.
            var pages = (int)Math.Ceiling(q.Count / 35.0);
            var pageNo = 1;

            for (int k = 0; k < pages; k++)
            {
                // One list is reused for every page; fPage copies the rows into its own grid
                // before the list is cleared for the next page.
                pageRows.Clear();
                //Filling of List
                for (int i = 0; i < 35; i++)
                {
                    // This guard stops the last, shorter page from dequeuing an empty queue, which
                    // would throw.
                    if (q.Count > 0)
                    {
                        pageRows.Add(q.Dequeue());
                    }
                }

                // The page from fPage is attached through IAddChild and then appended to the
                // document, so pages keep queue order.
                PageContent pageContent = new PageContent();
                ((System.Windows.Markup.IAddChild)pageContent).AddChild(fPage(pageRows, pageNo, pages));
                doc.Pages.Add(pageContent);
                pageNo = pageNo + 1;
            }

            dv.Document = doc;

            // The template has to be applied first, or FindName cannot locate the named part
            // inside it.
            dv.ApplyTemplate();
            // Hides the viewer's find toolbar host, looked up by its template part name.
            var toolbarTray = dv.Template.FindName("PART_FindToolBarHost", dv) as ContentControl;
            toolbarTray.Visibility = Visibility.Collapsed;
            window.WindowState = WindowState.Maximized;
            window.Show();
        }

        /// <summary>
        /// Builds one page from the given rows; pageNo and ttlPages are used only for the footer
        /// text.
        /// </summary>
        private FixedPage fPage(List<Revenue> q, int pageNo, int ttlPages)
        {
            FixedPage page = new FixedPage();

            // Sizes are in WPF units of 1/96 inch: 793.7 by 1122.5 is portrait A4 (210 by 297 mm),
            // and any other PaperSize value gets 816 by 1056, which is 8.5 by 11 inches.
            if (MainWindow.PaperSize == "A4")
            {
                page.Width = 793.7;
                page.Height = 1122.5;
            }
            else
            {
                page.Width = 816;
                page.Height = 1056;
            }

            Grid pageGrid = new Grid();
            // A 25-unit margin on every side, together with the 50 subtracted from each dimension
            // below, keeps the grid inside the page.
            pageGrid.Margin = new Thickness(25);
            pageGrid.HorizontalAlignment = HorizontalAlignment.Center;
            pageGrid.Width = page.Width - 50;
            pageGrid.Height = page.Height - 50;
            pageGrid.Background = Brushes.Transparent;

            //Header height
            RowDefinition r1 = new RowDefinition();
            RowDefinition rMid = new RowDefinition();
            RowDefinition rLast = new RowDefinition();

            // The header gets 80 units, the footer 50 and the row grid the rest; on A4 that is
            // 1122.5 − 50 − 130 = 942.5 units.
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
            // Shows the date the preview is built, not a date taken from the data.
            lstTxtBlock.Add(new TextBlock() { Text = DateTime.Now.ToString("dd-MMM-yyyy"), FontSize = 16, TextAlignment = TextAlignment.Center });

            foreach (var item in lstTxtBlock)
            {
                panel.Children.Add(item);
            }

            Grid.SetRow(panel, 0);
            pageGrid.Children.Add(panel);


            // This local grid hides the dg property inside this method and holds only this page's
            // rows.
            DataGrid dg = new DataGrid();
            dg.AutoGenerateColumns = false;
            dg.IsReadOnly = true;


            Style s = new Style();
            s.Setters.Add(new Setter() { Property = TextBlock.TextAlignmentProperty, Value = TextAlignment.Center });


            List<DataGridTextColumn> lstColHeaders = new List<DataGridTextColumn>();
            lstColHeaders.Add(new DataGridTextColumn() { Header = "Period", Binding = new Binding("Period"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            // N2 prints two decimals with group separators in the current culture.
            lstColHeaders.Add(new DataGridTextColumn() { Header = "Total Sales", Binding = new Binding("TotalSales") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            lstColHeaders.Add(new DataGridTextColumn() { Header = "Total Cost", Binding = new Binding("TotalCost") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            lstColHeaders.Add(new DataGridTextColumn() { Header = "Discounts", Binding = new Binding("TotalDiscounts") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            lstColHeaders.Add(new DataGridTextColumn() { Header = "Taxes", Binding = new Binding("TotalTaxes") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            lstColHeaders.Add(new DataGridTextColumn() { Header = "Revenue", Binding = new Binding("TotalRevenue") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            lstColHeaders.Add(new DataGridTextColumn() { Header = "PY Revenue", Binding = new Binding("TotalPYRevenue") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            lstColHeaders.Add(new DataGridTextColumn() { Header = "Difference", Binding = new Binding("TotalDifferences") { StringFormat = "N2" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            // The 0.00% format multiplies by 100 first, so a variance of 0.1234 prints as 12.34%.
            lstColHeaders.Add(new DataGridTextColumn() { Header = "%", Binding = new Binding("TotalVariance") { StringFormat = "0.00%" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });

            //Set style to columns
            for (var i = 1; i < lstColHeaders.Count; i++)
            {
                // The loop starts at index 1, so every column except Period gets DG_CellStyle from
                // the DataGrid dictionary.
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
                // The rows are copied again here, so this page's grid keeps its items after Main
                // clears and refills pageRows.
                dg.Items.Add(new Revenue()
                {
                    Period = item.Period
                    , TotalSales = item.TotalSales
                    , TotalCost = item.TotalCost
                    , TotalDiscounts = item.TotalDiscounts
                    , TotalTaxes = item.TotalTaxes
                    , TotalRevenue = item.TotalRevenue
                    , TotalPYRevenue = item.TotalPYRevenue
                    , TotalDifferences = item.TotalDifferences
                    , TotalVariance = item.TotalVariance
                });
            }

            Grid.SetRow(dg, 1);
            pageGrid.Children.Add(dg);

            //Footer
            TextBlock footer = new TextBlock();
            // Footer text reads like "2 / 3" for the second of three pages.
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
