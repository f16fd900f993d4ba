/*
 * Plain data holders for one hair style: its name, file paths and color bytes.
 */
namespace pelvatra.Core.Services.Samples.Hair
{
	public class HairInfo
	{
		public byte[] color;
	}

	public class HairData
	{
		public string HairName;
		public string MeshFile;
		public string TextureFile;
		public HairInfo Info;
	}
}
