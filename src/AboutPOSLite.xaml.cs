/*
 * Shows the program's about window. On load it writes the running assembly's version into
 * txtVersion, and the Close button shuts the window.
 */
using System.Reflection;
using System.Windows;

namespace EasyInvoice
{
    /// <summary>
    /// Interaction logic for AboutPOSLite.xaml: the program's name and version.
    /// </summary>
    public partial class AboutPOSLite : Window
    {
        public AboutPOSLite()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
