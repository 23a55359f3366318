namespace PelvaNix.SignIt.Client.Enums
{
    /// <summary>
    /// Represents a complete list of parties created in EM.
    /// <remarks>Not all parties in the list are used in SignIt</remarks>
    /// </summary>
    public enum PartyType
    {
        Vendor,
        Purchaser,
        VendorSolicitor,
        RealEstateAgent,
        PurchaserSolicitor,
        Witness,
        GenericParty,
        VendorConveyancer,
        PurchaserConveyancer,
        VendorSoleDirectorAndSecretary,
        VendorDirector,
        VendorSecretary,
        VendorPowerOfAttorney,
        PurchaserSoleDirectorAndSecretary,
        PurchaserDirector,
        PurchaserSecretary,
        PurchaserPowerOfAttorney,
        Gurantor,
        VendorAgent,
        Solicitor,
        Broker,
        Client,
        RealEstateAttorney,
        Attorney
    }
}
