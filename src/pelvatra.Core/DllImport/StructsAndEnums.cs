using System;
using System.Runtime.InteropServices;

namespace pelvatra.Core.DllImport
{
	public enum OdometryEvent
	{
		ODOMETRY_RUN_OFFLINE_SBA = 0,
	}
		
	public enum FaceStatus
	{
		/// <summary>
		/// Values must match the native codes: negatives mean no usable face, and FAKE_FACE and
		/// TOO_FAR_FACE follow implicitly as 1 and 2.
		/// </summary>
		NO_DEPTH_ON_FACE = -2,
		NO_FACE = -1,
		FACE_FOUND = 0,
		FAKE_FACE,
		TOO_FAR_FACE
	}

	/// <summary>
	/// Sequential layout: field order and sizes must match the native struct exactly, or every
	/// later field is read at the wrong offset.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct OdometrySettings
	{
		/// <summary>
		/// Passed as a pointer to a null-terminated ANSI string.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)]
		public String outputDirectory;

		[MarshalAs(UnmanagedType.LPStr)]
		public String imageDirectory;

		public ScanningMode scanningMode;

		/// <summary>
		/// U1 marshals bool as one byte instead of the default four, which keeps the following
		/// fields aligned with the native layout.
		/// </summary>
		[MarshalAs(UnmanagedType.U1)]
		public bool superresMesh;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public struct OdometryState
	{
		/** 1 if everything is good, 0 if lost, negative value for save results when connection was lost (in that case events ODOMETRY_LOST and
		ODOMETRY_LOST_SAVED will be sent) */ 
		public int tracking_ok;

		/** number of frames processed (taking into account keyframes only) */
		public uint nkf;

		/** further nkf_saved - nkf frames where recovery after losing tracking may happen */
		public uint nkf_saved;

		/** True if we have something to recover from the last keyframe */
		[MarshalAs(UnmanagedType.U1)]
		public bool kf_lost;

		/** True if there was too big motion since last keyframe (can lead to lost) */
		[MarshalAs(UnmanagedType.U1)]
		public bool too_fast;

		/** Distance to the closest point (currently initial volume size) */
		public float near_surface;

		/** Distance to the farest point (currently initial volume size + reprojectionSurfaceShift) */
		public float far_surface;

		/** Face status for new keyframe*/
		public FaceStatus face_status;
		[MarshalAs(UnmanagedType.U1)]
		public bool is_grabbing_failed;

		/** fps (including processing) */
		public float fps;

		/** Current Angle */
		public float yangle;

		/** Current Keyframe Angle */
		public float yangle_kf;
		
		public float coverage;

		public double frames_handling_fps;
		
		public double grabbing_fps;
		
		public double display_refresh_fps;

		public int last_keyframe_time_us;

		public double total_time_seconds;

		public double keyframe_fps;
	}
}
