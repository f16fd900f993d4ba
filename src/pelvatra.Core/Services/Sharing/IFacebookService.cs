/*
 * Declares the privacy levels for shared posts and the Facebook calls for logging a user in or
 * out, sharing a video or a link, and uploading a GIF file.
 */
using System.Threading;
using System.Threading.Tasks;


namespace pelvatra.Core.Services.Sharing
{
    public enum PrivacyMode
    {
        EVERYONE,
        FRIENDS_OF_FRIENDS,
        ALL_FRIENDS,
        SELF
    }

    public interface IFacebookService
    {
        Task<FacebookUser> GetLoggedInUserAsync(string accessToken);
        Task<FacebookUser> LogInNewUserAsync();
        void LogOutUser();

        /// <summary>
        /// Both overloads take the same arguments, but the second also takes a CancellationToken so
        /// the share can be cancelled; each reports success as a bool.
        /// </summary>
        Task<bool> TryShareModelAsync(string token, string videoFile, string bundleName, string bundleDescription, PrivacyMode privacyMode);
        Task<bool> TryShareModelAsync(string token, string videoFile, string bundleName, string bundleDescription, PrivacyMode privacyMode, CancellationToken cancellationToken);
        Task<bool> TryShareLinkAsync(string link);
        Task<string> UploadGifFileAsync(string filePath);
    }
}
