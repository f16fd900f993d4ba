/*
 * Plain data holder with three strings named ply, img and info.
 */
namespace pelvatra.Core.Services.Network.JsonTypes {
	public class BundleResult {
		public string ply { get; set; }
		public string img { get; set; }
		public string info { get; set; }
	}
}
