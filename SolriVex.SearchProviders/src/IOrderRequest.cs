/*
 * Adds settable strings, one for each order field, to the connection contract, plus a read-only
 * size limit. An implementer exposes connection details and these mappings together.
 */
namespace SolriVex.SearchProviders
{
    public interface IOrderRequest : ISearchConnect
    {
        string ClientIdMapping { get; set; }
        string MatterReferenceMapping { get; set; }
        string OrderIdMapping { get; set; }
        string OrderStatusMapping { get; set; }
        string OrderDateMapping { get; set; }
        string SequenceNumberMapping { get; set; }
        string TransactionAmountMapping { get; set; }
        string TransactionGSTAmountMapping { get; set; }
        string TransactionDescriptionMapping { get; set; }
        string DownloadUrlMapping { get; set; }
        /// <summary>
        /// Unlike the mapping strings, callers cannot set this limit through the interface.
        /// </summary>
        long MaxReceivedMessageSize { get; }
    }
}
