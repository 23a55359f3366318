namespace PelvaNix.SignIt.Client.Contracts
{
    using Responses;
    using System.Threading.Tasks;
    /// <summary>
    /// Execute(accessToken) serves requests built without a token; the parameterless form relies on
    /// the token given at creation.
    /// </summary>
    public interface IExecute
    {
        CreateDocumentResponse Execute(string accessToken);

        CreateDocumentResponse Execute();

        /// <summary>
        /// This method executes asynchronously
        /// Please use await keyword with it.
        /// </summary
        /// <returns></returns>
        Task<CreateDocumentResponse> ExecuteAsync();
    }
}
