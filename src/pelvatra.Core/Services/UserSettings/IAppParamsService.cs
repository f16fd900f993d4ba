/*
 * Reads the stored application parameters, saves them, and returns the server address.
 */
using System;
using pelvatra.Core.Services.Database.Data;


namespace pelvatra.Core.Services.UserSettings
{
    public interface IAppParamsService
    {
        ApplicationParameters GetParameters();
        /// <summary>
        /// Every argument is nullable and defaults to null, so a caller can name only the settings
        /// it passes, e.g. SaveParameters(isFirstScanDone: true).
        /// </summary>
        void SaveParameters(Guid? clientId = null, bool? showTipsDuringScanning = null, bool? showQuitDialogDuringScanning = null, bool? isFirstScanDone = null, bool? isFirstScanLaunched = null, bool? isFirstModelReady = null, bool? showIntroVideo = null, int? scanningFPS = null, bool? isDebugTracing = null, bool? isLicenseAccepted = null, int? countModelsForAnonymousAccount = null, string serverAddress = null);

        string GetServerAddress();
    }
}
