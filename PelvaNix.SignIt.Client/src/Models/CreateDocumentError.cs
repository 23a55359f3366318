/*
 * Holds an error message and its stack trace as strings.
 */
namespace PelvaNix.SignIt.Client.Models
{
    public class CreateDocumentError
    {
        public string Message { get; set; }
        public string StackTrace { get; set; }
    }
}
