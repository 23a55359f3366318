namespace SolriVex.HttpUtils.UrlParams
{
    /// <summary>
    /// One query-string parameter of a link.
    /// </summary>
    public class UrlParam
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
