using System.Windows;
using System.Windows.Controls;

namespace EasyInvoice
{
    /// <summary>
    /// The small button that closes a ClosableTabItem.
    /// </summary>
    class TabCloseButton : Button
    {
        public TabCloseButton()
        {
            Content = "x";
            Width = 18;
            Height = 18;
            Padding = new Thickness(0);
            Margin = new Thickness(6, 0, 0, 0);
            ToolTip = "Close";
        }
    }
}
