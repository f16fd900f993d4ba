/*
 * Lets MvvmCross load the File plugin through its PluginLoader during setup.
 */
using MvvmCross.Plugins.File;

namespace pelvatra.UI.WinDesktop.Bootstrap
{
	public class FilePluginBootstrap
		: MvvmCross.Platform.Plugins.MvxPluginBootstrapAction<PluginLoader>
	{
		public FilePluginBootstrap()
		{
		}
	}
}
