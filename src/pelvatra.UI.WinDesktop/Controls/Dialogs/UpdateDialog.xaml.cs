/*
 * A MahApps Metro dialog with no code of its own: InitializeComponent builds it from its XAML.
 */
using MahApps.Metro.Controls.Dialogs;

namespace pelvatra.UI.WinDesktop.Controls.Dialogs
{
    public partial class UpdateDialog : BaseMetroDialog
    {
        public UpdateDialog()
        {
            InitializeComponent();
        }
    }
}
