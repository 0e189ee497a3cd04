/*
 * Shows a modal message window with a title, a message and a chosen set of buttons, and records
 * which button closed it. A caller creates an instance, may adjust its size and calls ShowMessage,
 * which fills the text, builds the buttons and blocks in ShowDialog; once that returns, the caller
 * reads result. OkCancel and YesNo preset result to Cancel or No, so closing the window without
 * clicking a button leaves that negative answer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyInvoice
{
    public partial class mbx : Window
    {
        /// <summary>
        /// Read after ShowMessage returns. With the Ok set it is never preset, so it keeps the enum
        /// default Ok, the first member.
        /// </summary>
        public results result;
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
            InitializeComponent();
        }
        /// <summary>
        /// Any exception while filling or showing the window is displayed in a standard MessageBox
        /// instead of reaching the caller.
        /// </summary>
        public void ShowMessage(string message, string title, buttons button)
        {
            try
            {
                mbxTitle.Text = title;
                mbxMessage.Text = message;
                CreateButtons(button);
                ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Picks the builder for the requested set; any other value adds no buttons.
        /// </summary>
        private void CreateButtons(buttons button)
        {
            if (button == buttons.Ok)
            {
                CreateOkButton();
                return;
            }
            if (button == buttons.OkCancel)
            {
                CreateOKCancelButtons();
                return;
            }
            if (button != buttons.YesNo)
            {
                return;
            }
            CreateYesNoButtons();
        }
        private void CreateOkButton()
        {
            Button button = new Button();
            button.Content = "OK";
            // IsDefault lets the Enter key press this button.
            button.IsDefault = true;
            button.Style = Resources["trueButton"] as Style;
            button.Click += new RoutedEventHandler(BtnOK_Click);
            stackButtons.Children.Add(button);
        }
        private void CreateOKCancelButtons()
        {
            // Preset so that closing the window without a click reports Cancel.
            result = results.Cancel;
            // The negative button is added before the positive one, so it comes first in
            // stackButtons.
            Button button = new Button();
            button.Content = "Cancel";
            button.Style = Resources["falseButton"] as Style;
            button.Click += new RoutedEventHandler(BtnOK_Click);
            stackButtons.Children.Add(button);
            Button button2 = new Button();
            button2.Content = "Ok";
            button2.Style = Resources["trueButton"] as Style;
            button2.Click += new RoutedEventHandler(BtnOK_Click);
            stackButtons.Children.Add(button2);
        }
        private void CreateYesNoButtons()
        {
            result = results.No;
            Button button = new Button();
            button.Content = "No";
            button.Style = Resources["falseButton"] as Style;
            button.Click += new RoutedEventHandler(BtnOK_Click);
            stackButtons.Children.Add(button);
            Button button2 = new Button();
            button2.Content = "Yes";
            button2.Style = Resources["trueButton"] as Style;
            button2.Click += new RoutedEventHandler(BtnOK_Click);
            stackButtons.Children.Add(button2);
        }
        /// <summary>
        /// Every button shares this handler. The result comes from comparing the clicked button's
        /// Content text with "Ok", "Yes", "No" and "Cancel", so the button labels must stay in step
        /// with these strings.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button.Content.ToString() == "Ok")
            {
                result = results.Ok;
            }
            if (button.Content.ToString() == "Yes")
            {
                result = results.Yes;
            }
            if (button.Content.ToString() == "No")
            {
                result = results.No;
            }
            if (button.Content.ToString() == "Cancel")
            {
                result = results.Cancel;
            }
            Close();
        }
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is pressed, hence the check; it lets
            // the user move the window by dragging this border.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
    }
}
