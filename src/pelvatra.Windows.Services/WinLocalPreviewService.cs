/*
 * Runs a local preview pipeline executable for one bundle as a windowless child process on a
 * background thread, and turns its standard output into progress updates for that bundle.
 * TryStartPreviewProcessAsync stores the bundle id, starts the process with the files directory
 * and a fast config, and waits for it to exit. Exit code 0 counts as success. Each output line
 * with "progress=" adds its value to totalProgress, which is sent to the bundle service.
 * CancelPreview kills a running process before the base cancellation runs.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.Preview;
using pelvatra.Windows.Services.SystemServices;
using MvvmCross.Plugins.File;
using pelvatra.Core.Services.ZIP;

namespace pelvatra.Windows.Services
{
	public class WinLocalPreviewService : LocalPreviewService
	{
		#region Fields

		/// <summary>
		/// Shared by the background task and CancelPreview; it is null whenever no run is active.
		/// </summary>
		private ChildProcess previewProcess;
		/// <summary>
		/// Set by TryStartPreviewProcessAsync so the output handler knows which bundle to update.
		/// </summary>
		private int bundleId;

		private readonly string processName = "run_core_pipeline.exe";

		#endregion


		#region Constructors

		public WinLocalPreviewService(IBundleService bundleService, IBundleFilesMutexService filesMutexService,
			IMvxFileStore fileStore, IZipService zipService, IMvxJsonConverter jsonConverter)
			: base(bundleService, filesMutexService, fileStore, zipService, jsonConverter)
		{
		}

		#endregion


		#region Methods

		public override void CancelPreview()
		{
			try
			{
				// Skips the kill when no run is active or the process has already exited.
				if (previewProcess != null && !previewProcess.HasExited)
				{
					previewProcess.Kill();
				}
			}
			catch (Exception ex)
			{
				Mvx.Trace("Error during canceling preview. Exception: {0}", ex.ToString());
			}

			base.CancelPreview();
		}

		protected override async Task<bool> TryStartPreviewProcessAsync(int bundleId, string filesDirectory)
		{
			this.bundleId = bundleId;

			ProcessStartInfo startInfo = new ProcessStartInfo();
			startInfo.FileName = processName;
			// Quotes the directory so a path with spaces stays one argument.
			startInfo.Arguments = string.Format("\"{0}\" --config fast", filesDirectory);
			// Output can only be redirected when shell execution is off.
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.CreateNoWindow = true;

			return await Task.Run<bool>(delegate
			{
				try
				{
					previewProcess = new ChildProcess();
					previewProcess.OutputDataReceived += OnOutputDataReceived;
					if (previewProcess.Start(startInfo))
					{
						previewProcess.BeginOutputReadLine();
						previewProcess.WaitForExit();
						if (previewProcess.ExitCode != 0)
						{
							Mvx.Error("Local preview process returned code: {0}", previewProcess.ExitCode);
						}
						return previewProcess.ExitCode == 0;
					}
					else
					{
						Mvx.Error("Preview process isn't started");
						return false;
					}
				}
				catch (InvalidOperationException ex)
				{
					// Process was killed
					Mvx.Trace("Preview process was killed. Exception: {0}", ex.ToString());
					return false;
				}
				catch (Exception ex)
				{
					Mvx.Error("Error during starting local preview process. Exception: {0}", ex.ToString());
					return false;
				}
				finally
				{
					// Runs on every path, so previewProcess is null again after each run.
					previewProcess.Dispose();
					previewProcess = null;
				}
			});
		}

		private void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Data))
			{
				string prefix = "progress=";
				int progressStartPosition = e.Data.IndexOf(prefix);
				if (progressStartPosition >= 0)
				{
					// For "progress=15" this gives "15", which is added to the running total, so
					// each value is an increment. Text that is not a number makes the conversion
					// throw, and the empty catch skips that line.
					string progressValueString = e.Data.Substring(progressStartPosition + prefix.Length);
					try
					{
						int progressValue = Convert.ToInt32(progressValueString);
						totalProgress += progressValue;
						bundleService.UpdateBundleFields(bundleId, previewProgress: totalProgress);
					}
					catch {}
				}
			}
		}

		#endregion
	}
}
