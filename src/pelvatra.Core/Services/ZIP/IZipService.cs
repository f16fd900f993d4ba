/*
 * Creates an archive from file paths, extracts an archive read from a stream into a directory, and
 * checks an archive file against a required number of entries.
 */
using System.Collections.Generic;
using System.IO;


namespace pelvatra.Core.Services.ZIP
{
    public interface IZipService
    {
        void CreateArchive(string archiveFile, IEnumerable<string> filesToCompress);
        void ExtractArchive(Stream archiveStream, string directory);
        bool IsArchiveValid(string archiveFile, int requiredNumEntries);
    }
}
