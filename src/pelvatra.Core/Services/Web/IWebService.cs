/*
 * Opens a web page from its URL string.
 */
namespace pelvatra.Core.Services.Web
{
    public interface IWebService
    {
        void OpenWebPage(string url);
    }
}
