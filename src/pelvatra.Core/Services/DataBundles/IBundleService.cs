/*
 * Contract for the local bundle catalog. It fetches bundles by predicate or id, creates and
 * finalizes new scan or face bundles, updates fields, state and text, deletes bundles, and drives
 * processing steps such as sending for rendering, local calculation, archiving and decompression.
 * It also exposes bundle metadata files, encryption checks, moving anonymous bundles to another
 * account, and cloud synchronization.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;

using pelvatra.Core.DllImport;
using pelvatra.Core.ScanningApi;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Messaging;
using pelvatra.Core.Exceptions;

namespace pelvatra.Core.Services.DataBundles
{
    /// Используется для создания, изменения и удаления бандлов.
    /// Отвечает за финализацию создания нового бандла, запуск автоматического процессинга, 
    /// завершения процессинга в случае остановки приложения, нарезку большого 3д контента.
    public interface IBundleService
    {
        // Fetching

        List<DataBundle>    GetAllBundles();
        /// <summary>
        /// Takes a compiled Func rather than an expression tree, so the filter is an opaque
        /// delegate run against DataBundle objects.
        /// </summary>
        List<DataBundle>    GetBundles (Func<DataBundle, bool> filterPred);
        DataBundle          GetBundle (Func<DataBundle, bool> pred);
        DataBundle GetBundleById(int bundleId);

        // Creation

        // Creates new bundle, generates new code, next operation should be FinalizeNewBundle
        DataBundle     CreateNewBundle (ScanningMode? scanningMode);
        DataBundle CreateNewFaceBundle();
        /// <summary>
        /// Receives the id from CreateNewBundle's result together with the initial state, progress
        /// and bundle type to finalize with.
        /// </summary>
        void    FinalizeNewBundle (int currentBundleId, BundleState bundleState, int progress, BundleType bundleType);

        // Update

        void    UpdateBundleFields (int id, BundleState? state = null, int? progress = null, 
            string code = null, 
            int? size = null, 
            BundleServerState? serverState = null, 
            string displayImage = null, 
            string sketchfabLink = null, 
            string owner = null, 
            bool? isUsedSpecialAuthentication = null, 
            string authEmail = null, 
            byte[] authPassword = null, 
            bool updateView = true,
            BundleType? bundleType = null,
            string serverAddress = null,
            bool? isComputedLocally = null);

        /// <summary>
        /// Shorter form of UpdateBundleFields, whose optional arguments all default to null except
        /// updateView, which defaults to true. Here progress is likewise nullable and defaults to
        /// null.
        /// </summary>
        void    UpdateStateAndProgress (int id, BundleState newState, int? progress = null);
        void    UpdateNameAndDescription(int id, string name, string description, bool needCloudSync = true);
        /// <summary>
        /// Returns void despite the Async suffix, so callers cannot await completion or observe
        /// failures through a Task.
        /// </summary>
        void    DeleteBundleAsync (int bundleId, bool updateView = true);

        /// <summary>
        /// Maps a pair of local and server states to one status string.
        /// </summary>
        string  GetDisplayStatus(BundleState state, BundleServerState serverState);

        // State machine & operations

        void    SendToRender (int bundleId, string emailOwner);
        void    CalculateLocally (int bundleId);
        bool    TryArchiveBundle (int bundleId);
        bool    TryDecompressBundle (int bundleId); // decompress and recover from intermed state to last substate

        // Can modify bundle

        bool    IsUserHasAccessToBundle (DataBundle bundle);

        // Bundle files

        BundleInfo          GetBundleInfo (int bundleId);
        ResultInformation   GetResultInformation (int bundleId);

        // Encryption

        bool IsBundleEncrypted (int bundleId);

        // ReassignBundles

        Task<List<DataBundle>>    ReassignBundlesFromAnonymousAsync (string anonymEmail, string anonymPassword, List<DataBundle> bundles);
        /// <summary>
        /// Takes the password as bytes, matching UpdateBundleFields' authPassword and
        /// User.Password, while ReassignBundlesFromAnonymousAsync takes it as a string.
        /// </summary>
        void    SetSpecialAuthentication (string anonymEmail, byte[] anonymPassword, List<DataBundle> bundles);

        // Synchronization

        void    SyncBundlesWithCloud (List<DataBundle> bundles);
        /// <summary>
        /// Whole-catalog form of SyncBundlesWithCloud, which takes an explicit list.
        /// </summary>
        void    SyncAllBundlesWithCloud ();
    }
}
