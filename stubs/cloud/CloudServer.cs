// Stands in for the pelvaTra cloud (/api/... at the server address setting): devices, accounts, bundle upload/processing/results, exports, account pages; the licence is always refused.
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace PelvatraCloud
{
	public record Mail(string To, string Subject, string Body);

	public record Export(string Code, string User, string Kind, string Emails);

	public class CloudServer : StandInServer
	{
		public const int FreeExportLimit = 3;
		public const int TempScanLimit = 3;

		class User
		{
			public string Email, Password, FirstName, LastName, Device;
			public bool AgreeContact, AgreeResearch, Active, Temp;
		}

		class Bundle
		{
			public string Code, Owner, Name, Description, Type, Status = "Pending";
			public int Size, Progress;
			public double CTime;
			public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
			public Dictionary<string, byte[]> Results;
		}

		readonly Dictionary<string, string> devices = new Dictionary<string, string>();
		readonly Dictionary<string, User> users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Bundle> bundles = new Dictionary<string, Bundle>();
		readonly Dictionary<string, string> activations = new Dictionary<string, string>();
		readonly Dictionary<string, string> resets = new Dictionary<string, string>();
		readonly Dictionary<string, (string Email, string Redirect)> otaTokens = new Dictionary<string, (string, string)>();
		readonly Dictionary<string, int> freeExports = new Dictionary<string, int>();

		public List<Mail> Outbox { get; } = new List<Mail>();
		public List<Export> Exports { get; } = new List<Export>();

		protected override (int, object) Route(HttpListenerRequest request, Dictionary<string, (string FileName, byte[] Data)> form)
		{
			string path = "/" + request.Url.AbsolutePath.TrimStart('/');
			string[] parts = path.Trim('/').Split('/');
			string arg = parts.Length > 2 ? parts[2] : null;
			string Field(string name) => form.TryGetValue(name, out var v) ? Encoding.UTF8.GetString(v.Data) : null;
			string baseUrl = "http://" + request.Url.Authority;
			bool post = request.HttpMethod == "POST";

			switch (parts[0])
			{
				case "files":
					return parts.Length == 3 && bundles.TryGetValue(parts[1], out var fb) && fb.Results != null && fb.Results.TryGetValue(parts[2], out var file)
						? (200, file) : (404, null);
				case "activate":
					if (!activations.Remove(parts.Length > 1 ? parts[1] : "", out var activated))
						return (404, Page("Activation", "This activation link is not valid."));
					users[activated].Active = true;
					return (200, Page("Activation", "Account " + activated + " is activated."));
				case "reset":
					if (!resets.Remove(parts.Length > 1 ? parts[1] : "", out var resetEmail))
						return (404, Page("Password reset", "This reset link is not valid."));
					users[resetEmail].Password = NewToken().Substring(0, 10);
					return (200, Page("Password reset", "New password for " + resetEmail + ": " + users[resetEmail].Password));
				case "ota":
					if (!otaTokens.Remove(parts.Length > 1 ? parts[1] : "", out var ota) || !users.TryGetValue(ota.Email, out var otaUser))
						return (404, Page("pelvaTra", "This link has expired."));
					return (200, AccountPage(otaUser, ota.Redirect, baseUrl));
				case "api":
					break;
				default:
					return (404, null);
			}

			string function = parts.Length > 1 ? parts[1] : "";
			if (function == "device" && post)
			{
				string uuid = Field("uuid");
				if (string.IsNullOrWhiteSpace(uuid))
					return (400, null);
				if (devices.ContainsKey(uuid))
					return (409, null);
				devices[uuid] = NewToken();
				return (200, new { secret = devices[uuid] });
			}
			if (function == "news")
				return (200, new[] { new { title = "pelvaTra cloud", text = string.Format("{0} accounts, {1} models processed", users.Count, bundles.Values.Count(b => b.Status == "Completed")) } });

			string deviceId = request.Headers["X-Device-UUID"];
			if (!IsSigned(deviceId, request.Headers["X-Request-ID"], path))
				return (403, null);

			if (function == "user" && post)
			{
				string email = Field("email"), password = Field("password");
				if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
					return (400, null);
				if (users.ContainsKey(email))
					return (409, null);
				var created = users[email] = new User { Email = email, Password = password, FirstName = Field("first_name"), LastName = Field("last_name"),
					AgreeContact = bool.TryParse(Field("agree_contact"), out bool contact) && contact, AgreeResearch = bool.TryParse(Field("agree_research"), out bool research) && research, Device = deviceId };
				SendActivation(created, baseUrl);
				return (200, Info(created));
			}
			if (function == "forgotpassword" && post)
			{
				if (!users.TryGetValue(Field("email") ?? "", out var forgetful) || forgetful.Temp)
					return (401, null);
				string token = NewToken();
				resets[token] = forgetful.Email;
				SendMail(forgetful.Email, "Reset your pelvaTra password", baseUrl + "/reset/" + token + "/");
				return (200, Info(forgetful));
			}
			if (function == "temp_user" && !post)
			{
				var temp = users.Values.FirstOrDefault(u => u.Temp && u.Device == deviceId);
				if (temp == null)
				{
					temp = new User { Email = string.Format("temp{0}@temp.pelvatra.example", users.Count + 1), Password = NewToken(), Device = deviceId, Active = true, Temp = true };
					users[temp.Email] = temp;
				}
				return (200, new { username = temp.Email, password = temp.Password, scan_limit = Math.Max(0, TempScanLimit - bundles.Values.Count(b => b.Owner == temp.Email)) });
			}

			if (!users.TryGetValue(request.Headers["X-Username"] ?? "", out var user) || user.Password != request.Headers["X-Password"])
				return (401, null);

			switch (function)
			{
				case "userinfo":
					return (200, Info(user));
				case "changepassword":
					if (string.IsNullOrEmpty(Field("new_pass")))
						return (400, null);
					user.Password = Field("new_pass");
					return (200, Info(user));
				case "resendactivation":
					if (user.Active)
						return (400, null);
					SendActivation(user, baseUrl);
					return (200, Info(user));
				case "temp_user_migration":
					if (!users.TryGetValue(Field("tempuser_username") ?? "", out var tempUser) || !tempUser.Temp || tempUser.Password != Field("tempuser_password"))
						return (401, null);
					var moved = new List<string>();
					foreach (string code in JsonSerializer.Deserialize<List<string>>(Field("bundle_codes") ?? "[]"))
						if (bundles.TryGetValue(code, out var mb) && mb.Owner == tempUser.Email)
						{
							mb.Owner = user.Email;
							moved.Add(code);
						}
					return (200, moved);
				case "bundle_info_update":
					var infos = new List<object>();
					foreach (var asked in JsonDocument.Parse(Field("data") ?? "[]").RootElement.EnumerateArray())
					{
						if (!bundles.TryGetValue(asked.GetProperty("code").GetString() ?? "", out var sb) || sb.Owner != user.Email)
							continue;
						double ctime = asked.GetProperty("ctime").GetDouble();
						bool updated = ctime > sb.CTime;
						if (updated)
						{
							sb.CTime = ctime;
							sb.Name = asked.GetProperty("name").GetString();
							sb.Description = asked.GetProperty("description").GetString();
						}
						infos.Add(new { code = sb.Code, updated, ctime = sb.CTime, name = sb.Name, description = sb.Description });
					}
					return (200, infos);
				case "otatoken":
					string ota = NewToken();
					otaTokens[ota] = (user.Email, Field("redirect") ?? "/models");
					return (200, new { url = "/ota/" + ota + "/" });
				case "license":
					return (404, null);
				case "bundle" when post && arg == null:
					if (user.Temp && bundles.Values.Count(b => b.Owner == user.Email) >= TempScanLimit)
						return (402, null);
					var registered = new Bundle { Code = NewToken().Substring(0, 12), Owner = user.Email, Name = Field("name"), Description = Field("description") ?? "",
						Type = Field("bundle_type") ?? "SCAN", Size = int.TryParse(Field("size"), out int size) ? size : 0, CTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
					bundles[registered.Code] = registered;
					return (200, BundleJson(registered));
				case "export" when post && Field("is_local") == "true":
					return CommitFreeExport(request.Headers["X-Hardware-ID"], user.Email, arg);
				case "data" when post:
					if (!bundles.TryGetValue(Field("bundle") ?? "", out var db))
						return (404, null);
					if (db.Owner != user.Email)
						return (403, null);
					if (!form.TryGetValue("data", out var upload) || db.Results != null)
						return (400, null);
					string name = Path.GetFileName(upload.FileName ?? "data");
					db.Files[name] = upload.Data;
					db.Status = db.Files.Count >= Math.Max(1, db.Size) ? "Queued" : "Uploading";
					return (200, new { name });
			}

			if (arg == null || !bundles.TryGetValue(arg, out var bundle))
				return (404, null);
			if (bundle.Owner != user.Email)
				return (403, null);
			switch (function)
			{
				case "bundle":
					if (bundle.Status == "Queued")
					{
						bundle.Status = "Computing";
						bundle.Progress = 50;
					}
					else if (bundle.Status == "Computing")
					{
						bundle.Results = MakeResults(bundle);
						bundle.Status = "Completed";
						bundle.Progress = 100;
					}
					return (200, BundleJson(bundle));
				case "result":
					if (bundle.Results == null)
						return (404, null);
					string files = baseUrl + "/files/" + bundle.Code + "/";
					return (200, new { ply = files + "model_mesh.zip", img = files + "model_texture.jpg", info = files + "result_information.json" });
				case "export" when post:
					return ExportBundle(bundle, user, Field("export_to_email") == "true" ? Field("export_email") : null, baseUrl);
			}
			return (404, null);
		}

		(int, object) ExportBundle(Bundle bundle, User user, string emails, string baseUrl)
		{
			if (bundle.Results == null)
				return (409, null);
			if (emails == null)
				return (402, null);
			var addresses = emails.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (addresses.Length == 0)
				return (400, null);
			foreach (string address in addresses)
				SendMail(address, user.Email + " shares the 3D model " + bundle.Name, baseUrl + "/files/" + bundle.Code + "/model_mesh.zip");
			Exports.Add(new Export(bundle.Code, user.Email, "email", string.Join(",", addresses)));
			return (200, new { code = bundle.Code });
		}

		(int, object) CommitFreeExport(string hardwareId, string user, string code)
		{
			if (string.IsNullOrWhiteSpace(hardwareId))
				return (400, null);
			freeExports.TryGetValue(hardwareId, out int done);
			if (done >= FreeExportLimit)
				return (402, null);
			freeExports[hardwareId] = done + 1;
			Exports.Add(new Export(code, user, "free", null));
			return (200, new { exports_made = done + 1 });
		}

		bool IsSigned(string uuid, string signature, string path)
		{
			if (uuid == null || signature == null || !devices.TryGetValue(uuid, out var secret))
				return false;
			int colon = signature.IndexOf(':');
			if (colon < 0)
				return false;
			string time = signature.Substring(0, colon);
			byte[] key = SHA1.HashData(Encoding.UTF8.GetBytes(time + secret));
			byte[] mac = HMACSHA1.HashData(key, Encoding.UTF8.GetBytes(uuid + ":" + time + ":" + path));
			return Convert.ToBase64String(mac) == signature.Substring(colon + 1);
		}

		void SendActivation(User user, string baseUrl)
		{
			string token = NewToken();
			activations[token] = user.Email;
			SendMail(user.Email, "Activate your pelvaTra account", baseUrl + "/activate/" + token + "/");
		}

		void SendMail(string to, string subject, string body)
		{
			Outbox.Add(new Mail(to, subject, body));
			Console.WriteLine("cloud mail to {0}: {1}: {2}", to, subject, body);
		}

		static object Info(User user) => new
		{
			email = user.Email, first_name = user.FirstName, last_name = user.LastName, agree_contact = user.AgreeContact, agree_research = user.AgreeResearch,
			active = user.Active, local_allowed = false, client_type = "NonCommercial", client_type_printable = "Non-commercial", business_subscription = (object)null,
		};

		static object BundleJson(Bundle bundle) => new
		{
			code = bundle.Code, status = bundle.Status, progress = bundle.Progress, files = bundle.Files.Keys.Select(name => new { name }).ToList(),
		};

		static Dictionary<string, byte[]> MakeResults(Bundle bundle)
		{
			var entries = new List<(string Name, byte[] Data)>();
			foreach (var file in bundle.Files)
			{
				if (!file.Key.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
				{
					entries.Add((file.Key, file.Value));
					continue;
				}
				using var zip = new ZipArchive(new MemoryStream(file.Value));
				foreach (var entry in zip.Entries.Where(e => e.Length > 0))
				{
					var data = new MemoryStream();
					using (var stream = entry.Open())
						stream.CopyTo(data);
					entries.Add((entry.Name, data.ToArray()));
				}
			}
			byte[] hash = SHA1.HashData(entries.SelectMany(e => e.Data).ToArray());
			var ply = entries.Where(e => e.Name.EndsWith(".ply", StringComparison.OrdinalIgnoreCase)).OrderByDescending(e => e.Data.Length).FirstOrDefault();
			var image = entries.FirstOrDefault(e => Regex.IsMatch(e.Name, @"\.(jpe?g|png)$", RegexOptions.IgnoreCase));

			var meshZip = new MemoryStream();
			using (var zip = new ZipArchive(meshZip, ZipArchiveMode.Create, true))
			using (var stream = zip.CreateEntry("model_mesh.ply").Open())
				stream.Write(ply.Data ?? MakeBox(hash));
			var stat = new { bundle = bundle.Code, type = bundle.Type, files = entries.Count, bytes = entries.Sum(e => e.Data.Length), mesh = ply.Name ?? "generated" };
			var info = new { uScale = 1.0, vScale = 1.0, modelHeight = 0.0, stat_data = Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(stat)), stierlitz = false };
			return new Dictionary<string, byte[]>
			{
				["model_mesh.zip"] = meshZip.ToArray(),
				["model_texture.jpg"] = image.Data ?? MakeBitmap(hash),
				["result_information.json"] = JsonSerializer.SerializeToUtf8Bytes(info),
			};
		}

		static byte[] MakeBox(byte[] hash)
		{
			double x = 0.2 + hash[0] / 512.0, y = 0.5 + hash[1] / 256.0, z = 0.2 + hash[2] / 512.0;
			var text = new StringBuilder("ply\nformat ascii 1.0\nelement vertex 8\nproperty float x\nproperty float y\nproperty float z\nelement face 12\nproperty list uchar int vertex_indices\nend_header\n");
			for (int i = 0; i < 8; i++)
				text.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2}\n", (i & 1) * x, (i >> 1 & 1) * y, (i >> 2 & 1) * z);
			foreach (string face in new[] { "0 2 1", "1 2 3", "4 5 6", "5 7 6", "0 1 4", "1 5 4", "2 6 3", "3 6 7", "0 4 2", "2 4 6", "1 3 5", "3 7 5" })
				text.Append("3 " + face + "\n");
			return Encoding.ASCII.GetBytes(text.ToString());
		}

		static byte[] MakeBitmap(byte[] hash)
		{
			const int size = 64;
			var bitmap = new MemoryStream();
			var writer = new BinaryWriter(bitmap);
			writer.Write((byte)'B');
			writer.Write((byte)'M');
			writer.Write(54 + size * size * 3);
			writer.Write(0);
			writer.Write(54);
			writer.Write(40);
			writer.Write(size);
			writer.Write(size);
			writer.Write((short)1);
			writer.Write((short)24);
			writer.Write(new byte[24]);
			for (int row = 0; row < size; row++)
				for (int col = 0; col < size; col++)
					writer.Write(new[] { (byte)(hash[3] ^ col * 4), (byte)(hash[4] ^ row * 4), hash[5] });
			return bitmap.ToArray();
		}

		string AccountPage(User user, string redirect, string baseUrl)
		{
			var owned = bundles.Values.Where(b => b.Owner == user.Email).ToList();
			var model = Regex.Match(redirect, @"^/(models|print)/([^/]+)");
			if (model.Success)
			{
				var b = owned.FirstOrDefault(o => o.Code == model.Groups[2].Value);
				return b == null ? Page("Model", "No such model.") : Page(b.Name, Html(b.Description) + "<p>Status: " + b.Status + "</p>"
					+ (b.Results == null ? "" : "<p><a href=\"" + baseUrl + "/files/" + b.Code + "/model_mesh.zip\">Download</a></p>"));
			}
			if (redirect.StartsWith("/models"))
				return Page("My models", "<ul>" + string.Concat(owned.Select(b => "<li>" + Html(b.Name) + " (" + b.Code + "): " + b.Status + "</li>")) + "</ul>");
			if (redirect.StartsWith("/account-info"))
				return Page("Account", Html(user.FirstName + " " + user.LastName) + "<br>" + Html(user.Email) + "<br>" + (user.Active ? "Activated" : "Not activated"));
			if (redirect.StartsWith("/subscription"))
				return Page("Subscription", "Plan: Non-commercial. No subscription and no licence on this account. Exports made: " + Exports.Count(e => e.User == user.Email));
			return Page("pelvaTra", "Unknown page " + Html(redirect));
		}

		static string Html(string text) => WebUtility.HtmlEncode(text ?? "");

		static string Page(string title, string body) =>
			"<!DOCTYPE html><html><head><title>" + Html(title) + "</title></head><body><h1>" + Html(title) + "</h1>" + body + "</body></html>";
	}

	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
			var server = new CloudServer();
			server.Start(port);
			Console.WriteLine("pelvaTra cloud stand-in listening on {0}/ (Ctrl+C stops it)", server.Address);
			var sketchfab = new SketchfabServer();
			sketchfab.Start(args.Length > 1 ? int.Parse(args[1]) : port + 1);
			Console.WriteLine("Sketchfab stand-in listening on {0}/ (PELVATRA_SKETCHFAB_SERVER={0})", sketchfab.Address);
			var facebook = new FacebookServer();
			facebook.Start(args.Length > 2 ? int.Parse(args[2]) : port + 2);
			Console.WriteLine("Facebook Graph stand-in listening on {0}/ (PELVATRA_FACEBOOK_SERVER={0})", facebook.Address);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
