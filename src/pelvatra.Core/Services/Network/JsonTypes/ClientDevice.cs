/*
 * Plain data holder carrying a single secret string for a client device.
 */
namespace pelvatra.Core.Services.Network.JsonTypes {
	public class ClientDevice {
		public string secret{ get; set; }
	}
}
