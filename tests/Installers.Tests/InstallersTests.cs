/*
 * Runs the built installer programs setup.exe and InstallUtilHost.exe under mono inside a fresh
 * temporary folder, which Dispose deletes with everything in it. Each test first writes shell
 * scripts into that folder under the names of the programs an installer launches. Each script
 * writes the arguments it got, one per line, to a record file and exits with a chosen code, and
 * the test then checks that record or the exit code. Mono's event log is redirected into the same
 * folder so the messages of the install actions can be read back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public class InstallersTests : IDisposable
{
	readonly string dir = Directory.CreateTempSubdirectory("installers").FullName;

	public void Dispose() => Directory.Delete(dir, true);

	int Mono(string exe, params string[] args)
	{
		var info = new ProcessStartInfo("mono") { WorkingDirectory = dir };
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, exe));
		foreach (var arg in args)
			info.ArgumentList.Add(arg);
		// With local: and a folder, Mono's EventLog writes its entries as files under that folder,
		// which the shortcut test reads back as *.log files.
		info.Environment["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(dir, "eventlog");
		using var process = Process.Start(info)!;
		// Fails the test if the installer is still running after 60 seconds.
		Assert.True(process.WaitForExit(60000));
		return process.ExitCode;
	}

	void StandIn(string name, string what, string record, int exitCode = 0)
	{
		var path = Path.Combine(dir, name);
		// printf with '%s\n' and "$@" puts each argument on its own line, so an argument holding a
		// space, such as TARGETDIR=/opt/pelva tra, stays one line of the record.
		File.WriteAllText(path, $"#!/bin/sh\n# Stands in for {what}: records its arguments.\nprintf '%s\\n' \"$@\" > \"{record}\"\nexit {exitCode}\n");
		// Without the execute bit the installer could not start the script.
		File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
	}

	string[] Recorded(string record) => File.ReadAllLines(Path.Combine(dir, record));

	[Fact]
	public void SetupRunsTheRuntimeThenTheMsiWithTheBuiltArguments()
	{
		StandIn("intel_rs_sdk_runtime_core_10.0.26.396.exe", "the RealSense SDK runtime installer", "runtime.txt");
		StandIn("pelvatra_scanner_2.0.0.1.msi", "Windows Installer running the pelvaTra MSI", "msi.txt");

		// The expected record shows the mapping: /silent becomes /quiet, /noDesktopShortcut
		// becomes desktopShortcut=0, the name=value arguments pass through in order, and
		// startMenuShortcut=1 is added.
		Assert.Equal(0, Mono("setup.exe", "/silent", "/noDesktopShortcut", "TARGETDIR=/opt/pelva tra", "run=1"));
		Assert.Equal(new[] { "--acceptlicense=yes", "--silent", "--no-progress" }, Recorded("runtime.txt"));
		Assert.Equal(new[] { "/quiet", "TARGETDIR=/opt/pelva tra", "run=1", "desktopShortcut=0", "startMenuShortcut=1" }, Recorded("msi.txt"));
	}

	[Fact]
	public void SetupFailsWithoutTheMsi()
	{
		StandIn("intel_rs_sdk_runtime_core_10.0.26.396.exe", "the RealSense SDK runtime installer", "runtime.txt");

		// Unix exit codes keep only the low byte, so 259 arrives as 259 & 0xFF = 3.
		Assert.Equal(259 & 0xFF, Mono("setup.exe"));
	}

	[Fact]
	public void SetupFailsWhenTheMsiFails()
	{
		StandIn("pelvatra_scanner_2.0.0.1.msi", "Windows Installer running the pelvaTra MSI", "msi.txt", 1603 & 0xFF);

		Assert.Equal(259 & 0xFF, Mono("setup.exe", "/passive"));
	}

	[Fact]
	public void InstallFollowsTheForcedShortcutsAndRunsTheProgramOnCommit()
	{
		File.Copy(Path.Combine(AppContext.BaseDirectory, "InstallerActions.dll"), Path.Combine(dir, "InstallerActions.dll"));
		StandIn("pelvaTra Scanner 2.0.exe", "the installed desktop program", "started.txt");

		Assert.Equal(0, Mono("InstallUtilHost.exe", "/forceDesktopShortcut=0", "/desktopShortcut=1", "/startMenuShortcut=1", "/run=1", "InstallerActions.dll"));
		for (int i = 0; i < 100 && !File.Exists(Path.Combine(dir, "started.txt")); i++)
			Thread.Sleep(100);
		Assert.True(File.Exists(Path.Combine(dir, "started.txt")));
		var log = string.Concat(Directory.GetFiles(Path.Combine(dir, "eventlog"), "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
		Assert.Contains("start menu shortcut", log);
		// /forceDesktopShortcut=0 takes precedence over /desktopShortcut=1, so no desktop shortcut
		// may appear in the log.
		Assert.DoesNotContain("desktop shortcut", log);
	}

	[Fact]
	public void UninstallRemovesTheCustomSettings()
	{
		File.Copy(Path.Combine(AppContext.BaseDirectory, "InstallerActions.dll"), Path.Combine(dir, "InstallerActions.dll"));
		File.WriteAllText(Path.Combine(dir, "custom_settings.json"), "{}");

		Assert.Equal(0, Mono("InstallUtilHost.exe", "/u", "InstallerActions.dll"));
		// /u runs the uninstall actions, which must delete custom_settings.json from the working
		// folder.
		Assert.False(File.Exists(Path.Combine(dir, "custom_settings.json")));
	}
}
