/*
 * Wraps the application's HTTP API: each public method builds a path with GetRelativeUrl, joins it
 * to a server address with GetFullUrl, attaches headers and usually a multipart form, then sends
 * it. Most requests carry a device signature, the signed-in user's credentials (or explicitly
 * supplied ones) and a User-Agent header. Most methods turn a 200 response into typed content
 * through ProcessResponseAsync, and turn exceptions into a status-only result through
 * ProcessException. The mutable serverAddress field is shared by every call that does not name its
 * own server. The accounts links come from AuthenticateAndGetUrlAsync, which trades the user's
 * credentials for a tokenized URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.File;
using ModernHttpClient;

using pelvatra.Core.Exceptions;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.UserSettings;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.Network.JsonTypes;
using pelvatra.Core.Services.DataBundles;

namespace pelvatra.Core.Services.Network
{
	/// <summary>
	/// Holds one short-timeout HttpClient for ordinary calls. Uploads and downloads create their
	/// own long-timeout clients instead.
	/// </summary>
	public class NetworkService : INetworkService
	{
		private const string DEFAULT_SERVER_ADDRESS = "https://app-api.example";
		private const string ACCOUNTS_ADDRESS = "https://accounts.example";
		/// <summary>
		/// Created once in the constructor with the 60-second timeout and shared by every request
		/// method that does not make its own client.
		/// </summary>
		private readonly HttpClient httpClient;

		private readonly IMvxJsonConverter jsonConverter;
		private readonly IMvxFileStore fileStore;

		private readonly IUserService userService;
		private readonly IRequestSigningService requestSigningService;
		private readonly IDeviceRegistrationService deviceRegistrationService;
		/// <summary>
		/// Base address for requests with no explicit server. It is read directly by
		/// CommitModelExport, GetLicenseFile and AuthenticateAndGetUrlAsync, and through
		/// GetMainServerAddress elsewhere, so UpdateServerAddress affects all of them.
		/// </summary>
		private string serverAddress = null;
		private string userAgent = null;

		/// <summary>
		/// The server address is resolved before the shared client is built. The User-Agent text is
		/// fixed here from the application version and reused for every request.
		/// </summary>
		public NetworkService(
			IMvxJsonConverter jsonConverter,
			IMvxFileStore fileStore,
			IUserService userService,
			IRequestSigningService requestSigningService,
			IDeviceRegistrationService deviceRegistrationService,
			IApplicationInfoService appInfoService,
			IAppParamsService appParamsService)
		{
			Mvx.Trace("Creating network service...");

			this.jsonConverter = jsonConverter;
			this.fileStore = fileStore;
			serverAddress = appParamsService.GetServerAddress();
			// A null, empty or whitespace-only configured address falls back to the built-in
			// default API base.
			if (String.IsNullOrWhiteSpace(serverAddress))
				serverAddress = DEFAULT_SERVER_ADDRESS;
			httpClient = GetNewHttpClient(true);
			this.userService = userService;
			this.requestSigningService = requestSigningService;
			this.deviceRegistrationService = deviceRegistrationService;
            this.userAgent = String.Format("pelvaTra WinDesktop/{0}", appInfoService.GetVersion());
		}

		/// <summary>
		/// Returns a fresh client on each call, and the caller owns its disposal. With the default
		/// argument (false) the client gets the long timeout, which is what the upload and download
		/// helpers rely on.
		/// </summary>
		public HttpClient GetNewHttpClient(bool shortTimeout = false)
		{
            HttpClient newHttpClient = new HttpClient(new NativeMessageHandler());

			// 60000 ms is 60 seconds for the shared client. 86400000 ms is 24 hours, so long
			// transfers are effectively never cut off by the client.
			newHttpClient.Timeout = TimeSpan.FromMilliseconds(shortTimeout ? 60000 : 86400000);

			return newHttpClient;
		}

		/// <summary>
		/// bool.ToString yields "True" or "False" with a capital letter, and that exact text is
		/// what the registration form fields carry.
		/// </summary>
		public string BoolOverHttp(bool value)
		{
			return value.ToString();
		}

		#region requests

		public string GetMainServerAddress()
		{
			return this.serverAddress;
		}

		/// <summary>
		/// No validation is done. Any later call without its own server address, including the
		/// device-credential lookups that read this field, uses the new value.
		/// </summary>
		public void UpdateServerAddress(string serverAddress)
		{
			this.serverAddress = serverAddress;
		}

		/// <summary>
		/// Arguments become trailing path segments, each followed by a slash. For example,
		/// ("bundle", "ABC") gives "/api/bundle/ABC/" and ("user") alone gives "/api/user/".
		/// </summary>
		private string GetRelativeUrl(string apiFunction, params string[] args)
		{
			var vars = string.Join("/", args);
			if (args.Length > 0)
				vars += "/";
			return String.Format("/api/{0}/{1}", apiFunction, vars);
		}

		/// <summary>
		/// The address and path are plainly concatenated. Because relative URLs start with "/", the
		/// base address is expected to have no trailing slash. A blank override falls back to the
		/// main address.
		/// </summary>
		private string GetFullUrl(string relativeUrl, string serverAddress = null)
		{
			string serverAddr = String.IsNullOrWhiteSpace(serverAddress) ? GetMainServerAddress() : serverAddress;
			return serverAddr + relativeUrl;
		}

		/// <summary>
		/// Device credentials are looked up per server address, so each server has its own
		/// registration. The signature is computed over the relative path only, so the path passed
		/// here must be the same one used to build the request URL.
		/// </summary>
		private void AddDeviceAuthHeaders(HttpRequestMessage request, string relativeUrl, string serverAddress)
		{
			DeviceCredentials deviceCredentials = deviceRegistrationService.GetDeviceCredentials(serverAddress);
			var signature = requestSigningService.GenerateSignature(deviceCredentials, relativeUrl);
			request.Headers.Add("X-Device-UUID", deviceCredentials.Guid);
			request.Headers.Add("X-Request-ID", signature);
		}

		/// <summary>
		/// Throws UserNotLoggedInException when nobody is signed in. Request methods that catch it
		/// map it to a 401 result through ProcessException. The stored password is decrypted and
		/// sent as a plain header value.
		/// </summary>
		private void AddUserAuthHeaders(HttpRequestMessage request)
		{
			if (!userService.IsLoggedIn)
				throw new UserNotLoggedInException("You are not logged in!");

			User user = userService.CurrentUser;
			AddUserAuthHeaders(request, user.Email, user.GetDecryptedPassword());
		}

		private void AddUserAuthHeaders(HttpRequestMessage request, string email, string password)
		{
			request.Headers.Add("X-Username", email);
			request.Headers.Add("X-Password", password);
		}

		private void AddHardwareAuthHeaders(HttpRequestMessage request, string sensorId, string hardwareFingerprint)
		{
			request.Headers.Add("X-Sensor-ID", sensorId);
			request.Headers.Add("X-Hardware-ID", hardwareFingerprint);
		}

		private void AddUserAgentHeader(HttpRequestMessage request)
		{
			request.Headers.Add("User-Agent", this.userAgent);
		}

		/// <summary>
		/// Signs the request as the device and authenticates as the currently signed-in user.
		/// Calling it without a login therefore throws before anything is sent.
		/// </summary>
		private void AddAllAuthHeaders(HttpRequestMessage request, string relativeUrl, string serverAddress)
		{
			AddDeviceAuthHeaders(request, relativeUrl, serverAddress);
			AddUserAuthHeaders(request);
			AddUserAgentHeader(request);
		}

		/// <summary>
		/// Same as the overload above, but with explicit credentials. This lets bundles with their
		/// own account be reached without using, or needing, the signed-in user.
		/// </summary>
		private void AddAllAuthHeaders(HttpRequestMessage request, string relativeUrl, string email, string password, string serverAddress)
		{
			AddDeviceAuthHeaders(request, relativeUrl, serverAddress);
			AddUserAuthHeaders(request, email, password);
			AddUserAgentHeader(request);
		}

		/// <summary>
		/// Only a 200 body is read and deserialized. Any other status, including other 2xx codes
		/// such as 201, yields a null Content with the status preserved, so callers must check
		/// StatusCode before using Content.
		/// </summary>
		private async Task<NetworkResponse<ResponseType>> ProcessResponseAsync<ResponseType>(HttpResponseMessage httpResponse) where ResponseType : class
		{
			ResponseType response = null;
			if (httpResponse.StatusCode == HttpStatusCode.OK)
			{
				string responseAsString = await httpResponse.Content.ReadAsStringAsync();
				response = jsonConverter.DeserializeObject<ResponseType>(responseAsString);
			}

			return new NetworkResponse<ResponseType>
			{
				StatusCode = httpResponse.StatusCode,
				Content = response
			};
		}

		/// <summary>
		/// No response exists in these cases. A missing login is reported as 401. Any other
		/// exception, such as a network failure or unparsable JSON, is logged and reported as 300
		/// MultipleChoices, which the code uses as its generic local-failure status.
		/// </summary>
		private NetworkResponse<ResponseType> ProcessException<ResponseType>(Exception ex) where ResponseType : class
		{
			if (ex is UserNotLoggedInException)
			{
				Mvx.Warning("Could not send request - user is not logged in");
				return new NetworkResponse<ResponseType> { StatusCode = HttpStatusCode.Unauthorized };
			}
			else
			{
				Mvx.Trace(MvxTraceLevel.Warning, "Exception occurred in request: {0}", ex);
				return new NetworkResponse<ResponseType> { StatusCode = HttpStatusCode.MultipleChoices };
			}
		}

		/// <summary>
		/// Posts the device UUID as a form field to the main server, and returns the registered
		/// device from a 200 response.
		/// </summary>
		public async Task<NetworkResponse<ClientDevice>> RegisterDeviceAsync(string uuid)
		{
			try
			{
				var context = new MultipartFormDataContent();
				context.Add(new StringContent(uuid), "uuid");

				string fullUrl = GetFullUrl(GetRelativeUrl("device"));

				// NOTE: no device auth headers here because device is not registered

				var response = await httpClient.PostAsync(fullUrl, context);
				Mvx.Trace("Register device response: {0}", response.StatusCode);
				return await ProcessResponseAsync<ClientDevice>(response);
			}
			catch (Exception ex)
			{
				return ProcessException<ClientDevice>(ex);
			}
		}

		/// <summary>
		/// Sends an unauthenticated GET to the news endpoint of the given server. A blank address
		/// falls back to the main one. Any exception, including a malformed address or a timeout,
		/// is reported as 503 rather than thrown.
		/// </summary>
		public async Task<HttpStatusCode> TestServerConnection(string serverAddress)
		{
			string url = GetFullUrl(GetRelativeUrl("news"), serverAddress);
			try
			{
				HttpResponseMessage response = await httpClient.GetAsync(url);
				return response.StatusCode;
			}
			catch (Exception ex)
			{
				Mvx.Error("Exception during checking connection with server: {0}", ex);
				return HttpStatusCode.ServiceUnavailable;
			}
		}

		/// <summary>
		/// The request is signed as the device but carries no user headers, since the account is
		/// being created. Email, decrypted password, names and both consent flags go in the
		/// multipart form.
		/// </summary>
		public async Task<NetworkResponse<UserInfo>> RegisterUserAsync(User user)
		{
			try
			{
				string relativeUrl = GetRelativeUrl("user");
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, GetFullUrl(relativeUrl));
				AddDeviceAuthHeaders(request, relativeUrl, GetMainServerAddress());
				AddUserAgentHeader(request);

				var keyValue = new Dictionary<string, string>
				        {
				            { "email", user.Email },
							{ "password", user.GetDecryptedPassword() },
				            { "first_name", user.FirstName },
				            { "last_name", user.LastName },
				            { "agree_contact", BoolOverHttp(user.AgreesNotifications) },
				            { "agree_research", BoolOverHttp(user.AgreesPrivacy) }
				        };
				var context = new MultipartFormDataContent();
				// Each dictionary entry becomes one string part named by its key.
				foreach (var keyVal in keyValue)
				{
				    context.Add(new StringContent(keyVal.Value), keyVal.Key);
				}

				request.Content = context;

				HttpResponseMessage response = await httpClient.SendAsync(request);
				Mvx.Trace("Register user response is: {0}", response.StatusCode);

				return await ProcessResponseAsync<UserInfo>(response);
			}
			catch (Exception ex)
			{
				return ProcessException<UserInfo>(ex);
			}
		}

		/// <summary>
		/// Uses the supplied email and password instead of the stored user, so it can verify
		/// credentials before anyone is signed in.
		/// </summary>
		public async Task<NetworkResponse<UserInfo>> GetUserInfoAsync(string email, string password)
		{
			try
			{
				string relativeUrl = GetRelativeUrl("userinfo");
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, GetFullUrl(relativeUrl));
				AddDeviceAuthHeaders(request, relativeUrl, GetMainServerAddress());
				AddUserAuthHeaders(request, email, password);
				AddUserAgentHeader(request);
				HttpResponseMessage response = await httpClient.SendAsync(request);
				Mvx.Trace("Get user info response is: {0}", response.StatusCode);

				return await ProcessResponseAsync<UserInfo>(response);
			}
			catch (Exception ex)
			{
				return ProcessException<UserInfo>(ex);
			}
		}

		/// <summary>
		/// Needs only device authentication. The address to recover is sent as the "email" form
		/// field.
		/// </summary>
		public async Task<NetworkResponse<UserInfo>> HandleForgotPasswordAsync(string email)
		{
			try
			{
				string relativeUrl = GetRelativeUrl("forgotpassword");
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, GetFullUrl(relativeUrl));
				AddDeviceAuthHeaders(request, relativeUrl, GetMainServerAddress());
				AddUserAgentHeader(request);

				var context = new MultipartFormDataContent();
				context.Add(new StringContent(email), "email");
				request.Content = context;

				HttpResponseMessage response = await httpClient.SendAsync(request);
				Mvx.Trace("Forgot password response is: {0}", response.StatusCode);

				return await ProcessResponseAsync<UserInfo>(response);
			}
			catch (Exception ex)
			{
				return ProcessException<UserInfo>(ex);
			}
		}
		/// <summary>
		/// Requires a signed-in user, because AddAllAuthHeaders authenticates with the current
		/// password while the new one travels in the "new_pass" form field. Without a login the
		/// result is 401 and nothing is sent.
		/// </summary>
		public async Task<NetworkResponse<UserInfo>> ChangePasswordAsync(string newPassword)
		{
			try
			{
				// API URL: /api/changepassword/ <- new pass is in the content
				string relativeUrl = GetRelativeUrl("changepassword");
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, GetFullUrl(relativeUrl));
				AddAllAuthHeaders(request, relativeUrl, GetMainServerAddress());

				var context = new MultipartFormDataContent();
				context.Add(new StringContent(newPassword), "new_pass");
				request.Content = context;

				HttpResponseMessage response = await httpClient.SendAsync(request);
				Mvx.Trace("Forgot password response is: {0}", response.StatusCode);

				return await ProcessResponseAsync<UserInfo>(response);
			}
			catch (Exception ex)
			{
				return ProcessException<UserInfo>(ex);
			}
		}

		/// <summary>
		/// Authenticates as the current user even though the target email is passed separately in
		/// the form, so calling it while signed out yields a 401 result.
		/// </summary>
		public async Task<NetworkResponse<UserInfo>> ResendActivationLink(string email)
		{
			try
			{
				// API URL: /api/resendactivation/	<- email is in content
				string relativeUrl = GetRelativeUrl("resendactivation");
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, GetFullUrl(relativeUrl));
				AddAllAuthHeaders(request, relativeUrl, GetMainServerAddress());

				var context = new MultipartFormDataContent();
				context.Add(new StringContent(email), "email");
				request.Content = context;

				HttpResponseMessage response = await httpClient.SendAsync(request);
				Mvx.Trace("Resend activation link response is: {0}", response.StatusCode);

				return await ProcessResponseAsync<UserInfo>(response);
			}
			catch (Exception ex)
			{
				return ProcessException<UserInfo>(ex);
			}
		}

		/// <summary>
		/// A device-signed GET with no user headers. The server answers with credentials for a
		/// temporary account.
		/// </summary>
		public async Task<NetworkResponse<AnonymousUserInfo>> RegisterAnonymousUserAsync()
		{
			try
			{
				// API URL: /api/temp_user/	<- device authentication
				string relativeUrl = GetRelativeUrl("temp_user");
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, GetFullUrl(relativeUrl));
				AddDeviceAuthHeaders(request, relativeUrl, GetMainServerAddress());
				AddUserAgentHeader(request);

				HttpResponseMessage response = await httpClient.SendAsync(request);
				Mvx.Trace("Register anonymous user response is: {0}", response.StatusCode);

				return await ProcessResponseAsync<AnonymousUserInfo>(response);
			}
			catch (Exception ex)
			{
				return ProcessException<AnonymousUserInfo>(ex);
			}
		}

		/// <summary>
		/// Registers the bundle on the given server, and both the URL and the device-credential
		/// lookup use that address. The description part is omitted when it is null. The
		/// "bundle_type" part is sent only for PhotoBundle, so every other type sends no type
		/// field.
		/// </summary>
		public async Task<NetworkResponse<RegisteredBundle>> RegisterBundleAsync(int bundleSize, string name, string description, string serverAddress, BundleType bundleType)
		{
			try
			{
				string relativeUrl = GetRelativeUrl("bundle");
				var request = new HttpRequestMessage(HttpMethod.Post, GetFullUrl(relativeUrl, serverAddress));
				AddAllAuthHeaders(request, relativeUrl, serverAddress);

				var context = new MultipartFormDataContent();
				context.Add(new StringContent(bundleSize.ToString()), "size");
				context.Add(new StringContent(name), "name");
				if (description != null)
					context.Add(new StringContent(description), "description");
				if (bundleType == BundleType.PhotoBundle)
					context.Add(new StringContent("PHOTO"), "bundle_type");
				request.Content = context;

				HttpResponseMessage response = await httpClient.SendAsync(request);
				Mvx.Trace("Register bundle response is: {0}", response.StatusCode);

				return await ProcessResponseAsync<RegisteredBundle>(response);
			}
			catch (Exception ex)
			{
				return ProcessException<RegisteredBundle>(ex);
			}
		}

		/// <summary>
		/// Targets the server stored on the bundle. Bundles flagged for special authentication use
		/// their own stored email and password, so only the other branch needs a signed-in user.
		/// </summary>
		public async Task<NetworkResponse<RegisteredBundle>> GetBundleAsync(DataBundle bundle)
		{
			try
			{
				string relativeUrl = GetRelativeUrl("bundle", bundle.Code);
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, GetFullUrl(relativeUrl, bundle.ServerAddress));
				if (bundle.IsUsedSpecialAuthentication)
					AddAllAuthHeaders(request, relativeUrl, bundle.AuthEmail, bundle.GetAuthPassword(), bundle.ServerAddress);
				else
					AddAllAuthHeaders(request, relativeUrl, bundle.ServerAddress);

				HttpResponseMessage response = await httpClient.SendAsync(request);
				Mvx.Trace("Get bundle response is: {0}", response.StatusCode);

				return await ProcessResponseAsync<RegisteredBundle>(response);
			}
			catch (Exception ex)
			{
				return ProcessException<RegisteredBundle>(ex);
			}
		}

		/// <summary>
		/// The signed-in user's credentials go in the headers, and the temporary account's
		/// credentials go in form fields. The bundle codes are sent as a single JSON array string,
		/// and the reply is deserialized as a list of strings.
		/// </summary>
		public async Task<NetworkResponse<List<string>>> MigrateBundlesFromAnonymousUser(string anonymEmail, string anonymPassword, List<string> bundleCodes)
		{
			try
			{
				string relativeUrl = GetRelativeUrl("temp_user_migration");
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, GetFullUrl(relativeUrl));
				AddAllAuthHeaders(request, relativeUrl, GetMainServerAddress());

				var context = new MultipartFormDataContent();
				context.Add(new StringContent(anonymEmail), "tempuser_username");
				context.Add(new StringContent(anonymPassword), "tempuser_password");
				context.Add(new StringContent(jsonConverter.SerializeObject(bundleCodes)), "bundle_codes");
				request.Content = context;

				HttpResponseMessage response = await httpClient.SendAsync(request);
				Mvx.Trace("Migrate bundles response is: {0}", response.StatusCode);

				return await ProcessResponseAsync<List<string>>(response);
			}
			catch (Exception ex)
			{
				return ProcessException<List<string>>(ex);
			}
		}

		/// <summary>
		/// A blank server address is replaced by the main one before the URL is built, so the URL
		/// and the device-credential lookup both use the same resolved address.
		/// </summary>
		public async Task<NetworkResponse<List<BundleUpdateInfo>>> SyncBundleInfoAsync(List<DataBundle> bundles, string serverAddress)
		{
			try
			{
				if (String.IsNullOrWhiteSpace(serverAddress))
				{
					Mvx.Trace("SyncBundleInfoAsync - server address is empty. Will try default.");
					serverAddress = GetMainServerAddress();
				}
					
				string relativeUrl = GetRelativeUrl("bundle_info_update");
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, GetFullUrl(relativeUrl, serverAddress));
				AddAllAuthHeaders(request, relativeUrl, serverAddress);

				var bundleInfos = new List<BundleUpdateInfo>();
				// Only code, last update time, description and name are sent for each bundle. An
				// empty list still sends a request whose "data" part is an empty JSON array.
				foreach (var bundle in bundles)
				{
					// NOTE: description does not work well (raises error) when it is empty (null)
					bundleInfos.Add(new BundleUpdateInfo{ 
						code = bundle.Code, 
						ctime = bundle.LastUpdateTime, 
						description = bundle.Description ?? String.Empty,
						name = bundle.Name,
					});
				}

				var context = new MultipartFormDataContent();
				// The whole list is serialized into one form part named "data" instead of one part
				// per bundle.
				context.Add(new StringContent(jsonConverter.SerializeObject(bundleInfos)), "data");
				request.Content = context;

				HttpResponseMessage response = await httpClient.SendAsync(request);
				Mvx.Trace("Sync bundle info response is: {0}", response.StatusCode);

				return await ProcessResponseAsync<List<BundleUpdateInfo>>(response);
			}
			catch (Exception ex)
			{
				return ProcessException<List<BundleUpdateInfo>>(ex);
			}
		}

		/// <summary>
		/// Returns only the status code. Any exception, including a missing login, is logged and
		/// reported as 300, not 401.
		/// </summary>
		public async Task<HttpStatusCode> ExportBundleAsync(string bundleCode, string serverAddress, string userEmail, string name, string description, string exportCategory, string statData)
		{
			try
			{
				string relativeUrl = GetRelativeUrl("export", bundleCode);
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, GetFullUrl(relativeUrl, serverAddress));
				AddAllAuthHeaders(request, relativeUrl, serverAddress);

				// A null category or description is replaced with an empty string. The other
				// values are passed through as given.
				var keyValue = new Dictionary<string, string>
				{
					{ "server_address", serverAddress },
					{ "comment", userEmail },
					{ "stat_data", statData },
					{ "export_category", exportCategory ?? string.Empty },
					{ "name", name },
					{ "description", description ?? string.Empty },
				};
				var context = new MultipartFormDataContent();
				foreach (var keyVal in keyValue)
				{
					context.Add(new StringContent(keyVal.Value), keyVal.Key);
				}

				request.Content = context;

				HttpResponseMessage response = await httpClient.SendAsync(request);
				// The response body is read and discarded, and only the status is used.
				await response.Content.ReadAsStringAsync();
				Mvx.Trace("Export bundle response is: {0}", response.StatusCode);

				return response.StatusCode;
			}
			catch (Exception ex)
			{
				Mvx.Warning("Exception during export bundle: {0}", ex);
				return HttpStatusCode.MultipleChoices;
			}
		}

		/// <summary>
		/// Posts to the same export endpoint as ExportBundleAsync, but adds "export_to_email" set
		/// to "true" and the recipient list. It sends no "export_category" field.
		/// </summary>
		public async Task<HttpStatusCode> ExportByEmailAsync(string bundleCode, string serverAddress, string userEmail, string name, string description, string statData, string emails)
		{
			try
			{
				// API URL: /api/export/
				string relativeUrl = GetRelativeUrl("export", bundleCode);
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, GetFullUrl(relativeUrl, serverAddress));
				AddAllAuthHeaders(request, relativeUrl, serverAddress);

				var keyValue = new Dictionary<string, string>
				{
					{ "server_address", serverAddress },
					{ "comment", userEmail },
					{ "stat_data", statData },
					{ "name", name },
					{ "description", description ?? string.Empty },
					{ "export_to_email", "true" },
					{ "export_email", emails },
				};

				var context = new MultipartFormDataContent();
				foreach (var keyVal in keyValue)
				{
					context.Add(new StringContent(keyVal.Value), keyVal.Key);
				}

				request.Content = context;

				HttpResponseMessage response = await httpClient.SendAsync(request);
				await response.Content.ReadAsStringAsync();
				Mvx.Trace("Export bundle response is: {0}", response.StatusCode);

				return response.StatusCode;
			}
			catch (Exception ex)
			{
				Mvx.Warning("Exception during export bundle: {0}", ex);
				return HttpStatusCode.MultipleChoices;
			}
		}

		/// <summary>
		/// Posts a fixed placeholder export marked "is_local" for the bundle. The device id is
		/// added as the hardware header. Unlike the other methods, a transport failure is rethrown
		/// as NoConnectionException. Any other exception, including a missing login, gives 300.
		/// </summary>
		public async Task<HttpStatusCode> CommitModelExport(string deviceId, string bundleCode, string userEmail)
		{
            // Starts at the local-failure status, so the catch path and the normal path share the
            // single return at the end.
            HttpStatusCode statusCode = HttpStatusCode.MultipleChoices;
			try
			{
                // The stat data is the Base64 form of the empty JSON object "{}", which is "e30=".
                byte[] bytes = Encoding.UTF8.GetBytes("{}");
                string dummyStatData = Convert.ToBase64String(bytes);
                string dummyServerAddr = "localhost";
                string dummyComment = "foo";
                string dummyModelName = string.Empty;
                
                string relUrl = GetRelativeUrl("export", bundleCode);
                var request = new HttpRequestMessage(HttpMethod.Post, GetFullUrl(relUrl));
                // The URL comes from GetMainServerAddress while the device credentials are looked
                // up with the serverAddress field directly. The two are the same value unless a
                // caller has set it to blank.
                AddAllAuthHeaders(request, relUrl, serverAddress);
                request.Headers.Add("X-Hardware-ID", deviceId);

				var keyValue = new Dictionary<string, string>
				{
                    { "server_address", dummyServerAddr },
                    { "comment", dummyComment },
                    { "stat_data", dummyStatData },
                    { "name", dummyModelName },
                    { "description", string.Empty },
                    { "is_local", "true" },
				};
				var context = new MultipartFormDataContent();
				foreach (var keyVal in keyValue)
				{
					context.Add(new StringContent(keyVal.Value), keyVal.Key);
				}

				request.Content = context;

                HttpResponseMessage response = await httpClient.SendAsync(request);
                statusCode = response.StatusCode;
			}
			catch (HttpRequestException exhttp)
			{
                throw new NoConnectionException(exhttp.Message);
			}
			catch (Exception ex)
			{
                Mvx.Warning("Exception free export commit: {0}", ex.Message);
                statusCode = HttpStatusCode.MultipleChoices;
			}

            return statusCode;
		}

		/// <summary>
		/// Has no try/catch, so a missing login, a network failure or a read error propagates to
		/// the caller as an exception instead of becoming a status result. Sensor and hardware
		/// headers are added after the usual device and user headers.
		/// </summary>
		public async Task<NetworkResponse<LicenseFile>> GetLicenseFile(string sensorId, string deviceId)
		{
			string relativeUrl = GetRelativeUrl("license");
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, GetFullUrl(relativeUrl, serverAddress));
			AddAllAuthHeaders(request, relativeUrl, serverAddress);
			AddHardwareAuthHeaders(request, sensorId, deviceId);

			HttpResponseMessage response = await httpClient.SendAsync(request);
			LicenseFile licFile = null;
			if (response.StatusCode == HttpStatusCode.OK)
			{
				var licArray = await response.Content.ReadAsByteArrayAsync();
				// The file name is taken from Content-Disposition by stripping the "attachment;
				// filename=" prefix, so "attachment; filename=a.lic" becomes "a.lic". If the
				// header is absent, the default pair has a null Value, the name ends up null, and
				// the 200 response is returned with null Content.
				var disposition = response.Content.Headers.FirstOrDefault(h => h.Key == "Content-Disposition");
				var filename = disposition.Value?.FirstOrDefault();
				filename = filename?.Replace("attachment; filename=", "");
				if (string.IsNullOrEmpty(filename))
					Mvx.Error("License file name is empty");
				else
					licFile = new LicenseFile(licArray, filename);
			}
			var licenseResponse = new NetworkResponse<LicenseFile>
			{
				StatusCode = response.StatusCode,
				Content = licFile
			};

			return licenseResponse;
		}

		/// <summary>
		/// Uploads one local file to the bundle's server. It uses the bundle's own credentials when
		/// it is flagged for special authentication, otherwise the signed-in user.
		/// </summary>
		public async Task<NetworkResponse<DataFile>> SendFileAsync(string fileToSend, DataBundle bundle)
		{
			try
			{
				string relativeUrl = GetRelativeUrl("data");
				var request = new HttpRequestMessage(HttpMethod.Post, GetFullUrl(relativeUrl, bundle.ServerAddress));
				if (bundle.IsUsedSpecialAuthentication)
					AddAllAuthHeaders(request, relativeUrl, bundle.AuthEmail, bundle.GetAuthPassword(), bundle.ServerAddress);
				else
					AddAllAuthHeaders(request, relativeUrl, bundle.ServerAddress);

				var context = new MultipartFormDataContent();
				context.Add(new StringContent(bundle.Code), "bundle");
				byte[] fileContent;
				// An unreadable file raises a plain Exception, which the catch below reports as a
				// 300 result without contacting the server.
				if (!fileStore.TryReadBinaryFile(fileToSend, out fileContent))
					throw new Exception("Could not read file");

				var file = new StreamContent(new MemoryStream(fileContent));
				context.Add(file, "data", System.IO.Path.GetFileName(fileToSend));
				request.Content = context;

				// Uses a separate 24-hour client so large uploads are not cut off by the shared
				// 60-second timeout. The response is processed inside the using block, so the body
				// is read before the client is disposed.
				using (HttpClient httpClientLongTimeout = GetNewHttpClient())
				{
					HttpResponseMessage response = await httpClientLongTimeout.SendAsync(request);
					Mvx.Trace("Send file response is: {0}", response.StatusCode);

					return await ProcessResponseAsync<DataFile>(response);
				}
			}
			catch (Exception ex)
			{
				return ProcessException<DataFile>(ex);
			}
		}

		/// <summary>
		/// Fetches the processing result for the bundle by code from the bundle's server, with the
		/// same choice of credentials as GetBundleAsync and SendFileAsync.
		/// </summary>
		public async Task<NetworkResponse<BundleResult>> GetResultAsync(DataBundle bundle)
		{
			try
			{
				string relativeUrl = GetRelativeUrl("result", bundle.Code);
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, GetFullUrl(relativeUrl, bundle.ServerAddress));
				if (bundle.IsUsedSpecialAuthentication)
					AddAllAuthHeaders(request, relativeUrl, bundle.AuthEmail, bundle.GetAuthPassword(), bundle.ServerAddress);
				else
					AddAllAuthHeaders(request, relativeUrl, bundle.ServerAddress);

				HttpResponseMessage response = await httpClient.SendAsync(request);
				Mvx.Trace("Get result response is: {0}", response.StatusCode);

				return await ProcessResponseAsync<BundleResult>(response);
			}
			catch (Exception ex)
			{
				return ProcessException<BundleResult>(ex);
			}
		}

		/// <summary>
		/// Creates a long-timeout client for this call and hands the response stream to the caller,
		/// who must dispose the stream. No auth headers are added, and HTTP errors surface as
		/// exceptions from GetStreamAsync.
		/// </summary>
		public async Task<Stream> DownloadFileAsync(string url)
		{
			return await GetNewHttpClient().GetStreamAsync(url);
		}

		/// <summary>
		/// The client is disposed only after the whole body has been read into the string.
		/// </summary>
		public async Task<string> DownloadStringAsync(string url)
		{
			using (HttpClient client = GetNewHttpClient())
			{
				return await client.GetStringAsync(url);
			}
		}

		/// <summary>
		/// ResponseHeadersRead lets the size come from the headers without downloading the body. A
		/// response without Content-Length gives 0, which is indistinguishable from an empty file.
		/// </summary>
		public async Task<long> GetFileSizeAsync(string url)
		{
			using (HttpClient client = GetNewHttpClient())
			using (HttpResponseMessage response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, url), HttpCompletionOption.ResponseHeadersRead))
			{
				return response.Content.Headers.ContentLength ?? 0;
			}
		}

		/// <summary>
		/// The accounts-site paths here and below all go through AuthenticateAndGetUrlAsync, so
		/// signed-in users get a tokenized link while everyone else gets the plain page.
		/// </summary>
		public async Task<string> GetMyModelsUrlAsync()
		{
			return await AuthenticateAndGetUrlAsync("/models");
		}

		public async Task<string> GetProfileInfoUrlAsync()
		{
			return await AuthenticateAndGetUrlAsync("/account-info");
		}

		public async Task<string> GetBillingUrlAsync()
		{
			return await AuthenticateAndGetUrlAsync("/subscription#subscription-win");
		}

		/// <summary>
		/// The model id is inserted as a path segment with a trailing slash, so "42" gives
		/// "/print/42/".
		/// </summary>
		public async Task<string> GetModelPrintUrlAsync(string modelId)
		{
            var relativeUrl = string.Format("/print/{0}/", modelId);
			return await AuthenticateAndGetUrlAsync(relativeUrl);
		}
        public async Task<string> GetModelUrlAsync(string modelId)
        {
            var relativeUrl = string.Format("/models/{0}/", modelId);
            return await AuthenticateAndGetUrlAsync(relativeUrl);
        }

        /// <summary>
        /// Signed-out users, or any failure in the token request, get the plain accounts URL.
        /// Otherwise the API server is asked for a one-time token for the given redirect path. The
        /// "url" value in the JSON reply is appended to serverAddress, the API server rather than
        /// the accounts site.
        /// </summary>
        private async Task<string> AuthenticateAndGetUrlAsync(string url)
		{
			var fullUrl = ACCOUNTS_ADDRESS + url;
			if (!userService.IsLoggedIn)
				return fullUrl;

			try
			{
				var relativeUrl = GetRelativeUrl("otatoken");
				var request = new HttpRequestMessage(HttpMethod.Post, GetFullUrl(relativeUrl));
				AddAllAuthHeaders(request, relativeUrl, serverAddress);

				var context = new MultipartFormDataContent();
				context.Add(new StringContent(url), "redirect");
				request.Content = context;

				HttpResponseMessage response = await httpClient.SendAsync(request);
				// The status code is not checked. A non-JSON body makes JObject.Parse throw, and
				// the catch then returns the plain accounts URL.
				var text = await response.Content.ReadAsStringAsync();
				Mvx.Trace("otatoken response: {0}", response.StatusCode);
				var jToken = JObject.Parse(text);

				// If the reply has no "url" key, the cast yields null and the result is just
				// serverAddress itself.
				var relativeTokenUrl = (string)jToken.SelectToken("url");
				fullUrl = serverAddress + relativeTokenUrl;
			}
			catch (Exception ex)
			{
				Mvx.Error("Exception during otatoken request url: {0}, Exception: {1}", fullUrl, ex);
			}

			return fullUrl;
		}
		#endregion
	}
}
