/*
 * Code-behind for the SaveAndShareFlyout markup; its constructor only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace pelvatra.UI.WinDesktop.Controls
{
    public partial class SaveAndShareFlyout
    {
        public SaveAndShareFlyout()
        {
            InitializeComponent();
        }
    }
}
