/*
 * Plain data holder for an anonymous user's username, password and scan limit.
 */
namespace pelvatra.Core.Services.Network.JsonTypes {
	public class AnonymousUserInfo {
		public string username { get; set; }
		public string password { get; set; }
		public int scan_limit { get; set; }
	}
}
