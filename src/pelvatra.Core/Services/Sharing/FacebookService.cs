/*
 * Shares a video to Facebook through the Graph API, uploads GIFs to Giphy, and logs users in by
 * filling a FacebookUser from Graph profile data. GetLoggedInUserAsync first checks that a stored
 * token holds the publish_actions permission. LogInNewUserAsync gets a fresh token from the
 * subclass's RequestAccessTokenAsync. Both then call RetrieveUserdata and call LogOutUser if it
 * fails. Both TryShareModelAsync overloads go through one multipart POST in UploadVideoFileAsync.
 * Failures are mostly logged and returned as null, false or an empty string instead of thrown.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.File;

using Newtonsoft.Json.Linq;

using ModernHttpClient;

using pelvatra.Core.Services.Network;


namespace pelvatra.Core.Services.Sharing
{
	/// <summary>
	/// Abstract: a subclass must supply RequestAccessTokenAsync, and it may override LogOutUser,
	/// TryShareLinkAsync and CheckIfTokenValidAsync.
	/// </summary>
	public abstract class FacebookService : IFacebookService
	{
		readonly IMvxFileStore fileStore;
		readonly IMvxJsonConverter jsonConverter;
		readonly INetworkService networkService;
		/// <summary>
		/// When the environment variable is set, it replaces both this URL and graphVideoUrl, so
		/// normal and video requests then go to the same server.
		/// </summary>
		readonly string graphUrl = Environment.GetEnvironmentVariable("PELVATRA_FACEBOOK_SERVER") ?? "https://graph.facebook.com";
		readonly string graphVideoUrl = Environment.GetEnvironmentVariable("PELVATRA_FACEBOOK_SERVER") ?? "https://graph-video.facebook.com";

		public FacebookService ()
		{
			// The three services are resolved once here, so they must be registered in the Mvx
			// container before any subclass is constructed.
			fileStore = Mvx.Resolve<IMvxFileStore> ();
			jsonConverter = Mvx.Resolve<IMvxJsonConverter> ();
			networkService = Mvx.Resolve<INetworkService> ();
		}

		public async Task<bool> TryShareModelAsync(string token, string videoFile, string bundleName, string bundleDescription, PrivacyMode privacyMode) 
		{
			return await UploadVideoFileAsync (token, videoFile, bundleName, bundleDescription, privacyMode);
		}

		/// <summary>
		/// The token is passed on to SendAsync. A cancelled upload returns false instead of
		/// throwing.
		/// </summary>
		public async Task<bool> TryShareModelAsync(string token, string videoFile, string bundleName, string bundleDescription, PrivacyMode privacyMode, CancellationToken cancellationToken)
		{
			return await UploadVideoFileAsync (
				token, videoFile, bundleName, bundleDescription, privacyMode, cancellationToken);
		}

		/// <summary>
		/// The base version always throws, so callers need a subclass that overrides it.
		/// </summary>
		public virtual Task<bool> TryShareLinkAsync(string link) 
		{
			throw new NotImplementedException ();
		}
		
		protected abstract Task<string> RequestAccessTokenAsync ();

		public async Task<FacebookUser> GetLoggedInUserAsync(string accessToken)
		{
			try {

				// A blank token returns null without any network call.
				if (!string.IsNullOrWhiteSpace (accessToken)) {
					// Network or JSON errors thrown by the validity check are caught below, and
					// the method returns null.
					var valid = await CheckIfTokenValidAsync (accessToken);
					if (valid) {
						var user = new FacebookUser {
							Token = accessToken
						};
						var success = await RetrieveUserdata (user);
						// The base LogOutUser does nothing, so this only has an effect when a
						// subclass overrides it.
						if (!success)
							LogOutUser ();

						return success ? user : null;
					}
				}

				return null;

			} catch (Exception ex) {
				Mvx.Error ("Exception during getting stored access token: {0}", ex.ToString ());
				return null;
			}
		}

		public async Task<FacebookUser> LogInNewUserAsync()
		{
			try {
				var user = new FacebookUser ();

				// A null or whitespace token from the subclass gives null, and no user request is
				// made.
				var token = await RequestAccessTokenAsync ();
				if (!string.IsNullOrWhiteSpace (token)) {
					user.Token = token;
					var success = await RetrieveUserdata (user);
					if(!success)
						LogOutUser();
					return success ? user : null;
				}
				return null;

			} catch (Exception ex) {
				Mvx.Error ("Exception during getting new access token: {0}", ex.ToString ());
				return null;
			}
		}

		public virtual void LogOutUser()
		{ }


		public async Task<string> UploadGifFileAsync(string filePath)
		{
			try {
				byte[] data;

				// A read failure is thrown here only so the catch below logs it and returns an
				// empty string.
				if (!fileStore.TryReadBinaryFile (filePath, out data))
					throw new Exception (string.Format ("Unable read file: {0}", filePath));

				// use default handler which not redirect POST to GET
				using var client = networkService.GetNewHttpClient(false);

				var requestMessage = 
					new HttpRequestMessage (HttpMethod.Post, "https://upload.giphy.com/v1/gifs?api_key=YOUR_GIPHY_API_KEY&file=image.gif");

				var requestContent = new MultipartFormDataContent();
				// The whole file is held in memory and sent as the part "file" with a fixed
				// filename.
				requestContent.Add(new StreamContent(new System.IO.MemoryStream(data)), "file", "image.gif");
				requestMessage.Content = requestContent;

				var response = await client.SendAsync (requestMessage);

				// Only 200 counts as success; any other status, including other 2xx codes, gives
				// an empty string.
				if (response.StatusCode == HttpStatusCode.OK) {
					var content = await response.Content.ReadAsStringAsync();
					var jsonResponse = JObject.Parse(content);

					// If "data" is missing, the second SelectToken runs on null and throws. The
					// catch then returns an empty string.
					var giphyId = (string)jsonResponse.SelectToken("data").SelectToken("id");

					return giphyId;
				}
				else
					Mvx.Error("Unable to upload file to giphy.com. Got response: {0}", response.StatusCode);

				return string.Empty;


			} catch (Exception ex) {
				Mvx.Error ("Exception during uploading file to Giphy.com: {0}", ex);
				return string.Empty;
			}
		}


		protected virtual async Task<bool> CheckIfTokenValidAsync(string token)
		{
			// Unlike the other requests, this one asks for a client with true and has no
			// try/catch, so exceptions reach the caller.
			using var client = networkService.GetNewHttpClient(true);
			var request = new HttpRequestMessage(HttpMethod.Get, graphUrl + "/v2.3/me/permissions?access_token=" + token);
			var response = await client.SendAsync(request);

			if (!response.IsSuccessStatusCode)
				return false;

			var responseBody = await response.Content.ReadAsStringAsync ();
			// The token counts as valid only if some entry in "data" has permission
			// "publish_actions" with status "granted". A working token whose publish_actions is
			// "declined" returns false.
			return JObject.Parse (responseBody).SelectToken ("data").Any (p => (string)p.SelectToken ("permission") == "publish_actions" && (string)p.SelectToken ("status") == "granted");
		}


		private async Task<bool> RetrieveUserdata(FacebookUser user)
		{
			try {
				if (user == null)
					return false;

				// use default handler which not redirect POST to GET
				using var client = networkService.GetNewHttpClient(false);
				var requestMessage = 
					new HttpRequestMessage (HttpMethod.Get, string.Format("{0}/v2.3/me?fields=name,email,picture,link&access_token={1}", graphUrl, user.Token)); 
				var response = await client.SendAsync (requestMessage);
				// The body is read before the status check so that it can be logged on failure
				// too.
				var contentRaw = await response.Content.ReadAsStringAsync ();

				if (response.IsSuccessStatusCode) {
					Mvx.Trace ("Retrieved Facebook user data: {0}", contentRaw);

					var content = JObject.Parse (contentRaw);
					user.Name = (string)content.SelectToken ("name");
					user.Email = (string)content.SelectToken ("email");
					user.Link = (string)content.SelectToken ("link");

					// The id goes into the picture request, which sends no access token.
					var userId = (string)content.SelectToken ("id");


					// Now we receive proper authentication,
					// so can try to request picture
					// https://developers.facebook.com/docs/graph-api/reference/v2.3/user/picture
					requestMessage = 
						new HttpRequestMessage (HttpMethod.Get, string.Format("{0}/{1}/picture?width=100&height=100&redirect=0", graphUrl, userId));
					response = await client.SendAsync (requestMessage);
					contentRaw = await response.Content.ReadAsStringAsync ();

					// A failed picture request only logs a warning. The method still returns true,
					// and PictureUrl is left unset.
					if (response.IsSuccessStatusCode) {
						content = JObject.Parse (contentRaw);
						user.PictureUrl = (string)content.SelectToken ("data").SelectToken ("url");
					} else
						Mvx.Warning ("Failed response to getting Facebook user picture. Status code: {0}, Content: {1}", response.StatusCode, contentRaw);


					return true;
				}
				else
					Mvx.Warning ("Failed response to getting Facebook user info. Status code: {0}, Content: {1}", response.StatusCode, contentRaw);
				return false;
			} catch (Exception ex) {
				Mvx.Error ("Exception during getting Facebook user name: {0}", ex);
				return false;
			}
		}

		private async Task<bool> UploadVideoFileAsync(
			string token, string videoFile, string bundleName, string bundleDescription, 
			PrivacyMode privacyMode, CancellationToken? cancellationToken = null) 
		{
			try {

				// see more about uploading video in campaing context
				// https://developers.facebook.com/docs/graph-api/video-uploads

				using var client = networkService.GetNewHttpClient(false);

				// https://developers.facebook.com/docs/graph-api/reference/v2.3/user/videos
				using var requestMessage = new HttpRequestMessage(
					HttpMethod.Post, graphVideoUrl + "/me/videos");

				// For a bundle "Chair", the title becomes "pelvaTra model: Chair".
				var videoTitle = string.Format("pelvaTra model: {0}", bundleName);

				var requestContent = new MultipartFormDataContent();
				requestContent.Add(new StringContent(token), "access_token");
				requestContent.Add(new StringContent(videoTitle), "title");
				// The privacy field carries JSON text produced by jsonConverter from the
				// EnumHolder wrapper.
				requestContent.Add(new StringContent(jsonConverter.SerializeObject (new EnumHolder <PrivacyMode>(privacyMode))), "privacy");

				// An empty or null description leaves out the description field.
				if (!string.IsNullOrEmpty(bundleDescription))
					requestContent.Add(new StringContent(bundleDescription), "description");

				byte[] data;
				// If the file can't be read, the method returns false before any request is sent.
				if (!fileStore.TryReadBinaryFile(videoFile, out data)) 
					return false;
				
				// read just file name
				var content = new StreamContent(new System.IO.MemoryStream(data));
				// Only the last path segment is sent as the upload filename, so "/data/clip.mp4"
				// is sent as "clip.mp4".
				requestContent.Add(content, "source", System.IO.Path.GetFileName(videoFile));

				requestMessage.Content = requestContent;

				HttpResponseMessage response = null;
				// The nullable token lets both public overloads share this method. Without a
				// value, the call has no cancellation.
				if (cancellationToken.HasValue)
					response = await client.SendAsync(requestMessage, cancellationToken.Value);
				else
					response = await client.SendAsync(requestMessage);

				// The response is disposed after its status is read, and any 2xx status counts as
				// shared.
				using (response)
					return response.IsSuccessStatusCode;
			} 
			catch (TaskCanceledException ex) {
				// HttpClient timeouts also raise TaskCanceledException, so they are logged here as
				// a trace, not as an error.
				Mvx.Trace ("Sharing to Facebook cancelled: {0}", ex);
				return false;
			}
			catch (Exception ex) {
				Mvx.Error ("Exception during sharing video to facebook: {0}", ex.ToString ());
				return false;
			}
		}

	}
}
