using System.Windows;
using System.Windows.Controls;

namespace EasyInvoice
{
    /// <summary>
    /// Interaction logic for Pos.xaml: the sales screen. Each tab holds its own invoice.
    /// </summary>
    public partial class Pos : Page
    {
        int tabCount = 0;

        public Pos()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded comes again on returning to the page, which keeps its open invoices.
            if (tabInvoices.Items.Count == 0)
            {
                AddTab();
            }
        }

        private void btnNewTab_Click(object sender, RoutedEventArgs e)
        {
            AddTab();
        }

        private void AddTab()
        {
            tabCount += 1;
            ClosableTabItem tab = new ClosableTabItem();
            tab.SetHeader(new TextBlock { Text = "Invoice " + tabCount });
            tab.Content = new POSales.PO();
            tabInvoices.Items.Add(tab);
            tab.IsSelected = true;
        }
    }
}
