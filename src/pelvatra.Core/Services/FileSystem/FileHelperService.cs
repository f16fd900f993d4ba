/*
 * Base class for platform file helpers. Subclasses supply the installation path, folder browsing,
 * email sending and the EULA file. The shared code here copies files and whole folder trees
 * through the MvvmCross file store, cleans up file names, and resolves the video and tmp folders.
 * CopyDirectory recurses, copying each file through the stream-based CopyFile. The extension class
 * empties a folder by deleting it and creating it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;

namespace pelvatra.Core.Services.FileSystem {
	/// <summary>
	/// Platform specific service
	/// </summary>
	public abstract class FileHelperService : IFileHelperService {
		/// <summary>
		/// Images folder directory name.
		/// </summary>
		const string IMAGES_FOLDER = "Images";

		/// <summary>
		/// Video folder directory name.
		/// </summary>
		const string VIDEO_FOLDER = "video";

		const string TMP_FOLDER = "tmp";

		/// <summary>
		/// Resolved when each instance is constructed, so the file store must already be
		/// registered.
		/// </summary>
		protected IMvxFileStore fileStore = Mvx.Resolve<IMvxFileStore> ();

        #region IFileHelperService implementation
		public abstract string GetInstallationDirectoryPath ();

        public abstract string BrowseDirectory();

		public abstract void SendFileByEmail (string filePath, string toEmail, string subject, string message);

		public void CopyFile (string src, string dest)
		{
			// The source stream is disposed only after the destination has been written.
			using(var stream = fileStore.OpenRead (src)) {
				CopyFile (stream, dest);
			}
		}
			
		public void CopyFile(Stream srcStream, string destFilePath) {
            fileStore.WriteFile(destFilePath, (writer) => srcStream.CopyTo(writer));
		}

		/// <summary>
		/// Files are copied before subfolders are recursed into. Nested calls use the default
		/// false, so only the top-level call deletes, and its recursive delete removes the whole
		/// copied tree at once.
		/// </summary>
		public void CopyDirectory (string src, string dest, bool deleteSourceDirectory = false)
		{
			fileStore.EnsureFolderExists (dest);

			foreach (string file in fileStore.GetFilesIn (src)) {
				CopyFile(file, Path.Combine(dest, Path.GetFileName (file)));
			}
			foreach(string directory in fileStore.GetFoldersIn(src)) {
				CopyDirectory (directory, Path.Combine(dest, Path.GetFileName (directory)));
			}

			if (deleteSourceDirectory) 
				fileStore.DeleteFolder (src, true);
		}

		public string StringToValidFilename(string name){

            // Each character invalid in file names on the current platform becomes '_', and then
            // spaces do too. For example "my scan" becomes "my_scan". A null name throws.
            foreach (char invalidChar in Path.GetInvalidFileNameChars ()) 
				name = name.Replace (invalidChar, '_');

			name = name.Replace (' ', '_');

			return name;
		}

		public string GetVideoFolder ()
		{
			// Maps the relative folder name to the store's native path; the folder is not created
			// here.
			return fileStore.NativePath ( VIDEO_FOLDER );
		}

        public string GetTmpFolder()
        {
            return fileStore.NativePath(TMP_FOLDER);
        }
        
        public abstract string GetEULAFile();
        
        #endregion
	}

	public static class IMvxFileStoreExtension {
		/// <summary>
		/// The folder is deleted with its contents and then re-created, so it ends up existing and
		/// empty whether or not it existed before.
		/// </summary>
		public static void CleanDirectory(this IMvxFileStore fileStore, string directory) {
			if (fileStore.FolderExists (directory))
				fileStore.DeleteFolder (directory, true);
			
			fileStore.EnsureFolderExists (directory);
		}
	}
}
