using System;

namespace PelvaNix.SignIt.Client.Requests
{
    /// <summary>
    /// Create payload plus the flag that allows signer details to be changed on update.
    /// </summary>
    public class UpdateDocumentCommand : CreateDocumentRequest
    {
        public Boolean EnableSignerDetailUpdates { get; set; }
    }
}
