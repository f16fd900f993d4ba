/*
 * Plain data holder for a bundle's code, status, integer progress and list of DataFile entries.
 */
using System.Collections.Generic;

namespace pelvatra.Core.Services.Network.JsonTypes {
	public class RegisteredBundle {
		public string code { get; set; }
		public string status { get; set; }
		public int progress { get; set; }
		public List<DataFile> files { get; set; }
	}
}
