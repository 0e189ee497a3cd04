using System.Windows;

namespace EasyInvoice
{
    /// <summary>
    /// Interaction logic for Question.xaml: a short help on using the program.
    /// </summary>
    public partial class Question : Window
    {
        public Question()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
