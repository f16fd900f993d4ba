/*
 * Creates ZIP archives from lists of files, extracts an archive stream into a folder, and checks
 * an archive by its number of entries, using System.IO.Compression.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;


namespace pelvatra.Core.Services.ZIP
{
    public class ZipService : IZipService
    {
        public void CreateArchive(string archiveFile, IEnumerable<string> filesToCompress)
        {
            // Create mode needs a file that doesn't exist yet. Each entry is named by its file
            // name only, so two same-named files from different folders give two entries with one
            // name.
            using (var archive = ZipFile.Open(archiveFile, ZipArchiveMode.Create))
            {
                foreach (var file in filesToCompress)
                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
            }
        }

        public void ExtractArchive(Stream archiveStream, string directory)
        {
            // The folder path ends with exactly one separator, so that "C:\out2\x" isn't taken to
            // be inside "C:\out\".
            string folder = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (var archive = new ZipArchive(archiveStream, ZipArchiveMode.Read))
            {
                // Entries with an empty Name are folders and are skipped; the folders get created
                // from the file paths instead.
                foreach (var entry in archive.Entries.Where(e => e.Name.Length > 0))
                {
                    string file = Path.GetFullPath(Path.Combine(directory, entry.FullName));
                    // An entry whose resolved path lands outside the folder, such as "../x", is
                    // skipped rather than written.
                    if (!file.StartsWith(folder, StringComparison.Ordinal))
                        continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    // An existing file of the same name is overwritten.
                    entry.ExtractToFile(file, true);
                }
            }
        }

        public bool IsArchiveValid(string archiveFile, int requiredNumEntries)
        {
            try
            {
                using (var archive = ZipFile.OpenRead(archiveFile))
                    return archive.Entries.Count == requiredNumEntries;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
