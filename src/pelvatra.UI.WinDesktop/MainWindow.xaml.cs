using System.Windows;
using MahApps.Metro.Controls;

namespace pelvatra.UI.WinDesktop
{
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        // The introduction screen hides the title bar while it is shown.
        public void SetTitleBarVisibility(bool visible)
        {
            // None removes the title bar and frame. SingleBorderWindow brings back the standard
            // frame.
            WindowStyle = visible ? WindowStyle.SingleBorderWindow : WindowStyle.None;
        }
    }
}
