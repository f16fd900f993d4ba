using Newtonsoft.Json;

namespace pelvatra.Core.Services.Sharing
{
    // used to deserialize sketchfab upload responses
    class SketchfabUidJson
    {
        /// <summary>
        /// Filled by name from the response's uid field; null if absent.
        /// </summary>
        public string uid { get; set; }
    }
}
