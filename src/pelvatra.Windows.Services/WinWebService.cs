/*
 * Opens a web page by passing the URL to Process.Start.
 */
using pelvatra.Core.Services.Web;
using System.Diagnostics;

namespace pelvatra.Windows.Services
{
    public class WebService : IWebService
    {
        public void OpenWebPage(string url)
        {
            Process.Start(url);
        }
    }
}
