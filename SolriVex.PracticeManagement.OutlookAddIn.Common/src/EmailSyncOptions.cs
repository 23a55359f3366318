namespace SolriVex.PracticeManagement.OutlookAddIn.Common
{
    /// <summary>
    /// Which of a user's folders have their mail kept in step with the folios: the inbox, the sent items, both or none.
    /// </summary>
    public enum EmailSyncOptions
    {
        None,
        Inbox,
        Outbox,
        Both
    }
}
