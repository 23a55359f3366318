namespace SolriVex.SearchProviders
{
    /// <summary>
    ///     This definition is for SAI-Global Certificate Request Type
    /// </summary>
    public class SAIGlobalCertificateInfo
    {
        /// <summary>
        ///     Certificate Reference ID
        /// </summary>
        public string CertificateReference { get; set; }
        /// <summary>
        ///     Product Name
        /// </summary>
        public string ProductName { get; set; }
    }
}
