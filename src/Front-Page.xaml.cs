/*
 * Builds the home page's menu from the signed-in user's access flags and sends each button to its
 * page. When the page loads, it may show the trial dialog, builds the buttons, copies the currency
 * and refund-day settings into MainWindow's static fields, and drops the previous journal entry.
 * Each button's Name is the key that Btn_Click switches on, so the names array and the switch
 * cases must stay in step. Log off and Exit do not act at once: each sets one of two flags and
 * shows a confirmation panel, and the Yes and No handlers read and clear those flags.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Data;
using System.Diagnostics;


namespace EasyInvoice
{
    /// <summary>
    /// Interaction logic for FrontPage.xaml
    /// </summary>
    public partial class FrontPage : Page
    {
        /// <summary>
        /// While the confirmation panel is open, only one of LogOff and ExitApp is true;
        /// HypYes_Click acts on whichever is set and HypNo_Click clears both.
        /// </summary>
        bool LogOff = false;
        bool ExitApp = false;
        /// <summary>
        /// The main window this page was created with, passed to the Login page on log off so that
        /// its user label is reset.
        /// </summary>
        MainWindow m;

        public FrontPage(MainWindow mainWindow)
        {
            InitializeComponent();
            m = mainWindow;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The trial dialog is modal, so the menu and settings load only after it closes.
            if(MainWindow.CheckForTrial == true)
            {
                TrialVersion trialVersion = new TrialVersion();
                trialVersion.ShowDialog();
            }
            CreateUserButtons();
            DataTable dtSettings = dbSqlite.ExecuteReader("SELECT * FROM tblsettings;");
            // With no settings rows the defaults are a dollar sign and zero refund days.
            if (dtSettings.Rows.Count < 1)
            {
                MainWindow.Currency = "$";
                MainWindow.MaxDayToRefund = "0";
                NavigationService.RemoveBackEntry();
                return;
            }

            // Settings are read by position: the first row's SettingValue is the currency and the
            // second row's SettingInt is the refund limit, with 0 used when only one row exists.
            DataRow[] drSettings = dtSettings.Select();
            MainWindow.Currency = drSettings[0]["SettingValue"].ToString();
            MainWindow.MaxDayToRefund = drSettings.Length > 1 ? drSettings[1]["SettingInt"].ToString() : "0";

            // Removes the journal entry for the page that led here, so Back cannot return to it.
            NavigationService.RemoveBackEntry();

        }

        #region User
        /// <summary>
        /// Adds one button to wrapPanel for each granted flag; the last three flags are always
        /// true, so Settings, Log off and Exit appear for any user whose row is found.
        /// </summary>
        void CreateUserButtons()
        {
            try
            {

                // With no one signed in, the panel is left as it is and no buttons are built.
                if (MainWindow.ActiveUser == "Unknown")
                {
                    return;
                }
                // Clearing first stops the buttons from doubling when the page loads again.
                wrapPanel.Children.Clear();
                // Single quotes in the user name are doubled so they stay inside the SQL string
                // literal, e.g. O'Neil becomes O''Neil.
                DataTable dtUsers = dbSqlite.ExecuteReader("SELECT * FROM tblusers WHERE Username = '"
                       + (MainWindow.ActiveUser ?? string.Empty).Replace("'", "''") + "'");
                DataRow[] drUsers = dtUsers.Select();

                // A flag counts as granted only when its column parses to exactly 1. If no user
                // row matches or a value is not an integer, the exception is caught below and its
                // message is shown in place of the menu.
                bool[] access = {
                (int.Parse(drUsers[0]["AccessPOS"].ToString()) == 1),
                (int.Parse(drUsers[0]["AccessInvoices"].ToString()) == 1),
                (int.Parse(drUsers[0]["AccessInventory"].ToString()) == 1),
                (int.Parse(drUsers[0]["AccessOrders"].ToString()) == 1),
                (int.Parse(drUsers[0]["AccessExpenses"].ToString()) == 1),
                (int.Parse(drUsers[0]["AccessRevenue"].ToString()) == 1),
                (int.Parse(drUsers[0]["AccessCustomers"].ToString()) == 1),
                (int.Parse(drUsers[0]["AccessAdmin"].ToString()) == 1),
                true, //true for Settings
                true, //true for Log Off
                true  //true for Exit
                };


                // access, names and content are parallel arrays, so their order must match entry
                // for entry.
                string[] names = { "btnPOS", "btnInvoices", "btnInventory", "btnOrders", "btnExpenses", "btnRevenue"
                                    ,"btnCustomers", "btnAdmin", "btnSettings", "btnLogOff", "btnExit"};

                string[] content = { "Point of Sales", "Invoices", "Inventory", "Orders", "Expenses", "Revenue", "Customers\nManagement"
                                       , "Admin", "Settings", "Log off", "Exit"};

                int i = 0;
                foreach (bool b in access)
                {
                    if (b)
                    {
                        Button btn = new Button();
                        btn.Name = names[i];
                        btn.Content = content[i];

                        btn.HorizontalContentAlignment = HorizontalAlignment.Center;
                        btn.Margin = new Thickness(5);
                        // FindResource throws if FrontButtonStyle is not found, and the catch
                        // turns that into a message box.
                        btn.Style = (Style)FindResource("FrontButtonStyle");
                        btn.Click += Btn_Click;
                        wrapPanel.Children.Add(btn);

                    }
                    // i advances for every flag, shown or not, so the arrays stay aligned: if
                    // AccessPOS is 0, the Invoices button still takes its name and text from index
                    // 1.
                    i++;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Login", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        #endregion


        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // With no one signed in, any button opens a new Login page built with a fresh
            // MainWindow rather than m.
            if (MainWindow.accessMenu == 0)
            {
                NavigationService.Navigate(new Login(new MainWindow()));
                return;
            }
            Button btn = (sender as Button);
            switch (btn.Name)
            {
                case "btnPOS":
                    NavigationService.Navigate(new Pos());
                    break;

                case "btnInvoices":
                    NavigationService.Navigate(new Invoices.Invoices());
                    break;

                case "btnInventory":
                    NavigationService.Navigate(new Inventory.Inventory());
                    break;
                case "btnOrders":
                    NavigationService.Navigate(new Orders.OrdersPage());
                    break;

                case "btnRevenue":
                    NavigationService.Navigate(new Revenue.RevenuePage());
                    break;
                case "btnExpenses":
                    NavigationService.Navigate(new Expenses.ExpenseReports());
                    break;

                case "btnCustomers":
                    NavigationService.Navigate(new Customers.CustomersPage());
                    break;


                case "btnAdmin":
                    NavigationService.Navigate(new Admin.Admin());
                    break;

                case "btnSettings":
                    NavigationService.Navigate(new User.UserSettings());
                    break;

                // Log off and Exit only show the confirmation panel and mark which action Yes
                // should take.
                case "btnLogOff":
                    txtLogOffOrExit.Text = "Do you wish to log off?";
                    ExitApp = false;
                    LogOff = true;
                    stackPanel.Visibility = Visibility.Visible;
                    break;


                case "btnExit":
                    txtLogOffOrExit.Text = "Do you wish to exit the application?";
                    LogOff = false;
                    ExitApp = true;
                    stackPanel.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void HypYes_Click(object sender, RoutedEventArgs e)
        {
            if (LogOff)
            {
                // Resets the shared session state, so other pages and the idle timer treat the app
                // as signed out.
                MainWindow.ActiveUser = "Unknown";
                MainWindow.accessMenu = 0;

                if (m != null)
                {
                    m.txtUser.Text = "Unknown";
                }
                NavigationService.Navigate(new Login(m));
            }
            else if (ExitApp)
            {
                // Kill ends the process at once, so MainWindow's Closing confirmation and its
                // database close do not run.
                Process.GetCurrentProcess().Kill();
            }

        }

        private void HypNo_Click(object sender, RoutedEventArgs e)
        {
            // Hides the panel and clears both flags so that no action stays pending.
            stackPanel.Visibility = Visibility.Collapsed;
            LogOff = false;
            ExitApp = false;
        }
    }
}
