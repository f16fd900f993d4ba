/*
 * Plain data holder for a bundle's code, updated flag, numeric ctime, name and description.
 */
namespace pelvatra.Core.Services.Network.JsonTypes {
	public class BundleUpdateInfo {		
		public string code { get; set; }
		public bool updated { get; set; }
		public double ctime { get; set; }
		public string name { get; set; }
		public string description { get; set; }
	}
}
