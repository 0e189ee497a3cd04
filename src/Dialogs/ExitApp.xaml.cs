/*
 * Quit confirmation: Yes shuts down the whole application, while No closes only this dialog and
 * leaves everything running.
 */
using System.Windows;

namespace EasyInvoice.Dialogs
{
    public partial class ExitApp : Window
    {
        public ExitApp()
        {
            InitializeComponent();
        }
        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
