/*
 * Contract for license checks and updates. It covers status queries and update flows that drive a
 * progress dialog and can hand off to caller-supplied sign-in and purchase callbacks. It also
 * covers notices about free exports, committing an export, and counters of free exports done and
 * left. LicenseUpdated pushes new license properties to subscribers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using pelvatra.Core.ViewModels.DisplayItems;

namespace pelvatra.Core.Services.Auth
{
    public enum LicenseStatus
    {
        LICENSE_VALID,
        LICENSE_INVALID,
        NO_LICENSE,
        HAS_FREE_EXPORTS
    }

    public enum LicenseUpdateResult
    {
        NO_CONNECTION,
        NO_AVAILABLE_LICENSE,
        SUCCESS,
        ERROR
    }

    public interface ILicenseService
    {
        Task<LicenseStatus> GetLicenseStatus();
        Task UpdateLicenseIfNeed();
        Task<bool> UpdateLicense(ProgressDialogDisplayItem dialog, Action redirectToSignin, Func<Task> redirectToBuy, CancellationToken cancelToken);
        Task<bool> NotifyOnFreeExports(ProgressDialogDisplayItem dialog);
        Task<bool> NotifyRanOutOfFreeExports(ProgressDialogDisplayItem dialog);
        Task<bool> NotifyLicenseNotValid(ProgressDialogDisplayItem dialog);
        Task UpdateLicenseInfo();
        Task<bool> CommitExport();
        event Action<LicenseProperties>  LicenseUpdated; 
        bool    IsFreeLimitReached ();
        int     FreeExportsLeft ();
        int     FreeExportsDone ();
    }
}
