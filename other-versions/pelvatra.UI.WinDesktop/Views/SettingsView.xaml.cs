/*
 * Binds the settings view model with a typed ViewModel property; the view has no other code-behind
 * logic.
 */
using Cirrious.MvvmCross.Wpf.Views;
using pelvatra.Core.ViewModels;

namespace pelvatra.UI.WinDesktop.Views
{
    public partial class SettingsView : MvxWpfView
    {
        public new SettingsViewModel ViewModel
        {
            get { return (SettingsViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
