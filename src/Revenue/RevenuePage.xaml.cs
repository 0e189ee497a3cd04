/*
 * Revenue menu page whose two buttons navigate the hosting frame or window to the by-period or the
 * by-products report.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace EasyInvoice.Revenue
{
    /// <summary>
    /// Interaction logic for RevenuePage.xaml
    /// </summary>
    public partial class RevenuePage : Page
    {
        public RevenuePage()
        {
            InitializeComponent();
        }

        private void btnByPeriod_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds a new page, so nothing from an earlier visit carries over.
            NavigationService.Navigate(new RevenueByPeriod());
        }

        private void btnByProducts_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new RevenueByProducts());
        }
    }
}
