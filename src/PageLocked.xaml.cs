/*
 * Lock page shown in the frame while an idle session waits on Relogin; its button returns to the
 * journal's previous page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;


namespace EasyInvoice
{
    /// <summary>
    /// Interaction logic for PageLocked.xaml
    /// </summary>
    public partial class PageLocked : Page
    {
        public PageLocked()
        {
            InitializeComponent();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
