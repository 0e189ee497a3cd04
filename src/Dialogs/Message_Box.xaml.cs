/*
 * Yes/No confirmation dialog: the caller sets the message and a target window name, and Yes either
 * closes that named window or quits the app.
 */
using System.Windows;

namespace EasyInvoice.Dialogs
{
    public partial class Message_Box : Window
    {
        public string msgBox { get; set; }
        public string pageName { get; set; }
        public Message_Box()
        {
            InitializeComponent();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // The value "MainWindow" means quit, and any other value is matched against each open
            // window's Name; if none matches, Yes does nothing.
            if (pageName != "MainWindow")
            {
                foreach (Window item in Application.Current.Windows)
                {
                    if (item.Name == pageName)
                    {
                        item.Close();
                        Close();
                    }
                }
            }
            else
            {
                Application.Current.Shutdown();
            }

        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MsgBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The label is filled at load, so msgBox must be set before the dialog is shown.
            lblMessage.Content = msgBox;
        }
    }
}
