/*
 * SearchAsync maps an input of type U to a result of type T.
 */
namespace SolriVex.SearchProviders
{
    public interface ISearchRequest<T, U> : ISearchConnect
    {
        T SearchAsync(U input);
    }
}
