using System.Collections.Generic;
using System.Net;

namespace PelvaNix.SignIt.Client.Models
{
    /// <summary>
    /// Filled from the service's JSON body, apart from StatusCode, which comes from the HTTP reply.
    /// </summary>
    public class CreateDocumentResponse
    {
        /// <summary>
        /// Envelope order id of the created document
        /// </summary>
        public int OrderId { get; set; }

        /// <summary>
        /// URL to open signing document directly
        /// </summary>
        public string ViewUrl { get; set; }

        /// <summary>
        /// Lower-case name kept so it maps to the JSON field; it is nullable, so it stays null when
        /// the service sends no fee.
        /// </summary>
        public decimal? fee { get; set; }

        public CreateDocumentError Error { get; set; }

        /// <summary>
        /// Comes from the HTTP reply, not the body, so it is set even if the body has no status.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        public IList<SignItDocument> SignItDocuments { get; set; }
    }
}
