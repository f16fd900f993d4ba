/*
 * Runs as an installer custom action that creates optional all-users desktop and Start Menu
 * shortcuts on install. On uninstall it can delete shared application data, and it removes the
 * shortcuts and a settings file. After commit it can launch the application. The installation
 * folder is always the folder of the assembly given as "assemblypath", and the executable is
 * looked up there. Every step catches its own exceptions and writes them to the Windows event log
 * under a source the constructor registers, so a failed step never stops the base install or
 * uninstall.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;
using System.Diagnostics;
using System.Security.Permissions;
using IWshRuntimeLibrary;

namespace pelvatra.Windows.Installers.InstallerActions {
  /// <summary>
  /// RunInstaller(true) lets installer tooling find this class and run its Install, Uninstall and
  /// commit overrides.
  /// </summary>
  [RunInstaller(true)]
  public class Installer : System.Configuration.Install.Installer {

    [SecurityPermission(SecurityAction.Demand)]
    public override void Install( System.Collections.IDictionary stateSaver ) {

      // The directory of this assembly is taken as the installation folder, and shortcuts point at
      // the executable inside it.
      string path = Context.Parameters["assemblypath"];
      string installationDir = Path.GetDirectoryName( path );

      // Both flags start false, so a missing key, or any value other than "1", means no shortcut;
      // for example forceDesktopShortcut="0" with desktopShortcut="1" gives no desktop icon,
      // because the non-empty forced key wins.
      bool createDesktopShortcut = false;
      bool createStartMenuShortcut = false;

      try {

        // A non-empty forced value takes precedence over the value chosen in the installer.
        // Use "1" to create icons.

        if ( Context.Parameters.ContainsKey( "forceDesktopShortcut" ) && ( ! string.IsNullOrEmpty( Context.Parameters["forceDesktopShortcut"] ) ) ) {                    
          string createShortcutStr = Context.Parameters["forceDesktopShortcut"];          
          if ( createShortcutStr == "1" )
            createDesktopShortcut = true;
          
        } else if ( Context.Parameters.ContainsKey( "desktopShortcut" ) ) {
          string createShortcutStr = Context.Parameters["desktopShortcut"];          
          if ( createShortcutStr == "1" )
            createDesktopShortcut = true;
        }

        if ( Context.Parameters.ContainsKey( "forceStartMenuShortcut" ) && ( ! string.IsNullOrEmpty( Context.Parameters["forceStartMenuShortcut"] ) ) ) {                    
          string createShortcutStr = Context.Parameters["forceStartMenuShortcut"];          
          if ( createShortcutStr == "1" ) 
            createStartMenuShortcut = true;          

        } else if ( Context.Parameters.ContainsKey( "startMenuShortcut" ) ) {
          string createShortcutStr = Context.Parameters["startMenuShortcut"];          
          if ( createShortcutStr == "1" )
            createStartMenuShortcut = true;          
        }

      } catch( Exception exception ) {
        // A failure while reading parameters is logged, and installation goes on with whichever
        // flags were already set.
        EventLog.WriteEntry( logSource, exception.Message, EventLogEntryType.Error );
      }

      // create desktop shortcut
      if ( createDesktopShortcut ) {
        try {
          
          // PUBLIC is the all-users profile, so the shortcut shows on every user's desktop;
          // Uninstall builds the same path to delete it.
          string desktopPath = Path.Combine( Environment.GetEnvironmentVariable( "PUBLIC" ) + @"\Desktop\pelvaTra Scanner.lnk" );
          
          WshShell wsh = new WshShell();
          IWshShortcut shortcut = (IWshShortcut) wsh.CreateShortcut( desktopPath );
          // Both the target and the working directory are the installation folder, so the
          // executable starts with its own folder as the current directory.
          shortcut.TargetPath = Path.Combine( installationDir, executableFile );
          shortcut.WorkingDirectory = installationDir;
          shortcut.Save();
        
        } catch ( Exception exception ) {
          EventLog.WriteEntry( logSource, string.Format( "Unable create desktop shortcut: {0}", exception.Message ), EventLogEntryType.Error );
        }
      }

      // create start menu shortcut
      if( createStartMenuShortcut ) {
        try {
          string programDataFolder = Environment.GetEnvironmentVariable("ProgramData");
          // This is the all-users Programs menu under ProgramData, and it matches the path
          // Uninstall deletes.
          string startMenuPath = programDataFolder + @"\Microsoft\Windows\Start Menu\Programs\pelvaTra Scanner.lnk";          

          WshShell wsh = new WshShell();
          IWshShortcut shortcut = (IWshShortcut) wsh.CreateShortcut( startMenuPath );
          shortcut.WorkingDirectory = installationDir;
          shortcut.TargetPath = Path.Combine( installationDir, executableFile );
          shortcut.Save();

        } catch ( Exception exception ) {
          EventLog.WriteEntry( logSource, string.Format( "Unable to create start menu shortcut: {0}", exception.Message ), EventLogEntryType.Error );
        }
      }

      // The base install runs after the shortcut steps, and their errors are caught, so a shortcut
      // problem cannot block it.
      base.Install( stateSaver );      
    }

    [SecurityPermission(SecurityAction.Demand)]
    public override void Uninstall(IDictionary savedState) {
        // This shared data folder is deleted only if the user answers Yes.
        string applicationDataDir = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), @"pelvaTra" );

        // Delete captured and downloaded data if requested by user.
        try {                   
          // The window with this title is hidden while the question shows and becomes the owner of
          // the message box, then it is shown again; if no such window exists, the handle is zero
          // and the box has no owner.
          IntPtr hwnd = FindWindow(null, "pelvaTra Scanner");
          ShowWindow(hwnd, SW_HIDE);
          var result = MessageBox.Show(new WindowWrapper( hwnd ), "Would you also like to delete all data collected by application?\n\rThis includes your account settings, captured datasets and 3D models.", "pelvaTra Scanner", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
          ShowWindow(hwnd, SW_SHOW);

          // The delete is recursive and is skipped when the folder is absent, so a second
          // uninstall does not fail here.
          if ( ( result == DialogResult.Yes ) && ( Directory.Exists( applicationDataDir ) ) ) {
            Directory.Delete( applicationDataDir, true );
          }
        
        } catch( Exception exception ) {
            EventLog.WriteEntry( logSource, string.Format( "Unable to delete captured data: {0}", exception.Message ), EventLogEntryType.Error );
        }

        // Call the uninstaller from the base class.
        base.Uninstall( savedState );        

        // Delete desktop shortcut.
        try {                   

          // The shortcut paths are built the same way as in Install, so only the files the
          // installer created are removed.
          string desktopPath = Environment.GetEnvironmentVariable( "PUBLIC" ) + @"\Desktop\pelvaTra Scanner.lnk";
          if( File.Exists( desktopPath ) ) {
            File.Delete( desktopPath );        
          }
        
        } catch( Exception exception ) {
          EventLog.WriteEntry( logSource, string.Format( "Unable to delete desktop shortcut: {0}", exception.Message ), EventLogEntryType.Error );
        }

        // Delete start menu shortcut.
        try {                   

          string programDataFolder = Environment.GetEnvironmentVariable("ProgramData");
          string startMenuPath = programDataFolder + @"\Microsoft\Windows\Start Menu\Programs\pelvaTra Scanner.lnk";

          if( File.Exists( startMenuPath ) ) {
            File.Delete( startMenuPath );        
          }
        
        } catch( Exception exception ) {
          EventLog.WriteEntry( logSource, string.Format( "Unable to delete start menu shortcut: {0}", exception.Message ), EventLogEntryType.Error );
        }

        // Delete custom settings file.
        try {
          // The settings file sits in the installation folder, so it is found through
          // "assemblypath" just as in Install.
          string path = Context.Parameters["assemblypath"];
          string installationDir = Path.GetDirectoryName( path );
          string customSettingsFile = Path.Combine(installationDir, "custom_settings.json");
          if (File.Exists(customSettingsFile)) {
            File.Delete(customSettingsFile);
          }
        } catch(Exception exception) {
          EventLog.WriteEntry( logSource, string.Format( "Unable to delete custom settings file: {0}", exception.Message ), EventLogEntryType.Error );
        }
    }

    /// <summary>
    /// These are the Win32 ShowWindow commands used to hide and restore the window around the
    /// uninstall question.
    /// </summary>
    private const int SW_HIDE = 0;
    private const int SW_SHOW = 5;    
    /// <summary>
    /// Every log entry uses this source, which the constructor registers in the Application log.
    /// </summary>
    private const string logSource = "pelvaTra Scanner installer";
    private const string executableFile = "pelvaTra Scanner.exe";

    [DllImport("user32.dll", SetLastError=true, CharSet=CharSet.Auto)]
    public static extern IntPtr FindWindow(string ClassName, string WindowText);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

    protected override void OnCommitted(IDictionary savedState) {

      base.OnCommitted(savedState);

      // The application starts only when "run" is exactly "1", and only after the base commit has
      // finished.
      if( Context.Parameters.ContainsKey( "run" ) && ( Context.Parameters["run"] == "1" ) ) {
        try {            
          Process.Start( Path.Combine( Path.GetDirectoryName( Context.Parameters["assemblypath"] ), executableFile ) );    
        }
        catch( Exception exception ) {          
          // The whole exception is logged here, stack trace included, not only its message as in
          // the other handlers.
          EventLog.WriteEntry( logSource, string.Format( "Unable to start application: {0}", exception ), EventLogEntryType.Error );
        }
      }      
    }

    public Installer() {

      InitializeComponent();

      // The source is registered once; later runs find it and skip creating it.
      if( !EventLog.SourceExists( logSource ) ) {
        EventLog.CreateEventSource( logSource, "Application" );
      }    
    }

    /// <summary>
    /// The components container is disposed only on explicit disposal, not from a finalizer.
    /// </summary>
    protected override void Dispose( bool disposing ) {
        if (disposing && (components != null)) {
          components.Dispose();
        }
        base.Dispose( disposing );
    }

    private System.ComponentModel.IContainer components = null;

    private void InitializeComponent() {
      components = new System.ComponentModel.Container();
    }
  }
}
