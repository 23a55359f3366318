namespace PelvaNix.SignIt.Client.Contracts.Template
{
    using Requests;
    using Responses;
    using System.Threading.Tasks;
    /// <summary>
    /// Final stage of the template builder.
    /// </summary>
    public interface IAddTemplate
    {
        /// <summary>
        /// This method executes asynchronously
        /// Please use await keyword with it.
        /// </summary
        /// <returns></returns>
        Task<string> AddTemplate();
    }
}
