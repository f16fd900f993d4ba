using pelvatra.UI.WinDesktop.Controls.Dialogs;
using pelvatra.Core.Services.Sharing;

namespace pelvatra.UI.WinDesktop.Services
{
    class WpfFacebookService : FacebookService
    {
        protected override string RequestAccessToken()
        {
            var dlg = new FacebookDialog();

            var accessToken = dlg.ShowDialog();
            if (accessToken.HasValue && accessToken.Value)
                return dlg.AccessToken;

            return string.Empty;
        }
    }
}
