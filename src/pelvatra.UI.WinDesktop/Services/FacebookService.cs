/*
 * Supplies the access token for the shared Facebook service. It shows the login dialog on the WPF
 * UI thread and returns its token, or an empty string when ShowDialog yields false or null.
 */
using pelvatra.UI.WinDesktop.Controls.Dialogs;
using pelvatra.Core.Services.Sharing;
using System.Threading.Tasks;
using System.Windows;

namespace pelvatra.UI.WinDesktop.Services
{
    class WpfFacebookService : FacebookService
    {
        protected override Task<string> RequestAccessTokenAsync()
        {
            return Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var dlg = new FacebookDialog();

                var dialogResult = dlg.ShowDialog();
                if (dialogResult.HasValue && dialogResult.Value)
                    return dlg.AccessToken;

                return string.Empty;
            }).Task;
        }
    }
}
