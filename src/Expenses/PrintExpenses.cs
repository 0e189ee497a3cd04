/*
 * Builds a paginated print preview of an expense list whose source grid is bound to DataRowView
 * rows. Main reads the ReportDate, ExpenseCode, BusinessPurpose, Status and TotalCost columns of
 * each row into an Expenses object and splits the queue into pages of up to 35. fPage turns each
 * group into a FixedPage with a heading, a six-column table and a footer holding the totals and
 * the page counter. The FixedDocument is then shown maximized in a DocumentViewer without its find
 * toolbar. header and Totals are read on every page; paper size follows MainWindow.PaperSize.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace EasyInvoice.Expenses
{
    class PrintExpenses
    {
        public string header { get; set; }
        /// <summary>
        /// Index 0 is shown as the item count and index 1 as the total cost; both are needed.
        /// </summary>
        public string[] Totals { get; set; }
        public DataGrid dg { get; set; }
        /// <summary>
        /// Attachable as an event handler; sender and e are ignored.
        /// </summary>
        public void Main(object sender, EventArgs e)
        {
            Window window = new Window();
            DocumentViewer documentViewer = new DocumentViewer();
            documentViewer.FitToHeight();
            window.Content = documentViewer;

            // An empty grid ends here, with no window shown.
            if (dg.Items.Count < 1) return;

            FixedDocument fixedDoc = new FixedDocument();
            Queue<Expenses> queue = new Queue<Expenses>();

            // Each item must be a DataRowView, and every named column must exist in its row or the
            // indexer throws; ToString turns DBNull values into empty text.
            foreach (DataRowView item in dg.Items)
            {
                queue.Enqueue(new Expenses
                {
                    ReportDate = item.Row["ReportDate"].ToString(),
                    ExpenseCode = item.Row["ExpenseCode"].ToString(),
                    Purpose = item.Row["BusinessPurpose"].ToString(),
                    Status = item.Row["Status"].ToString(),
                    Cost = item.Row["TotalCost"].ToString()
                });
            }

            List<Expenses> list = new List<Expenses>();
            // Worked example: 35 rows give exactly 1 page, while 36 give ceil(1.03) = 2 pages, the
            // second holding 1 row.
            double totalPages = Math.Ceiling(queue.Count / 35.00);
            int pageNo = 1;
            for (int i = 0; i < totalPages; i++)
            {
                // Clearing and refilling the same list works because fPage copies each entry into
                // a new Expenses object.
                list.Clear();

                // Fewer than 35 rows are taken once the queue is empty, which only happens on the
                // last page.
                for (int j = 0; j < 35; j++)
                {
                    if (queue.Count > 0)
                    {
                        list.Add(queue.Dequeue());
                    }
                }

                PageContent page = new PageContent();
                ((IAddChild)page).AddChild(fPage(list, pageNo, (int)totalPages));
                fixedDoc.Pages.Add(page);

                pageNo++;
            }

            documentViewer.Document = fixedDoc;

            // Hide document find toolbar
            documentViewer.ApplyTemplate();
            (documentViewer.Template.FindName("PART_FindToolBarHost", documentViewer) as ContentControl).Visibility = Visibility.Collapsed;

            window.WindowState = WindowState.Maximized;
            window.Show();
        }

        /// <summary>
        /// Builds one page: row 0 holds the title and print date, row 1 the table of this page's
        /// rows, and row 2 the totals and page counter.
        /// </summary>
        private FixedPage fPage(List<Expenses> q, int pageNo, int ttlPages)
        {
            //page size
            FixedPage fpageContent = new FixedPage();
            // WPF units are 1/96 inch: "A4" gives 210 x 297 mm, and any other value gives US
            // Letter, 8.5 x 11 inches.
            if (MainWindow.PaperSize == "A4")
            {
                fpageContent.Width = 793.7;
                fpageContent.Height = 1122.5;
            }
            else
            {
                fpageContent.Width = 816;
                fpageContent.Height = 1056;
            }

            Grid grid = new Grid();
            grid.Margin = new Thickness(25.00);
            grid.HorizontalAlignment = HorizontalAlignment.Center;
            // The margin is 25 on each side, hence the 50 subtracted from each dimension.
            grid.Width = fpageContent.Width - 50;
            grid.Height = fpageContent.Height - 50;
            grid.Background = Brushes.Transparent;

            RowDefinition RowOne = new RowDefinition();
            RowDefinition RowTwo = new RowDefinition();
            RowDefinition RowThree = new RowDefinition();

            // The top row is only 70 high because it holds only the title and date.
            RowOne.Height = new GridLength(70);
            RowTwo.Height = new GridLength(1, GridUnitType.Star);
            RowThree.Height = new GridLength(80);

            grid.RowDefinitions.Add(RowOne);
            grid.RowDefinitions.Add(RowTwo);
            grid.RowDefinitions.Add(RowThree);

            StackPanel panelHeading = new StackPanel();
            //style header
            List<TextBlock> block = new List<TextBlock>();
            block.Add(new TextBlock() { Text = header, FontSize = 18, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center });
            // This is the date the preview is generated.
            block.Add(new TextBlock() { Text = (DateTime.Now).ToString("dd-MMM-yyyy"), FontSize = 16, TextAlignment = TextAlignment.Center });

            foreach (TextBlock txt in block)
            {
                panelHeading.Children.Add(txt);
            }

            Grid.SetRow(panelHeading, 0);
            grid.Children.Add(panelHeading);


            // Row 2: 
            // - DataGrid:
            // DataGrid
            DataGrid dg = new DataGrid();
            dg.AutoGenerateColumns = false;
            dg.IsReadOnly = true;

            List<DataGridTextColumn> col = new List<DataGridTextColumn>();
            col.Add(new DataGridTextColumn() { Header = "SN", Binding = new Binding("SN"), Width = 35 });
            col.Add(new DataGridTextColumn() { Header = "Report Date", Binding = new Binding("ReportDate"), Width = 90 });
            col.Add(new DataGridTextColumn() { Header = "Expense Code", Binding = new Binding("ExpenseCode"), Width = 120 });
            col.Add(new DataGridTextColumn() { Header = "Business Purpose", Binding = new Binding("Purpose"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn() { Header = "Status", Binding = new Binding("Status"), Width = 80 });
            col.Add(new DataGridTextColumn() { Header = "Cost", Binding = new Binding("Cost") { StringFormat = "N2" }, Width = 80 });
            ResourceDictionary dc = (Application.LoadComponent(new Uri("/Dictionaries/DataGridDictionary.xaml", UriKind.Relative) as Uri)) as ResourceDictionary;
            // Index 5 is the Cost column, which gets DG_CellStyle from the shared dictionary.
            col[5].CellStyle = dc["DG_CellStyle"] as Style;

            for (int i = 0; i < col.Count; i++) dg.Columns.Add(col[i]);

            // setup counter
            int SN = 0;
            foreach (Expenses item in q)
            {
                SN++;
                // The serial number counts from 1 again on each page, because SN is reset on every
                // call.
                dg.Items.Add(new Expenses { SN = SN, ReportDate = item.ReportDate, ExpenseCode = item.ExpenseCode, Purpose = item.Purpose, Status = item.Status, Cost = item.Cost });
            }

            Grid.SetRow(dg, 1);
            grid.Children.Add(dg);

            // Row 3:
            // - StackPanel left side Total Items count, Total cost
            // - StackPanel right side currecnt page/total page
            Grid maingrid = new Grid();
            ColumnDefinition c2 = new ColumnDefinition();
            ColumnDefinition d2 = new ColumnDefinition();
            c2.Width = new GridLength(1, GridUnitType.Star);
            d2.Width = new GridLength(1, GridUnitType.Star);
            maingrid.ColumnDefinitions.Add(c2);
            maingrid.ColumnDefinitions.Add(d2);
            Grid.SetRow(maingrid, 2);
            grid.Children.Add(maingrid);

            // - StackPanel left side Total Items count, Total cost
            StackPanel sp1 = new StackPanel();
            Grid.SetColumn(sp1, 0);
            maingrid.Children.Add(sp1);

            TextBlock tb1 = new TextBlock();
            tb1.Margin = new Thickness(0, 2, 0, 2);
            // These are whole-report totals, repeated unchanged on every page.
            tb1.Text = "Total Items: " + Totals[0];
            tb1.FontSize = 13;
            sp1.Children.Add(tb1);

            TextBlock tb2 = new TextBlock();
            tb2.Margin = new Thickness(0, 2, 0, 2);
            tb2.Text = "Total Cost: " + Totals[1];
            tb2.FontSize = 13;
            sp1.Children.Add(tb2);

            // - StackPanel right side currecnt page / total page
            StackPanel sp2 = new StackPanel();
            Grid.SetColumn(sp2, 1);
            sp2.HorizontalAlignment = HorizontalAlignment.Right;
            sp2.VerticalAlignment = VerticalAlignment.Bottom;
            maingrid.Children.Add(sp2);

            TextBlock tb3 = new TextBlock();
            tb3.Margin = new Thickness(0, 2, 0, 2);
            // For example, page 3 of 4 reads "3 / 4".
            tb3.Text = $"{pageNo} / {ttlPages}";
            tb3.TextAlignment = TextAlignment.Right;
            tb3.VerticalAlignment = VerticalAlignment.Center;
            tb3.FontSize = 13;
            sp2.Children.Add(tb3);

            fpageContent.Children.Add(grid);

            return fpageContent;
        }
    }

    /// <summary>
    /// Row object for the printed table; Cost is held as text.
    /// </summary>
    public class Expenses
    {
        public int SN { get; set; }
        public string ReportDate { get; set; }
        public string ExpenseCode { get; set; }
        public string Purpose { get; set; }
        public string Status { get; set; }
        public string Cost { get; set; }
    }
}
