namespace SolriVex.Indexing.Errors
{
    /// <summary>One "Type[message]" part of an Elasticsearch error reason.</summary>
    public class ElasticSearchError
    {
        public string ErrorType { get; set; }

        public string Message { get; set; }
    }
}
