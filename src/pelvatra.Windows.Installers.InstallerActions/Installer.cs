/*
 * Custom install actions that Windows Installer runs in an elevated setup context. Install reads
 * setup parameters to decide whether to create all-users desktop and Start menu shortcuts.
 * Uninstall offers to delete collected data, runs the base uninstall, then removes the shortcuts
 * and a custom settings file. OnCommitted can launch the application. Install, Uninstall and
 * OnCommitted derive the install directory from the "assemblypath" parameter. Each optional step
 * catches its own exceptions and logs them to the event log, so one failure does not stop later
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using IWshRuntimeLibrary;
using System.Windows.Forms;
using System.Configuration.Install;



namespace pelvatra.Windows.Installers.InstallerActions
{
    /// <summary>
    /// RunInstaller(true) marks this class so installer tooling discovers and runs it as a custom
    /// action.
    /// </summary>
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        /// <summary>
        /// With a null class name, windows are matched by title only, and the call returns
        /// IntPtr.Zero when none matches.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr FindWindow(string ClassName, string WindowText);

        /// <summary>
        /// Standard ShowWindow command values, used to hide and restore the found window around the
        /// uninstall prompt.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

		/// <summary>
		/// The event source is registered under this name in the constructor, and every error entry
		/// is written with it.
		/// </summary>
		private const string logSource = "pelvaTra Scanner installer";
		private const string executableFile = "pelvaTra Scanner 2.0.exe";

		private IContainer components = null;

		public Installer()
		{
			InitializeComponent();
			// Registering a source needs administrative rights, so this runs inside the elevated
			// installer, and later runs skip it once the source exists.
			if (!EventLog.SourceExists(logSource))
				EventLog.CreateEventSource(logSource, "Application");
		}


		[SecurityPermission(SecurityAction.Demand)]
		public override void Install(System.Collections.IDictionary stateSaver)
		{
			// The directory of this installer assembly is taken as the install directory, where
			// the executable is expected.
			string assemblyPath = Context.Parameters["assemblypath"];
			string installDir = Path.GetDirectoryName(assemblyPath);

            bool desktopShortcut = false;
			bool startMenuShortcut = false;
			try
			{

                // A non-empty force value overrides the plain option, while an empty one falls
                // through to it. Only the exact string "1" enables a shortcut, so
                // forceDesktopShortcut="0" with desktopShortcut="1" creates none.
                if (Context.Parameters.ContainsKey("forceDesktopShortcut") && !String.IsNullOrEmpty(Context.Parameters["forceDesktopShortcut"]))
				{
                    string shortcutArg = Context.Parameters["forceDesktopShortcut"];
                    if (shortcutArg == "1") desktopShortcut = true;
                }
                else if (Context.Parameters.ContainsKey("desktopShortcut"))
                {
                    string shortcutArg = Context.Parameters["desktopShortcut"];
                    if (shortcutArg == "1") desktopShortcut = true;
                }

                if (Context.Parameters.ContainsKey("forceStartMenuShortcut") && !String.IsNullOrEmpty(Context.Parameters["forceStartMenuShortcut"]))
				{
                    string shortcutArg = Context.Parameters["forceStartMenuShortcut"];
					if (shortcutArg == "1") startMenuShortcut = true;
				}
                else if (Context.Parameters.ContainsKey("startMenuShortcut"))
				{
                    string shortcutArg = Context.Parameters["startMenuShortcut"];
					if (shortcutArg == "1") startMenuShortcut = true;
				}
			}
			catch (Exception e)
			{
				// If reading parameters throws, both flags stay false and no shortcuts are
				// created.
				EventLog.WriteEntry(logSource, e.Message, EventLogEntryType.Error);
			}

			if(desktopShortcut)
			{
				try
				{
					// PUBLIC is the all-users profile, so the shortcut appears on every user's
					// desktop. Uninstall deletes this same path.
					string shortcutLocation = Path.Combine(Environment.GetEnvironmentVariable("PUBLIC") + "\\Desktop", "pelvaTra Scanner 2.0.lnk");
					WshShell shell = new WshShell();
					// CreateShortcut only builds the object in memory, and nothing is written
					// until Save.
					IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutLocation);
					shortcut.TargetPath = Path.Combine(installDir, executableFile);
					shortcut.WorkingDirectory = installDir;
					shortcut.Save();
				}
				catch (Exception e)
				{
					EventLog.WriteEntry(logSource, String.Format("Unable create desktop shortcut: {0}", e.Message), EventLogEntryType.Error);
				}
			}

			if(startMenuShortcut)
			{
				try
				{
					string programDataDir = Environment.GetEnvironmentVariable("ProgramData");

					// This must match the path Uninstall deletes, or the shortcut is left behind.
					string shortcutLocation = programDataDir + "\\Microsoft\\Windows\\Start Menu\\Programs\\pelvaTra Scanner 2.0.lnk";
					WshShell shell = new WshShell();
					IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutLocation);
					shortcut.WorkingDirectory = installDir;
					shortcut.TargetPath = Path.Combine(installDir, executableFile);
					shortcut.Save();
				}
				catch (Exception e)
				{
					EventLog.WriteEntry(logSource, String.Format("Unable to create start menu shortcut: {0}", e.Message), EventLogEntryType.Error);
				}
			}

			// The base install runs after the shortcut steps, whose failures are logged and never
			// reach it.
			base.Install(stateSaver);
		}

		[SecurityPermission(SecurityAction.Demand)]
		public override void Uninstall(System.Collections.IDictionary savedState)
		{
		    string itseezDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "pelvaTra Scanner", "2.0");

			// Delete app data
			try
			{
			    // The window with this title is hidden while the question is shown and made the
			    // dialog's owner, then restored.
			    IntPtr hwndToMsgBox = FindWindow(null, "pelvaTra Scanner");
			    ShowWindow(hwndToMsgBox, SW_HIDE);
			    DialogResult answer = MessageBox.Show(new WindowWrapper(hwndToMsgBox), "Would you also like to delete all data collected by application?\n\rThis includes your account settings, captured datasets and 3D models.", "pelvaTra Scanner 2.0", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			    ShowWindow(hwndToMsgBox, SW_SHOW);
                // Deletion is recursive and happens only on Yes. If it fails, the error is logged
                // and uninstall continues.
                if (answer == DialogResult.Yes && Directory.Exists(itseezDataDir))
                    Directory.Delete(itseezDataDir, true);
			}
			catch (Exception e)
			{
				EventLog.WriteEntry(logSource, String.Format("Unable to delete captured data: {0}", e.Message), EventLogEntryType.Error);
			}

            // Remove installation
			base.Uninstall(savedState);

			// Delete desktop shortcut
			try
			{
				// This uses the same path Install writes, so only that shortcut is removed.
				string desktopShortcut = Environment.GetEnvironmentVariable("PUBLIC") + "\\Desktop\\pelvaTra Scanner 2.0.lnk";
				if (File.Exists(desktopShortcut))
					File.Delete(desktopShortcut);
			}
			catch (Exception e)
			{
				EventLog.WriteEntry(logSource, String.Format("Unable to delete desktop shortcut: {0}", e.Message), EventLogEntryType.Error);
			}

			// Delete start menu shortcut
			try
			{
				string programsDir = Environment.GetEnvironmentVariable("ProgramData");
				string startMenuShortcut = programsDir + "\\Microsoft\\Windows\\Start Menu\\Programs\\pelvaTra Scanner 2.0.lnk";
				if (File.Exists(startMenuShortcut))
					File.Delete(startMenuShortcut);
			}
			catch (Exception e)
			{
				EventLog.WriteEntry(logSource, String.Format("Unable to delete start menu shortcut: {0}", e.Message), EventLogEntryType.Error);
			}

            // delete custom settings file

           try 
            {
				string assemblyPath = Context.Parameters["assemblypath"];
				string installDir = Path.GetDirectoryName(assemblyPath);
				// The directory is derived the same way as in Install, so this is the settings
				// file beside the installed executable.
				string customSettingsFile = Path.Combine(installDir, "custom_settings.json");
                if(File.Exists(customSettingsFile)){
                        File.Delete(customSettingsFile);
                }
            }
            catch (Exception e)
            {
				EventLog.WriteEntry(logSource, String.Format("Unable to delete custom settings file: {0}", e.Message), EventLogEntryType.Error);
            }
		}

		protected override void OnCommitted(System.Collections.IDictionary savedState)
		{
			// The base handler runs first, and the app is started only after commit processing.
			base.OnCommitted(savedState);

			// The app starts only when "run" is exactly "1".
			if (Context.Parameters.ContainsKey("run") && Context.Parameters["run"] == "1")
			{
				try
				{
					string assemblyPath = Context.Parameters["assemblypath"];
					Process pelvaTraApp = new Process();
					pelvaTraApp.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(assemblyPath), executableFile);
					pelvaTraApp.Start();
				}
				catch (Exception e)
				{
					// The whole exception, not only its message, is logged here.
					EventLog.WriteEntry(logSource, String.Format("Unable to start application: {0}", e), EventLogEntryType.Error);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// This is called first in the constructor, so components exists before Dispose can use it.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
	}
}
