/*
 * Fixed party group name strings, marked obsolete because group names can be any text. Each
 * constant's value equals its identifier, so PurchaserSolicitor is "PurchaserSolicitor".
 */
namespace PelvaNix.SignIt.Client.Enums
{
    using System;

    [Obsolete("Anything can be a party group name, no need to be specific")]
    public static class KnownParties
    {      
        public const string Purchaser = "Purchaser";
        public const string Vendor = "Vendor";
        public const string Guarantor = "Guarantor";
        public const string PurchaserSolicitor = "PurchaserSolicitor";
        public const string VendorSolicitor = "VendorSolicitor";
        public const string Generic = "Generic";        
        public const string VendorAgent = "VendorAgent";
        public const string Buyer = "Buyer";
        public const string Seller = "Seller";

    }
}
