/*
 * Dialog whose code-behind only loads its XAML markup.
 */
using MahApps.Metro.Controls.Dialogs;
using System.Windows;

namespace pelvatra.UI.WinDesktop.Controls.Dialogs
{
    public partial class ChooseScanningModeDialog : BaseMetroDialog
    {
        public ChooseScanningModeDialog()
        {
            InitializeComponent();
        }
    }
}
