/*
 * Result of a document creation call, holding the order id, view URL, fee, error, HTTP status and
 * created documents; the sealed type carries a message and per-key error arrays.
 */
using System.Collections.Generic;
using System.Net;
using PelvaNix.SignIt.Client.Models;

namespace PelvaNix.SignIt.Client.Responses
{
    public class CreateDocumentResponse
    {
        public int OrderId { get; set; }
        public string ViewUrl { get; set; }
        /// <summary>
        /// Nullable, so a missing fee stays distinct from a fee of zero.
        /// </summary>
        public decimal? Fee { get; set; }
        public CreateDocumentError Error { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public IList<SignItDocument> SignItDocuments { get; set; }
    }

    public sealed class CreateDocumentValidationError
    {
        public string Message { get; set; }
        public Dictionary<string, string[]> ModelState { get; set; }
    }
}
