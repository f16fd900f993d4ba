/*
 * Builds the on-disk paths of bundle files under a "bundles" root taken from the MvvmCross file
 * store, in the form root/bundleId/BundleDir/fileName. Two lookup tables give each BundleFile its
 * subfolder and its file name, and GetFile combines them. Hair assets sit one level deeper, under
 * HAIRS/hairName. Other helpers list a folder's files and filter them by name prefix, extension or
 * exact name, to choose the files to archive, to send, or to treat as cloud hair results. The root
 * path is computed on first use and cached.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;

namespace pelvatra.Core.Services.DataBundles
{
    public static class BundleFileUtility
    {
        /// <summary>
        /// Null until GetBundlesDirectory first runs, then it holds the cached native path.
        /// </summary>
        static string rootFolder = null;
        /// <summary>
        /// Resolved when the class is first used, so IMvxFileStore must be registered before any
        /// call here.
        /// </summary>
        static IMvxFileStore fileStore = Mvx.Resolve<IMvxFileStore>();

        /// <summary>
        /// Shared by FACE_IMAGE's name ("ios_image_00000.jpg") and by the archive and send filters,
        /// so all captured images match by this prefix.
        /// </summary>
        const string BUNDLE_IMAGE_PREFIX = "ios_image_";
        /// <summary>
        /// Cloud hair result files are named "cloud_" + name + ".ply". For example "cloud_0.ply" is
        /// excluded from archiving, and "cloud_blond.ply" yields the hair name "blond".
        /// </summary>
        const string BUNDLE_HAIR_FILE_PREFIX = "cloud_";
        const string BUNDLE_HAIR_FILE_EXTENSION = ".ply";

        /// <summary>
        /// Every BundleFile passed to GetFile needs an entry both here and in fileName; otherwise
        /// the lookup throws KeyNotFoundException. Both tables currently hold the same 19 keys.
        /// </summary>
        public static readonly Dictionary<BundleFile, BundleDir> fileDir = new Dictionary<BundleFile, BundleDir>()
        {
            {BundleFile.CLIENT_INFO, BundleDir.CAPTURED_DATA},
            {BundleFile.ARCHIVE, BundleDir.CAPTURED_DATA},
            {BundleFile.ONLINE_MESH, BundleDir.CAPTURED_DATA},
            {BundleFile.LOWRES_ONLINE_MESH, BundleDir.CAPTURED_DATA},
            {BundleFile.MODEL_MESH_PLY, BundleDir.RESULTS},
            {BundleFile.MODEL_PLY, BundleDir.RESULTS},
            {BundleFile.MODEL_HEAD_PLY, BundleDir.RESULTS},
            {BundleFile.MODEL_TEXTURE, BundleDir.RESULTS},
            {BundleFile.MODEL_HEAD_TEXTURE, BundleDir.RESULTS},
            {BundleFile.MODEL_RECOLORED_HAIR_TEXTURE, BundleDir.RESULTS},
            {BundleFile.RESULT_INFORMATION, BundleDir.RESULTS},
            {BundleFile.RESULT_ARCHIVE, BundleDir.RESULTS},
            {BundleFile.RESULT_BUNDLE_INFO, BundleDir.RESULTS},
            {BundleFile.DISPLAY_IMAGE, BundleDir.METADATA},
            {BundleFile.DISPLAY_IMAGE3D, BundleDir.METADATA},
            {BundleFile.DISPLAY_IMAGEPREVIEW, BundleDir.METADATA},
            {BundleFile.DISPLAY_IMAGE_WITH_HAIR, BundleDir.METADATA},
            {BundleFile.DISPLAY_IMAGE_PREDICTED_HAIR, BundleDir.METADATA},   
            {BundleFile.FACE_IMAGE, BundleDir.CAPTURED_DATA}
        };

        /// <summary>
        /// Besides GetFile, the ARCHIVE and LOWRES_ONLINE_MESH names here are used as exact-match
        /// filters in GetFilesToArchive and GetFilesToSend.
        /// </summary>
        public static readonly Dictionary<BundleFile, string> fileName = new Dictionary<BundleFile, string>()
        {
            {BundleFile.CLIENT_INFO, "client_info.json"},
            {BundleFile.ARCHIVE, "archive.zip"},
            {BundleFile.ONLINE_MESH, "onlineMesh.ply"},
            {BundleFile.LOWRES_ONLINE_MESH, "lowResOnlineMesh.ply"},
            {BundleFile.MODEL_MESH_PLY, "model_mesh.ply"},
            {BundleFile.MODEL_PLY, "model.ply"},
            {BundleFile.MODEL_HEAD_PLY, "model_head.ply"},
            {BundleFile.MODEL_TEXTURE, "model_texture.jpg"},
            {BundleFile.MODEL_RECOLORED_HAIR_TEXTURE, "recolored_hairs_texture.png"},
            {BundleFile.MODEL_HEAD_TEXTURE, "model_head.jpg"},
            {BundleFile.RESULT_INFORMATION, "result_information.json"},
            {BundleFile.RESULT_ARCHIVE, "model_mesh.zip"},
            {BundleFile.RESULT_BUNDLE_INFO, "bundle_info.json"},
            {BundleFile.DISPLAY_IMAGE, "display_image.png"},
            {BundleFile.DISPLAY_IMAGE3D, "display_image3d.png"},
            {BundleFile.DISPLAY_IMAGEPREVIEW, "display_image_preview.png"},
            {BundleFile.DISPLAY_IMAGE_WITH_HAIR, "display_image_with_hairs.png"},
            {BundleFile.DISPLAY_IMAGE_PREDICTED_HAIR, "display_image_predicted_hairs.png"},
            {BundleFile.FACE_IMAGE, BUNDLE_IMAGE_PREFIX + "00000.jpg"}
		};

        /// <summary>
        /// The fixed file names found inside each hair's own folder under HAIRS.
        /// </summary>
        public static readonly Dictionary<BundleHairFiles, string> hairFileNames = new Dictionary<BundleHairFiles, string>()
        {
            {BundleHairFiles.MESH, "hairs_mesh.ply"},
            {BundleHairFiles.TEXTURE, "hairs_texture.png"},
            {BundleHairFiles.DISPLAY_IMAGE, "display_image.png"}
        };

        public static string GetBundlesDirectory()
        {
            // The check is IsNullOrEmpty, so an empty result from NativePath would be computed
            // again on the next call instead of being cached.
            if (string.IsNullOrEmpty(rootFolder))
            {
                rootFolder = fileStore.NativePath("bundles");
            }

            return rootFolder;
        }

        public static string GetBundleDirectory(int bundleId)
        {
            // For example, bundle 42 maps to root/42.
            return Path.Combine(GetBundlesDirectory(), bundleId.ToString());
        }

        public static string GetDirectory(int bundleId, BundleDir dir)
        {
            // An enum's ToString gives the member name. So bundle 42 with CAPTURED_DATA maps to
            // root/42/CAPTURED_DATA.
            return Path.Combine(GetBundlesDirectory(), bundleId.ToString(), dir.ToString());
        }

        public static string GetFile(int bundleId, BundleFile file)
        {
            // Trace: GetFile(42, CLIENT_INFO) looks up CAPTURED_DATA and "client_info.json",
            // giving root/42/CAPTURED_DATA/client_info.json.
            return Path.Combine(GetDirectory(bundleId, fileDir[file]), fileName[file]);
        }

        public static List<string> GetFiles(int bundleId, BundleDir dir)
        {
            return new List<string>(fileStore.GetFilesIn(GetDirectory(bundleId, dir)));
        }

        public static List<string> GetFilesToArchive(int bundleId)
        {
            // Keeps every captured file except images, archive.zip, cloud_0.ply and
            // lowResOnlineMesh.ply. For example client_info.json and onlineMesh.ply are kept,
            // while ios_image_00000.jpg is dropped. Only the bare file name is compared.
            return fileStore.GetFilesIn(GetDirectory(bundleId, BundleDir.CAPTURED_DATA)).Where(f=> {
                string filename = Path.GetFileName(f);
                bool hasImagePrefix = filename.StartsWith(BUNDLE_IMAGE_PREFIX);
                bool isArchive = filename.Equals(fileName[BundleFile.ARCHIVE]);
                // Matches exactly "cloud_0.ply". Other cloud_ files pass this filter.
                bool isFaceHair = filename.Equals(BUNDLE_HAIR_FILE_PREFIX+"0"+BUNDLE_HAIR_FILE_EXTENSION);
                bool isLowResOnlineMesh = filename.Equals(fileName[BundleFile.LOWRES_ONLINE_MESH]);
                
                return !hasImagePrefix && !isArchive && !isFaceHair && !isLowResOnlineMesh;
            }).ToList();
        }

        public static List<string> GetFilesToSend(int bundleId)
        {
            // Picks only captured images and archive.zip, which are exactly the files
            // GetFilesToArchive rejects by prefix or archive name. cloud_0.ply and
            // lowResOnlineMesh.ply end up in neither list.
            return fileStore.GetFilesIn(GetDirectory(bundleId, BundleDir.CAPTURED_DATA)).Where(f=> {
				string filename = Path.GetFileName(f);
				bool hasImagePrefix = filename.StartsWith(BUNDLE_IMAGE_PREFIX);
				bool isArchive = filename.Equals(fileName[BundleFile.ARCHIVE]);

                return hasImagePrefix || isArchive;
            }).ToList();
        }

        public static List<string> GetBundleCloudHairFiles(int bundleId)
        {
            // Looks in RESULTS, not CAPTURED_DATA, and keeps names that both start with "cloud_"
            // and end with ".ply".
            return fileStore.GetFilesIn(GetDirectory(bundleId, BundleDir.RESULTS)).Where(f=> {
                string filename = Path.GetFileName(f);
                return filename.StartsWith(BUNDLE_HAIR_FILE_PREFIX) && filename.EndsWith(BUNDLE_HAIR_FILE_EXTENSION);
            }).ToList();
        }

        public static string GetBundleCloudHairName(string cloudHairFilename)
        {
            // Taking the file name first lets callers pass a full path from
            // GetBundleCloudHairFiles.
            string filename = Path.GetFileName(cloudHairFilename);
            // Replace removes every occurrence of the prefix and the extension. For example
            // "cloud_blond.ply" becomes "blond".
            return filename.Replace(BUNDLE_HAIR_FILE_PREFIX, string.Empty).Replace(BUNDLE_HAIR_FILE_EXTENSION, string.Empty);
        }

        public static string GetBundleHairFile(int bundleId, string hairName, BundleHairFiles hairFile)
        {
            // For example, bundle 42, hair "blond" and MESH give
            // root/42/HAIRS/blond/hairs_mesh.ply.
            return Path.Combine(GetDirectory(bundleId, BundleDir.HAIRS), hairName, hairFileNames[hairFile]);
        }

        public static string GetBundleHairDirectory(int bundleId, string hairName)
        {
            return Path.Combine(GetDirectory(bundleId, BundleDir.HAIRS), hairName);
        }
    }
}
