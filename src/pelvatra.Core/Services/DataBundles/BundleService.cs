/*
 * Keeps a local record of data bundles (scan and photo captures) in a data store, gives each one a
 * folder tree on disk, and moves it through its states. Creation inserts a row and then builds
 * folders. State, progress and field changes go through UpdateBundleFields under one shared lock
 * and are announced through the messenger. File work inside a bundle folder (client info JSON,
 * archiving, deletion) runs under a per-bundle mutex from the files mutex service, which is
 * separate from the row lock. At construction a background pass deletes leftover Capturing and
 * Deleting bundles and resets some stuck states to Idle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using pelvatra.Core;
using pelvatra.Core.DllImport;
using pelvatra.Core.Messaging;
using pelvatra.Core.Resources;
using pelvatra.Core.ScanningApi;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.GeoLocation;
using pelvatra.Core.Services.Network;
using pelvatra.Core.Services.Network.JsonTypes;
using pelvatra.Core.Services.ZIP;
using pelvatra.Core.Utils;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json.Linq;
using static pelvatra.Core.SharedLibrary;

namespace pelvatra.Core.Services.DataBundles
{
	public class BundleService: IBundleService
	{
		readonly IDataStore dataStore;
		readonly IMvxFileStore fileStore;
		readonly IMvxMessenger messenger;
		readonly IZipService zipService;
		/// <summary>
		/// Hands out one lock object per bundle id, guarding that bundle's files; TryArchiveBundle,
		/// FinalizeNewBundle and DeleteBundleAsync take it.
		/// </summary>
		readonly IBundleFilesMutexService filesMutexService;
		readonly IGeoLocationService locationService;
		readonly IAnalyticsService analyticsService;
		readonly IUserService userService;
		readonly IMvxJsonConverter jsonConverter;
		readonly INetworkService networkService;
		readonly IApplicationInfoService appInfoService;
		readonly IAccelerometerService accelerometerService;

		/// <summary>
		/// Guards the read-modify-write of bundle rows so two concurrent updates cannot overwrite
		/// each other's fields; it is independent of the per-bundle file mutexes.
		/// </summary>
		readonly object bundleChangeMutex = new object();

		#region Initialization

		public BundleService(IDataStore dataStore, IMvxFileStore fileStore, IMvxMessenger messenger,
			IZipService zipService, IBundleFilesMutexService filesMutexService, IGeoLocationService locationService,
			IAnalyticsService analyticsService, IUserService userService, IMvxJsonConverter jsonConverter, 
			INetworkService networkService, IApplicationInfoService appInfoService)
		{
			Mvx.Trace ("Constructing BundleService...");

			this.dataStore = dataStore;
			this.fileStore = fileStore;
			this.messenger = messenger;
			this.zipService = zipService;
			this.filesMutexService = filesMutexService;
			this.locationService = locationService;
			this.analyticsService = analyticsService;
			this.userService = userService;
			this.jsonConverter = jsonConverter;
			this.networkService = networkService;
			this.appInfoService = appInfoService;
			Mvx.TryResolve(out accelerometerService);

			// The root bundles folder must exist before CreateNewBundle creates per-bundle
			// subfolders under it.
			fileStore.EnsureFolderExists (BundleFileUtility.GetBundlesDirectory ());

			// Not awaited, so the constructor returns before cleanup runs; for a short time after
			// startup, callers can still see bundles in Capturing or Deleting state.
			CleanBundlesAsync ();
		}

		#endregion

		#region Getting bundles

		public List<DataBundle> GetAllBundles()
		{
			// The match-all predicate returns every row, ordered by Id.
			return dataStore.Find<DataBundle, int>(b => true, b => b.Id, true);
		}

		public List<DataBundle> GetBundles(Func<DataBundle, bool> filterPred)
		{
			return dataStore.Find(filterPred);
		}

		public DataBundle GetBundle(Func<DataBundle, bool> pred)
		{
			// Returns null when nothing matches; if several rows match, only the first in the
			// store's result order is returned.
			return dataStore.Find(pred).FirstOrDefault ();
		}

		public DataBundle GetBundleById(int bundleId)
		{
			return dataStore.GetById<DataBundle>(bundleId);
		}
		#endregion

		#region Changing bundles

		/// <summary>
		/// A null or unrecognised scanningMode keeps the localized default name. Owner is the
		/// current user's email only when a user exists and is active; otherwise it is null, which
		/// IsUserHasAccessToBundle treats as open to everyone.
		/// </summary>
		public DataBundle CreateNewBundle(ScanningMode? scanningMode)
		{
			Mvx.Trace ("Creating new bundle...");

			DataBundle bundle = new DataBundle
			{
				Name = Localization.NewModel,
				CreatedDate = DateTime.Now,
				State = BundleState.Capturing,
				LastUpdateTime = DateTimeConverter.ConvertToUnixTimestamp(DateTime.Now),
				Owner = userService.CurrentUser != null && userService.CurrentUser.IsActive ? userService.CurrentUser.Email : null,
				BundleType = BundleType.ScanBundle,
				IsComputedLocally = false
			};

			if (scanningMode != null) {
				if (scanningMode == ScanningMode.BUST) {
					bundle.Name = "Bust";
				} else if (scanningMode == ScanningMode.FULL_BODY) {
					bundle.Name = "Full body";
				}
			}

			// The folder paths below are built from bundle.Id, so the row must be inserted before
			// they are created.
			dataStore.Insert(bundle);
			Mvx.Trace ("Created new bundle with id {0}", bundle.Id);

			// Creates one folder per BundleDir value, so a new enum member also gives new bundles
			// a new folder.
			foreach (BundleDir bundleDir in Enum.GetValues(typeof(BundleDir)))
				fileStore.EnsureFolderExists (BundleFileUtility.GetDirectory (bundle.Id, bundleDir));

			return bundle;
		}

		/// <summary>
		/// Changing the returned object does not persist anything, so the name and type are written
		/// back with two calls. Each call publishes its own BundleChangedMessage, and the first one
		/// also refreshes LastUpdateTime.
		/// </summary>
		public DataBundle CreateNewFaceBundle()
		{
			DataBundle bundle = CreateNewBundle(null);
			bundle.Name = "Face";
			bundle.BundleType = BundleType.PhotoBundle;
			UpdateNameAndDescription(bundle.Id, bundle.Name, bundle.Description);
			UpdateBundleFields(bundle.Id, bundleType: bundle.BundleType);
			return bundle;
		}

		public void FinalizeNewBundle(int bundleId, BundleState bundleState, int progress, BundleType bundleType)
		{
			// The state is changed before the file work, and any error below is only logged, so
			// the new state stays even when the client info file cannot be updated.
			UpdateStateAndProgress (bundleId, bundleState, progress);

			try {
				var clientInfoFile = BundleFileUtility.GetFile(bundleId, BundleFile.CLIENT_INFO);
				// Reading, extending and rewriting the file happens under the bundle's file mutex,
				// so archiving or deletion of the same bundle cannot interleave.
				lock (filesMutexService.GetMutex (bundleId)) {
					JObject json = null;
					if (fileStore.Exists(clientInfoFile)) {
						string jsonTxt;
						if (fileStore.TryReadTextFile(clientInfoFile, out jsonTxt)) {
							json = JObject.Parse(jsonTxt);
						} else {
							// When the read fails, json stays null and nothing is written, so the
							// existing file is left untouched.
							Mvx.Error ("Unable read client info file: {0}", clientInfoFile);
						}
					} else {
						// that when we start local computation scanning bundle
						// we create a json file with creation information.
						json = new JObject ();
                    }

					if (json != null) {
						// JObject.Add throws when a property already exists, so finalizing a
						// bundle whose file already holds these keys ends in the catch below and
						// the file is not rewritten.
						json.Add ("appVersion", appInfoService.GetVersion ());
						json.Add ("OSVersion", appInfoService.GetOSVersion ());
						json.Add ("OSType", appInfoService.GetOSType ());
						json.Add ("miscClientInfo", appInfoService.MiscClientInfo ());
						json.Add ("deviceModel", appInfoService.GetDeviceName ());
						// Sensor firmware and the scan finish time are recorded only for scan
						// bundles; photo bundles get just the app, OS, device and location fields.
						if (bundleType == BundleType.ScanBundle) {
							json.Add ("sensorFirmware", appInfoService.GetFirmwareVersion ());
							json.Add ("scanFinishedTime", DateTime.Now.ToString ());
                        }
						json.Add ("locationCountry", locationService.Country);
						json.Add ("locationCountryCode", locationService.CountryCode);
						json.Add ("locationRegion", locationService.Region);
						json.Add ("locationCity", locationService.City);
						fileStore.WriteFile (clientInfoFile, json.ToString ());
					}
				}
			} catch (Exception e) {
				Mvx.Error ("Exception occurred during attempt to modify bundle files: {0}", e.ToString ());
			}
		}

		/// <summary>
		/// Each null argument means "keep the current value", so this method cannot reset a field
		/// to null. For example, UpdateBundleFields(5, progress: 40) changes only Progress and
		/// publishes one Update message.
		/// </summary>
		public void UpdateBundleFields(int id, BundleState? state = null, int? progress = null,
			string code = null, int? size = null, BundleServerState? serverState = null,
			string displayImage = null, string sketchfabLink = null, string owner = null, 
			bool? isUsedSpecialAuthentication = null, string authEmail = null, byte[] authPassword = null,
			bool updateView = true, BundleType? bundleType = null, string serverAddress = null, bool? isComputedLocally = null)
		{
			lock (bundleChangeMutex) {
				DataBundle bundle = GetBundle (b => b.Id == id);
				// Missing bundles and bundles already in Deleting are skipped silently. The check
				// reads the state stored before this call, so DeleteBundleAsync can still move a
				// bundle into Deleting through here, but nothing can move it out again.
				if (bundle == null || bundle.State == BundleState.Deleting)
					return;

				bundle.State = state ?? bundle.State;
				bundle.Progress = progress ?? bundle.Progress;
				bundle.Code = code ?? bundle.Code;
				bundle.Size = size ?? bundle.Size;
				bundle.ServerState = serverState ?? bundle.ServerState;
				bundle.SketchfabLink = sketchfabLink ?? bundle.SketchfabLink;
				bundle.Owner = owner ?? bundle.Owner;
				bundle.IsUsedSpecialAuthentication = isUsedSpecialAuthentication ?? bundle.IsUsedSpecialAuthentication;
				bundle.AuthEmail = authEmail ?? bundle.AuthEmail;
				bundle.AuthPassword = authPassword ?? bundle.AuthPassword;
				bundle.BundleType = bundleType ?? bundle.BundleType;
				bundle.ServerAddress = serverAddress ?? bundle.ServerAddress;
				bundle.IsComputedLocally = isComputedLocally ?? bundle.IsComputedLocally;

				dataStore.Update(bundle);

				if (updateView) {
					// A bundle that has just been set to Deleting is announced as Delete and every
					// other change as Update; updateView false suppresses the message entirely.
					messenger.Publish (new BundleChangedMessage (this, bundle.Id, 
						bundle.State == BundleState.Deleting ? BundleChangingType.Delete : BundleChangingType.Update));
				}
			}
		}

		/// <summary>
		/// Example with a bundle in Sending at 30: (Sending, 30) or (Sending, null) does nothing.
		/// (Sending, 50) updates only the progress and publishes just BundleChangedMessage.
		/// (Downloading) keeps progress at 30 and also publishes BundleStateUpdateRequiredMessage.
		/// </summary>
		public void UpdateStateAndProgress(int id, BundleState newState, int? progress = null)
		{
			DataBundle bundle = GetBundleById (id);

			if (bundle == null) {
				Mvx.Warning("BundleService::UpdateStateAndProgress - There is no bundle with id = {0}", id);
				return;
			}

			bool needSendStateUpdateRequired = true;

			if (bundle.State == newState) {
				if (!progress.HasValue || bundle.Progress == progress.Value) {
					return;
				}

				// do not send BundleStateUpdateRequiredMessage message
				// only need to update the progress for this bundle
				needSendStateUpdateRequired = false;
			}

			Mvx.Trace ("Updating state for bundle #{0}, new one is: {1} {2}", bundle.Id, newState, progress);

			// UpdateBundleFields publishes the BundleChangedMessage and skips the write if the
			// bundle entered Deleting after the read above.
			UpdateBundleFields (id, state: newState, progress: progress);

			if (needSendStateUpdateRequired)
				messenger.Publish (new BundleStateUpdateRequiredMessage(this, bundle.Id));
		}

		/// <summary>
		/// The body contains no await, so it runs to completion on the caller's thread before
		/// returning.
		/// </summary>
		public async void UpdateNameAndDescription(int id, string name, string description, bool needCloudSync = false)
		{
			DataBundle bundle;

			lock (bundleChangeMutex) {
				bundle = GetBundleById (id);
				if (bundle == null) {
					Mvx.Warning ("BundleService::UpdateNameAndDescription - There is no bundle with id = {0}", id);
					return;
				}

				// Bundles being deleted are refused, so a late rename cannot bring back a row that
				// DeleteBundleAsync is removing.
				if (bundle.State == BundleState.Deleting) {
					Mvx.Warning ("BundleService::UpdateNameAndDescription - update info for bundle in state deleting = {0}", id);
					return;
				}
					
				bundle.Name = name;
				bundle.Description = description;
				// LastUpdateTime is stored as a Unix timestamp, unlike CreatedDate, which holds a
				// DateTime.
				bundle.LastUpdateTime = DateTimeConverter.ConvertToUnixTimestamp(DateTime.Now);
                dataStore.Update(bundle);

                messenger.Publish (new BundleChangedMessage (this, bundle.Id, BundleChangingType.Update));
			}

			if (needCloudSync) {
                Mvx.Error("Cloud is not supported now");
			}
		}

		/// <summary>
		/// Deletes bundle and all bundle content (bundle directory).
		/// </summary>
		/// <param name="bundleId">Bundle identifier.</param>
		/// <param name="updateView">If set to <c>true</c>, send messages to update UI.</param>
		public async void DeleteBundleAsync(int bundleId, bool updateView = true)
		{
			Mvx.Trace ("Delete bundle: {0}", bundleId);

			// Any failure in a step below keeps the database row. The bundle then stays in
			// Deleting, and CleanBundles retries the deletion on the next startup.
			bool isFinallyDeleted = true;

			// We should check whether this bundle is doing computation now.
			// If so, we should cancel this computation.
			try {
				IScanningService scanningService;
				Mvx.TryResolve (out scanningService);
				if (scanningService != null) {
					// Mesh calculation is stopped only when the running scan belongs to this
					// bundle; other bundles' computations continue.
					if (scanningService.IsRunning && scanningService.CurrentBundleId == bundleId) {
						ScanningSdkMethods.StopMeshCalculation ();
					}
				} else {
					Mvx.Error ("BundleService: unable to resolve IScanningService");
				}

				// Bundle may be in the queue.
				// In this case, it is enough just to change its state to "Delete",
				// that is the delete service stops the task.
				if (updateView)
					UpdateStateAndProgress (bundleId, BundleState.Deleting);
				else
					UpdateBundleFields (bundleId, state: BundleState.Deleting, updateView: false);

				// By now the bundle is marked Deleting, so row updates are refused. Any loader
				// task for this bundle is then awaited on a pool thread before the folder is
				// removed.
				IBundleLoaderService loaderService;
				Mvx.TryResolve(out loaderService);
				if (loaderService != null) {
					Task processingTask = loaderService.GetBundleTask(bundleId);
					if (processingTask != null) {
						// Wait rethrows a faulted or cancelled task as an AggregateException,
						// which the catch below counts as a failed deletion.
						await Task.Run(() => processingTask.Wait());
					}
				}
			} catch (Exception e) {
				Mvx.Error ("Exception during deleting bundle: {0}", e);
				isFinallyDeleted = false;
			}

			try {
				// Remove bundle folder.
				var bundleDir = BundleFileUtility.GetBundleDirectory (bundleId);
				// Takes the same per-bundle mutex as archiving and finalizing, so the folder is
				// not removed while those are writing to it.
				lock (filesMutexService.GetMutex (bundleId)) {
					if (fileStore.FolderExists (bundleDir))
						fileStore.DeleteFolder (bundleDir, true);
				}
			} catch (Exception e) {
				Mvx.Trace("Couldn't delete bundle's folder. Will try it later. Bundle: {0}, Exception: {1}", bundleId, e);
					isFinallyDeleted = false;
					// If exception occurs, continue the execution.
					// This bundle will be deleted during next finalization.
			}

			try {
				// Remove bundle from DB.
				if (isFinallyDeleted) {
					// Deleted under the row lock, so the removal cannot interleave with a
					// read-modify-write in UpdateBundleFields.
					lock (bundleChangeMutex) {
						dataStore.DeleteById<DataBundle> (bundleId);
					}
				} else {
					Mvx.Trace("Not all folders are deleted. Finally this bundle will be deleted after next application starting");
				}
			} catch (Exception e) {
				Mvx.Error ("Exception during deleting bundle: {0}", e);
			}
		}

		#endregion

		#region Util methods

		/// <summary>
		/// Processing and Finished are shown through the server state's name, because the local
		/// state alone does not say how far the server has got. Every other listed state maps to
		/// its own localized text, and any unlisted state maps to the unknown text.
		/// </summary>
		public string GetDisplayStatus(BundleState state, BundleServerState serverState)
		{
		 	switch (state)
		 	{
				 case BundleState.Idle:
					 return Localization.BundleStateIdle;
				 case BundleState.Compressing:
					 return Localization.BundleStateCompressing;
			 case BundleState.Registering:
					 return Localization.BundleStateRegistering;
				 case BundleState.Sending:
					 return Localization.BundleStateSending;
				 case BundleState.Downloading:
					 return Localization.BundleStateDownloading;
				 case BundleState.Decompressing:
					 return Localization.BundleStateDecompressing;
				 case BundleState.Thumbnailing:
					 return Localization.BundleStateThumbnailing;
				 case BundleState.Deleting:
					 return Localization.BundleStateDeleting;
				 case BundleState.Authorization:
					 return Localization.BundleStateAuthorization;
				 case BundleState.Postprocessing:
					 return Localization.BundleStatePostprocessing;
				case BundleState.LocalCalculation:
					 return Localization.BundleStateLocalCalculation;
				case BundleState.Processing:
				case BundleState.Finished:
					 return BundleServerStateUtils.GetNameOfState(serverState);
				default:
					return Localization.BundleStateUnknown;
		 	}
		}

		#endregion

		public void SendToRender(int bundleId, string emailOwner)
		{
			Mvx.Trace("Send to render for bundle #{0}", bundleId);
			// The bundle is read before the state change, so the check below sees the state it had
			// before this call.
			DataBundle bundle = GetBundleById(bundleId);
			UpdateStateAndProgress(bundleId, BundleState.Compressing);
			UpdateBundleFields(bundleId, owner: emailOwner);
			// When the bundle was already Compressing, UpdateStateAndProgress returns early
			// without publishing, so the request is published here. Either way, an existing bundle
			// that is not being deleted produces exactly one BundleStateUpdateRequiredMessage.
			if (bundle != null && bundle.State == BundleState.Compressing)
				messenger.Publish(new BundleStateUpdateRequiredMessage(this, bundleId));
		}

		public void CalculateLocally(int bundleId)
		{
			Mvx.Trace("Requested local calculation for bundle {0}", bundleId);
			DataBundle bundle = GetBundleById(bundleId);
			UpdateStateAndProgress(bundleId, BundleState.LocalCalculation, 0);
			// This mirrors SendToRender, but with progress 0. A bundle already in LocalCalculation
			// at 30 only has its progress reset by the call above, with no state message, so that
			// message is sent here.
			if (bundle != null && bundle.State == BundleState.LocalCalculation)
				messenger.Publish(new BundleStateUpdateRequiredMessage(this, bundleId));
		}

		public bool TryArchiveBundle(int bundleId)
		{
			try {
				lock (filesMutexService.GetMutex (bundleId)) {
					string archiveFile = BundleFileUtility.GetFile(bundleId, BundleFile.ARCHIVE);
					// The old archive is removed first so that CreateArchive starts from an empty
					// file rather than from a previous run's contents.
					if (fileStore.Exists (archiveFile))
						fileStore.DeleteFile (archiveFile);
					List<string> files = BundleFileUtility.GetFilesToArchive(bundleId);
                    // In the Scanner app, one file or fewer is reported to analytics, but
                    // archiving still goes ahead; only the validity check below can make the
                    // method fail.
                    if (files.Count <= 1 && appInfoService.GetAppType() == ApplicationType.Scanner) {
						Mvx.Error("This is really bad, number of files to archive is too small!");
						analyticsService.TrackEvent(AnalyticsCategory.Application, "Empty archive",
							string.Format("Too small number of files. Files: {0}", string.Join(", ", files)));
					}
					Mvx.Trace("Files to archive: {0}", string.Join(", ", files));
					zipService.CreateArchive (archiveFile, files);
					// Validity is checked against the number of files passed in. An invalid
					// archive is left on disk and the method returns false.
					if (!zipService.IsArchiveValid (archiveFile, files.Count)) {
						Mvx.Error ("Archive not valid for bundle {0}!", bundleId);
						analyticsService.TrackEvent(AnalyticsCategory.Application, "Empty archive",
							string.Format("Archive isn't valid. Files: {0}", files.Count));
						return false;
					}
				}
			} catch (Exception e) {
				Mvx.Error ("Exception occurred during compressing: {0}", e.ToString ());
				analyticsService.TrackEvent(AnalyticsCategory.Application, "Empty archive",
					string.Format("Exception: {0}", e));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Extracts every .zip in the RESULTS folder into that same folder and deletes each archive
		/// after it is extracted. A folder with no archives counts as success.
		/// </summary>
		public bool TryDecompressBundle(int bundleId)
		{
			try {
				Mvx.Trace ("Start decompressing bundle {0}", bundleId);
				string bundleDir = BundleFileUtility.GetDirectory(bundleId, BundleDir.RESULTS);

				var fileNames = fileStore.GetFilesIn (bundleDir);

				foreach (string fileName in fileNames) {
					// EndsWith here is case-sensitive, so a file ending in .ZIP is not extracted.
					if (!fileName.EndsWith (".zip"))
						continue;

					Mvx.Trace ("Decompressing file {0}...", fileName);

					using (Stream stream = fileStore.OpenRead (fileName))
						zipService.ExtractArchive (stream, bundleDir);

					// Deleting the archive after extraction means that a second run after a
					// mid-way failure only extracts the archives that remain.
					fileStore.DeleteFile (fileName);
					Mvx.Trace ("File {0} is decompressed", fileName);
				}
				Mvx.Trace ("Decompressed bundle {0}!", bundleId);
			} catch (Exception e) {
				Mvx.Error ("Exception occurred during decompressing: {0}", e.ToString ());
				return false;
			}

			return true;
		}

		public bool IsUserHasAccessToBundle(DataBundle bundle)
		{
			if (string.IsNullOrWhiteSpace (bundle.Owner))
				return true;

			User user = userService.CurrentUser;
			if (user == null)
				return false;		

			return string.Compare (user.Email.Trim (), bundle.Owner.Trim (), StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>
		/// Returns null when the file is missing, cannot be read, or fails to deserialize; callers
		/// such as IsBundleEncrypted treat null as "no information".
		/// </summary>
		public BundleInfo GetBundleInfo(int bundleId) {
			string bundleInfoFile = BundleFileUtility.GetFile (bundleId, BundleFile.RESULT_BUNDLE_INFO);
			if (!fileStore.Exists (bundleInfoFile)) {
				Mvx.Warning ("BundleService - there is no bundle_info file: {0}", bundleInfoFile);
				return null;
			}

			try {
				string json = string.Empty;
				if (!fileStore.TryReadTextFile (bundleInfoFile, out json)) {
					Mvx.Error ("Unable to read bundle_info.json file: {0}", bundleInfoFile);
					return null;
				}

				return jsonConverter.DeserializeObject<BundleInfo> (json);
			} catch (Exception e) {
				Mvx.Error ("Exception during getting bundle info: {0}", e);
				return null;
			}
		}

		/// <summary>
		/// Follows the same null-on-failure rules as GetBundleInfo, but for the result information
		/// file.
		/// </summary>
		public ResultInformation GetResultInformation(int bundleId) {
			string resultInformationFile = BundleFileUtility.GetFile (bundleId, BundleFile.RESULT_INFORMATION);
			if (!fileStore.Exists (resultInformationFile)) {
				Mvx.Warning ("BundleService - there is no result_information file: {0}", resultInformationFile);
				return null;
			}

			try {
				string json = string.Empty;
				if (!fileStore.TryReadTextFile(resultInformationFile, out json)) {
					Mvx.Error ("Unable to read result_information.json file: {0}", resultInformationFile);
					return null;
				}
				return jsonConverter.DeserializeObject<ResultInformation> (json);
			} catch (Exception e) {
				Mvx.Error ("Exception during getting result information: {0}", e);
				return null;
			}
		}

		/// <summary>
		/// Prefers needEncryption from bundle_info and falls back to the stierlitz flag of the
		/// result information. With neither available, or with no such bundle, the result is false;
		/// a warning is logged only for Finished bundles.
		/// </summary>
		public bool IsBundleEncrypted(int bundleId) {
			bool isBundleEncrypted = false;
			DataBundle bundle = GetBundleById (bundleId);
			if (bundle != null) {
				BundleInfo bundleInfo = GetBundleInfo (bundleId);
				if (bundleInfo != null) {
					isBundleEncrypted = bundleInfo.needEncryption;
				} else {
					ResultInformation resultInformation = GetResultInformation (bundleId);
					if (resultInformation != null) {
						isBundleEncrypted = resultInformation.stierlitz;
					} else if (bundle.State == BundleState.Finished) {
						Mvx.Warning ("BundleService - couldn't get result information and bundle_info for bundle {0}. Consider that the bundle is not encrypted.",  bundleId);
					}
				}
			} else {
				Mvx.Warning ("BundleService.IsBundleEncrypted couldn't find bundle with id: {0}", bundleId);
			}
			return isBundleEncrypted;
		}

		/// <summary>
		/// Returns the bundles treated as reassigned on the server. Every bundle's local owner
		/// becomes the current user, but only bundles that have a Code are sent. Example: A (code
		/// x), B (code y) and C (no code) with a reply of ["y"] return [A]. C's owner still changes
		/// locally.
		/// </summary>
		public async Task<List<DataBundle>> ReassignBundlesFromAnonymousAsync(string anonymEmail, string anonymPassword, List<DataBundle> bundles)
		{
			Mvx.Trace("Reassign bundles from anonymous user: {0} Bundles: {1}", anonymEmail, string.Join("; ", bundles.Select(b => b.Id)));

			User user = this.userService.CurrentUser;
			if (user == null) {
				Mvx.Error ("Unable to reassign bundles because current user is null");
				// With no current user, nothing is changed and a copy of the full input list is
				// returned.
				return new List<DataBundle>(bundles);
			}

			// Store bundles for which responses are answered successfully.
			var reassignedBundlesSuccess = new List<DataBundle> ();

			var codes = new List<string>();
			foreach (DataBundle bundle in bundles) {
				if (!string.IsNullOrEmpty(bundle.Code)) {
					codes.Add (bundle.Code);
					reassignedBundlesSuccess.Add(bundle);
				}
			    UpdateBundleFields(bundle.Id, owner: user.Email);
			}

			// Reassign bundles for which responses are answered with failure.
			NetworkResponse<List<string>> response;
			// Without any codes, no request is made and the result is empty.
			if (codes.Count > 0) {

				response = await networkService.MigrateBundlesFromAnonymousUser (anonymEmail, anonymPassword, codes);

				// A failed response is only logged; its Content, if any, is still used to drop
				// bundles from the result.
				if(response.IsFailed)
					Mvx.Warning ("Bundles reassigning response failed. Code: {0}, Reassigned bundles: {1}", 
						response.StatusCode,
						response.Content != null? string.Join("; ", response.Content) : "null");

				if (response.Content != null) {
					foreach (string code in response.Content) {
						reassignedBundlesSuccess.RemoveAll (b => b.Code == code);
					}
				}
			}
			return reassignedBundlesSuccess;
		}
			
		public void SetSpecialAuthentication(string anonymEmail, byte[] anonymPassword, List<DataBundle> bundles)
		{
			foreach (DataBundle dataBundle in bundles)
			{
				DataBundle bundle = GetBundleById(dataBundle.Id);
				// The bundle is re-read from the store so that the current state decides. Only
				// bundles in Sending, Processing, Downloading or Decompressing receive the
				// credentials; the rest are left unchanged.
				if (bundle != null && (bundle.State == BundleState.Sending || 
					bundle.State == BundleState.Processing || 
					bundle.State == BundleState.Downloading || 
					bundle.State == BundleState.Decompressing))
					UpdateBundleFields(bundle.Id, isUsedSpecialAuthentication: true, authEmail: anonymEmail, authPassword: anonymPassword);
			}
		}

		public void SyncBundlesWithCloud(List<DataBundle> bundles)
		{
			// Group bundles by network address of data server to retrieve.
			var bundlesByServer = bundles.GroupBy(b => b.ServerAddress, b => b);
			foreach (var bundlesSet in bundlesByServer)
			{
				// The per-server overload is async void and not awaited, so all groups are synced
				// concurrently and this method returns before any response arrives.
				SyncBundlesWithCloud(bundlesSet.ToList(), bundlesSet.Key);
			}
		}

		public void SyncAllBundlesWithCloud()
		{
			// Only bundles finished both locally and on the server take part in the sync.
			var bundles = GetBundles(b => b.State == BundleState.Finished && b.ServerState == BundleServerState.Completed);
			SyncBundlesWithCloud(bundles);
		}

		#region Private methods
		private async void CleanBundlesAsync()
		{
			// Runs the cleanup on a pool thread so the constructor and the calling thread are not
			// blocked by store and file work.
			await Task.Run (CleanBundles);
		}

		/// <summary>
		/// Runs once per construction, so the states it sees are the ones saved by earlier runs.
		/// Capturing and Deleting bundles are deleted, Authorization, Postprocessing and
		/// LocalCalculation bundles are reset to Idle at 100, and all other states are left as they
		/// are.
		/// </summary>
		void CleanBundles() {
			foreach (var bundle in this.GetAllBundles()) {
				switch (bundle.State) {
					case BundleState.Capturing:
						// Deletion is not awaited and sends no view messages. A Capturing bundle
						// is first moved to Deleting, so a failed deletion is retried at the next
						// startup.
						this.DeleteBundleAsync (bundle.Id, updateView: false);
						Mvx.Warning ("Delete bundle {0} in state Capturing", bundle.Id);
						break;
					case BundleState.Authorization:
					case BundleState.Postprocessing:
					case BundleState.LocalCalculation: {
						this.UpdateStateAndProgress (bundle.Id, BundleState.Idle, progress: 100);
						break;
					}
					case BundleState.Deleting:
						Mvx.Trace("Try to delete bundle # {0} in state Deleting", bundle.Id);
						this.DeleteBundleAsync(bundle.Id, updateView: false);
						break;
				}
			}
		}

		async void SyncBundlesWithCloud(List<DataBundle> bundles, string serverAddress)
		{
			try
			{
				// One request per server address. Only an OK status with non-null content changes
				// any local data; every other outcome is just logged.
				NetworkResponse<List<BundleUpdateInfo>> networkResponse = await networkService.SyncBundleInfoAsync(bundles, serverAddress);
				if(networkResponse.StatusCode == System.Net.HttpStatusCode.OK)
				{
					if (networkResponse.Content != null) {
						foreach (BundleUpdateInfo bundleInfo in networkResponse.Content) {
							Mvx.Trace ("Sync info for bundle: {0}, updated: {1}, ctime: {2}, name: {3}, description: {4}", 
								bundleInfo.code, bundleInfo.updated, bundleInfo.ctime, 
								bundleInfo.name, bundleInfo.description);
							// The reply is matched to local bundles by Code within the list passed
							// in.
							DataBundle bundle = bundles.Find(b => b.Code == bundleInfo.code);
							// When the server reports the entry as not updated and its name or
							// description differs, the server values overwrite the local ones.
							// That also refreshes LastUpdateTime and publishes a change message.
							if(!bundleInfo.updated && (bundle.Name != bundleInfo.name || 
							    bundle.Description != bundleInfo.description)) {
								UpdateNameAndDescription(bundle.Id, bundleInfo.name, bundleInfo.description);
							}
						}
					} else {
						Mvx.Trace("Unable to sync bundles info with cloud. Content is null.");
					}
				} else {
					Mvx.Trace("Unable to sync bundles info with cloud. Network response status code: {0}", networkResponse.StatusCode);
				}
			}
			catch(Exception ex)
			{
				Mvx.Error("Exception during sync bundles info with cloud: {0}", ex);
			}
		}

		#endregion
		}
}
