/*
 * Builds a printable preview of the rows in a data grid. Main reads each DataRowView in dg into an
 * Orders object, queues them and cuts the queue into pages of 35 rows. For each page, fPage lays
 * out a FixedPage with a header, the current date, a read-only grid and a page number. The pages
 * are collected in a FixedDocument and shown in a DocumentViewer inside a maximized window. header
 * and dg must be set before Main runs, and MainWindow.PaperSize picks A4 or letter page
 * dimensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Data;

namespace EasyInvoice.Orders
{
    class PrintOrder
    {
        public string header { set; get; }
        public DataGrid dg { set; get; }

        public void Main(object sender , EventArgs e)
        {
            //Window
            Window window = new Window();
            DocumentViewer dv = new DocumentViewer();
            dv.FitToHeight();
            window.Content = dv;

            // With no rows the method returns before anything is shown, so the user sees no
            // preview window at all.
            if (dg.Items.Count < 1)
                return;

            //Datagrid to Queue
            FixedDocument fd = new FixedDocument();

            Queue<Orders> queue = new Queue<Orders>();
            // Each item must be a DataRowView with the six Item* columns. int.Parse throws if
            // ItemQty does not hold an integer, which stops the whole preview.
            foreach (DataRowView row in dg.Items)
                queue.Enqueue(new Orders { OrderCode = row.Row["ItemCode"].ToString(),
                    OrderUPC = row.Row["ItemUPC"].ToString()
                    , OrderDescription = row.Row["ItemDescription"].ToString(),
                    OrderAttribute = row.Row["ItemAttribute"].ToString(),
                    OrderSize = row.Row["ItemSize"].ToString(),
                    OrderQty = int.Parse(row.Row["ItemQty"].ToString())});
            List<Orders> pageRows = new List<Orders>();
            // The row count is rounded up to whole pages. For example, 70 rows give 70/35.0 = 2.0,
            // so 2 pages; 71 rows give about 2.03, so 3 pages, with 1 row on the last.
            int pages = (int)Math.Ceiling(queue.Count / 35.0);
            int pageNo = 1;
            for (int i = 0; i < pages; i++)
            {
                // One list is reused for every page. This works because fPage copies each row into
                // its own grid's Items before the list is cleared.
                pageRows.Clear();
                for (int j = 0; j < 35; j++)
                {
                    // The count check keeps the last, shorter page from dequeuing an empty queue.
                    if (queue.Count > 0)
                        pageRows.Add(queue.Dequeue());
                }
                PageContent pageContent = new PageContent();
                (pageContent as IAddChild).AddChild(fPage(pageRows, pageNo, pages));
                fd.Pages.Add(pageContent);

                pageNo++;
            }
            dv.Document = fd;
            // The template is applied first so that FindName can locate the find toolbar part,
            // which is then hidden.
            dv.ApplyTemplate();
            (dv.Template.FindName("PART_FindToolBarHost", dv) as ContentControl).Visibility = Visibility.Collapsed;
            window.WindowState = WindowState.Maximized;
            window.Show();
        }

        private FixedPage fPage(List<Orders> q, int pageNo , int ttlPages)
        {
            FixedPage page = new FixedPage();

            // Sizes are in WPF units of 1/96 inch. A4 (210 x 297 mm) is about 793.7 x 1122.5. Any
            // other PaperSize value gets US letter, 816 x 1056.
            if (MainWindow.PaperSize == "A4")
            {
                page.Width = 793.7;
                page.Height = 1122.5;
            }
            else
            {
                page.Width = 8.5 * 96d;
                page.Height = 11 * 96d;
            }

            Grid mainGrid = new Grid();
            mainGrid.Margin = new Thickness(25);
            mainGrid.HorizontalAlignment = HorizontalAlignment.Center;
            // Subtracting 50 leaves room for the 25-unit margin on each side. On letter paper, for
            // example, the grid is 766 x 1006.
            mainGrid.Width = page.Width - 50;
            mainGrid.Height = page.Height - 50;
            mainGrid.Background = Brushes.Transparent;

            //Rows-------------------------------
            RowDefinition rd1 = new RowDefinition();
            RowDefinition rd2 = new RowDefinition();
            RowDefinition rd3 = new RowDefinition();

            // The title gets a fixed 80 and the page number a fixed 50. The order grid takes all
            // remaining height, and rows beyond what fits are cut off.
            rd1.Height = new GridLength(80);
            rd2.Height = new GridLength(1, GridUnitType.Star);
            rd3.Height = new GridLength(50);


            mainGrid.RowDefinitions.Add(rd1);
            mainGrid.RowDefinitions.Add(rd2);
            mainGrid.RowDefinitions.Add(rd3);
            //-----------------------------------

            //Print Header and Date
            StackPanel sp = new StackPanel();
            List<TextBlock> titles = new List<TextBlock>
            {
                new TextBlock
                {
                    Text = header,
                    FontSize = 18,
                    FontWeight = FontWeights.Bold,
                    TextAlignment = TextAlignment.Center
                },
                new TextBlock
                {
                    Text = DateTime.Now.ToString("dd-MMM-yyyy"),
                    FontSize = 16,
                    TextAlignment = TextAlignment.Center
                }
            };
            foreach (TextBlock tb in titles)
            {
                sp.Children.Add(tb);
            }
            Grid.SetRow(sp, 0);
            mainGrid.Children.Add(sp);

            //Datagrid----------------------------------------
            DataGrid grid = new DataGrid();
            grid.AutoGenerateColumns = false;
            grid.IsReadOnly = true;

            //Styles
            Style qtyStyle = new Style();
            // TextBlock.TextAlignment is inherited, so setting it on the cell centers the text of
            // the Qty cells.
            qtyStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));

            List<DataGridTextColumn> columns = new List<DataGridTextColumn>
            {
                new DataGridTextColumn
                {
                    // Each binding path names an Orders property. If a property is renamed without
                    // updating the path here, the column silently shows empty cells.
                    Header = "Code", Binding = new Binding("OrderCode"),
                    Width = new DataGridLength(90)
                },
                new DataGridTextColumn
                {
                    Header = "UPC", Binding = new Binding("OrderUPC"),
                    Width = new DataGridLength(90)
                },
                new DataGridTextColumn
                {
                    Header = "Description", Binding = new Binding("OrderDescription"),
                    Width = new DataGridLength(1, DataGridLengthUnitType.Star)
                },
                new DataGridTextColumn
                {
                    Header = "Attribute", Binding = new Binding("OrderAttribute"),
                    Width = new DataGridLength(90)
                },
                new DataGridTextColumn
                {
                    Header = "Size" , Binding = new Binding("OrderSize"),
                    Width = new DataGridLength(90)
                },
                new DataGridTextColumn
                {
                    Header = "Qty", Binding = new Binding("OrderQty"),
                    
                    Width = new DataGridLength(90),
                    CellStyle = qtyStyle
                }
            };

            for (int x = 0; x < columns.Count; x++)
            {
                grid.Columns.Add(columns[x]);
            }

            // Each row is added to the grid as a new copy, so this page's grid does not hold the
            // objects from the shared page list.
            foreach (Orders o in q)
                grid.Items.Add(new Orders
                {
                    OrderCode = o.OrderCode,
                    OrderUPC = o.OrderUPC,
                    OrderDescription = o.OrderDescription,
                    OrderAttribute = o.OrderAttribute,
                    OrderSize = o.OrderSize,
                    OrderQty = o.OrderQty
                });
            Grid.SetRow(grid, 1);
            mainGrid.Children.Add(grid);

            //Page Number
            TextBlock pageNumber = new TextBlock();
            // Page 2 of 3, for example, prints as "- 2 / 3 -".
            pageNumber.Text = $"- {pageNo} / {ttlPages} -";
            pageNumber.TextAlignment = TextAlignment.Center;
            pageNumber.VerticalAlignment = VerticalAlignment.Center;
            pageNumber.FontSize = 12;
            Grid.SetRow(pageNumber, 2);
            mainGrid.Children.Add(pageNumber);
            //---------------------------------------------------------

            //Add main grid to the page
            page.Children.Add(mainGrid);

            return page;
        }
    }

    /// <summary>
    /// Holds one printed row. Every field is text except OrderQty, which is parsed from the ItemQty
    /// column.
    /// </summary>
    public class Orders
    {
        public string OrderCode { set; get; }
        public string OrderUPC { set; get; }
        public string OrderDescription { set; get; }
        public string OrderAttribute { set; get; }
        public string OrderSize { set; get; }
        public int OrderQty { set; get; }
    }
}
