/*
 * Contract for fetching a fee response with a given access token.
 */
using PelvaNix.SignIt.Client.Responses;

namespace PelvaNix.SignIt.Client.Contracts
{
    public interface IFee
    {
        FeeResponse GetFee(string accessToken);
    }
}
