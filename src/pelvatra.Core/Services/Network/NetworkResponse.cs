using System.Net;

namespace pelvatra.Core.Services.Network {
	/// <summary>
	/// Network Response. Contains status and body content
	/// </summary>
	public class NetworkResponse<ResponseType> where ResponseType : class {		
		/// <summary>
		/// Status Code of the network response
		/// </summary>
		/// <value>The status code.</value>
		public HttpStatusCode StatusCode { get; set; }

		/// <summary>
		/// Gets or sets the response content.
		/// </summary>
		/// <value>The content.</value>
		public ResponseType Content { get; set; }

		/// <summary>
		/// Gets a value indicating whether this response is failed.
		/// This property is true if Status Code is not Success or the Content is empty
		/// </summary>
		/// <value><c>true</c> if this instance is failed; otherwise, <c>false</c>.</value>
		public bool IsFailed {
			// Any status other than 200 counts as failed, including 201 and 204. A 200 with null
			// content also counts as failed.
			get{ return StatusCode != HttpStatusCode.OK || Content == null; }
		}
	}
}
