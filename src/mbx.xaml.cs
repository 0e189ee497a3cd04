namespace EasyInvoice
{
    public partial class mbx : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        public mbx.results result;
        public enum buttons
        {
            Ok,
            OkCancel,
            YesNo
        }
        public enum results
        {
            Ok,
            Yes,
            No,
            Cancel
        }
        public string msxTitle { get; set; }
        public string msxMessage { get; set; }
        public mbx()
        {
            this.InitializeComponent();
        }
        public void ShowMessage(string message, string title, mbx.buttons button)
        {
            try
            {
                this.mbxTitle.Text = title;
                this.mbxMessage.Text = message;
                this.CreateButtons(button);
                base.ShowDialog();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void CreateButtons(mbx.buttons button)
        {
            if (button == mbx.buttons.Ok)
            {
                this.CreateOkButton();
                return;
            }
            if (button == mbx.buttons.OkCancel)
            {
                this.CreateOKCancelButtons();
                return;
            }
            if (button != mbx.buttons.YesNo)
            {
                return;
            }
            this.CreateYesNoButtons();
        }
        private void CreateOkButton()
        {
            System.Windows.Controls.Button button = new System.Windows.Controls.Button();
            button.Content = "OK";
            button.IsDefault = true;
            button.Style = (this.Resources["trueButton"] as System.Windows.Style);
            button.Click += new System.Windows.RoutedEventHandler(this.BtnOK_Click);
            this.stackButtons.Children.Add(button);
        }
        private void CreateOKCancelButtons()
        {
            this.result = mbx.results.Cancel;
            System.Windows.Controls.Button button = new System.Windows.Controls.Button();
            button.Content = "Cancel";
            button.Style = (this.Resources["falseButton"] as System.Windows.Style);
            button.Click += new System.Windows.RoutedEventHandler(this.BtnOK_Click);
            this.stackButtons.Children.Add(button);
            System.Windows.Controls.Button button2 = new System.Windows.Controls.Button();
            button2.Content = "Ok";
            button2.Style = (this.Resources["trueButton"] as System.Windows.Style);
            button2.Click += new System.Windows.RoutedEventHandler(this.BtnOK_Click);
            this.stackButtons.Children.Add(button2);
        }
        private void CreateYesNoButtons()
        {
            this.result = mbx.results.No;
            System.Windows.Controls.Button button = new System.Windows.Controls.Button();
            button.Content = "No";
            button.Style = (this.Resources["falseButton"] as System.Windows.Style);
            button.Click += new System.Windows.RoutedEventHandler(this.BtnOK_Click);
            this.stackButtons.Children.Add(button);
            System.Windows.Controls.Button button2 = new System.Windows.Controls.Button();
            button2.Content = "Yes";
            button2.Style = (this.Resources["trueButton"] as System.Windows.Style);
            button2.Click += new System.Windows.RoutedEventHandler(this.BtnOK_Click);
            this.stackButtons.Children.Add(button2);
        }
        private void BtnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.Button button = sender as System.Windows.Controls.Button;
            if ((sender as System.Windows.Controls.Button).Content.ToString() == "Ok")
            {
                this.result = mbx.results.Ok;
            }
            if (button.Content.ToString() == "Yes")
            {
                this.result = mbx.results.Yes;
            }
            if (button.Content.ToString() == "No")
            {
                this.result = mbx.results.No;
            }
            if (button.Content.ToString() == "Cancel")
            {
                this.result = mbx.results.Cancel;
            }
            base.Close();
        }
        private void Border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                base.DragMove();
        }
    }
}
