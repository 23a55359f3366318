/*
 * Keeps a per-folio user property on Outlook mail items in line with folio data held by the
 * SolriVex client. SyncEmailWithFolios runs a timed loop that asks the client for pending folio
 * entries and passes them to ProcessOutlookItems. ProcessOutlookItems walks the Inbox and Sent
 * Items tables, matches each message's hash against those entries, and adds or removes the
 * property. ReSyncEmailsWithFolios is a manual pass over chosen folders and a date range, and
 * GetEmailCount counts rows for the same range. Both passes get Outlook tables reduced to the
 * EntryID column from FetchEmailTableWithEntryIDs, open each message by that ID, and release every
 * COM object they take.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SolriVex.LogProvider;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Properties;
using SolriVex.PracticeManagement.OutlookAddIn.Common;
using NLog;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes
{
    /// <summary>
    /// Has no instance state, so a sync loop and a manual resync can share one instance. Shared
    /// state lives in Settings.Default and in the client instance.
    /// </summary>
    public class EmailFolioSyncer
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Compared with the Outlook folder name to choose which processed flag on a folio entry is
        /// set to "Y".
        /// </summary>
        private const string Inbox = "Inbox";
        private const string SentItems = "Sent Items";
        /// <summary>
        /// Batch size for the manual resync, used both to estimate the number of batches and to
        /// decide when a batch is sent.
        /// </summary>
        private static readonly int _itemsPerBatch = 100;

        /// <summary>
        /// Loops until one of these happens: the auto-save setting is on, the token is cancelled
        /// during the wait, the server sync flag is off, or the user's option is None. A missing
        /// client, an empty result or any exception only ends the current pass, and the loop waits
        /// again. Each pass waits before it syncs, so the first sync happens one full interval
        /// after the start.
        /// </summary>
        public void SyncEmailWithFolios(CancellationToken syncCancellationToken)
        {
            var maxSleepDuration = 20;
            ClientInstance clientInstance;
            // Declared outside the loop so its value carries from one pass to the next. It goes to
            // GetFoliosToBeSynced by ref and later to FoliosSyncDone.
            var latestDataFetchedOnDefaultServerOn = new System.DateTime();
            while (true)
            {
                LMLogger.WriteDebugLog($"Email Syncing started", _logger, nameof(SyncEmailWithFolios));
                try
                {
                    if (Settings.Default.PropertyAutoSave)
                    {
                        LMLogger.WriteDebugLog(
                            "Exiting Auto-sync process, compensate for online/non-cached mode is selected.", _logger,
                            nameof(SyncEmailWithFolios));
                        break;
                    }
                    // If reading the setting throws, finally still turns a 0 into 20. The
                    // exception then reaches the outer catch, and the pass is retried with the
                    // previous interval.
                    try
                    {
                        maxSleepDuration = Settings.Default.FolioAutoSyncInterval;
                    }
                    finally
                    {
                        maxSleepDuration = maxSleepDuration == 0 ? 20 : maxSleepDuration;
                    }

                    LMLogger.WriteDebugLog(
                        $"Waiting for {maxSleepDuration} minutes specified in AutoSyncInterval.", _logger,
                        nameof(SyncEmailWithFolios));
                    // WaitOne returns true only when the token is cancelled before the timeout. An
                    // interval of 15 minutes gives a timeout of 900000 ms.
                    if (syncCancellationToken.WaitHandle.WaitOne((int)System.TimeSpan.FromMinutes(maxSleepDuration).TotalMilliseconds))
                    {
                        LMLogger.WriteDebugLog($"Cancelling AutoSync task.", _logger, nameof(SyncEmailWithFolios));
                        break;
                    }

                    clientInstance = Globals.ThisAddIn.GetClientInstance(Settings.Default.DefaultServer, false);
                    if (clientInstance == null)
                    {
                        LMLogger.WriteErrorLog($"Failed to get client instance for {Settings.Default.DefaultServer}.", _logger,
                            nameof(SyncEmailWithFolios));
                        // Goes back to the top of the loop, so the next try comes after another
                        // full wait.
                        continue;
                    }

                    LMLogger.WriteDebugLog($"Got SolriVex Client Instance", _logger, nameof(SyncEmailWithFolios));
                    var isEmailFolioSyncFlagOn = clientInstance.AddInEntryPoint.GetEmailFolioSyncFlag();
                    if (!isEmailFolioSyncFlagOn)
                    {
                        LMLogger.WriteDebugLog(
                            $"Email Properties-Folio sync flag is turned off. Exiting AutoSync method.", _logger,
                            nameof(SyncEmailWithFolios));
                        break;
                    }

                    var syncEmailOption = clientInstance.AddInEntryPoint.SyncEmailOptionsForUser();
                    LMLogger.WriteDebugLog(
                        $@"Email Properties-Folio sync for user {clientInstance.UserID} is set to {syncEmailOption}.",
                        _logger, nameof(SyncEmailWithFolios));
                    if (syncEmailOption == EmailSyncOptions.None)
                    {
                        LMLogger.WriteDebugLog($@"Email Properties-Folio sync flag is turned off for user {clientInstance.UserID}. Exiting AutoSync method.",
                            _logger, nameof(SyncEmailWithFolios));

                        break;
                    }

                    // Passed by ref, so the call can change the timestamp. That changed value is
                    // what FoliosSyncDone gets after a successful pass.
                    var emailAndFoliosToBeSynced =
                        clientInstance.AddInEntryPoint.GetFoliosToBeSynced(ref latestDataFetchedOnDefaultServerOn);

                    if (emailAndFoliosToBeSynced.Count == 0)
                    {
                        LMLogger.WriteDebugLog(
                            $"No records found for auto sync. Exiting AutoSync process.", _logger,
                            nameof(SyncEmailWithFolios));
                        continue;
                    }

                    LMLogger.WriteDebugLog($@"{emailAndFoliosToBeSynced.Count} records found for auto sync.",
                        _logger, nameof(SyncEmailWithFolios));

                    // ProcessOutlookItems returns false on cancellation or out-of-memory. In that
                    // case FoliosSyncDone is not called, so the same entries can come back on a
                    // later pass.
                    if (ProcessOutlookItems(clientInstance, syncCancellationToken,
                        emailAndFoliosToBeSynced, syncEmailOption))
                        clientInstance.AddInEntryPoint.FoliosSyncDone(latestDataFetchedOnDefaultServerOn);
                }
                catch (System.Exception ex)
                {
                    LMLogger.WriteErrorLog(ex, "Error syncing e-mails", _logger, nameof(SyncEmailWithFolios));
                    continue;
                }

                LMLogger.WriteDebugLog($"Email Syncing done", _logger, nameof(SyncEmailWithFolios));
            }
        }

        /// <summary>
        /// Each folder's table gets the filter and is cut down to one EntryID column, so later row
        /// reads fetch only the ID. With sort set, rows are ordered by ReceivedTime, newest first.
        /// The folder's name is kept with its table because the folder object is released here. The
        /// caller must release every table it gets back.
        /// </summary>
        private List<System.Tuple<string, Outlook.Table>> FetchEmailTableWithEntryIDs(List<Outlook.MAPIFolder> outlookFolders, string filter, bool sort = false)
        {
            var folderTableTuple = new List<System.Tuple<string, Outlook.Table>>();
            for (var i = 0; i < outlookFolders.Count; i++)
            {
                var folder = outlookFolders.ElementAt(i);
                var tbl = folder.GetTable(filter);
                tbl.Columns.RemoveAll();
                tbl.Columns.Add("EntryID");
                if (sort)
                    tbl.Sort("[ReceivedTime]", true /*Descending*/);
                folderTableTuple.Add(new System.Tuple<string, Outlook.Table>(folder.Name, tbl));
                System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
            }

            return folderTableTuple;
        }

        /// <summary>
        /// Sets or clears the folio property on every mail item the folders hold in the date range,
        /// whatever its current state. The client decides each folio number in batches of up to
        /// 100. The given folder list is emptied after its tables are fetched.
        /// </summary>
        internal void ReSyncEmailsWithFolios(System.Threading.CancellationToken token, List<Outlook.MAPIFolder> outlookFolders, System.DateTime fromDate, System.DateTime toDate)
        {
            var filter = GetFilter(fromDate, toDate);

            LMLogger.WriteDebugLog($"Starting manual sync with filter: {filter}", _logger, nameof(ReSyncEmailsWithFolios));

            var folderTableTuple = FetchEmailTableWithEntryIDs(outlookFolders, filter);

            outlookFolders.Clear();
            var nmspc = Globals.ThisAddIn.Application.GetNamespace("MAPI");
            var emails = new Dictionary<string, Outlook.MailItem>();
            var clientInstance = Globals.ThisAddIn.GetClientInstance(Settings.Default.DefaultServer, false);
            LMLogger.WriteDebugLog("Got SolriVex Client Instance", _logger, nameof(ReSyncEmailsWithFolios));

            // One pass per folder. Messages are deduplicated by hash only within the batch being
            // built, which is emptied after each send.
            for (var i = 0; i < folderTableTuple.Count; i++)
            {
                var folder = folderTableTuple.ElementAt(i);

                var tbl = folder.Item2;

                var rowCount = tbl.GetRowCount();

                // Used only for logging. For example, 250 rows give 2 with a remainder of 50,
                // which makes 3 batches.
                var noOfBatch = System.Math.DivRem(rowCount, _itemsPerBatch, out var remainder);
                if (remainder > 0) noOfBatch++;

                LMLogger.WriteDebugLog(
                    $"Resyncing for folder {folder.Item1}; Approximate no of records {rowCount}; Approximate no of batches {noOfBatch}.",
                    _logger, nameof(ReSyncEmailsWithFolios));

                var batch = 1;
                // The loop also keeps going after the last row while messages are still waiting,
                // so a partial batch is never left unsent.
                while (!tbl.EndOfTable || emails.Count > 0)
                {
                    // Once every row is read, any messages still gathered are sent as the last batch.
                    if (tbl.EndOfTable) goto SendBatch;
                    var row = tbl.GetNextRow();
                    var entryId = System.Convert.ToString(row["EntryId"]);

                    // The cancellation check comes after the row is read, so the row is released
                    // along with the table and the namespace before returning. Tables for folders
                    // not yet reached stay unreleased.
                    if (token.IsCancellationRequested)
                    {
                        LMLogger.WriteDebugLog($"Resync process cancelled at batch {batch}", _logger,
                            nameof(ReSyncEmailsWithFolios));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(row);
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(tbl);
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(nmspc);
                        return;
                    }

                    System.Runtime.InteropServices.Marshal.ReleaseComObject(row);

                    object mi = null;
                    try
                    {
                        mi = nmspc.GetItemFromID(entryId);
                    }
                    catch (System.Exception miEx)
                    {
                        LMLogger.WriteErrorLog(miEx, "Error fetching email item using Entry Id.", _logger,
                            nameof(ReSyncEmailsWithFolios));
                        // A message whose ID can't be opened is skipped, and the walk goes on with
                        // the next row.
                        continue;
                    }   

                    // Rows can be meeting requests, reports and other non-mail items. These are
                    // released and skipped, because only MailItem gets the property.
                    if (!(mi is Outlook.MailItem))
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(mi);
                        continue;
                    }

                    var hash = GetMessageHash(clientInstance, mi);

                    // A second message with the same hash in the current batch is not added, so
                    // each hash is sent to the client once per batch.
                    if (emails.ContainsKey(hash)) continue;

                    emails.Add(hash, (Outlook.MailItem)mi);

                    // A batch is sent when it reaches 100 messages or when the table has no more
                    // rows. A batch left unsent because the last row was skipped is sent on the
                    // next pass of the loop.
                    if (emails.Count != _itemsPerBatch && !tbl.EndOfTable)
                        continue;

                SendBatch:
                    LMLogger.WriteDebugLog($"Batch {batch} has {emails.Count} records.", _logger,
                        nameof(ReSyncEmailsWithFolios));
                    // Sends the batch's hashes in one call and gets back a map from hash to folio
                    // number.
                    var folioBatch = clientInstance.AddInEntryPoint.GetFolioNoByEmailCheckSum(emails.Select(r => r.Key).ToList());

                    for (var itemCount = 0; itemCount < emails.Count; itemCount++)
                    {
                        var emailItem = emails.ElementAt(itemCount);
                        var item = emailItem.Value;

                        var folioNo = folioBatch[emailItem.Key];

                        // A folio number of 0 removes the property, and any other number writes
                        // it. Either way the item is saved and closed with olSave before it is
                        // released.
                        if (folioNo == 0)
                        {
                            EmailUserProperty.DeleteUserProperty(item, folioNo, Settings.Default.DefaultServer);
                        }
                        else
                        {
                            EmailUserProperty.AddUserProperty(item, folioNo, Settings.Default.DefaultServer);
                        }
                        item.Close(Outlook.OlInspectorClose.olSave);

                        System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                        item = null;
                    }

                    // Clearing here ends the outer loop once the table is also at its end.
                    emails.Clear();
                    LMLogger.WriteDebugLog($"Resyncing batch {batch} done.", _logger, nameof(ReSyncEmailsWithFolios));

                    batch++;
                }

                LMLogger.WriteDebugLog($"Resyncing done for {folder.Item1}.", _logger, nameof(ReSyncEmailsWithFolios));
                System.Runtime.InteropServices.Marshal.ReleaseComObject(tbl);
            }

            System.Runtime.InteropServices.Marshal.ReleaseComObject(nmspc);
        }


        static string GetFilter(System.DateTime fromDate, System.DateTime toDate)
        {
            // Both ends are widened to whole local days and then converted to UTC. The format
            // is the user's short date and short time pattern without seconds, so 23:59:59 is
            // cut to 23:59 after the shift.
            var start = fromDate.Date.ToUniversalTime().ToString("g");
            // The end is the last second of the end day in local time, converted to UTC the same
            // way as the start.
            var end = toDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToUniversalTime().ToString("g");

            // A DASL query on the httpmail date property, inclusive at both ends. Outlook tables
            // take it when the string starts with @SQL=.
            string filter = $"@SQL=(\"urn:schemas:httpmail:date\" >= '{start}' AND \"urn:schemas:httpmail:date\" <= '{end}' )";
            return filter;
        }

        /// <summary>
        /// Uses the same filter as ReSyncEmailsWithFolios, so the total equals the number of rows
        /// that method will walk. Non-mail rows and repeated hashes are still included in this
        /// count.
        /// </summary>
        internal static int GetEmailCount(List<Outlook.MAPIFolder> outlookFolders, System.DateTime fromDate, System.DateTime toDate)
        {
            var filter = GetFilter(fromDate, toDate);

            var res = 0;
            for (var i = 0; i < outlookFolders.Count; i++)
            {
                var folder = outlookFolders.ElementAt(i);

                var tbl = folder.GetTable(filter);
                res += tbl.GetRowCount();
            }

            return res;
        }

        /// <summary>
        /// Expects a non-empty entry list, which the caller guarantees by returning early on zero.
        /// Entries are marked processed per folder as their messages are found. A folder scan stops
        /// early once no entry in the list is still "N" for that folder. On success the list is
        /// cleared.
        /// </summary>
        private bool ProcessOutlookItems(ClientInstance clientInstance, CancellationToken token,
            List<FolioData> foliosToBeSynced, EmailSyncOptions emailSyncOptions)
        {
            var outlookFolders = new List<Outlook.MAPIFolder>();

            // Both adds a single folder to the list, so this list is Inbox first, then Sent Items.
            if (emailSyncOptions == EmailSyncOptions.Inbox ||
                emailSyncOptions == EmailSyncOptions.Both) outlookFolders.Add(GetMapiFolder(Outlook.OlDefaultFolders.olFolderInbox));
            if (emailSyncOptions == EmailSyncOptions.Outbox ||
                emailSyncOptions == EmailSyncOptions.Both) outlookFolders.Add(GetMapiFolder(Outlook.OlDefaultFolders.olFolderSentMail));

            // The search window runs from the earliest to the latest sent date of the pending
            // entries. GetFilter widens it to whole days.
            var minDate = foliosToBeSynced.Select(r => r.EmailSentDate).ToList().Min();
            var maxDate = foliosToBeSynced.Select(r => r.EmailSentDate).ToList().Max();

            var filter = GetFilter(minDate, maxDate);
            LMLogger.WriteDebugLog($"Starting auto sync with filter: {filter}", _logger, nameof(ProcessOutlookItems));
            // Sorted newest first, so the scan meets recent messages first and can stop before the
            // older rows.
            var folderTableTuple = FetchEmailTableWithEntryIDs(outlookFolders, filter, true);

            outlookFolders.Clear();

            var nmspc = Globals.ThisAddIn.Application.GetNamespace("MAPI");

            for (var i = 0; i < folderTableTuple.Count; i++)
            {
                var folder = folderTableTuple.ElementAt(i);
                var timeTaken = new List<double>();
                LMLogger.WriteDebugLog($"Syncing emails of {folder.Item1} folder", _logger, nameof(ProcessOutlookItems));

                var tbl = folder.Item2;
                LMLogger.WriteDebugLog($"Number of items picked from {folder.Item1} folder: {tbl.GetRowCount()}", _logger, nameof(ProcessOutlookItems));

                var processedItems = 0;
                while (!tbl.EndOfTable)
                {
                    // Timing starts before cancellation and row reading. Rows skipped for a failed
                    // fetch or a non-mail item add no timing sample.
                    var tickTock = System.DateTime.Now;

                    if (token.IsCancellationRequested)
                    {
                        LMLogger.WriteDebugLog($"Auto Sync process cancelled", _logger, nameof(ProcessOutlookItems));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(tbl);
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(nmspc);
                        return false;
                    }

                    var row = tbl.GetNextRow();
                    var entryId = System.Convert.ToString(row["EntryId"]);

                    System.Runtime.InteropServices.Marshal.ReleaseComObject(row);

                    object mi;
                    try
                    {
                        mi = nmspc.GetItemFromID(entryId);
                    }
                    catch (System.OutOfMemoryException omEx)
                    {
                        LMLogger.WriteErrorLog(omEx, "Error fetching email item using Entry Id.", _logger,
                            nameof(ProcessOutlookItems));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(tbl);
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(nmspc);
                        return false;
                    }
                    catch (System.Exception miEx)
                    {
                        LMLogger.WriteErrorLog(miEx, "Error fetching email item using Entry Id.", _logger,
                            nameof(ProcessOutlookItems));
                        continue;
                    }

                    if (!(mi is Outlook.MailItem))
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(mi);
                        continue;
                    }

                    var hash = GetMessageHash(clientInstance, mi);

                    // Hashes are matched without regard to case, and one message can match several
                    // entries, each with its own folio and action.
                    var foliosToAppended = foliosToBeSynced.Where(r => string.Equals(r.FolioHash, hash, System.StringComparison.OrdinalIgnoreCase)).ToList();

                    processedItems++;
                    if (foliosToAppended.Count == 0)
                    {
                        timeTaken.Add(System.DateTime.Now.Subtract(tickTock).TotalMilliseconds);
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(mi);
                        continue;
                    }

                    for (var a = 0; a < foliosToAppended.Count; a++)
                    {
                        var data = foliosToAppended.ElementAt(a);

                        // Action "I" writes the folio property. Any other action value removes it.
                        if (data.Action == "I")
                        {
                            EmailUserProperty.AddUserProperty(mi as Outlook.MailItem, data.FolioNo, Settings.Default.DefaultServer);
                        }
                        else
                        {
                            EmailUserProperty.DeleteUserProperty(mi as Outlook.MailItem, data.FolioNo, Settings.Default.DefaultServer);
                        }

                        // The flag is set from the folder being scanned, so one entry can be found
                        // once in the Inbox and once in Sent Items.
                        if (folder.Item1 == Inbox)
                            data.ProcessedInbox = "Y";
                        if (folder.Item1 == SentItems)
                            data.ProcessedSentItems = "Y";
                    }

                    (mi as Outlook.MailItem)?.Close(Outlook.OlInspectorClose.olSave);

                    
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mi);
                    mi = null;

                    timeTaken.Add(System.DateTime.Now.Subtract(tickTock).TotalMilliseconds);

                    if (folder.Item1 == Inbox)
                    {
                        // Stops the scan as soon as no entry has ProcessedInbox equal to "N". The
                        // remaining rows of that folder are not read.
                        if (foliosToBeSynced.Where(r => string.Equals(r.ProcessedInbox, "N", System.StringComparison.OrdinalIgnoreCase)).Count() == 0) break;
                    }

                    if (folder.Item1 == SentItems)
                    {
                        if (foliosToBeSynced.Where(r => string.Equals(r.ProcessedSentItems, "N", System.StringComparison.OrdinalIgnoreCase)).Count() == 0) break;
                    }
                }

                System.Runtime.InteropServices.Marshal.ReleaseComObject(tbl);

                LMLogger.WriteDebugLog($"Items processed in {folder.Item1} folder: {processedItems}", _logger, nameof(ProcessOutlookItems));

                // The checks guard against an empty sample list, for example when every row was
                // skipped or the scan stopped at once.
                var averageTime = timeTaken.Count > 0 ? timeTaken.Average() : 0;
                var totalTime = timeTaken.Count > 0 ? timeTaken.Sum() : 0;

                LMLogger.WriteDebugLog($"Average time taken (in Milliseconds) for {folder.Item1} folder: {averageTime}", _logger, nameof(ProcessOutlookItems));
                LMLogger.WriteDebugLog($"Total time taken (in Milliseconds) for {folder.Item1} folder: {totalTime}", _logger, nameof(ProcessOutlookItems));

                timeTaken.Clear();
            }

            folderTableTuple.Clear();
            // This is the caller's own list, so it is emptied here after the entries have been
            // handled.
            foliosToBeSynced.Clear();

            System.Runtime.InteropServices.Marshal.ReleaseComObject(nmspc);

            return true;
        }

        private Outlook.MAPIFolder GetMapiFolder(Outlook.OlDefaultFolders olDefaultFolders)
        {
            // Gets the namespace each time it is called, and the namespace object is not kept.
            return Globals.ThisAddIn.Application.GetNamespace("Mapi").GetDefaultFolder(olDefaultFolders);
        }

        private string GetMessageHash(ClientInstance clientInstance, object mailItem)
        {
            // Both the automatic and the manual pass hash through the client, so their hashes
            // agree with what the server stores for folios.
            return clientInstance.AddInEntryPoint.GetMessageHash(mailItem);
        }
    }
}
