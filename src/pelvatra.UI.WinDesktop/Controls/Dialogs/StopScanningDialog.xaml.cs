using MahApps.Metro.Controls.Dialogs;

namespace pelvatra.UI.WinDesktop.Controls.Dialogs
{
    // Asks whether to quit scanning (yes, no, don't ask again) on a StopScanningDialogDisplayItem.
    public partial class StopScanningDialog : BaseMetroDialog
    {
        public StopScanningDialog(object displayItem)
        {
            InitializeComponent();
            // Bindings resolve against the passed item, so it must expose every property the XAML
            // binds to.
            DataContext = displayItem;
        }
    }
}
