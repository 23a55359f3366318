/*
 * Holds a single DocumentRequest under Document and nothing else.
 */
namespace PelvaNix.SignIt.Client.Requests
{
    public class FeeRequest
    {
        public DocumentRequest Document { get; set; }
    }
}
