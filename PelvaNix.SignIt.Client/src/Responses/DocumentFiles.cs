/*
 * Pairs a document path with its certificate path.
 */
namespace PelvaNix.SignIt.Client.Responses
{
    public class DocumentFiles
    {
        public string DocumentPath { get; set; }
        public string CertificatePath { get; set; }
    }
}
