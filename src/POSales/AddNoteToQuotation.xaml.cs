/*
 * Dialog whose public fields the caller reads after it closes. No leaves an empty note, Yes takes
 * txtNote's text, and Cancel sets proceed to false. Closing through the title bar keeps proceed
 * true and leaves note null.
 */
using System.Windows;
using System.Windows.Controls;

namespace EasyInvoice.POSales
{
    /// <summary>
    /// Interaction logic for AddNoteToQuotation.xaml
    /// </summary>
    public partial class AddNoteToQuotation : Window
    {
        public bool proceed = true;
        public string note;
        public AddNoteToQuotation()
        {
            InitializeComponent();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            note = "";
            this.Close();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            note = txtNote.Text;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            proceed = false;
            this.Close();
        }
    }
}
