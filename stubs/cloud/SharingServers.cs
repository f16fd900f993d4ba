// Stands in for the two outside servers the viewer's sharing panels call, in memory on 127.0.0.1:
// the Sketchfab API (model upload, processing status, shading option, category) and the Facebook Graph API
// (token permissions, the user, the user's picture, video upload). The Facebook login window itself is not rebuilt.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace PelvatraCloud
{
	/// <summary>
	/// The processing status here depends only on how often it was polled: the first poll gives
	/// PROCESSING and every later one SUCCEEDED, whereas the real Sketchfab API reports the actual
	/// progress of the uploaded model.
	/// </summary>
	public class SketchfabModel
	{
		public string Uid, Token, Name, Description, Tags, Source, FileName, Shading, Categories;
		public bool Private;
		public byte[] Zip;
		public int Polls;
	}

	public record FacebookVideo(string Id, string UserId, string Title, string Privacy, string Description, string FileName, byte[] Data);

	public class SketchfabServer : StandInServer
	{
		public Dictionary<string, SketchfabModel> Models { get; } = new Dictionary<string, SketchfabModel>();

		protected override (int, object) Route(HttpListenerRequest request, Dictionary<string, (string FileName, byte[] Data)> form)
		{
			string Field(string name) => form.TryGetValue(name, out var v) ? Encoding.UTF8.GetString(v.Data) : null;
			string[] parts = request.Url.AbsolutePath.Trim('/').Split('/');
			if (parts.Length < 2 || parts[1] != "models")
				return (404, new { detail = "Not found" });
			string token = request.QueryString["token"] ?? Field("token");
			if (string.IsNullOrEmpty(token))
				return (401, new { detail = "Invalid token" });

			if (parts.Length == 2 && parts[0] == "v2" && request.HttpMethod == "POST")
			{
				if (!form.TryGetValue("modelFile", out var file) || file.Data.Length == 0)
					return (400, new { detail = "modelFile is required" });
				var created = new SketchfabModel { Uid = NewToken(), Token = token, Name = Field("name"), Description = Field("description"), Tags = Field("tags"),
					Source = Field("source"), Private = bool.TryParse(Field("private"), out bool isPrivate) && isPrivate, FileName = file.FileName, Zip = file.Data };
				Models[created.Uid] = created;
				return (201, new { uid = created.Uid });
			}

			if (parts.Length < 3 || !Models.TryGetValue(parts[2], out var model))
				return (404, new { detail = "Not found" });
			if (model.Token != token)
				return (403, new { detail = "You do not have permission to perform this action." });
			string rest = string.Join("/", parts.Skip(3));
			switch (parts[0] + " " + request.HttpMethod + " " + rest)
			{
				case "v2 GET status":
					model.Polls++;
					return (200, new { uid = model.Uid, processing = model.Polls == 1 ? "PROCESSING" : "SUCCEEDED" });
				case "v1 POST options/shading":
					model.Shading = Field("value");
					return (200, new { uid = model.Uid, shading = model.Shading });
				case "v2 PATCH ":
					model.Categories = Field("categories");
					return (200, new { uid = model.Uid, categories = model.Categories });
			}
			return (404, new { detail = "Not found" });
		}
	}

	public class FacebookServer : StandInServer
	{
		readonly Dictionary<string, string> userIds = new Dictionary<string, string>();

		public List<FacebookVideo> Videos { get; } = new List<FacebookVideo>();

		// The user declined the publish permission in the login window.
		public bool PublishDeclined { get; set; }

		// The user an access token names: an id made from the token, and a name and e-mail made from the id.
		static string UserOf(string token) => (BitConverter.ToUInt64(SHA256.HashData(Encoding.UTF8.GetBytes(token))) % 1000000000000000).ToString("D15");

		static object Error(string message) => new { error = new { message, type = "OAuthException", code = 190 } };

		protected override (int, object) Route(HttpListenerRequest request, Dictionary<string, (string FileName, byte[] Data)> form)
		{
			string Field(string name) => form.TryGetValue(name, out var v) ? Encoding.UTF8.GetString(v.Data) : null;
			string path = request.Url.AbsolutePath.Trim('/');
			string token = request.QueryString["access_token"] ?? Field("access_token");

			var picture = Regex.Match(path, @"^(\d+)/picture$");
			if (picture.Success)
				return userIds.ContainsValue(picture.Groups[1].Value)
					? (200, new { data = new { url = Address + "/" + picture.Groups[1].Value + "/picture.png", is_silhouette = true, width = 100, height = 100 } })
					: (404, Error("Unsupported get request."));

			if (string.IsNullOrEmpty(token))
				return (400, Error("An active access token must be used to query information about the current user."));
			// Any non-empty token is accepted here and turned into a user whose id is derived from
			// the token, while the real Graph API rejects a token it did not issue with an
			// OAuthException.
			string id = userIds[token] = UserOf(token);
			switch (request.HttpMethod + " " + path)
			{
				case "GET v2.3/me/permissions":
					return (200, new { data = new[] { new { permission = "public_profile", status = "granted" }, new { permission = "email", status = "granted" }, new { permission = "publish_actions", status = PublishDeclined ? "declined" : "granted" } } });
				case "GET v2.3/me":
					return (200, new { id, name = "Facebook User " + id.Substring(0, 4), email = "user" + id + "@facebook.example", link = Address + "/" + id });
				case "POST me/videos":
					if (!form.TryGetValue("source", out var source) || source.Data.Length == 0)
						return (400, Error("There was a problem uploading your video file."));
					var video = new FacebookVideo(id + (Videos.Count + 1).ToString("D3"), id, Field("title"), Field("privacy"), Field("description"), source.FileName, source.Data);
					Videos.Add(video);
					return (200, new { id = video.Id });
			}
			return (404, Error("Unknown path components: /" + path));
		}
	}
}
