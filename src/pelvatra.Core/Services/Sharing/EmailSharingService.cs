/*
 * Gathers the mesh and texture files of the chosen models into one ZIP archive in the file store
 * root, then hands that archive to the platform e-mail sender. CreateArchiveAsync has to run
 * before SendArchiveByEmail, which sends whatever archive is at the fixed path. The archive is
 * built on a worker thread from a scratch folder that is emptied before the copy and deleted
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using pelvatra.Core.Graphics;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Services.ZIP;


namespace pelvatra.Core.Services.Sharing
{
    public class EmailSharingService : IEmailSharingService
    {
        const string EMAIL_FOLDER = "Email";

        readonly IMvxFileStore fileStore;
        readonly IZipService zipService;
        readonly IFileHelperService fileHelperService;
        readonly string archiveFile;

        public EmailSharingService(IMvxFileStore fileStore, IZipService zipService, IFileHelperService fileHelperService)
        {
            this.fileStore = fileStore;
            this.zipService = zipService;
            this.fileHelperService = fileHelperService;
            // The path is fixed here, so each new archive replaces the previous one.
            archiveFile = fileStore.NativePath(EMAIL_FOLDER + ".zip");
        }

        public async Task<bool> CreateArchiveAsync(List<ModelInfo> models)
        {
            return await Task.Run(() =>
            {
                try
                {
                    string folder = fileStore.NativePath(EMAIL_FOLDER);
                    // Clearing the scratch folder and the old archive first keeps files from an
                    // earlier share out of the new archive.
                    if (fileStore.FolderExists(folder))
                        fileStore.DeleteFolder(folder, true);
                    fileStore.EnsureFolderExists(folder);
                    fileStore.DeleteFile(archiveFile);

                    // Each copy is prefixed with its model's index, so same-named files of models
                    // 0 and 1 become 0_a.obj and 1_a.obj. An empty name is skipped, but any failed
                    // copy abandons the whole archive.
                    for (int i = 0; i < models.Count; i++)
                        foreach (string file in new[] { models[i].meshFile, models[i].textureFile })
                            if (!string.IsNullOrEmpty(file) && !fileStore.TryCopy(file, Path.Combine(folder, i + "_" + Path.GetFileName(file)), true))
                                return false;

                    var files = new List<string>(fileStore.GetFilesIn(folder));
                    zipService.CreateArchive(archiveFile, files);
                    fileStore.DeleteFolder(folder, true);
                    // Success needs at least one file and an archive whose entry count equals the
                    // number of files copied; no models, or models without files, give false.
                    return files.Count > 0 && zipService.IsArchiveValid(archiveFile, files.Count);
                }
                catch (Exception ex)
                {
                    Mvx.Error("Unable to create the e-mail archive: {0}", ex);
                    return false;
                }
            });
        }

        public void SendArchiveByEmail(string name)
        {
            fileHelperService.SendFileByEmail(archiveFile, string.Empty, name, string.Empty);
        }
    }
}
