/*
 * Plain data holder for subscription export settings: fixed flag, target address and label, paid
 * and made export counts, categories, and active flag.
 */
namespace pelvatra.Core.Services.Network.JsonTypes {
	public class BusinessSubscription {
		public bool fixed_export { get; set; }
		public string export_to_address { get; set; }
		public int exports_paid { get; set; }
		public bool active { get; set; }
		public int exports_made { get; set; }
		public string[] export_categories { get; set; }
		public string export_to_label { get; set; }
	}
}
