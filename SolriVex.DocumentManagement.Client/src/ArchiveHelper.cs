/*
 * Archive walks each row of a table of folio archive records, finds a DMS client for the row's
 * fs_server and asks it to archive the row's fa_id, while a progress form shows percent complete.
 * The per-row loop runs on a worker task started inside
 * DmsProgressForm.RunActionWithProgressDisplay. The success and error counters and the
 * error-message builder are captured by that lambda and read again once the progress call returns.
 * A missing client counts as an error and asks the user whether to go on; a failed archive call
 * counts as an error and its message is kept. A summary box then reports both counts, and the kept
 * messages are returned one per line.
 */
using System;
using System.Text;
using System.Threading;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms;
using SolriVex.PracticeManagement.ApplicationService.DMS;
using SolriVex.Common;
using SolriVex.DocumentManagement.Client.Http.Errors;

namespace SolriVex.DocumentManagement.Client
{
    public static class ArchiveHelper
    {
        /// <summary>
        /// Processes the archive table
        /// </summary>
        /// <returns></returns>
        public static string Archive(string user, DataTable archiveTable)
        {
            // Starts as an uncancelled token and is replaced by the progress form's token, so the
            // catch below can tell a user cancel from any other OperationCanceledException.
            CancellationToken tok = new CancellationToken(false);

            int errorCount;
            int successCount;

            // Holds one line per failed archive call; its text is the return value, which is empty
            // when nothing failed or the table had no rows.
            var innerException = new StringBuilder();

            if (archiveTable.Rows.Count > 0)
            {
                // The worker lambda increments these counters, and the summary below reads
                // whatever values they hold when the progress call returns.
                successCount = 0;
                errorCount = 0;
                try
                {
                    // Taken on the calling thread so that the Yes/No prompt raised from the worker
                    // task can be sent back to this thread through ShowYesNo's syncContext
                    // argument.
                    SynchronizationContext parentSyncContext = SynchronizationContext.Current;

                    DmsProgressForm.RunActionWithProgressDisplay<bool>((cancellationToken, progressChangedHandler) =>
                    {
                        tok = cancellationToken;
                        return System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            int rowCount = 0;
                            foreach (DataRow archiveRow in archiveTable.Rows)
                            {
                                // Cancellation is checked once per row before any work, so a
                                // cancel takes effect between rows rather than during an archive
                                // call.
                                cancellationToken.ThrowIfCancellationRequested();

                                // A null client counts as an error without a message in the
                                // returned text; any answer but Yes ends the task with false, and
                                // rows not yet reached count as neither success nor error.
                                var dmsClient = DmsClientInstancesManager.GetClient(archiveRow.Field<string>("fs_server"));
                                if (dmsClient == null)
                                {
                                    errorCount++;
                                    if (MessageBoxHelper.ShowYesNo(null,
                                            $"Could not fetch DMS configuration for server {archiveRow.Field<string>("fs_server")}{Environment.NewLine}{Environment.NewLine}Continue processing folio archives?",
                                            "SolriVex",
                                            parentSyncContext) != DialogResult.Yes)
                                        return false;
                                }
                                else
                                {
                                    try
                                    {
                                        // The archive for this fa_id is run through
                                        // TaskHelper.ExecuteSync inside a try, so success is
                                        // counted only when the call returns without throwing.
                                        TaskHelper.ExecuteSync(() => dmsClient.FolioArchiveAction(archiveRow.Field<int>("fa_id")), false);
                                        successCount++;
                                    }
                                    catch (Exception e)
                                    {
                                        // An AggregateException is flattened and its inner
                                        // exception used, so the kept message is the underlying
                                        // error rather than the wrapper's text.
                                        Exception innerE = e is AggregateException ? ((AggregateException) e).Flatten().InnerException : e;
                                        errorCount++;
                                        innerException.AppendLine(innerE.Message);
                                    }
                                }

                                rowCount++;
                                // Percent done uses decimal division so it is not truncated;
                                // Math.Round on decimal rounds halves to even, e.g. row 1 of 3
                                // gives 33.33 → 33, and row 1 of 8 gives 12.5 → 12.
                                progressChangedHandler((object)null, new ProgressChangedEventArgs((int)Math.Round((decimal)rowCount / (decimal)archiveTable.Rows.Count * 100), (object)null));
                            }
                            return true;
                        });
                    }, "Archiving Folios");
                }
                catch (AggregateException ae)
                {
                    var innerE = ae.Flatten().InnerException;
                    // A cancellation the user did not request is reported as a timeout, a user
                    // cancel shows nothing, and exception types other than these two are dropped
                    // here, leaving only the summary.
                    if (innerE is OperationCanceledException)
                    {
                        if (!tok.IsCancellationRequested)
                            MessageBoxHelper.ShowError(null, "DMS operation timed out", "SolriVex");
                    }
                    else if (innerE is DmsClientException)
                    {
                        MessageBoxHelper.ShowError(null, innerE.Message, "SolriVex");
                    }
                }
                // Shown whether or not the run finished; {0} is the newline, so 3 archived and 1
                // error gives the lines "Folio Attachments Archived: 3" and "Folio Attachment
                // Archive Errors: 1".
                MessageBoxHelper.Show(
                    string.Format(
                        "Folio Attachments Archived: {1}{0}Folio Attachment Archive Errors: {2}",
                        Environment.NewLine, successCount, errorCount),
                    "SolriVex",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            else
            {
                MessageBoxHelper.Show(
                    "There are no archive records to be processed",
                    "SolriVex",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            // An empty table shows only the "no archive records" box and returns an empty string.
            return innerException.ToString();
        }
    }
}
