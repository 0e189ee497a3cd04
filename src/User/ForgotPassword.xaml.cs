using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EasyInvoice.User
{
    /// <summary>
    /// Interaction logic for ForgotPassword.xaml. Shows the user's two security questions and,
    /// when both answers match, the password decoded from its stored Base64.
    /// </summary>
    public partial class ForgotPassword : Page
    {
        /// <summary>
        /// q1, a1, q2, a2 and the stored password, in that order.
        /// </summary>
        readonly string[] info;

        public ForgotPassword(string[] info)
        {
            InitializeComponent();
            this.info = info;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(info[0]) && string.IsNullOrEmpty(info[2]))
            {
                stackQuestions.Visibility = Visibility.Collapsed;
                txtResult.Text = "No security questions are set for this user. Please ask the administrator to reset the password.";
                return;
            }
            txtQ1.Text = info[0];
            txtQ2.Text = info[2];
        }

        private void btnShow_Click(object sender, RoutedEventArgs e)
        {
            if (txtA1.Text == info[1] && txtA2.Text == info[3])
            {
                txtResult.Foreground = Brushes.Black;
                txtResult.Text = "Your password is: " + Encoding.UTF8.GetString(Convert.FromBase64String(info[4]));
            }
            else
            {
                txtResult.Foreground = Brushes.Red;
                txtResult.Text = "The answers do not match. Please try again.";
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
