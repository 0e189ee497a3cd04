/*
 * Builds a paginated print preview of expense records. Main reads every ExpenseRecords item of the
 * source grid dg, copies it into an ExpensesDetials, and slices the queue into pages of up to 35
 * rows. fPage renders each slice as a FixedPage. The pages are collected in a FixedDocument and
 * shown in a maximized window through a DocumentViewer with its find toolbar hidden. header,
 * Totals, txtBlocks and txtBoxes are read again for every page, so each page repeats the heading,
 * the label/value rows and the totals footer. Page size follows MainWindow.PaperSize.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace EasyInvoice.Expenses
{
    class PrintExpenseDetails
    {
        public string header { get; set; }
        /// <summary>
        /// Index 0 is printed as the item count and index 1 as the total cost, so at least two
        /// entries are needed.
        /// </summary>
        public string[] Totals { get; set; }
        public DataGrid dg { get; set; }
        /// <summary>
        /// Labels paired by index with txtBoxes; txtBoxes needs at least as many entries as this
        /// array, and its sixth value (index 5) gets a taller block.
        /// </summary>
        public string[] txtBlocks { get; set; }
        public string[] txtBoxes { get; set; }

        /// <summary>
        /// The event-handler signature lets it be attached directly to a click; sender and e are
        /// not used.
        /// </summary>
        public void Main(object sender, EventArgs e)
        {
            Window window = new Window();
            DocumentViewer documentViewer = new DocumentViewer();
            documentViewer.FitToHeight();
            window.Content = documentViewer;

            // With an empty grid it returns before anything is shown, and the window built above
            // is simply dropped.
            if (dg.Items.Count < 1) return;

            FixedDocument fixedDoc = new FixedDocument();
            Queue<ExpensesDetials> queue = new Queue<ExpensesDetials>();

            // Each item is cast to ExpenseRecords, so an item of any other type throws
            // InvalidCastException; Cost becomes text here.
            foreach (ExpenseRecords item in dg.Items)
            {
                queue.Enqueue(new ExpensesDetials
                {
                    ReportDate = item.ExpDate,
                    Title = item.ExpTitle,
                    Category = item.ExpCategory,
                    Cost = item.ExpCost.ToString()
                });
            }

            List<ExpensesDetials> list = new List<ExpensesDetials>();
            // Worked example: 70 items give 70 / 35.0 = 2.0, so 2 pages; 71 items give 2.03,
            // rounded up to 3 pages, and the last page holds 1 row.
            double totalPages = Math.Ceiling(queue.Count / 35.00);
            int pageNo = 1;
            for (int i = 0; i < totalPages; i++)
            {
                // One list is reused for every page because fPage copies each entry into new
                // objects for its own grid and keeps no reference to the list.
                list.Clear();

                // The last page stops taking items when the queue runs dry, so it may hold fewer
                // than 35.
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

            // The viewer is not shown yet, so its template is applied just before the lookup
            // below: its parts exist only after that.
            documentViewer.Document = fixedDoc;

            // Hide document find toolbar
            documentViewer.ApplyTemplate();
            (documentViewer.Template.FindName("PART_FindToolBarHost", documentViewer) as ContentControl).Visibility = Visibility.Collapsed;

            // Maximized before Show so the preview opens at full size.
            window.WindowState = WindowState.Maximized;
            window.Show();
        }

        /// <summary>
        /// Builds one page as a three-row grid: heading plus label/value rows, a read-only table of
        /// this page's rows, and a footer with totals and the page counter. pageNo and ttlPages are
        /// only displayed.
        /// </summary>
        private FixedPage fPage(List<ExpensesDetials> q, int pageNo, int ttlPages)
        {
            //page size
            FixedPage fpageContent = new FixedPage();
            // Values are in WPF units of 1/96 inch: 793.7 x 1122.5 is A4 (210 x 297 mm), and any
            // other setting gives 816 x 1056, which is 8.5 x 11 inches.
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
            // The 25-unit margin applies on both sides, so 50 is subtracted; on A4 the grid is
            // 743.7 x 1072.5.
            grid.Width = fpageContent.Width - 50;
            grid.Height = fpageContent.Height - 50;
            grid.Background = Brushes.Transparent;

            RowDefinition RowOne = new RowDefinition();
            RowDefinition RowTwo = new RowDefinition();
            RowDefinition RowThree = new RowDefinition();

            // The top row is fixed at 220 to fit the heading and label/value rows, the footer at
            // 80, and the table takes the remaining height.
            RowOne.Height = new GridLength(220);
            RowTwo.Height = new GridLength(1, GridUnitType.Star);
            RowThree.Height = new GridLength(80);

            grid.RowDefinitions.Add(RowOne);
            grid.RowDefinitions.Add(RowTwo);
            grid.RowDefinitions.Add(RowThree);

            StackPanel panelRowOne = new StackPanel();
            Grid.SetRow(panelRowOne, 0);
            grid.Children.Add(panelRowOne);

            StackPanel panelHeading = new StackPanel();
            //style header
            List<TextBlock> block = new List<TextBlock>();
            block.Add(new TextBlock() { Text = header, FontSize = 18, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center });
            // This is the date the preview is built, not a record date.
            block.Add(new TextBlock() { Text = (DateTime.Now).ToString("dd-MMM-yyyy"), FontSize = 16, TextAlignment = TextAlignment.Center });

            foreach (TextBlock txt in block)
            {
                panelHeading.Children.Add(txt);
            }

            panelRowOne.Children.Add(panelHeading);

            //stack panel for texboxes
            int j = 0;
            // Textblocks:
            // Txt:
            foreach (string txt in txtBlocks)
            {
                // Panel:
                StackPanel sp = new StackPanel();
                sp.Margin = new Thickness(0, 2, 0, 2);
                sp.Orientation = Orientation.Horizontal;

                // Textblock:
                TextBlock tb = new TextBlock();
                tb.FontWeight = FontWeights.Bold;
                tb.Margin = new Thickness(5, 2, 0, 2);
                tb.Width = 120;
                tb.Text = txt;
                sp.Children.Add(tb);

                // Textbox:
                TextBlock t = new TextBlock();
                t.Margin = new Thickness(5, 2, 0, 2);
                t.Width = 600;
                t.Text = txtBoxes[j];
                // The sixth value (index 5) is given a height of 100.
                if (j == 5)
                {
                    t.Height = 100;
                }
                sp.Children.Add(t);

                panelRowOne.Children.Add(sp);
                j++;
            }

            // Row 2:
            // - DataGrid:
            // DataGrid
            DataGrid dg = new DataGrid();
            // This local dg hides the dg property and is a new grid holding only this page's rows.
            dg.AutoGenerateColumns = false;
            dg.IsReadOnly = true;

            List<DataGridTextColumn> col = new List<DataGridTextColumn>();
            col.Add(new DataGridTextColumn() { Header = "SN", Binding = new Binding("SN"), Width = 35 });
            col.Add(new DataGridTextColumn() { Header = "Report Date", Binding = new Binding("ReportDate"), Width = 90 });
            col.Add(new DataGridTextColumn() { Header = "Title", Binding = new Binding("Title"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn() { Header = "Category", Binding = new Binding("Category"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            col.Add(new DataGridTextColumn() { Header = "Cost", Binding = new Binding("Cost"), Width = 90 });
            // The dictionary is loaded from application resources for every page; its DG_CellStyle
            // is applied to the Cost column at index 4.
            ResourceDictionary dc = (Application.LoadComponent(new Uri("/Dictionaries/DataGridDictionary.xaml", UriKind.Relative) as Uri)) as ResourceDictionary;
            col[4].CellStyle = dc["DG_CellStyle"] as Style;

            for (int i = 0; i < col.Count; i++) dg.Columns.Add(col[i]);

            // setup counter
            int SN = 0;
            foreach (ExpensesDetials item in q)
            {
                SN++;
                // SN is local to this call, so numbering restarts at 1 on every page; a second
                // page of a 40-item report shows 1 to 5.
                dg.Items.Add(new ExpensesDetials { SN = SN, ReportDate = item.ReportDate, Title = item.Title, Category = item.Category, Cost = item.Cost });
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
            // Totals describe the whole report, so every page shows the same figures.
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
            // For example, the second of three pages shows "2 / 3".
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
    /// Row object bound by the table's columns; Cost is kept as text.
    /// </summary>
    public class ExpensesDetials
    {
        public int SN { get; set; }
        public string ReportDate { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }
        public string Cost { get; set; }
    }
}
