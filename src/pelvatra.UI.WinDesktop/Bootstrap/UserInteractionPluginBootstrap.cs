/*
 * Lets MvvmCross load the UserInteraction plugin through its PluginLoader during setup.
 */
using pelvatra.UserInteractionPlugin;

namespace pelvatra.UI.WinDesktop.Bootstrap
{
	public class UserInteractionPluginBootstrap
		: MvvmCross.Platform.Plugins.MvxPluginBootstrapAction<PluginLoader>
	{
		public UserInteractionPluginBootstrap()
		{
		}
	}
}
