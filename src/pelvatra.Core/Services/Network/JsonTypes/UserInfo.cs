/*
 * Plain data holder for a user's email, names, password, consent flags, active and local_allowed
 * flags, client type with its printable form, and a nested BusinessSubscription.
 */
namespace pelvatra.Core.Services.Network.JsonTypes {
	public class UserInfo {
		public string email { get; set; }
		public string first_name { get; set; }
		public string last_name { get; set; }
		public string password { get; set; }
		public bool agree_contact { get; set; }
		public bool agree_research { get; set; }
		public bool active { get; set; }
		public bool local_allowed { get; set; }
		public string client_type { get; set; }
		public string client_type_printable { get; set; }
		public BusinessSubscription business_subscription { get; set; }
	}
}
