/*
 * Platform file helpers that resolve the installation, video, temporary and license-agreement
 * locations. They also let the user browse for a directory, email a file, copy files, streams or
 * whole directories, and turn names into valid file names. FileType lists image kinds.
 */
namespace pelvatra.Core.Services.FileSystem
{
    public enum FileType
    {
        FACE_DETECTOR_IMAGE,
        FAKE_FACE_DETECTOR_IMAGE,
        PREVIEW_BACKGROUND_IMAGE,
        LOGO_IMAGE,
    }
    public interface IFileHelperService
    {
        string GetInstallationDirectoryPath();

        // returns selected directory path
        string BrowseDirectory ();

        // Send file via email
        void SendFileByEmail (string filePath, string toEmail, string subject, string message);

        void CopyFile (string src, string dest);
        void CopyFile (System.IO.Stream stream, string destFilePath);
        void CopyDirectory (string src, string dest, bool deleteSourceDirectory = false);
        string StringToValidFilename (string name);
        string GetVideoFolder();
        string GetEULAFile();
        string GetTmpFolder ();
    }
}
