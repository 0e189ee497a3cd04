using System.Windows;
using System.Windows.Controls;

namespace EasyInvoice.POSales
{
    /// <summary>
    /// Interaction logic for AddNoteToQuotation.xaml
    /// </summary>
    public partial class AddNoteToQuotation : Window
    {
        /// <summary>
        /// Only Cancel clears this. Closing from the title bar leaves it true and note null.
        /// </summary>
        public bool _proceed = true;
        public string note;
        public AddNoteToQuotation()
        {
            InitializeComponent();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            // No leaves an empty note, unlike the null left by closing without a button.
            note = applynote("");
            this.Close();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            note = applynote(txtNote.Text);
            this.Close();
        }

        public string applynote(string n)
        {
            return n;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _proceed = false;
            this.Close();
        }
    }
}
