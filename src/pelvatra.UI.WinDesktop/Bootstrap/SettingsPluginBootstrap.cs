/*
 * Lets MvvmCross load the Settings plugin through its PluginLoader during setup.
 */
using Cheesebaron.MvxPlugins.Settings;

namespace pelvatra.UI.WinDesktop.Bootstrap
{
	public class SettingsPluginBootstrap
		: MvvmCross.Platform.Plugins.MvxPluginBootstrapAction<PluginLoader>
	{
		public SettingsPluginBootstrap()
		{
		}
	}
}
