/*
 * Defines the enumerations for document status, party status, party type and party role in the
 * SignIt client models. Every member except Neutral takes its number implicitly from its position,
 * so the declaration order is also the numeric mapping.
 */
namespace PelvaNix.SignIt.Client.Models
{
    /// <summary>
    /// Numbered in order: PendingSignatures is 0 and Error is 8.
    /// </summary>
    public enum DocumentStatus
    {
        PendingSignatures,

        PendingExchange,

        Exchanged,

        Declined,

        Voided,

        Deleted,

        Delivered,

        New,

        Error
    }

    public enum PartyStatus
    {
        Pending,
        Delivered,
        Signed,
        Declined,

        None,

        AuthenticationFailed
    }

    /// <summary>
    /// Numbered from Vendor at 0 to VendorAgent at 18, so adding or moving a member renumbers every
    /// member after it.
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

        VendorAgent
    }

    /// <summary>
    /// Signer is 0 and Bcc 1, Neutral is fixed at 3 so no member has 2, and Approver follows as 4.
    /// </summary>
    public enum PartyRole
    {
        Signer,

        Bcc,

        Neutral = 3,

        Approver
    }
}
