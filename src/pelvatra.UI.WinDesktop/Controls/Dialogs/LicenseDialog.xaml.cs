/*
 * A MahApps Metro dialog whose content comes entirely from its XAML, which InitializeComponent
 * loads.
 */
using MahApps.Metro.Controls.Dialogs;

namespace pelvatra.UI.WinDesktop.Controls.Dialogs
{
    public partial class LicenseDialog : BaseMetroDialog
    {
        public LicenseDialog()
        {
            InitializeComponent();
        }
    }
}
