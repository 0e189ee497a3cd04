using System.Windows;

namespace EasyInvoice
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The main window, set when it loads.
        /// </summary>
        public static MainWindow mainWindow;
    }
}
