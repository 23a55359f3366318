/*
 * Contract states; the first nine repeat DocumentStatus in the same order, so shared names share
 * numbers, and four draft and editing states follow.
 */
namespace PelvaNix.SignIt.Client.Responses
{
    public enum ContractStatus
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
        DragAndDrop,
        Modifying,
        Draft,
        DraftCompleted,
    }
}
