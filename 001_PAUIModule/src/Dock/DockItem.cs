/*
 * Dock tab item that shows the element passed to its constructor as its content.
 */
using System.Windows;

using C1.WPF.Docking;

namespace PAUIModule.Dock
{
    public class DockItem : C1DockTabItem
    {
        public DockItem(UIElement C)
        {
            this.Content = C;
        }
    }
}
