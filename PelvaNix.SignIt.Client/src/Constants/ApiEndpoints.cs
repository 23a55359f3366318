namespace PelvaNix.SignIt.Client.Constants
{
    /// <summary>
    /// Paths of the signing service's REST endpoints; callers put the host in front.
    /// </summary>
    public static class ApiEndpoints
    {
        private const string Integration = "/signIT/api/Integration";

        public static string CreateDocument() => Integration + "/document";
        public static string UpdateDocument() => Integration + "/document";
        public static string GetFilestUrl(int orderId, bool includeCertificate) => $"{Integration}/document/{orderId}/files?includeCertificate={includeCertificate.ToString().ToLower()}";
        public static string VoidDocumentUrl(int orderId) => $"{Integration}/document/{orderId}/void";
        public static string GetDocumentMetadataUrl(int orderId) => $"{Integration}/document/{orderId}";
        public static string GetDragAndDropUrl(int orderId) => $"{Integration}/document/{orderId}/draganddrop";

        public static string GetUpdatePartyContactUrl(int orderId, int partyId) => $"{Integration}/document/{orderId}/party/{partyId}/contact";
        public static string GetPartyStatusUrl(int orderId, int partyId) => $"{Integration}/document/{orderId}/party/{partyId}";
        public static string GetSigningLinkUrl(int orderId, int partyId) => $"{Integration}/document/{orderId}/party/{partyId}/signinglink";
        public static string GetRawSigningLinkUrl(int orderId, int partyId) => $"{Integration}/document/{orderId}/party/{partyId}/rawsigninglink";
        public static string GetResendEmailUrl(int orderId, int partyId) => $"{Integration}/document/{orderId}/party/{partyId}/resendemail";

        public static string GetBrands(bool includeShareBrand) => $"{Integration}/brand?includeShareBrand={includeShareBrand.ToString().ToLower()}";
        public static string GetBrand(int brandId) => $"{Integration}/brand/{brandId}";
        public static string DeleteBrand(int brandId) => $"{Integration}/brand/{brandId}";
        public static string CreateBrand() => Integration + "/brand";
        public static string UpdateBrand(int brandId) => $"{Integration}/brand/{brandId}";

        public static string AddTemplate() => Integration + "/template";
    }
}
