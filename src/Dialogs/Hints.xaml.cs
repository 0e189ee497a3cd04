/*
 * Displays a title and a message in a window: the constructor stores both strings, the Loaded
 * handler copies them into the title and message text elements, and OK closes the window.
 */
using System.Windows;

namespace EasyInvoice.Dialogs
{
    /// <summary>
    /// Interaction logic for Hints.xaml
    /// </summary>
    public partial class Hints : Window
    {
        private string HintTitle;
        private string HintMessage;

        public Hints(string HintTitle, string HintMessage)
        {
            InitializeComponent();

            this.HintTitle = HintTitle;
            this.HintMessage = HintMessage;
        }

        /// <summary>
        /// Text is assigned here, once the window has loaded, from the values the constructor
        /// stored.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            title.Text = HintTitle;
            message.Text = HintMessage;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
