namespace SolriVex.SqlLibrary.SqlClient
{
    /// <summary>
    /// What ResourcesManager.SearchByResourceNo returns, passed as its record limit.
    /// </summary>
    public static class SearchResourcesByResourceNoRequestType
    {
        /// <summary>The one resource record of the resource number.</summary>
        public const int ReturnResourceRecord = 1;
    }
}
