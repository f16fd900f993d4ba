/*
 * Declares managed entry points into one native scanning library, grouped into nested static
 * classes by area. The areas are licensing, capture and scanning, camera service hooks, the
 * interactive model viewer, crash reporting, image resizing, logging, model file conversion,
 * offscreen rendering and external camera frames. Every import uses the C calling convention and
 * the library name in SCANNING_SDK_LIB. The license, scanning and model viewer classes call
 * CheckAppContext from their static constructors, so the shared native application context is
 * attempted before their first native call. A few wrappers turn returned native string pointers
 * into managed strings.
 */
using System;
using System.Runtime.InteropServices;

using pelvatra.Core.DllImport;
using MvvmCross.Platform;

namespace pelvatra.Core
{
	public static class SharedLibrary
	{
		/// <summary>
		/// Every import in this file names this constant, so changing it rebinds all groups to a
		/// different native library at once.
		/// </summary>
		const string SCANNING_SDK_LIB = "scanner_sdk_internal.dll";
		/// <summary>
		/// Process-wide flag that is set only after the native call reports SCANNING_SDK_OK. It
		/// stays false on failure, so a later caller can try again.
		/// </summary>
		static bool isApplicationContextInitialized = false;

		[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "initializeApplicationContext")]
		static extern ScanningSdkStatus InitializeApplicationContext(string applicationName);

		/// <summary>
		/// Called only from the static constructors of LicenseMethods, ScanningSdkMethods and
		/// ModelRendererMethods, each of which runs once per process. A failing initialization is
		/// therefore attempted at most three times, once per class. A failure is only logged: the
		/// calling class still finishes loading, and its later native calls are still made.
		/// </summary>
		static void CheckAppContext()
		{
			if (!isApplicationContextInitialized)
			{
				// The status is compared against SCANNING_SDK_OK rather than thrown, so the only
				// trace of a failure is the error log line below.
				ScanningSdkStatus initializationResult = InitializeApplicationContext("pelvaTra Scanner 2.0");
				if (initializationResult != ScanningSdkStatus.SCANNING_SDK_OK)
					Mvx.Error("Unable to create application context: {0}", initializationResult);
				else
				{
					isApplicationContextInitialized = true;
					Mvx.Trace("Application context created!");
				}
			}
		}

		//******************************************************************

		public static class LicenseMethods
		{
			/// <summary>
			/// C# runs this once, before the first access to any static member of the class. Every
			/// call through LicenseMethods therefore comes after the context attempt.
			/// </summary>
			static LicenseMethods()
			{
				CheckAppContext();
			}

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "getSensorId")]
			static extern IntPtr getSensorId();

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "getLicenseInfo")]
			static extern void getLicenseInfo(out LicencseInfo info);

			/// <summary>
			/// Returns a ScanningSdkStatus instead of throwing, so callers must check for
			/// SCANNING_SDK_OK themselves.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "setExternalDateTimeValue")]
			public static extern ScanningSdkStatus UpdateDateTime(long value);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "getHardwareFingerprint")]
			static extern IntPtr getHardwareFingerprint();

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "setLicenseLocation")]
			public static extern ScanningSdkStatus SetLicenseLocation(string location);


			/// <summary>
			/// Marshal.PtrToStringAnsi copies the native characters up to the terminating null into
			/// a new managed string, and it returns null for a zero pointer. The native buffer is
			/// not released here.
			/// </summary>
			public static string GetSensorId()
			{
				IntPtr sensorIdPtr = getSensorId();
				return Marshal.PtrToStringAnsi(sensorIdPtr);
			}

			/// <summary>
			/// The native side fills the struct through the out parameter. The layout of
			/// LicencseInfo must match the native struct field for field, otherwise the values come
			/// back shifted.
			/// </summary>
			public static LicencseInfo GetLicenseInfo()
			{
				LicencseInfo info;
				getLicenseInfo(out info);
				return info;
			}

			/// <summary>
			/// Uses the same pointer-to-string conversion as GetSensorId.
			/// </summary>
			public static string GetHardwareFingerprint()
			{
				IntPtr hardwareFingerprintPtr = getHardwareFingerprint();
				return Marshal.PtrToStringAnsi(hardwareFingerprintPtr);
			}
		}

		//******************************************************************

		public static class ScanningSdkMethods
		{
			/// <summary>
			/// Guarantees the context attempt happens before the first capture, scanning or
			/// rendering-window call made through this class.
			/// </summary>
			static ScanningSdkMethods()
			{
				CheckAppContext();
			}

			/// <summary>
			/// MarshalAs I1 reads the native return as a one-byte bool. Without it, the default
			/// marshalling reads four bytes and can see stray upper bytes as true.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "isHardwareSupported")]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool IsHardwareSupported();

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "releaseApplicationContext")]
			static extern ScanningSdkStatus ReleaseApplicationContext();

			/// <summary>
			/// Like many imports here, failures come back as a ScanningSdkStatus value rather than
			/// an exception, so each caller must compare the result against SCANNING_SDK_OK.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "startCameraCapturingExt")]
			public static extern ScanningSdkStatus StartCameraCapturingExt(ScanningParamsExt scanningParams, DrawingParams drawingParams, bool datasetCapture);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stopCameraCapturing")]
			public static extern ScanningSdkStatus StopCameraCapturing();

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "startScanning")]
			public static extern ScanningSdkStatus StartScanning(bool withFoundFaceOnly);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stopScanning")]
			public static extern ScanningSdkStatus StopScanning();

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "cancelMeshPostprocessing")]
			public static extern ScanningSdkStatus StopMeshCalculation();

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "initializeRenderingWindow")]
			public static extern ScanningSdkStatus InitializeRenderingWindow(int width, int height);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "resizeRenderingWindow")]
			public static extern ScanningSdkStatus ResizeRenderingWindow(int width, int height);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "deinitializeRenderingWindow")]
			public static extern ScanningSdkStatus DeinitializeRenderingWindow();

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "drawLastFrame")]
			public static extern ScanningSdkStatus DrawLastFrame();

			/// <summary>
			/// Both images are passed as raw pointers with their dimensions. The caller must keep
			/// that pixel memory fixed or unmanaged until the call returns, because the garbage
			/// collector could otherwise move it mid-call.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "setFaceBoundingImagesData")]
			public static extern ScanningSdkStatus SetFaceBoundingImagesData(IntPtr faceImage, int faceWidth, int faceHeight, IntPtr fakeFaceImage, int fakeFaceWidth, int fakeFaceHeight);

			/// <summary>
			/// The progress delegate is marshalled as a native function pointer. The caller must
			/// hold a reference to it for as long as native code may invoke it, or the garbage
			/// collector can free the delegate while progress is still being reported.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "calculate3DModel")]
			public static extern ScanningSdkStatus Calculate3DModel(string inputDir, string outputDir, int bundleCode, [MarshalAs(UnmanagedType.FunctionPtr)]CalculationProgressHandler progressCallback);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "setGravityVector")]
			public static extern ScanningSdkStatus SetGravityVector(double x, double y, double z);

			/// <summary>
			/// The caller owns both byte buffers and passes their sizes, which tells the native
			/// side how much it may write. The pointers must stay fixed for the duration of the
			/// call.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "getSensorNameAndFirmware")]
			public static extern unsafe ScanningSdkStatus GetSensorNameAndFirmware(byte* nameBuffer, int nameBufferSize, byte* firmwareBuffer, int firmwareBufferSize);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "changeScanningVolumeSize")]
			public static extern ScanningSdkStatus ChangeScanningVolumeSize(float scale);

			/// <summary>
			/// Writes into a caller-owned buffer limited by size, and the int result is passed
			/// straight back to the caller unchanged.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "getLastError")]
			public static extern unsafe int GetLastError(byte* buffer, int size);
		}

		//******************************************************************

		public static class CameraApiMethods
		{
			/// <summary>
			/// This class has no static constructor, unlike the license, scanning and viewer
			/// groups, so its calls never go through CheckAppContext. These entry points take a JNI
			/// environment pointer and a binder handle supplied by the host platform.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "getTangoCoreVersion")]
			public static extern int GetTangoCoreVersion(IntPtr jniEnv, IntPtr binder);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "getTangoServiceLibraryVersion")]
			static extern IntPtr getTangoServiceLibraryVersion();

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tangoOnServiceConnected")]
			public static extern int TangoOnServiceConnected(IntPtr jniEnv, IntPtr binder);


			/// <summary>
			/// Uses the same conversion as GetSensorId: the returned native pointer is copied into
			/// a managed string, and a zero pointer yields null.
			/// </summary>
			public static string GetTangoServiceLibraryVersion()
			{
				IntPtr tangoServiceLibraryVersionPtr = getTangoServiceLibraryVersion();
				return Marshal.PtrToStringAnsi(tangoServiceLibraryVersionPtr);
			}
		}

		//******************************************************************

		public static class ModelRendererMethods
		{
			/// <summary>
			/// Makes the context attempt before the first model viewer call made through this
			/// class.
			/// </summary>
			static ModelRendererMethods()
			{
				CheckAppContext();
			}

			/// <summary>
			/// Returns an opaque native handle that the other methods here take as their renderer
			/// argument. Pass the same handle to DestroyModelViewerRenderer when finished.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "createModelViewerContext")]
			public static extern IntPtr CreateModelViewerRenderer();

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "initializeModelViewerWindow")]
			public static extern ScanningSdkStatus InitializeModelViewerRenderer(IntPtr renderer);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "deinitializeModelViewerWindow")]
			public static extern ScanningSdkStatus DestroyModelViewerRenderer(IntPtr renderer);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "resizeModelViewerWindow")]
			public static extern ScanningSdkStatus ResizeModelViewerRenderer(IntPtr renderer, int width, int height);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "updateModelViewerWindow")]
			public static extern ScanningSdkStatus UpdateRenderer(IntPtr renderer);

			/// <summary>
			/// The int returned here is not a ScanningSdkStatus. The reload, remove and texture
			/// methods below take an int modelId of the same type.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "loadEncryptedModelInViewerWindow")]
			public static extern int RendererLoadNewModel(IntPtr renderer, string model, string texture, bool isModelEncrypted);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "reloadEncryptedModelInViewerWindow")]
			public static extern ScanningSdkStatus RendererReloadModel(int modelId, IntPtr renderer, string model, string texture, bool isModelEncrypted);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "removeModelFromViewerWindow")]
			public static extern ScanningSdkStatus RendererRemoveModel(int modelId, IntPtr renderer);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "changeModelTextureInViewerWindow")]
			public static extern void ChangeTexture(int modelId, IntPtr renderer, string textureFile);

			/// <summary>
			/// Background pixels are passed as a raw pointer with their width, height and channel
			/// count. As with IsHardwareSupported, the result is read as a one-byte bool.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "setBackgroundInViewerWindow")]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool RendererSetBackgroundImage(IntPtr renderer, IntPtr imageData, int width, int height, int channels);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "setRenderingModeInViewerWindow")]
			public static extern void ChangeRenderingMode(IntPtr renderer, bool isSurfaceMode);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "rotateModelInViewerWindow")]
			public static extern IntPtr RendererRotate(IntPtr renderer, float angleX, float angleY, float angleZ);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "moveModelInViewerWindow")]
			public static extern IntPtr RendererMove(IntPtr renderer, float dx, float dy);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "zoomModelInViewerWindow")]
			public static extern IntPtr RendererZoom(IntPtr renderer, float scale);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "resetModelPositionInViewerWindow")]
			public static extern IntPtr RendererHoldEnded(IntPtr renderer);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "flingModelInViewerWindow")]
			public static extern void RendererFling(IntPtr renderer, float velocityX, float velocityY);
		}


		//******************************************************************

		public static class CrashHandlerMethods
		{
			/// <summary>
			/// The native side passes its crash log as an ANSI C string, which LPStr converts into
			/// a managed string before the handler runs.
			/// </summary>
			public delegate void NativeCrashAction([MarshalAs(UnmanagedType.LPStr)]string logs);

			/// <summary>
			/// The delegate becomes a native function pointer, and the listener may be invoked long
			/// after this call returns. Keep the delegate referenced for that whole time so the
			/// garbage collector cannot reclaim it.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "setNativeCrashListener")]
			public static extern void SetNativeCrashListener([MarshalAs(UnmanagedType.FunctionPtr)]NativeCrashAction callback);
		}

		//******************************************************************

		public static class ImageUtilsMethods
		{
			/// <summary>
			/// Works on file paths rather than in-memory images, and it returns nothing, so success
			/// can only be confirmed by checking the output file.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "resizeImage")]
			public static extern void ResizeImage(string srcImageFile, string dstImageFile, int desiredWidth, int desiredHeight);
		}

		//******************************************************************

		public static class LoggingMethods
		{
			/// <summary>
			/// These logging calls return nothing, so a bad path or a write failure is not reported
			/// back to managed code.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "setLoggingFile")]
			public static extern void SetLoggingFile(string logFile);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "setAdvancedLogs")]
			public static extern void SetAdvancedLogs(bool detailedLog);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "flushLogFile")]
			public static extern void FlushLogFile();
		}

		//******************************************************************

		public static class ModelSavingMethods
		{
			/// <summary>
			/// Each encryption flag applies to the path in the same position, so the three paths
			/// and the three flags must stay in matching order.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "replaceVerticesInModel")]
			public static extern void ReplaceVerticesInModel(string dstModel, string originalModel, string srcVerticesModel, bool isDstModelEncrypted, bool isOrigModelEncrypted, bool isSrcVerticesModelEncrypted);

			/// <summary>
			/// Arguments come in three groups of mesh path, texture path and encryption flag: the
			/// first model, then the second model, then the merged output.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mergeTwoModels")]
			public static extern void MergeTwoModels(string firstMeshFile, string firstTextureFile, bool isFirstModelEncrypted, string secondMeshFile, string secondTextureFile, bool isSecondModelEncrypted, string mergedMeshFile, string mergedTextureFile, bool isMergedModelEncrypted);

			/// <summary>
			/// The colour arrays are marshalled as pointers to their first element, and no length
			/// is passed. The native side therefore reads a fixed number of bytes from each array.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "recolorTexture")]
			public static extern void RecolorTexture(string dstTextureFile, string srcTextureFile, byte[] dstAvgColorRgb, byte[] srcAvgColorRgb);

			/// <summary>
			/// Each conversion has a plain entry point and a Forced one with an identical
			/// signature; the only difference is which native routine is called.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "convertPlyToObj")]
			public static extern ScanningSdkStatus ConvertModelToObj(string srcModelFile, string dstFile);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "convertPlyToObjForced")]
			public static extern ScanningSdkStatus ConvertModelToObjForced(string srcModelFile, string dstFile);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "convertPlyToWrl")]
			public static extern ScanningSdkStatus ConvertModelToWrl(string srcModelFile, string dstFile);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "convertPlyToWrlForced")]
			public static extern ScanningSdkStatus ConvertModelToWrlForced(string srcModelFile, string dstFile);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "convertPlyToFbx")]
			public static extern ScanningSdkStatus ConvertModelToFbx(string srcModelFile, string dstFile);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "convertPlyToFbxForced")]
			public static extern ScanningSdkStatus ConvertModelToFbxForced(string srcModelFile, string dstFile);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "decryptModel")]
			public static extern ScanningSdkStatus DecryptModel(string srcModelFile, string dstFile);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "decryptModelForced")]
			public static extern ScanningSdkStatus DecryptModelForced(string srcModelFile, string dstFile);
		}

		//******************************************************************

		public static class ModelToFileRendererMethods
		{
			/// <summary>
			/// Creates an offscreen renderer of the given pixel size. Models are added to it with
			/// AddModel, and the handle is released with DestroyModelToFileRenderer.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "createModelToFileRenderer")]
			public static extern IntPtr CreateModelToFileRenderer(int width, int height);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "destroyModelToFileRenderer")]
			public static extern void DestroyModelToFileRenderer(IntPtr renderer);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "renderModelToFile")]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool RenderModelToFile(IntPtr renderer, string outputFile);

			/// <summary>
			/// Takes two handles: the file renderer from this class and a separate modelRenderer.
			/// The bool result is read as one byte, as in the other I1 imports.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "renderModelVideo")]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool RenderModelVideo(IntPtr renderer, string outputFile, IntPtr modelRenderer);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "renderGif")]
			[return: MarshalAs(UnmanagedType.I1)]
			public static extern bool RenderGif(IntPtr renderer, string fileName, IntPtr modelRenderer);

			/// <summary>
			/// Logo pixels are passed as a raw pointer with their dimensions, so the buffer must
			/// stay fixed until the call returns.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "modelToFileRendererSetLogo")]
			public static extern void SetLogo(IntPtr renderer, IntPtr imageData, int width, int height);

			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "modelToFileRendererAddModel")]
			public static extern void AddModel(IntPtr renderer, string meshFile, string textureFile, bool isEncrypted);
		}

		//******************************************************************

		public static class OdometryMethods
		{
			/// <summary>
			/// Frame bytes are handed over as a raw pointer with width, height, total byte count
			/// and timestamp, so the managed buffer must stay fixed until the call returns.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "externalCameraNewFrame")]
			public static extern void ExternalCameraNewFrame(IntPtr cameraApi, IntPtr data, int width, int height, int totalSize, long timestamp);

			/// <summary>
			/// Takes the same frame as two separate buffers, each with its own byte size, followed
			/// by the shared dimensions and timestamp.
			/// </summary>
			[DllImport(SCANNING_SDK_LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "externalCameraNewFrame2")]
			public static extern void ExternalCameraNewFrame2(IntPtr cameraApi, IntPtr data1, IntPtr data2, int dataSize1, int dataSize2, int width, int height, long timestamp);
		}		
	}
}
