/*
 * Keeps fixed string keys in one place, so callers compare against shared values instead of
 * repeating literals: two collection-level names, one attribute name and a set of property names.
 */
namespace SolriVex.SearchProviders
{
    public static class Details7Properties
    {
        #region PROPERTIES

        public const string PROPERTIES = "Properties";
        public const string PROPERTY = "Property";


        /// <summary>
        /// The attribute key is separate from the property-name values below.
        /// </summary>
        public const string NAME_ATTRIBUTE = "name";

        public const string PROPERTY_DISBTYPE = "CostDisbType";
        public const string PROPERTY_SUPPLIER = "CostSupplier";
        public const string PROPERTY_BANK = "CostBank";
        public const string PROPERTY_PAYMENTMETHOD = "CostPaymentMethod";
        public const string PROPERTY_SIGNITDISBCODE = "SignITDisbCode";
        public const string PROPERTY_SIGNITDISBCODEEXCLGST = "SignITDisbCodeExclGst";
        public const string PROPERTY_SIGNITUSESTAGING = "SignITUseStaging";
        public const string PROPERTY_SIGNITDOCUMENTTEMPLATE = "SignITDocumentTemplate";
        public const string PROPERTY_SIGNITSENDDATE = "SignITSendDate";
        /// <summary>
        /// These strings match the names of the UserName and Password members of ISearchConnect.
        /// </summary>
        public const string PROPERTY_USERNAME = "UserName";
        public const string PROPERTY_PASSWORD = "Password";

        #endregion
    }
}
