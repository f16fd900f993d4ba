/*
 * Maps FileType values to asset file names through a table filled in the static constructor.
 * GetFile logs a warning and returns an empty string for any type not in the table.
 */
using System.Collections.Generic;
using MvvmCross.Platform;

namespace pelvatra.Core.Services.FileSystem
{
	public static class FileNames
	{
		private static readonly Dictionary<FileType, string> files;

		public static string GetFile(FileType fileType) {
			if (files.ContainsKey (fileType))
				return files [fileType];
			else {
				Mvx.Warning ("FileNames: there is no file for type: {0}", fileType);
				return string.Empty;
			}
		}

		static FileNames() {
			files = new Dictionary<FileType, string> ();

			files.Add (FileType.FACE_DETECTOR_IMAGE, "face-green.png");
			files.Add (FileType.FAKE_FACE_DETECTOR_IMAGE, "face-red.png");
			files.Add (FileType.LOGO_IMAGE, "pelvatra_logo.png");
		}
	}
}
