namespace PelvaNix.SignIt.Client.Contracts.Template
{
    using Requests;
    using Responses;
    using System.Threading.Tasks;
    /// <summary>
    /// Options are optional; AddTemplate can be called directly.
    /// </summary>
    public interface IOptionsOrAddTemplate
    {
        IAddTemplate SetOptions(bool isSupplemental, bool? mustView, bool? mustAccept);

        /// <summary>
        /// This method executes asynchronously
        /// Please use await keyword with it.
        /// </summary
        /// <returns></returns>
        Task<string> AddTemplate();
    }
}
