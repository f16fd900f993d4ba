// Stands in for the Windows Installer host (installutil): runs an assembly's installers with /key=value parameters, Install then Commit, or Uninstall with /u.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

static class InstallUtilHost
{
	static int Main(string[] args)
	{
		bool uninstall = false;
		var context = new InstallContext();
		foreach (var arg in args)
		{
			int i = arg.IndexOf('=');
			if (arg == "/u")
				uninstall = true;
			else if (arg.StartsWith("/") && i > 0)
				context.Parameters[arg.Substring(1, i - 1)] = arg.Substring(i + 1);
			else
				context.Parameters["assemblypath"] = Path.GetFullPath(arg);
		}
		foreach (var type in Assembly.LoadFrom(context.Parameters["assemblypath"]).GetTypes())
		{
			var run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
			if (!type.IsSubclassOf(typeof(Installer)) || run == null || !run.RunInstaller)
				continue;
			var installer = (Installer)Activator.CreateInstance(type);
			installer.Context = context;
			var state = new Hashtable();
			if (uninstall)
				installer.Uninstall(state);
			else
			{
				installer.Install(state);
				installer.Commit(state);
				// Mono's Installer.Commit does not raise OnCommitted as the .NET Framework's does.
				type.GetMethod("OnCommitted", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
			}
		}
		return 0;
	}
}
