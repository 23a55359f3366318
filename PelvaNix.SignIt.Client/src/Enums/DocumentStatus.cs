namespace PelvaNix.SignIt.Client.Enums
{
    /// <summary>
    /// These statuses are defined as per new Envelope Manager statuses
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
        Error,
    }
}
