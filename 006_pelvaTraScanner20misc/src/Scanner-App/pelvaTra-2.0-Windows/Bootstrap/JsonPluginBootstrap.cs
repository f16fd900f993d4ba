using MvvmCross.Plugins.Json;
using pelvatra.UI.WinDesktop.Converters;
using pelvatra.Core.Models.CaptureOptions;

namespace pelvatra.UI.WinDesktop.Bootstrap
{
	public class JsonPluginBootstrap
		: MvvmCross.Platform.Plugins.MvxPluginBootstrapAction<PluginLoader>
	{
		public JsonPluginBootstrap()
		{
		}
	}
}
