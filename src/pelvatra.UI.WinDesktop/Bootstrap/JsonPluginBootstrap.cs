/*
 * Lets MvvmCross load the Json plugin through its PluginLoader during setup.
 */
using MvvmCross.Plugins.Json;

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
