/*
 * Lets MvvmCross load the Messenger plugin through its PluginLoader during setup.
 */
using MvvmCross.Plugins.Messenger;

namespace pelvatra.UI.WinDesktop.Bootstrap
{
	public class MessengerPluginBootstrap
		: MvvmCross.Platform.Plugins.MvxPluginBootstrapAction<PluginLoader>
	{
		public MessengerPluginBootstrap()
		{
		}
	}
}
