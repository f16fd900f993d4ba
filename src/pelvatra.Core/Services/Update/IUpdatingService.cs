/*
 * Declares the update states and the update cycle: check for updates, download with progress and
 * completion events, cancel, then try to apply the update.
 */
using System;
using System.Threading.Tasks;


namespace pelvatra.Core.Services.Update
{
    public enum UpdatingState
    {
        NotChecking,
        NoUpdates,
        UpdateAvailable
    }

    public interface IUpdatingService
    {
        UpdatingState CurrentState { get; }

		Task<UpdatingState> CheckForUpdatesAsync();
        /// <summary>
        /// Returns void despite its Async name, so callers learn of completion through
        /// DownloadingComplete rather than by awaiting a task.
        /// </summary>
        void DownloadUpdatesAsync();
        void CancelDownloading();
        void TryUpdateApp();

        event Action<bool> DownloadingComplete;
        event Action<int> DownloadingProgressChanged;
    }
}
