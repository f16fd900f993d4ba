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
            using (var archive = ZipFile.Open(archiveFile, ZipArchiveMode.Create))
            {
                foreach (var file in filesToCompress)
                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
            }
        }

        public void ExtractArchive(Stream archiveStream, string directory)
        {
            using (var archive = new ZipArchive(archiveStream, ZipArchiveMode.Read))
            {
                foreach (var entry in archive.Entries.Where(e => e.Name.Length > 0))
                {
                    string file = Path.Combine(directory, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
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
