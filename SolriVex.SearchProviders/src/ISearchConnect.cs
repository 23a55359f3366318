/*
 * Defines a connection contract: settable login and address strings, and methods that return a
 * NetworkCredential and a base Uri.
 */
using System.Net;

namespace SolriVex.SearchProviders
{
    public interface ISearchConnect
    {
        string UserName { get; set; }
        string Password { get; set; }
        NetworkCredential Credentials();
        string BaseAddress { get; set; }
        string RequestAddressUri { get; set; }
        System.Uri BaseAddressUri();
    }
}
