// Stand-in for the MvvmCross 4 plugins (Messenger, File, Json, Sqlite), Cheesebaron Settings and ModernHttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;
using Newtonsoft.Json;

namespace MvvmCross.Plugins.Messenger
{
	public abstract class MvxMessage
	{
		protected MvxMessage(object sender) { Sender = sender; }
		public object Sender { get; private set; }
	}

	public sealed class MvxSubscriptionToken : IDisposable
	{
		readonly Action dispose;
		internal MvxSubscriptionToken(Action dispose) { this.dispose = dispose; }
		public void Dispose() { dispose(); }
	}

	public interface IMvxMessenger
	{
		void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
		MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
		void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage;
	}

	public class MvxMessengerHub : IMvxMessenger
	{
		readonly Dictionary<MvxSubscriptionToken, Tuple<Type, Action<MvxMessage>>> subscriptions = new Dictionary<MvxSubscriptionToken, Tuple<Type, Action<MvxMessage>>>();

		/// <summary>
		/// Delivers to every subscriber whose type the message is an instance of, base types
		/// included; the MvvmCross hub delivers only to subscribers of the published type itself.
		/// </summary>
		public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
		{
			List<Action<MvxMessage>> actions;
			lock (subscriptions)
				actions = subscriptions.Values.Where(s => s.Item1.IsInstanceOfType(message)).Select(s => s.Item2).ToList();
			foreach (var action in actions)
				Task.Run(() => action(message));
		}

		/// <summary>
		/// Holds the delivery action strongly until the token is disposed; MvvmCross subscribes
		/// weakly by default, so an unreferenced subscription can drop out there.
		/// </summary>
		public MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
		{
			MvxSubscriptionToken token = null;
			token = new MvxSubscriptionToken(() => Unsubscribe<TMessage>(token));
			lock (subscriptions)
				subscriptions[token] = Tuple.Create<Type, Action<MvxMessage>>(typeof(TMessage), m => deliveryAction((TMessage)m));
			return token;
		}

		public void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage
		{
			lock (subscriptions)
				subscriptions.Remove(token);
		}
	}

	public class PluginLoader : IMvxPluginLoader
	{
		public void EnsureLoaded() { Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub()); }
	}
}

namespace MvvmCross.Plugins.File
{
	public interface IMvxFileStore
	{
		bool TryReadTextFile(string path, out string contents);
		bool TryReadBinaryFile(string path, out byte[] contents);
		void WriteFile(string path, string contents);
		void WriteFile(string path, Action<Stream> writeMethod);
		bool TryMove(string from, string to, bool overwrite);
		bool TryCopy(string from, string to, bool overwrite);
		bool Exists(string path);
		bool FolderExists(string folderPath);
		string NativePath(string path);
		void EnsureFolderExists(string folderPath);
		IEnumerable<string> GetFilesIn(string folderPath);
		IEnumerable<string> GetFoldersIn(string folderPath);
		void DeleteFile(string path);
		void DeleteFolder(string folderPath, bool recursive);
		Stream OpenRead(string path);
		Stream OpenWrite(string path);
	}

	// Registered by the program's Setup; nothing calls its members.
	public interface IMvxFileStoreAsync
	{
	}

	// The file store over System.IO: relative paths are taken from the base folder.
	public class MvxIoFileStoreBase : IMvxFileStore, IMvxFileStoreAsync
	{
		readonly string basePath;

		public MvxIoFileStoreBase(string basePath) { this.basePath = basePath; }

		public string NativePath(string path) { return Path.Combine(basePath, path ?? string.Empty); }

		public bool TryReadTextFile(string path, out string contents)
		{
			contents = Exists(path) ? System.IO.File.ReadAllText(NativePath(path)) : null;
			return contents != null;
		}

		public bool TryReadBinaryFile(string path, out byte[] contents)
		{
			contents = Exists(path) ? System.IO.File.ReadAllBytes(NativePath(path)) : null;
			return contents != null;
		}

		public void WriteFile(string path, string contents) { WriteFile(path, s => { using (var w = new StreamWriter(s)) w.Write(contents); }); }

		public void WriteFile(string path, Action<Stream> writeMethod)
		{
			using (var stream = OpenWrite(path))
				writeMethod(stream);
		}

		public bool TryMove(string from, string to, bool overwrite)
		{
			if (!TryCopy(from, to, overwrite))
				return false;
			if (FolderExists(from)) DeleteFolder(from, true); else DeleteFile(from);
			return true;
		}

		public bool TryCopy(string from, string to, bool overwrite)
		{
			try
			{
				if (FolderExists(from))
				{
					EnsureFolderExists(to);
					foreach (var file in GetFilesIn(from))
						TryCopy(file, Path.Combine(NativePath(to), Path.GetFileName(file)), overwrite);
					foreach (var folder in GetFoldersIn(from))
						TryCopy(folder, Path.Combine(NativePath(to), Path.GetFileName(folder)), overwrite);
					return true;
				}
				System.IO.File.Copy(NativePath(from), NativePath(to), overwrite);
				return true;
			}
			catch (Exception ex)
			{
				Mvx.Error("Failed to copy {0} to {1}: {2}", from, to, ex.Message);
				return false;
			}
		}

		public bool Exists(string path) { return System.IO.File.Exists(NativePath(path)); }
		public bool FolderExists(string folderPath) { return Directory.Exists(NativePath(folderPath)); }
		public void EnsureFolderExists(string folderPath) { Directory.CreateDirectory(NativePath(folderPath)); }
		public IEnumerable<string> GetFilesIn(string folderPath) { return Directory.GetFiles(NativePath(folderPath)); }
		public IEnumerable<string> GetFoldersIn(string folderPath) { return Directory.GetDirectories(NativePath(folderPath)); }
		public void DeleteFile(string path) { if (Exists(path)) System.IO.File.Delete(NativePath(path)); }
		public void DeleteFolder(string folderPath, bool recursive) { if (FolderExists(folderPath)) Directory.Delete(NativePath(folderPath), recursive); }
		public Stream OpenRead(string path) { return System.IO.File.OpenRead(NativePath(path)); }

		public Stream OpenWrite(string path)
		{
			var fullPath = NativePath(path);
			Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
			return new FileStream(fullPath, FileMode.Create, FileAccess.Write);
		}
	}

	public class PluginLoader : IMvxPluginLoader
	{
		public void EnsureLoaded()
		{
			var store = new MvxIoFileStoreBase(AppDomain.CurrentDomain.BaseDirectory);
			Mvx.RegisterSingleton<IMvxFileStore>(store);
			Mvx.RegisterSingleton<IMvxFileStoreAsync>(store);
		}
	}
}

namespace MvvmCross.Platform.Platform
{
	public interface IMvxJsonConverter
	{
		string SerializeObject(object toSerialise);
		T DeserializeObject<T>(string inputText);
		T DeserializeObject<T>(Stream inputStream);
	}
}

namespace MvvmCross.Plugins.Json
{
	using MvvmCross.Platform.Platform;

	public class MvxJsonConverter : IMvxJsonConverter
	{
		public string SerializeObject(object toSerialise) { return JsonConvert.SerializeObject(toSerialise); }
		public T DeserializeObject<T>(string inputText) { return JsonConvert.DeserializeObject<T>(inputText); }

		public T DeserializeObject<T>(Stream inputStream)
		{
			using (var reader = new StreamReader(inputStream))
				return DeserializeObject<T>(reader.ReadToEnd());
		}
	}

	public class PluginLoader : IMvxPluginLoader
	{
		public void EnsureLoaded() { Mvx.RegisterSingleton<IMvxJsonConverter>(new MvxJsonConverter()); }
	}
}

namespace MvvmCross.Plugins.Sqlite
{
	// The data store opens sqlite-net itself; the plugin has nothing to register.
	public class PluginLoader : IMvxPluginLoader
	{
		public void EnsureLoaded() { }
	}
}

namespace Cheesebaron.MvxPlugins.Settings
{
	// Nothing in the program reads these settings; the plugin has nothing to register.
	public class PluginLoader : IMvxPluginLoader
	{
		public void EnsureLoaded() { }
	}
}

namespace ModernHttpClient
{
	/// <summary>
	/// Adds nothing to HttpClientHandler; ModernHttpClient's handler hands requests to the
	/// platform's native networking stack.
	/// </summary>
	public class NativeMessageHandler : HttpClientHandler
	{
	}
}
