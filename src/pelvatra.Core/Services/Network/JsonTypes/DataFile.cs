/*
 * Plain data holder with a single file name string.
 */
namespace pelvatra.Core.Services.Network.JsonTypes {
	public class DataFile {
		public string name { get; set; }
	}
}
