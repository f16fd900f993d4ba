/*
 * Code-behind for the ContextMenu markup; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace pelvatra.UI.WinDesktop.Controls
{
    public partial class ContextMenu
    {
        public ContextMenu()
        {
            InitializeComponent();
        }        
    }
}
