// Shared by the stand-in servers (pelvaTra cloud, Sketchfab, Facebook Graph): an HttpListener on 127.0.0.1, multipart forms in, JSON, HTML or bytes out.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace PelvatraCloud
{
	public abstract class StandInServer
	{
		readonly object sync = new object();
		HttpListener listener;

		public string Address { get; private set; }

		public void Start(int port)
		{
			Address = "http://127.0.0.1:" + port;
			listener = new HttpListener();
			listener.Prefixes.Add(Address + "/");
			listener.Start();
			Task.Run(Loop);
		}

		public void Stop()
		{
			listener?.Close();
		}

		async Task Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Handle(context));
			}
		}

		void Handle(HttpListenerContext context)
		{
			var request = context.Request;
			var response = context.Response;
			try
			{
				var body = new MemoryStream();
				request.InputStream.CopyTo(body);
				var form = ParseForm(request.ContentType, body.ToArray());
				(int Status, object Content) reply;
				lock (sync)
					reply = Route(request, form);
				byte[] bytes = reply.Content switch
				{
					null => Array.Empty<byte>(),
					byte[] b => b,
					string s => Encoding.UTF8.GetBytes(s),
					_ => JsonSerializer.SerializeToUtf8Bytes(reply.Content),
				};
				response.StatusCode = reply.Status;
				response.ContentType = reply.Content switch { byte[] => "application/octet-stream", string => "text/html; charset=utf-8", _ => "application/json" };
				response.ContentLength64 = bytes.Length;
				response.OutputStream.Write(bytes);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("{0}: {1} {2}: {3}", GetType().Name, request.HttpMethod, request.Url, ex);
				response.StatusCode = 500;
			}
			response.Close();
		}

		// The status and the answer to one request: a byte array, an HTML page (string), or an object sent as JSON.
		protected abstract (int, object) Route(HttpListenerRequest request, Dictionary<string, (string FileName, byte[] Data)> form);

		protected static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

		static Dictionary<string, (string FileName, byte[] Data)> ParseForm(string contentType, byte[] body)
		{
			var form = new Dictionary<string, (string, byte[])>();
			var boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)");
			if (!boundary.Success)
				return form;
			byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary.Groups[1].Value);
			int at = body.AsSpan().IndexOf(delimiter);
			while (at >= 0)
			{
				int start = at + delimiter.Length + 2;
				int headerEnd = start < body.Length ? body.AsSpan(start).IndexOf("\r\n\r\n"u8) : -1;
				if (headerEnd < 0)
					break;
				string headers = Encoding.UTF8.GetString(body, start, headerEnd);
				int dataStart = start + headerEnd + 4;
				int next = body.AsSpan(dataStart).IndexOf(delimiter);
				if (next < 0)
					break;
				var name = Regex.Match(headers, "[;\\s]name=\"?([^\";\r\n]+)");
				var fileName = Regex.Match(headers, "[;\\s]filename=\"?([^\";\r\n]+)");
				form[name.Groups[1].Value] = (fileName.Success ? fileName.Groups[1].Value : null, body[dataStart..(dataStart + next - 2)]);
				at = dataStart + next;
			}
			return form;
		}
	}
}
