/*
 * Reads the parameters, falling back to a new item with default values when the store has none.
 * Saving reads the whole item, merges the changes into it and writes it back. A single lock covers
 * each read and each read-merge-write, so two saves from different threads can't overwrite each
 * other's changes.
 */
using System;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Database.Data;

namespace pelvatra.Core.Services.UserSettings
{
    // Keeps the application parameters as the single ApplicationParameters item of the data store.
    public class AppParamsService : IAppParamsService
    {
        readonly IDataStore dataStore;
        readonly object locker = new object();

        public AppParamsService(IDataStore dataStore)
        {
            this.dataStore = dataStore;
        }

        public ApplicationParameters GetParameters()
        {
            lock (locker)
                return dataStore.GetSingleItem<ApplicationParameters>(p => true) ?? new ApplicationParameters();
        }

        /// <summary>
        /// Each argument left null keeps its stored value, so a caller passes only what changes:
        /// SaveParameters(isFirstScanDone: true) changes that flag alone. It also means a string
        /// such as ServerAddress can't be set back to null here.
        /// </summary>
        public void SaveParameters(Guid? clientId = null, bool? showTipsDuringScanning = null, bool? showQuitDialogDuringScanning = null, bool? isFirstScanDone = null, bool? isFirstScanLaunched = null, bool? isFirstModelReady = null, bool? showIntroVideo = null, int? scanningFPS = null, bool? isDebugTracing = null, bool? isLicenseAccepted = null, int? countModelsForAnonymousAccount = null, string serverAddress = null)
        {
            lock (locker)
            {
                // GetParameters takes the same lock again; C# locks are reentrant on one thread,
                // so this doesn't deadlock.
                var parameters = GetParameters();
                parameters.ClientID = clientId ?? parameters.ClientID;
                parameters.ShowTipsDuringScanning = showTipsDuringScanning ?? parameters.ShowTipsDuringScanning;
                parameters.ShowQuitDialogDuringScanning = showQuitDialogDuringScanning ?? parameters.ShowQuitDialogDuringScanning;
                parameters.IsFirstScanDone = isFirstScanDone ?? parameters.IsFirstScanDone;
                parameters.IsFirstScanLaunched = isFirstScanLaunched ?? parameters.IsFirstScanLaunched;
                parameters.IsFirstModelReady = isFirstModelReady ?? parameters.IsFirstModelReady;
                parameters.ShowIntroVideo = showIntroVideo ?? parameters.ShowIntroVideo;
                parameters.ScanningFPS = scanningFPS ?? parameters.ScanningFPS;
                parameters.IsDebugTracing = isDebugTracing ?? parameters.IsDebugTracing;
                parameters.IsLicenseAccepted = isLicenseAccepted ?? parameters.IsLicenseAccepted;
                parameters.CountModelsForAnonymousAccount = countModelsForAnonymousAccount ?? parameters.CountModelsForAnonymousAccount;
                parameters.ServerAddress = serverAddress ?? parameters.ServerAddress;
                // Writes the whole item back: the first save inserts it and later saves update it
                // by its Id.
                dataStore.UpdateSingleItem(parameters);
            }
        }

        public string GetServerAddress()
        {
            return GetParameters().ServerAddress;
        }
    }
}
