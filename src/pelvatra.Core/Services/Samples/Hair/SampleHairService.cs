/*
 * Finds hair styles stored as subfolders of a Hairs folder in the file store. The first
 * GetHairData call scans every subfolder once. For each one it builds a HairData with mesh and
 * texture paths and with info read from a JSON file, then caches the whole list. Later calls only
 * search that cached list by folder name.
 */
using System.Collections.Generic;
using System.IO;
using MvvmCross.Plugins.File;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using System.Linq;
using System;
using pelvatra.Core.Services.Analytics;

namespace pelvatra.Core.Services.Samples.Hair
{
	public class SampleHairService : ISampleHairService
	{
		protected const string MESH_FILE = "mesh.ply";
		protected const string TEXTURE_FILE = "texture.png";
		protected const string INFO_FILE = "hairs_info.json";

		protected const string HAIR_FOLDER = "Hairs";
		protected List<string> hairFiles = new List<string>() { MESH_FILE, TEXTURE_FILE, INFO_FILE };

		IMvxFileStore fileStore;
		IMvxJsonConverter jsonConverter;

		List<HairData> hairDataList = null;

		public SampleHairService(IMvxFileStore fileStore, IMvxJsonConverter jsonConverter)
		{
			this.fileStore = fileStore;
			this.jsonConverter = jsonConverter;
		}

		public HairData GetHairData(string hairName)
		{
			// The cache is built once per instance, so folders added later are not seen, and an
			// empty list is cached just the same.
			if (hairDataList == null)
				hairDataList = LoadHairData();
			// Returns null when no name matches, and the comparison is case-sensitive.
			return hairDataList.FirstOrDefault(m => String.Compare(hairName, m.HairName) == 0);
		}

		List<HairData> LoadHairData()
		{
			// load Hairs data
			var hairsDir = fileStore.NativePath(HAIR_FOLDER);
			var hairDataList = new List<HairData>();
			foreach (var hairDir in fileStore.GetFoldersIn(hairsDir))
			{
				var hairData = new HairData
				{
					HairName = Path.GetFileName(hairDir),
					MeshFile = Path.Combine(hairDir, MESH_FILE),
					TextureFile = Path.Combine(hairDir, TEXTURE_FILE)
				};

				var infoFile = Path.Combine(hairDir, INFO_FILE);
				try
				{
					hairData.Info = jsonConverter.DeserializeObject<HairInfo>(fileStore.OpenRead(infoFile));
				}
				catch (Exception e)
				{
					Mvx.Error("Eception during reading hair info file {0}. Exception: {1}", infoFile, e);
				}

				hairDataList.Add(hairData);
			}
			return hairDataList;
		}
	}
}
