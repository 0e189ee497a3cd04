/*
 * Hosts the app's frame and holds the static session and settings state that pages read and write;
 * accessMenu 0 and ActiveUser "Unknown" mark that no one is signed in. On load the window
 * maximizes, registers itself in App.mainWindow and shows the login page. A timer started by
 * CheckIdle checks idle time every ten minutes. When a signed-in user has been idle for more than
 * a minute, it locks the frame and shows a modal Relogin, then either logs out or returns to the
 * previous page. Closing the window asks for confirmation before closing the database connection.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace EasyInvoice
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 0 means no one is signed in; the top-menu handlers return early on 0, and the idle check
        /// acts only when the value is 1.
        /// </summary>
        public static int accessMenu = 0;
        public static string ActiveUser { get; set; }

        public static bool isActivated = false;
        public static int SN = 999;
        public static bool CheckForTrial = true;
    
        public static string CompanyName { get; set; }
        public static string Currency { get; set; }
        public static string MaxDayToRefund { get; set; }

        public static string PaperSize { get; set; }
        public static string ThermalSize { get; set; }

        public static string PrintHeader { get; set; }
        public static string PrintFooter { get; set; }



        //for idle time
        public static bool processLogOff = false;

        /// <summary>
        /// One timer per window, so repeated CheckIdle calls reuse it.
        /// </summary>
        System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

        public MainWindow()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Each call attaches the Tick handler once, dropping the one an earlier login attached.
        /// </summary>
        public void CheckIdle()
        {
            dispatcherTimer.Tick -= dispatcherTimer_Tick;
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // The timer ticks every ten minutes, so idleness is noticed only at those checks: a
            // user idle for three minutes when a tick fires is locked, while one who typed 30
            // seconds before the tick is not.
            dispatcherTimer.Interval = new TimeSpan(0, 10, 0);
            dispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            IdleTimeInfo idles = IdleTimeDetector.GetIdleTimeInfo();

            if (accessMenu == 1)
            {
                if (idles.IdleTime.TotalMinutes > 1)
                {
                    // The lock page covers the frame while the modal Relogin dialog, owned by the
                    // main window, waits for input.
                    ParentFrame.NavigationService.Navigate(new PageLocked());
                    Relogin relogin = new Relogin();
                    relogin.Owner = App.Current.MainWindow;
                    relogin.ShowDialog();

                    // processLogOff is read after the dialog closes to choose between logging out
                    // and resuming.
                    if (processLogOff)
                    {
                        CloseAllWindows();
                        dispatcherTimer.Stop();
                        logout();
                    }
                    else
                    {
                        // Returns to the page shown before the lock; Stop followed by Start
                        // restarts the ten-minute interval.
                        ParentFrame.NavigationService.GoBack();
                        ParentFrame.NavigationService.RemoveBackEntry();
                        dispatcherTimer.Stop();
                        dispatcherTimer.Start();
                    }
                }

            }
        }

        /// <summary>
        /// Closes every other open window, such as dialogs, so that logout leaves only the main
        /// window.
        /// </summary>
        private void CloseAllWindows()
        {
            foreach (Window window in App.Current.Windows)
            {
                if (window != this)
                {
                    window.Close();
                }
            }
        }

        #region TopMenu
        private void Items_Click(object sender, RoutedEventArgs e)
        {
            if (accessMenu == 0) { return; }
            // Works as a back button and does nothing when the journal has no earlier page.
            if (ParentFrame.NavigationService.CanGoBack)
            {
                ParentFrame.NavigationService.GoBack();
            }
        }
        #endregion

        private void ParentWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                App.mainWindow = this;
                this.WindowState = WindowState.Maximized;
                ParentFrame.Navigate(new Login(this));
                txtUser.Text = "Unknown";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error login.");
            }
        }

        public void logout()
        {
            // Emptying the journal first, and removing the back entry after navigating, leaves
            // Login with no page to go back to.
            ClearNavigations();
            ParentFrame.NavigationService.Navigate(new Login(this));
            ParentFrame.NavigationService.RemoveBackEntry();
            accessMenu = 0;
            ActiveUser = "Unknown";
            txtUser.Text = "Unknown";
        }

        public void ClearNavigations()
        {
            // If NavigationService is null, the comparison is false and the loop ends instead of
            // throwing.
            while (ParentFrame.NavigationService?.CanGoBack == true)
            {
                ParentFrame.NavigationService?.RemoveBackEntry();
            }
        }
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            if (accessMenu == 0) { return; }
            ParentFrame.NavigationService.Navigate(new User.UserSettings());
        }

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            if (accessMenu == 0) { return; }
            ParentFrame.NavigationService.Navigate(new FrontPage(this));
        }

        private void ParentWindow_Closed(object sender, EventArgs e)
        {
            // Forces the whole process to end once the main window has closed.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        private void ParentWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            mbx msg = new mbx();
            msg.Height = 240;
            msg.ShowMessage("Do you wish to exit the Application?", "Quit App", mbx.buttons.YesNo);
            // Only Yes closes the database connection and lets the window close; any other result
            // cancels the close.
            if (msg.result == mbx.results.Yes)
            {
                dbSqlite.CloseConnection();
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutPOSLite about = new AboutPOSLite();
            about.ShowDialog();
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            Question question = new Question();
            question.ShowDialog();

        }
    }
}
