/*
 * Lets MvvmCross load the Sqlite plugin through its PluginLoader during setup.
 */
using MvvmCross.Plugins.Sqlite;

namespace pelvatra.UI.WinDesktop.Bootstrap
{
	public class SqlitePluginBootstrap
		: MvvmCross.Platform.Plugins.MvxPluginBootstrapAction<PluginLoader>
	{
		public SqlitePluginBootstrap()
		{
		}
	}
}
