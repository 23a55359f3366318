/*
 * Identifies what an authorization check is for: the two static instances stand for folio
 * operations and are compared by reference, while WebOperation carries the service, route and HTTP
 * method that the web rules match.
 */
namespace SolriVex.PracticeManagement.ApplicationService.Security
{
    public class Operation
    {
        public static Operation SetFolioAuthor { get; } = new Operation();
        public static Operation SetFolioMetadata { get; } = new Operation();
    }

    public class WebOperation : Operation
    {
        public WebService Service { get; }
        public string Route { get; }
        public string HttpMethod { get; }

        public WebOperation(WebService service, string route, string httpMethod)
        {
            Service = service;
            Route = route;
            HttpMethod = httpMethod;
        }
    }
}
