/*
 * Top-level payload that pairs one DocumentRequest with a list of FileParam entries and some
 * flags. Document and Files start non-null, so builders can change them directly.
 */
using System.Collections.Generic;
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Models;

namespace PelvaNix.SignIt.Client.Requests
{
    public class CreateDocumentRequest
    {
        public DocumentRequest Document { get; set; } = new();
        public List<FileParam> Files { get; set; } = new();
        public bool FromNewUi { get; set; }
        public bool DisplayTimeStamp { get; set; }
        public OrderSource? OrderSource { get; set; }
    }
}
