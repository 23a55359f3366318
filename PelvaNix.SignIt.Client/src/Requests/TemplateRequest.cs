using PelvaNix.SignIt.Client.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelvaNix.SignIt.Client.Requests
{
    /// <summary>
    /// Describes one template source. The location can be given as an HTTP address, a local path or
    /// an S3 bucket and key.
    /// </summary>
    public class TemplateRequest
    {
        public string Name { get; set; }
        public string HttpLocation { get; set; }
        public string LocalLocation { get; set; }
        public string S3Bucket { get; set; }
        public string S3Key { get; set; }
        public bool IsSupplemental { get; set; }
        /// <summary>
        /// Null leaves MustView and MustAccept unset rather than false.
        /// </summary>
        public bool? MustView { get; set; }
        public bool? MustAccept { get; set; }        
    }
}
