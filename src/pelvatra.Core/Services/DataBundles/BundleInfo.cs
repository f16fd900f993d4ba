using Newtonsoft.Json;

namespace pelvatra.Core.Services.DataBundles
{
    /// <summary>
    /// Saved alongside bundles when they are uploaded for making the JSON upload request.
    /// </summary>
    public class BundleInfo
    {
        /// <summary>
        /// Json.NET writes these field names as keys, so renaming changes the saved JSON.
        /// </summary>
        public double modelHeight;
        public string pipelineType;
        public bool needEncryption;
    }
}
