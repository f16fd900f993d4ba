/*
 * Code-behind for the settings view; it only loads its XAML.
 */
using System.Windows;
using MvvmCross.Wpf.Views;

namespace pelvatra.UI.WinDesktop.Views {
    public partial class SettingsView : MvxWpfView {
        public SettingsView () {
            InitializeComponent ();
        }
    }
}
