/*
 * Searches folios by text, either through the database alone or, for in-document searches, through
 * the database and every DMS server at once. In-document mode starts one long-running task per
 * source and gathers each result as it finishes. A failing source adds a labelled message instead
 * of stopping the search. The combined hits are de-duplicated, sorted newest first, capped at
 * maxRecords, and then loaded as full folio rows. The caller gets the dataset together with any
 * error messages.
 */
using SolriVex.Common;
using SolriVex.DocumentManagement.Client.Http;
using SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.ApplicationService.DMS;
using SolriVex.PracticeManagement.DataSets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SolriVex.PracticeManagement.ApplicationService.Folios
{
    public class FolioSearchHelper
    {
        /// <summary>
        /// Search replaces both properties, so these defaults only matter for instances built
        /// elsewhere.
        /// </summary>
        public class FolioSearchHelperResult
        {
            public FoliosDataSet Result { get; set; }
            public List<string> Errors { get; set; }

            public FolioSearchHelperResult()
            {
                Result = new FoliosDataSet();
                Errors = new List<string>();
            }
        }

        /// <summary>
        /// Pairs a task with its source name. An empty name marks the database search, which picks
        /// the wording of its error message.
        /// </summary>
        class SearchTaskContainer
        {
            public string Name { get; set; }
            public Task<List<FolioSearchResult>> SearchTask { get; set; }
        }

        /// <summary>
        /// regTypes is a comma-separated list that is split for DMS requests. In in-document mode a
        /// maxRecords of zero or less applies no cap to the merged list.
        /// </summary>
        public static FolioSearchHelperResult Search(bool inDocument, string searchText, string regTypes,
            DateTime? dateFrom, DateTime? dateTo, string fileInd, int fileno, string precedentType, string secLevels, string userId, int maxRecords, string overrideDmsAuthenticationToken = null)
        {
            FoliosDataSet ds = null;

            List<string> errors = new List<string>();

            FoliosManager mgr = new FoliosManager();
            // This one converted text is used by the database search and by every DMS request.
            string strSQLContainsText = mgr.SQLContainsString(searchText);  // massage searchText to suit CONTAINS text syntax

            if (!inDocument)
            {
                // On this path no task errors are collected, so the returned error list stays
                // empty.
                ds = mgr.SearchByFileWordInText(strSQLContainsText, regTypes, dateFrom, dateTo, fileInd, fileno, precedentType, secLevels, userId, maxRecords);
            }
            else
            {
                // Get all DMS clients
                var dmsList = DmsClientInstancesManager.GetClientsForInDocumentSearching();

                // Overriding the token uses copies, so the shared client instances keep their own token.
                if (!string.IsNullOrEmpty(overrideDmsAuthenticationToken))
                {
                    // Each copy is built from the shared client's base address and server
                    // mnemonic, then given the override token; the copies are disposed once all
                    // tasks are handled.
                    dmsList = dmsList.Select(dms => new DmsClient(dms.InnerClient.BaseAddress.ToString(), dms.ServerMnemonic)).ToList();
                    foreach (var dms in dmsList)
                    {
                        dms.SetAuthenticationToken(overrideDmsAuthenticationToken);
                    }
                }

                // Start tasks
                List<SearchTaskContainer> tasks = new List<SearchTaskContainer>();
                List<FolioSearchResult> searchResults = new List<FolioSearchResult>();
                using (var asyncThreadSave = new AsyncThreadSafe())
                {
                    // The database search is projected to folio number and creation date, so its
                    // hits can be merged with DMS hits of the same shape.
                    var preSearchtask =
                        Task.Factory.StartNew(() => mgr.SearchByFileWordInTextTruncated(strSQLContainsText, regTypes,
                            dateFrom, dateTo, fileInd, fileno, precedentType, secLevels, userId, maxRecords)
                        .Select(r => new FolioSearchResult() { FolioNo = r.Folio_No, DateCreated = r.mfo_date_crt }).ToList(),
                            CancellationToken.None,
                            TaskCreationOptions.LongRunning, TaskScheduler.Default);

                    // The empty name makes failures here read as "Precis Search Error".
                    tasks.Add(new SearchTaskContainer() { Name = string.Empty, SearchTask = preSearchtask });

                    foreach (var dms in dmsList)
                    {
                        // Captured per iteration so that each task calls its own client.
                        var client = dms;
                        // Blocking on Result inside the task turns any failure of the async call
                        // into a fault on this task, which the wait loop reports. With "A,B" the
                        // request gets the register types A and B.
                        var dmsSearchTask = Task.Factory.StartNew(() => client.SearchFolios(new FolioSearchRequest
                        {
                            SearchText = strSQLContainsText,
                            FileInd = fileInd,
                            FileNo = fileno,
                            DateFrom = dateFrom,
                            DateTo = dateTo,
                            PrecedentType = precedentType,
                            RegisterTypes = regTypes.Split(',').ToList(),
                            MaxRecords = maxRecords
                        }).Result,
                            CancellationToken.None,
                            TaskCreationOptions.LongRunning, TaskScheduler.Default);

                        tasks.Add(new SearchTaskContainer() { Name = client.ServerMnemonic, SearchTask = dmsSearchTask });
                    }
                    // Wait for task completion and collect results...
                    while (tasks.Count > 0)
                    {
                        try
                        {
                            // The array is rebuilt on every pass, so the index from WaitAny also
                            // points into tasks and stays aligned for RemoveAt.
                            var tasksToWaitOn = tasks.Select(c => c.SearchTask).ToArray();
                            int index = Task.WaitAny(tasksToWaitOn);
                            var completeTask = tasksToWaitOn[index];
                            // WaitAny does not throw for a faulted task; the fault is read here,
                            // and the message of the first inner exception's base exception is
                            // reported.
                            var completeException = completeTask.Exception;
                            var currentContainer = tasks[index];
                            if (completeException != null)
                            {
                                if (string.IsNullOrEmpty(currentContainer.Name))
                                {
                                    errors.Add($"Precis Search Error - {completeException.Flatten().InnerException.GetBaseException().Message}");
                                }
                                else
                                {
                                    errors.Add($"DMS Search Error on {currentContainer.Name} - {completeException.Flatten().InnerException.GetBaseException().Message}");
                                }
                            }
                            else
                            {
                                // Hits from all sources are pooled here; duplicates across sources
                                // are removed after the loop.
                                searchResults.AddRange(completeTask.Result);
                            }
                            // Removing the finished task is what makes the loop reach zero tasks.
                            tasks.RemoveAt(index);
                        }
                        catch (System.Exception ex)
                        {
                            // Any other exception is recorded by its message.
                            errors.Add(ex.Message);
                        }
                    }
                    // Only the copies made for the override token are disposed; shared client
                    // instances are not touched.
                    if (!string.IsNullOrEmpty(overrideDmsAuthenticationToken))
                        dmsList.ForEach(dms => dms.Dispose());
                }
                // Duplicates are judged by FolioSearchResult.EqualityComparer. Ties on creation
                // date put the higher folio number first.
                var folios = searchResults.Distinct(new FolioSearchResult.EqualityComparer())
                    .OrderByDescending(o => o.DateCreated)
                    .ThenByDescending(o => o.FolioNo);

                List<int> folioNos;
                // The cap is applied after the merge. With maxRecords 100 and three DMS servers
                // plus the database, up to 400 hits may arrive and 100 are kept.
                if (maxRecords > 0)
                {
                    folioNos = folios
                        .Take(maxRecords).Select(o => o.FolioNo).ToList();
                }
                else
                {
                    folioNos = folios
                        .Select(o => o.FolioNo).ToList();
                }
                // Full folio rows are loaded only for the chosen numbers, using the caller's
                // secLevels and userId.
                ds = mgr.SearchByFolioNos(folioNos, secLevels, userId, false);
            }

            return new FolioSearchHelperResult() { Result = ds, Errors = errors };
        }
    }
}
