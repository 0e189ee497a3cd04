/*
 * Wraps a header element with a close button that removes the tab from its parent ItemsControl.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EasyInvoice
{
    class ClosableTabItem : TabItem
    {
        public void SetHeader(UIElement header)
        {
            DockPanel dockPanel = new DockPanel();

            dockPanel.Children.Add(header);

            TabCloseButton btn = new TabCloseButton();

            btn.Click += (sender, e) =>
            {
                // Remove from parent.
                (this.Parent as ItemsControl).Items.Remove(this);
            };

            dockPanel.Children.Add(btn);

            // Replaces any earlier header, including its close button.
            this.Header = dockPanel;
        }
    }
}
