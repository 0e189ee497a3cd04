/*
 * Builds a fixed document from the on-screen performance grid and prints it with the dialog the
 * caller passes. The grid's row items are gathered, cut into pages of RowsPerPage, and each page
 * gets a new read-only DataGrid carrying copies of the text columns. The caller's header panel
 * goes on the first page, its totals panel on the last, and a "page / pages" counter on every
 * page. The header and totals elements themselves are moved into the document, so they must not
 * still belong to another parent when this runs.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace EasyInvoice.Admin
{
    /// <summary>
    /// Prints the users' sales performance: the header on the first page, the per-user rows 25 to
    /// a page, and the totals on the last page, through a dialog the caller has confirmed.
    /// </summary>
    static class PrintPerformance
    {
        const int RowsPerPage = 25;

        public static void Print(StackPanel header, DataGrid grid, StackPanel totals, PrintDialog dialog)
        {
            List<DataRowView> rows = new List<DataRowView>();
            // Only DataRowView items are kept, so the grid's new-item placeholder or any other
            // object in Items does not print.
            foreach (object item in grid.Items)
            {
                if (item is DataRowView row)
                {
                    rows.Add(row);
                }
            }

            FixedDocument doc = new FixedDocument();
            // The chosen printer's printable area, in 1/96-inch units, becomes the size of every
            // page.
            Size size = new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
            // Landscape is set on the ticket after the dialog, so the page is turned here too.
            if (dialog.PrintTicket.PageOrientation == System.Printing.PageOrientation.Landscape && size.Width < size.Height)
            {
                size = new Size(size.Height, size.Width);
            }
            doc.DocumentPaginator.PageSize = size;

            // This is ceiling division with a floor of one page: 0 rows give 1 page, 25 give 1,
            // and 26 give 2.
            int pages = System.Math.Max(1, (rows.Count + RowsPerPage - 1) / RowsPerPage);
            for (int k = 0; k < pages; k++)
            {
                FixedPage page = new FixedPage { Width = size.Width, Height = size.Height };
                StackPanel panel = new StackPanel { Margin = new Thickness(25), Width = size.Width - 50 };
                if (k == 0)
                {
                    // When there is only one page, it gets both the header and the totals.
                    panel.Children.Add(header);
                }

                DataGrid dg = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, HeadersVisibility = DataGridHeadersVisibility.Column };
                // Only text columns are copied. Each keeps its header and binding but gets an
                // equal star width, so template or other columns are left out of the print.
                foreach (DataGridColumn column in grid.Columns)
                {
                    if (column is DataGridTextColumn text)
                    {
                        dg.Columns.Add(new DataGridTextColumn
                        {
                            Header = text.Header,
                            Binding = text.Binding,
                            Width = new DataGridLength(1, DataGridLengthUnitType.Star)
                        });
                    }
                }
                // Page k takes rows k×25 through k×25+24. With 30 rows, the second page (k = 1)
                // holds rows 25 to 29.
                for (int i = k * RowsPerPage; i < rows.Count && i < (k + 1) * RowsPerPage; i++)
                {
                    dg.Items.Add(rows[i]);
                }
                panel.Children.Add(dg);

                if (k == pages - 1)
                {
                    panel.Children.Add(totals);
                }
                panel.Children.Add(new TextBlock
                {
                    Text = (k + 1) + " / " + pages,
                    TextAlignment = TextAlignment.Center,
                    Foreground = Brushes.Gray,
                    Margin = new Thickness(0, 10, 0, 0)
                });
                page.Children.Add(panel);

                PageContent pageContent = new PageContent();
                ((System.Windows.Markup.IAddChild)pageContent).AddChild(page);
                doc.Pages.Add(pageContent);
            }

            // The description is the name of the job in the print queue.
            dialog.PrintDocument(doc.DocumentPaginator, "Sales Performance by Users");
        }
    }
}
