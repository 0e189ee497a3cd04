using System.Windows;

namespace EasyInvoice
{
    /// <summary>
    /// Interaction logic for TrialVersion.xaml: the free-version notice.
    /// </summary>
    public partial class TrialVersion : Window
    {
        public TrialVersion()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
