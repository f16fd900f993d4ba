/*
 * Declares the client's contract with a remote server: registering devices and users, account
 * calls, registering and syncing bundles, uploading files, fetching results, exporting, raw
 * downloads and lookups of web-page URLs. Most calls are asynchronous and wrap their payload in
 * NetworkResponse<T>. The export, connection-test and commit calls return only an HttpStatusCode,
 * and the download helpers return a Stream, a string or a size directly. Several calls take an
 * explicit serverAddress argument, alongside a stored main address read by GetMainServerAddress
 * and replaced by UpdateServerAddress.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.Network.JsonTypes;


namespace pelvatra.Core.Services.Network
{
    public interface INetworkService
    {
        string GetMainServerAddress();
        void UpdateServerAddress(string serverAddress);

        Task<NetworkResponse<ClientDevice>> RegisterDeviceAsync(string uuid);
        Task<NetworkResponse<UserInfo>> RegisterUserAsync(User user);

        Task<NetworkResponse<UserInfo>> GetUserInfoAsync(string email, string password);
        Task<NetworkResponse<UserInfo>> HandleForgotPasswordAsync(string email);
        Task<NetworkResponse<UserInfo>> ChangePasswordAsync(string newPassword);
        Task<NetworkResponse<UserInfo>> ResendActivationLink(string email);

        Task<NetworkResponse<AnonymousUserInfo>> RegisterAnonymousUserAsync();

        Task<NetworkResponse<RegisteredBundle>> RegisterBundleAsync(int bundleSize, string name, string description, string serverAddress, BundleType bundleType);
        Task<NetworkResponse<RegisteredBundle>> GetBundleAsync(DataBundle bundle);
        Task<NetworkResponse<List<string>>> MigrateBundlesFromAnonymousUser(string anonymEmail, string anonymPassword, List<string> bundleCodes);
        Task<NetworkResponse<List<BundleUpdateInfo>>> SyncBundleInfoAsync(List<DataBundle> bundles, string serverAddress);

        Task<NetworkResponse<DataFile>> SendFileAsync(string fileToSend, DataBundle bundle);
        Task<NetworkResponse<BundleResult>> GetResultAsync(DataBundle bundle);

        /// <summary>
        /// Unlike the NetworkResponse calls, both export calls report only the HTTP status, so
        /// callers get no response body from them.
        /// </summary>
        Task<HttpStatusCode> ExportBundleAsync(string bundleCode, string serverAddress, string userEmail, string name, string description, string exportCategory, string statData);
        Task<HttpStatusCode> ExportByEmailAsync(string bundleCode, string serverAddress, string userEmail, string name, string description, string statData, string emails);

        Task<Stream> DownloadFileAsync(string url);
        Task<string> DownloadStringAsync(string url);
        Task<long> GetFileSizeAsync(string url);
        /// <summary>
        /// shortTimeout defaults to false, so callers get the ordinary timeout unless they ask for
        /// the short one.
        /// </summary>
        HttpClient GetNewHttpClient(bool shortTimeout = false);

        Task<string> GetMyModelsUrlAsync();
        Task<string> GetModelUrlAsync(string modelId);
        Task<string> GetProfileInfoUrlAsync();
        Task<string> GetModelPrintUrlAsync(string modelId);
        Task<string> GetBillingUrlAsync();

        Task<HttpStatusCode> TestServerConnection(string serverAddress);
        Task<HttpStatusCode> CommitModelExport(string deviceId, string bundleCode, string userEmail);

        Task<NetworkResponse<LicenseFile>> GetLicenseFile(string sensorId, string deviceId);
    }
}
