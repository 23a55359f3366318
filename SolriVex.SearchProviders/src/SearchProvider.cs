namespace SolriVex.SearchProviders
{
    /// <summary>
    /// The search providers the DMS search-provider job serves, each with its parameter code (par type "SPR").
    /// </summary>
    public sealed class SearchProvider
    {
        public static readonly SearchProvider PelvaNix = new SearchProvider("PELVANIX");
        public static readonly SearchProvider SAI = new SearchProvider("SAI");
        public static readonly SearchProvider GlobalX = new SearchProvider("GLOBALX");

        private SearchProvider(string parCode)
        {
            ParCode = parCode;
        }

        public string ParCode { get; }
    }
}
