/*
 * Runs folio searches against an Elasticsearch index and exposes controls for the background
 * indexing job. Search turns its arguments into a list of filter clauses (security, register type,
 * dates, template, file and search text), requires all of them in one bool query, then collects
 * folio ids from the first response and every following scroll page and loads the matching rows
 * from SQL through FoliosManager, ranking them by score. Search text is split into tokens by
 * FoliosManager.ESString; when any token is NEAR, BuildUpNearFilters builds span queries per
 * field, otherwise BuildUpFilters builds query_string clauses, and both recurse into bracketed
 * groups. The remaining methods delegate to IndexingJob.Instance, the indexing config repository
 * and two stored procedures; DeleteIndex stops the job, drops the index, updates the SQL
 * row-version state and restarts the job if it was running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using SolriVex.Common.ExtensionMethods;
using SolriVex.Indexing.Elasticsearch.DataTypes;
using SolriVex.Indexing.Errors;
using SolriVex.Indexing.Repositories;
using SolriVex.PracticeManagement.ApplicationService;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using Nest;
using NLog;

namespace SolriVex.Indexing
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets a caller in another application domain use this object
    /// through a proxy instead of receiving a copy.
    /// </summary>
    public class IndexingManager : MarshalByRefObject
    {
        /// <summary>
        /// One logger shared by all instances; Search and the SQL helpers check IsErrorEnabled or
        /// IsTraceEnabled before building messages.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Both secLevels and regTypes are comma-separated lists and must not be null, because they
        /// are split before any check. fileNo of -1 and an empty or "N" fileInd disable their
        /// filters, and maxRecords below 1 means 10000. The result holds the folio rows loaded from
        /// SQL, each given a wt_search_score_rank.
        /// </summary>
        public FoliosDataSet Search(bool inDocument, string searchText, string regTypes, DateTime? dateFrom, DateTime? dateTo, string fileInd, int fileNo, string precedentType, string secLevels,
            string userID, int maxRecords, bool sortByRelevance)
        {
            // Empty entries are dropped and values lowercased, so "A,,B" becomes ["a", "b"], and
            // terms filters compare these exact values.
            var securityLevelsArray = secLevels.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(sl => sl.ToLower()).ToList();
            var registerTypesArray = regTypes.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(sl => sl.ToLower()).ToList();

            //Short-circuit: if no Register Types were selected by client (which usually means no Register Types are checked within the user's permissions), then there can be no results.
            if (registerTypesArray.Count == 0)
                return new FoliosDataSet();

            // The descriptor is filled in step by step and only sent once the query, sort, size
            // and scroll settings are all set.
            var search = new SearchDescriptor<FolioDocument>();
            // Every clause added here ends up in the Must list of one bool query, so a document
            // has to pass all of them. The security clause admits a document whose SecurityLevel
            // is in the user's list, or whose level is "$" and whose Author equals the lowercased
            // userID. The register type clause keeps only the selected types.
            var filters = new List<Func<QueryContainerDescriptor<FolioDocument>, QueryContainer>>();
            //SECURITY:
            filters.Add(a => a.Bool(b => b.Should(
                c => c.Terms(t => t.Field(f => f.SecurityLevel).Terms(securityLevelsArray)),
                d => d.Bool(e => e.Must(
                    g => g.Terms(t => t.Field(f => f.SecurityLevel).Terms("$")),
                    h => h.Terms(t => t.Field(f => f.Author).Terms(userID.ToLower()))
                    )))));

            //REGISTER TYPE:
            filters.Add(s => s.Terms(t => t.Field(f => f.RegisterType).Terms(registerTypesArray)));

            //DATE FILTERS:
            if (dateFrom != null || dateTo != null)
            {
                filters.Add(f => f.DateRange(dateRange =>
                {
                    dateRange.Field(t => t.DateOfWriting);
                    if (dateFrom != null)
                        dateRange.GreaterThanOrEquals(dateFrom.Value);
                    // The upper bound is exclusive and pushed on by one day, so when dateTo is at
                    // midnight the whole of that day is still included; the lower bound at
                    // dateFrom is inclusive.
                    if (dateTo != null)
                        dateRange.LessThan(dateTo.Value.AddDays(1));
                    // The lambda changes the descriptor it was given and hands the same instance
                    // back to NEST.
                    return dateRange;
                }));
            }

            // Terms queries compare exact indexed values, so the template name is lowercased the
            // same way as the security and register type values.
            if (!String.IsNullOrEmpty(precedentType)) filters.Add(s => s.Terms(t => t.Field(f => f.DocTemplate).Terms(precedentType.ToLower())));
            // An empty fileInd, or "N" in either case, adds no file indicator filter.
            if (!String.IsNullOrEmpty(fileInd) && fileInd.ToUpper() != "N") filters.Add(s => s.Terms(t => t.Field(f => f.FileInd).Terms(fileInd.ToLower())));
            // -1 marks "no file number"; any other value is matched as its string form.
            if (fileNo != -1) filters.Add(s => s.Terms(t => t.Field(f => f.FileNo).Terms(fileNo.ToString())));

            //SEARCH TEXT:
            var folioManager = new FoliosManager();
            // The builders below treat tokens such as AND, OR, NOT, AND NOT, NEAR, "(" and ")" as
            // operators and every other token as a search term.
            var strSearchSplit = folioManager.ESString(searchText);

            //NEAR CHECK "NEAR" OPERATOR SHOULD OVERIDE AND OUT OTHER OPERATORS:
            bool intNear = false;
            // The scan covers the flat token list, so a NEAR inside brackets also switches the
            // whole query to span mode.
            foreach (string strSS in strSearchSplit)
            {
                if ((strSS).ToUpper() == "NEAR") intNear = true;
            }

            //IF YOU HAVE "NEAR" OPERATOR, THEN THERE IS A SMALL CHANCE THAT THERE IS OTHER OPERATORS AS WELL, SO CHECK FOR THOSE ON THE NEXT LEVEL:
            if (intNear)
            {
                //CHECK FOR WILDCARD OR QUOTES, SINCE CAN'T USE "NEAR" WITH THOSE:
                foreach (string strSS in strSearchSplit)
                {
                    // In span mode every term becomes a span_term clause, which has no wildcard or
                    // phrase handling, so these tokens are rejected before any query is built.
                    if (strSS.Contains("*")) throw new ServiceException("Asterisks can't be used if you use the \'NEAR\' operator within Elastic Search Queries.");
                    if (strSS.Contains(@"""")) throw new ServiceException("Double Quotes and/or Phrases, can't be used if you use the \'NEAR\' operator within Elastic Search Queries.");
                }

                //Get Proper Array of Fields that we are searching in:
                string[] strFields = null;
                // The same token list is turned into one span query per field; these are combined
                // as Should below, so a match in any one field is enough.
                if (inDocument)
                    //IN DOCUMENT:
                    strFields = new[] { "precis", "toFrom", "overrideFileName", "documentText" };
                else
                    //PRECIS, TO LINE, OVERRIDE FILE NAME:
                    strFields = new[] { "precis", "toFrom", "overrideFileName" };

                // Collects one span clause per field; a bool query holding only Should clauses
                // needs at least one of them to match.
                var shouldFilter = new List<Func<QueryContainerDescriptor<FolioDocument>, QueryContainer>>();
                // Slop is the number of positions allowed between matched terms for NEAR; 50 is
                // used at every nesting level.
                int intNearSlop = 50;
                foreach (var fld in strFields)
                {
                    // These start empty and are replaced by the lists BuildUpNearFilters returns.
                    var rtnFiltersPreNot = new List<Func<SpanQueryDescriptor<FolioDocument>, SpanQueryDescriptor<FolioDocument>>>();
                    var rtnFiltersPostNot = new List<Func<SpanQueryDescriptor<FolioDocument>, SpanQueryDescriptor<FolioDocument>>>();

                    // The Tuple returned by BuildUpNearFilters is deconstructed into these five
                    // variables: NOT flag, operator before NOT, operator after NOT, and the span
                    // lists for each side.
                    string strOUTPreMethod;
                    string strOUTPostMethod;
                    bool boolNoNot;
                    (boolNoNot, strOUTPreMethod, strOUTPostMethod, rtnFiltersPreNot, rtnFiltersPostNot) = BuildUpNearFilters(fld, strSearchSplit, intNearSlop);

                    // A side with no operator token is treated as AND, which reaches the default
                    // branch of the switches below.
                    if ((strOUTPreMethod).IsNullOrEmpty())
                        strOUTPreMethod = "AND";
                    if ((strOUTPostMethod).IsNullOrEmpty())
                        strOUTPostMethod = "AND";

                    //NOT AFTER STATEMENT MUST BE HANDLED UNIQUELY:
                    if (!boolNoNot)
                    {
                        // A NOT with no terms after it leaves nothing to exclude, so the query is
                        // rejected.
                        if (rtnFiltersPostNot.Count() < 1)
                            throw new ServiceException("NOT statement MUST have something before AND after it.");

                        Func<SpanQueryDescriptor<FolioDocument>, SpanQueryDescriptor<FolioDocument>> filtersNotPre = null;
                        Func<SpanQueryDescriptor<FolioDocument>, SpanQueryDescriptor<FolioDocument>> filtersNotPost = null;

                        // OR becomes span_or; NEAR becomes an unordered span_near with slop 50;
                        // AND or anything else becomes an unordered span_near with slop 100000, so
                        // all terms must appear but may be far apart.
                        switch (strOUTPreMethod.ToUpper())
                        {
                            case "OR":
                                filtersNotPre = a => a.SpanOr(b => b.Clauses(rtnFiltersPreNot.ToArray()));
                                break;
                            case "NEAR":
                                filtersNotPre = a => a.SpanNear(b => b.Clauses(rtnFiltersPreNot).Slop(intNearSlop).InOrder(false));
                                break;
                            default:
                                filtersNotPre = a => a.SpanNear(b => b.Clauses(rtnFiltersPreNot).Slop(100000).InOrder(false));
                                break;
                        }
                        // The part after NOT is combined by the same rules, using its own
                        // operator.
                        switch (strOUTPostMethod.ToUpper())
                        {
                            case "OR":
                                filtersNotPost = a => a.SpanOr(b => b.Clauses(rtnFiltersPostNot.ToArray()));
                                break;
                            case "NEAR":
                                filtersNotPost = a => a.SpanNear(b => b.Clauses(rtnFiltersPostNot).Slop(intNearSlop).InOrder(false));
                                break;
                            default:
                                filtersNotPost = a => a.SpanNear(b => b.Clauses(rtnFiltersPostNot).Slop(100000).InOrder(false));
                                break;
                        }
                        // span_not keeps matches of the part before NOT unless a match of the part
                        // after NOT lies within 100000 positions before or after it.
                        shouldFilter.Add(s => s.SpanNot(i => i.Include(filtersNotPre).Exclude(filtersNotPost).Pre(100000).Post(100000)));
                    }
                    else
                    {
                        // Without NOT, only the part before NOT exists and is wrapped by its
                        // operator.
                        switch (strOUTPreMethod.ToUpper())
                        {
                            case "OR":
                                shouldFilter.Add(b => b.SpanOr(m => m.Clauses(rtnFiltersPreNot.ToArray())));
                                break;
                            case "NEAR":
                                shouldFilter.Add(b => b.SpanNear(m => m.Clauses(rtnFiltersPreNot).Slop(intNearSlop).InOrder(false)));
                                break;
                            default:
                                shouldFilter.Add(b => b.SpanNear(m => m.Clauses(rtnFiltersPreNot).Slop(100000).InOrder(false)));
                                break;
                        }
                    }
                }

                //ADD FILTER:
                filters.Add(q => q.Bool(b => b.Should(shouldFilter)));
            }
            else
            {
                //USE BUILD-UP FILTERS METHOD TO CREATE LIST:
                filters = BuildUpFilters(inDocument, filters, strSearchSplit);
            }

            // All collected clauses are ANDed; in the non-NEAR path BuildUpFilters has already
            // appended the text clauses to this list.
            search.Query(q => q.Bool(b => b.Must(filters)));

            // With a date sort Elasticsearch does not compute scores unless asked, and TrackScores
            // keeps them so the ranking at the end still has values.
            if (!sortByRelevance)
            {
                search.Sort(s => s.Descending(f => f.DateOfWriting));
                search.TrackScores(true);
            }

            // Zero or a negative value means the default of 10000.
            if (maxRecords < 1)
                maxRecords = 10000;

            // Take below sets the same page size again, this time capped at 10000, the default
            // Elasticsearch result window.
            search.Size(maxRecords);
            // Asks for an exact total hit count instead of one capped at the default limit; the
            // trace at the end logs it.
            search.TrackTotalHits(true);
            // filter_path trims the response body to the scroll id, timing, total, and hit ids
            // and scores. The rest of the code reads records back from SQL by these ids.
            search.FilterPath("_scroll_id", "took", "hits.total", "hits.hits._id", "hits.hits._score");

            var client = IndexingRepositoryFactory.GetEsClient();
            FoliosDataSet folioSearchResult = new FoliosDataSet();
            var loopCountTotal = 0;
            ISearchResponse<FolioDocument> response = null;
            // Maps folio number to the score from the first hit seen for it; later duplicates do
            // not overwrite it.
            var searchScore = new Dictionary<int, double>();

            long tookMilliseconds = 0;
            // Keep-alive sent with the initial search and with every scroll call; each call renews
            // the server-side context for another two minutes.
            Time timeout = "2m";
            search.From(0);
            search.Take(maxRecords > 10000 ? 10000 : maxRecords); //This method of scrolling is what ES recommends for API calls to scroll - supposedly fast.
            // Turns the search into a scroll, so the response carries a scroll id used to fetch
            // the following pages.
            search.Scroll(timeout);

            try
            {
                // A failure to reach or call the client is rethrown as ServiceException; an error
                // answer from the server comes back as an invalid response and is handled below
                // instead.
                response = client.Search<FolioDocument>(search);
            }
            catch (SystemException exCli)
            {
                // Only SystemException is kept as the inner exception; anything else is replaced
                // by a ServiceException without it.
                throw new ServiceException("Exception occurred with ElasticClient call in the Indexing Manager.", exCli);
            }
            catch
            {
                throw new ServiceException("Exception occurred with ElasticClient call in the Indexing Manager.");
            }

            // Every invalid response takes this branch. Valid responses fall through to result
            // processing.
            if (!response.IsValid)
            {
                ElasticSearchError esError = null;
                // Reason is read through null-conditional access and may be null; the ErrorParser
                // call uses it to find a QueryParsingException, and any parse failure is ignored
                // so the generic handling below still runs.
                var errorString = response.ServerError?.Error?.Reason;

                //SET ERROR CODE DESCRIPTION FOR USER:
                try
                {
                    //PARSE OUT THE WILDCARD SEARCH ERROR INTO USER-FRIENDLY ERROR:
                    esError = ErrorParser.FromErrorString(errorString).FirstOrDefault(e => e.ErrorType.Equals("QueryParsingException"));
                }
                catch (Exception)
                {
                    //If we were unable to locate the Wildcard Search Error, display the exception with code below.
                }

                // A parsed query parsing message is shown to the user with the index name removed.
                if (esError != null && !String.IsNullOrEmpty(esError.Message))
                {
                    //If the Wildcard Search Error was located, put out the error from the wildcard search error parsing above.
                    throw new ApplicationException(ErrorParser.RemoveIndexNameFromQueryParsingException(esError.Message));
                }
                else
                {
                    //Display a more friendly error message so that we don't display the full error stack.

                    HttpStatusCode? esErrorHttpCode = null;
                    // The status becomes an HttpStatusCode only when it is positive and a defined
                    // enum value; otherwise the code is left out of log and message text.
                    if (response.ServerError != null &&
                        response.ServerError.Status > 0 && Enum.IsDefined(typeof(HttpStatusCode), response.ServerError.Status))
                        esErrorHttpCode = (HttpStatusCode)response.ServerError.Status;

                    //Log as error all occurrences of the error.
                    if (log.IsErrorEnabled)
                    {
                        // The log line reads "Search error." then the reason, then code and name
                        // such as "400 - BadRequest", then the full server error, each part only
                        // when present.
                        StringBuilder sbLog = new StringBuilder("Search error.");

                        if (response.ServerError != null &&
                            !String.IsNullOrEmpty(errorString))
                        {
                            sbLog.Append(" ");
                            sbLog.Append(errorString);
                        }
                        if (esErrorHttpCode.HasValue)
                        {
                            sbLog.Append(" ");
                            sbLog.Append((int)esErrorHttpCode.Value);
                            sbLog.Append(" - ");
                            sbLog.Append(esErrorHttpCode.Value.ToString());
                        }
                        if (response.ServerError != null &&
                            !String.IsNullOrEmpty(errorString))
                        {
                            sbLog.Append(" ");
                            sbLog.Append(response.ServerError.Error);
                        }
                        log.Error(sbLog.ToString());
                    }


                    // The user message depends on the status range. For 404 it reads "Search
                    // client error. 404 - NotFound."; 400 gets a hint about query syntax; 500
                    // gives just "Search server error." since InternalServerError is not spelled
                    // out, while 503 adds "503 - ServiceUnavailable.". Any other positive status
                    // gets the unknown type text.
                    if (response.ServerError != null &&
                        response.ServerError.Status > 0)
                    {
                        string message;
                        if (response.ServerError.Status >= 400 &&
                            response.ServerError.Status < 500)
                        {
                            message = "Search client error.";
                            if (esErrorHttpCode != null &&
                                esErrorHttpCode == HttpStatusCode.BadRequest)
                            {
                                message = message + " Bad search request, query syntax may be invalid.";
                            }
                            else if (esErrorHttpCode != null)
                            {
                                message = message + " " +
                                          (int)esErrorHttpCode.Value + " - " +
                                          esErrorHttpCode + ".";
                            }
                        }
                        else if (response.ServerError.Status >= 500 &&
                                 response.ServerError.Status < 600)
                        {
                            message = "Search server error.";
                            if (esErrorHttpCode != null &&
                                esErrorHttpCode != HttpStatusCode.InternalServerError)
                            {
                                message = message + " " +
                                          (int)esErrorHttpCode.Value + " - " +
                                          esErrorHttpCode + ".";
                            }
                        }
                        else
                        {
                            message = "Search error of unknown type occurred.";
                        }

                        // Every status-based message ends with the same advice and is thrown as
                        // ApplicationException.
                        message = message + " If this problem persists, contact your system administrator.";
                        throw new ApplicationException(message);
                    }


                    // Reached when there is no ServerError or its status is not positive.
                    throw new ApplicationException("Unknown search error. If this problem persists, contact your system administrator.");
                }
            }
            else
            {
                // Ids in the order they are found: a folio number typed as the search text first,
                // then hits from the first page, then scroll pages.
                var folioIds = new List<int>();

                // Search text that is a whole number after trailing asterisks are removed, such as
                // "1234*", is also taken as a folio number, even if it was not a hit, and gets
                // score 0.
                if (int.TryParse(searchText.TrimEnd('*'), out var folioId))
                {
                    var folioIdValid = true;

                    // When a file number filter is set, the typed folio is kept only if its SQL
                    // row has exactly this fileInd (no case change) and this file number.
                    if (fileNo != -1)
                    {
                        //load the folio by id and verify the folio does belong to the selected department and file number
                        folioIdValid = false;

                        var srchFolio = folioManager.GetByFolioNo(folioId);
                        if (srchFolio != null &&
                            srchFolio.Folios.Count > 0 &&
                            srchFolio.Folios[0].mfo_file_ind == fileInd &&
                            srchFolio.Folios[0].mfo_matter == fileNo)
                        {
                            folioIdValid = true;
                        }
                    }
                    if (folioIdValid)
                    {
                        folioIds.Add(folioId);

                        if (!searchScore.ContainsKey(folioId))
                            searchScore.Add(folioId, 0);
                    }
                }

                // Hit ids are folio numbers; one that is not an integer is logged and skipped.
                foreach (var hit in response.Hits)
                {
                    if (int.TryParse(hit.Id, out var folioNo))
                    {
                        if (!folioIds.Contains(folioNo))
                            folioIds.Add(folioNo);

                        if (!searchScore.ContainsKey(folioNo))
                            searchScore.Add(folioNo, hit.Score.GetValueOrDefault());
                    }
                    else
                    {
                        if (log.IsErrorEnabled)
                            log.Error($"Search result returned an invalid folio Id: {hit.Id}");
                    }
                }

                //Add additional hits to the above search results if available - this means that the search server had more results available and we have to go get them.
                tookMilliseconds = response.Took;
                // The first response's scroll id starts the paging loop.
                string scrollId = response.ScrollId;

                bool checkNextPage = true;
                // The loop runs at least once and stops when a page brings no hits; that check
                // reads Hits whether or not the page response was valid.
                while (checkNextPage) //Will execute a minimum of 1 time.
                {
                    if (log.IsTraceEnabled)
                        log.Trace($"Elasticsearch search is fetching another page of results because max records couldn't be filled. Getting hits from: {loopCountTotal}");

                    //This is generally the kind of query that should be used for deep pagination - that is, retrieving a large number of hits from a search request, akin to a scrolling cursor in a traditional database. 
                    //Elasticsearch provides the scroll API for this use case.
                    ISearchResponse<FolioDocument> responseScroll = client.Scroll<FolioDocument>(timeout, scrollId);

                    if (responseScroll.IsValid)
                    {
                        foreach (var hit in responseScroll.Hits)
                        {
                            if (int.TryParse(hit.Id, out var folioNo))
                            {
                                // Ids are added here without a duplicate check; the list is made
                                // distinct before the SQL lookup.
                                folioIds.Add(folioNo);

                                if (!searchScore.ContainsKey(folioNo))
                                    searchScore.Add(folioNo, hit.Score.GetValueOrDefault());
                            }
                            else
                            {
                                if (log.IsErrorEnabled)
                                    log.Error($"Search result (looping response) returned an invalid folio Id: {hit.Id}");
                            }
                        }

                        // Only a valid page moves the scroll id forward and adds to the elapsed
                        // time.
                        scrollId = responseScroll.ScrollId;
                        tookMilliseconds += responseScroll.Took;
                    }

                    checkNextPage = responseScroll.Hits.Any();
                }

                // Frees the server-side scroll context using the last known scroll id instead of
                // waiting for the two-minute keep-alive to end.
                client.ClearScroll(new ClearScrollRequest(scrollId));

                //There were no folios matching the search criteria:	
                if (folioIds.Count == 0)
                {
                    // folioSearchResult was created near the top of the method, so when no ids
                    // were found the empty dataset is returned after the trace message.
                    if (folioSearchResult == null)
                    {
                        if (log.IsTraceEnabled)
                            log.Trace($"Elasticsearch search took {tookMilliseconds}ms, returned 0 documents.");
                        folioSearchResult = new FoliosDataSet();
                    }
                    else
                    {
                        if (log.IsTraceEnabled)
                            log.Trace($"Elasticsearch search reached end of pages, took {tookMilliseconds}ms");
                    }

                    return folioSearchResult;
                }

                //GET DATA FROM SQL:
                Stopwatch stopwatch = null;
                // The stopwatch exists only when trace logging is on, and it is read only in the
                // trace message under the same check.
                if (log.IsTraceEnabled)
                    stopwatch = Stopwatch.StartNew();
                // Distinct ids and the caller's security levels and user id are passed to the SQL
                // lookup together with the sort choice.
                FoliosDataSet folioSrlhResult = folioManager.SearchByFolioNos(folioIds.Distinct().ToList(), secLevels, userID, sortByRelevance);
                if (folioSrlhResult == null)
                {
                    folioSearchResult = folioSrlhResult;
                }
                else
                {
                    // Rows are copied into the result in SQL order, skipping any Folio_No already
                    // present, until the result holds min(maxRecords, 10000) rows; with maxRecords
                    // 50 copying stops at the fiftieth row.
                    foreach (var folios in folioSrlhResult.Folios.Where(f => !folioSearchResult.Folios.Any(f2 => f2.Folio_No == f.Folio_No)).TakeWhile(f => folioSearchResult.Folios.Count < (maxRecords > 10000 ? 10000 : maxRecords)))
                    {
                        folioSearchResult.Folios.ImportRow(folios);
                    }
                }

                // Took and hit count come from the first response only; the time summed over
                // scroll pages is logged elsewhere.
                if (log.IsTraceEnabled)
                    log.Trace($"Elasticsearch search took {response.Took}ms, returned {response.Hits.Count()} documents, total: {response.Total}. FoliosManager took {stopwatch.ElapsedMilliseconds}ms, returned {folioSrlhResult.Folios.Count} folios.");

                // Ranks follow score order, highest first, and the counter rises only for folios
                // that made it into the result, so ranks stay 1..n. With scores {7: 2.5, 3: 1.1,
                // 9: 0} and folio 3 absent, folio 7 gets rank 1 and folio 9 rank 2.
                var scoreUpdate = searchScore.OrderByDescending(s => s.Value).ToList();
                var rank = 1;

                foreach (var searchScoreUpdate in scoreUpdate)
                {
                    var existingFolio = folioSearchResult.Folios.FirstOrDefault(f => f.Folio_No == searchScoreUpdate.Key);
                    if (existingFolio != null)
                        existingFolio.wt_search_score_rank = rank++;
                }
            }

            return folioSearchResult;
        }

        /// <summary>
        /// Adds clauses to the given filters list and returns that list. Tokens before a NOT form
        /// the pre list and tokens after it the post list; the first AND or OR on each side decides
        /// Must or Should for that side and later operators are ignored. For ["cat", "OR", "dog",
        /// "NOT", "bird"] it adds MustNot(bool Must [bird]) and bool Should [cat, dog]. Bracketed
        /// groups recurse into the list of the side they occur on.
        /// </summary>
        private List<Func<QueryContainerDescriptor<FolioDocument>, QueryContainer>> BuildUpFilters(bool inDocument, List<Func<QueryContainerDescriptor<FolioDocument>, QueryContainer>> filters, string[] strSearchSplit)
        {
            var filtersPreNot = new List<Func<QueryContainerDescriptor<FolioDocument>, QueryContainer>>();
            var filtersPostNot = new List<Func<QueryContainerDescriptor<FolioDocument>, QueryContainer>>();
            // Stays true until a NOT or AND NOT token is seen; from then on, terms go to the post
            // list.
            var boolNotQuery = true;
            // Bracket depth; tokens inside the outermost group are gathered in strParenth, joined
            // by the null character, until its matching ")" is reached.
            var intParenthesis = 0;
            string strParenth = null;
            string strPreMethod = null;
            string strPostMethod = null;

            foreach (var strSearch in strSearchSplit)
            {
                // At depth 0 each token is an operator or a term; a ")" at depth 0 has no case
                // here and falls to default, becoming a term.
                if (intParenthesis <= 0)
                {
                    switch (strSearch.ToUpper())
                    {
                        case "(":
                            intParenthesis++;
                            break;
                        case ("AND"):
                            if (boolNotQuery)
                            {
                                // Once a side has an operator, later AND or OR tokens on that side
                                // are skipped.
                                if (!(strPreMethod).IsNullOrEmpty())
                                    break;
                                strPreMethod = "Must";
                            }
                            else
                            {
                                if (!(strPostMethod).IsNullOrEmpty())
                                    break;
                                strPostMethod = "Must";
                            }

                            break;
                        case ("OR"):
                            if (boolNotQuery)
                            {
                                if (!(strPreMethod).IsNullOrEmpty())
                                    break;
                                strPreMethod = "Should";
                            }
                            else
                            {
                                if (!(strPostMethod).IsNullOrEmpty())
                                    break;
                                strPostMethod = "Should";
                            }

                            break;
                        // NOT and AND NOT have the same effect: all following terms are excluded.
                        case ("NOT"):
                            boolNotQuery = false;
                            break;
                        case ("AND NOT"):
                            boolNotQuery = false;
                            break;
                        default:
                            if (boolNotQuery)
                            {
                                if (inDocument)
                                {
                                    // A query_string with no fields searches the index's default
                                    // fields, and the token is passed as query_string syntax, so
                                    // wildcards and quotes in it are interpreted by Elasticsearch.
                                    filtersPreNot.Add(s => s.QueryString(sq => sq.Query(strSearch)));
                                }
                                else
                                {
                                    // Outside document text the term is searched only in precis,
                                    // toFrom and overrideFileName.
                                    filtersPreNot.Add(s => s.QueryString(sq => sq.Query(strSearch).Fields(f => f.Field(fn => fn.Precis).Field(fn => fn.ToFrom).Field(fn => fn.OverrideFileName))));
                                }
                            }
                            else
                            {
                                //NOT AFTER STATEMENT MUST BE HANDLED UNIQUELY:
                                if (filtersPreNot.Count() < 1) {
                                    throw new ServiceException("NOT statement MUST have something before AND after it.");
                                }

                                // A term after NOT is accepted only when the pre list already has
                                // at least one clause.
                                if (inDocument)
                                {
                                    filtersPostNot.Add(s => s.QueryString(sq => sq.Query(strSearch)));
                                }
                                else
                                {
                                    filtersPostNot.Add(s => s.QueryString(sq => sq.Query(strSearch).Fields(f => f.Field(fn => fn.Precis).Field(fn => fn.ToFrom).Field(fn => fn.OverrideFileName))));
                                }
                            }
                            break;
                    }
                }
                else if (strSearch.ToUpper() == ")" && intParenthesis == 1)
                {
                    // Closing the outermost group splits the gathered tokens again and rebuilds
                    // them by recursion.
                    intParenthesis--;
                    string[] strSplitParen = strParenth.Split((char)0);

                    if (boolNotQuery)
                    {
                        // The recursive call appends to the side's list: one bool clause for the
                        // group, plus a MustNot clause if the group contains its own NOT.
                        filtersPreNot = BuildUpFilters(inDocument, filtersPreNot, strSplitParen);
                    }
                    else
                    {
                        filtersPostNot = BuildUpFilters(inDocument, filtersPostNot, strSplitParen);
                    }
                    strParenth = null;
                }
                else
                {
                    // Inside a group, nested brackets only adjust the depth, and every token,
                    // brackets included, is kept so the recursion can parse them. For "( a OR ( b
                    // c ) )" the tokens a, OR, (, b, c, ) are gathered.
                    switch (strSearch.ToUpper())
                    {
                        case "(":
                            intParenthesis++;
                            break;
                        case (")"):
                            intParenthesis--;
                            break;
                    }

                    if (strParenth == null)
                    { strParenth = strSearch; }
                    else
                    { strParenth = strParenth + (char)0 + strSearch; }
                }
            }

            // After the last token, a NOT side becomes MustNot: with Must, a document is excluded
            // only if it matches every post term; with Should, matching any one is enough.
            if (!boolNotQuery)
            {
                if (filtersPostNot.Count() < 1)
                {
                    throw new ServiceException("NOT statement MUST have something before AND after it.");
                }

                if ((strPostMethod).IsNullOrEmpty() || strPostMethod == "Must")
                {
                    filters.Add(s => s.Bool(b => b.MustNot(mn => mn.Bool(mnb => mnb.Must(filtersPostNot)))));
                }
                else
                {
                    filters.Add(s => s.Bool(b => b.MustNot(mn => mn.Bool(mnb => mnb.Should(filtersPostNot)))));
                }
            }

            // The pre side is ANDed unless its first operator was OR.
            if ((strPreMethod).IsNullOrEmpty() || strPreMethod == "Must")
            {
                filters.Add(q => q.Bool(b => b.Must(filtersPreNot)));
            }
            else
            {
                filters.Add(q => q.Bool(b => b.Should(filtersPreNot)));
            }

            // Checked after the clauses were added, but the exception stops the caller from using
            // them.
            if (intParenthesis > 0)
            {
                throw new ServiceException("Brackets MUST be Closed and MUST have a space on either side of them.");
            }

            return filters;
        }

        /// <summary>
        /// Parses tokens like BuildUpFilters but for one field and with span queries, and returns
        /// its parts instead of combining them: whether no NOT was seen, the operator before and
        /// after NOT ("And", "Or", "Near" or null), and both span lists. Each term becomes a
        /// span_term on fieldName holding the raw token, an exact term without analysis.
        /// </summary>
        private Tuple<bool, string, string, List<Func<SpanQueryDescriptor<FolioDocument>, SpanQueryDescriptor<FolioDocument>>>, List<Func<SpanQueryDescriptor<FolioDocument>, SpanQueryDescriptor<FolioDocument>>>> BuildUpNearFilters(string fieldName, string[] strSearchSplit, int intNearSlop)
        {
            var rtnFiltersPreNot = new List<Func<SpanQueryDescriptor<FolioDocument>, SpanQueryDescriptor<FolioDocument>>>();
            var rtnFiltersPostNot = new List<Func<SpanQueryDescriptor<FolioDocument>, SpanQueryDescriptor<FolioDocument>>>();
            // Stays true until a NOT or AND NOT token; later terms then go to the post list.
            var boolNoNot = true;
            var intParenthesis = 0;
            string strParenth = null;
            string strPreMethod = null;
            string strPostMethod = null;

            foreach (var strSearch in strSearchSplit)
            {
                if (intParenthesis <= 0)
                {
                    switch (strSearch.ToUpper())
                    {
                        case "(":
                            intParenthesis++;
                            break;
                        case ("AND"):
                            if (boolNoNot)
                            {
                                if (!(strPreMethod).IsNullOrEmpty())
                                    break;
                                strPreMethod = "And";
                            }
                            else
                            {
                                if (!(strPostMethod).IsNullOrEmpty())
                                    break;
                                strPostMethod = "And";
                            }

                            break;
                        case ("OR"):
                            if (boolNoNot)
                            {
                                if (!(strPreMethod).IsNullOrEmpty())
                                    break;
                                strPreMethod = "Or";
                            }
                            else
                            {
                                if (!(strPostMethod).IsNullOrEmpty())
                                    break;
                                strPostMethod = "Or";
                            }

                            break;
                        case ("NEAR"):
                            if (boolNoNot)
                            {
                                if (!(strPreMethod).IsNullOrEmpty())
                                    break;
                                strPreMethod = "Near";
                            }
                            else
                            {
                                if (!(strPostMethod).IsNullOrEmpty())
                                    break;
                                strPostMethod = "Near";
                            }

                            break;
                        case ("NOT"):
                            boolNoNot = false;
                            break;
                        case ("AND NOT"):
                            boolNoNot = false;
                            break;
                        default:
                            if (boolNoNot)
                            {
                                // The token is not lowercased here, so its case has to match the
                                // indexed term.
                                rtnFiltersPreNot.Add(mn => mn.SpanTerm(i => i.Field(fieldName).Value(strSearch)));
                            }
                            else
                            {
                                //NOT AFTER STATEMENT MUST BE HANDLED UNIQUELY:
                                if (rtnFiltersPreNot.Count() < 1) 
                                {
                                    throw new ServiceException("NOT statement MUST have something before AND after it.");
                                }
                                    
                                rtnFiltersPostNot.Add(mn => mn.SpanTerm(i => i.Field(fieldName).Value(strSearch)));
                            }

                            break;
                    }
                }
                else if (strSearch.ToUpper() == ")" && intParenthesis == 1)
                {
                    intParenthesis--;
                    // The group is rebuilt recursively for the same field and slop; both branches
                    // below make the same call.
                    var strSplitParen = strParenth.Split((char)0);
                    List<Func<SpanQueryDescriptor<FolioDocument>, SpanQueryDescriptor<FolioDocument>>> innerFiltersPreNot;
                    List<Func<SpanQueryDescriptor<FolioDocument>, SpanQueryDescriptor<FolioDocument>>> innerFiltersPostNot;
                    string strOUTPreMethod;
                    string strOUTPostMethod;
                    bool innerNoNot;
                    if (boolNoNot)
                    {
                        (innerNoNot, strOUTPreMethod, strOUTPostMethod, innerFiltersPreNot, innerFiltersPostNot) = BuildUpNearFilters(fieldName, strSplitParen, intNearSlop);
                    }
                    else
                    {
                        (innerNoNot, strOUTPreMethod, strOUTPostMethod, innerFiltersPreNot, innerFiltersPostNot) = BuildUpNearFilters(fieldName, strSplitParen, intNearSlop);
                    }

                    strParenth = null;

                    // Missing operators default to AND, giving the slop 100000 span_near of the
                    // default branch.
                    if ((strOUTPreMethod).IsNullOrEmpty())
                        strOUTPreMethod = "AND";
                    if ((strOUTPostMethod).IsNullOrEmpty())
                        strOUTPostMethod = "AND";

                    //NOT AFTER STATEMENT MUST BE HANDLED UNIQUELY:
                    if (!innerNoNot)
                    {
                        // A NOT inside a group needs terms after it, just as at the top level.
                        if (innerFiltersPostNot.Count() < 1)
                            throw new ServiceException("NOT statement MUST have something before AND after it.");

                        Func<SpanQueryDescriptor<FolioDocument>, SpanQueryDescriptor<FolioDocument>> retFiltersNotPre = null;
                        Func<SpanQueryDescriptor<FolioDocument>, SpanQueryDescriptor<FolioDocument>> retFiltersNotPost = null;

                        switch (strOUTPreMethod.ToUpper())
                        {
                            case "OR":
                                retFiltersNotPre = b => b.SpanOr(m => m.Clauses(innerFiltersPreNot.ToArray()));
                                break;
                            case "NEAR":
                                retFiltersNotPre = b => b.SpanNear(m => m.Clauses(innerFiltersPreNot).Slop(intNearSlop).InOrder(false));
                                break;
                            default:
                                retFiltersNotPre = b => b.SpanNear(m => m.Clauses(innerFiltersPreNot).Slop(100000).InOrder(false));
                                break;
                        }
                        switch (strOUTPostMethod.ToUpper())
                        {
                            case "OR":
                                retFiltersNotPost = b => b.SpanOr(m => m.Clauses(innerFiltersPostNot.ToArray()));
                                break;
                            case "NEAR":
                                retFiltersNotPost = b => b.SpanNear(m => m.Clauses(innerFiltersPostNot).Slop(intNearSlop).InOrder(false));
                                break;
                            default:
                                retFiltersNotPost = b => b.SpanNear(m => m.Clauses(innerFiltersPostNot).Slop(100000).InOrder(false));
                                break;
                        }
                        // The group's span_not becomes one clause on whichever side of the outer
                        // NOT the group occurs.
                        if (boolNoNot)
                        {
                            rtnFiltersPreNot.Add(s => s.SpanNot(i => i.Include(retFiltersNotPre).Exclude(retFiltersNotPost).Pre(100000).Post(100000)));
                        }
                        else
                        {
                            if (rtnFiltersPreNot.Count() < 1)
                                throw new ServiceException("NOT statement MUST have something before AND after it.");
                            rtnFiltersPostNot.Add(s => s.SpanNot(i => i.Include(retFiltersNotPre).Exclude(retFiltersNotPost).Pre(100000).Post(100000)));
                        }
                    }
                    else
                    {
                        // Without an inner NOT, the group becomes one span_or or span_near clause
                        // on the current side.
                        if (boolNoNot)
                        {
                            switch (strOUTPreMethod.ToUpper())
                            {
                                case "OR":
                                    rtnFiltersPreNot.Add(b => b.SpanOr(m => m.Clauses(innerFiltersPreNot.ToArray())));
                                    break;
                                case "NEAR":
                                    rtnFiltersPreNot.Add(b => b.SpanNear(m => m.Clauses(innerFiltersPreNot).Slop(intNearSlop).InOrder(false)));
                                    break;
                                default:
                                    rtnFiltersPreNot.Add(b => b.SpanNear(m => m.Clauses(innerFiltersPreNot).Slop(100000).InOrder(false)));
                                    break;
                            }
                        }
                        else
                        {
                            // A group that follows NOT needs something before the NOT to exclude
                            // from.
                            if (rtnFiltersPreNot.Count() < 1)
                                throw new ServiceException("NOT statement MUST have something before AND after it.");

                            switch (strOUTPreMethod.ToUpper())
                            {
                                case "OR":
                                    rtnFiltersPostNot.Add(b => b.SpanOr(m => m.Clauses(innerFiltersPreNot.ToArray())));
                                    break;
                                case "NEAR":
                                    rtnFiltersPostNot.Add(b => b.SpanNear(m => m.Clauses(innerFiltersPreNot).Slop(intNearSlop).InOrder(false)));
                                    break;
                                default:
                                    rtnFiltersPostNot.Add(b => b.SpanNear(m => m.Clauses(innerFiltersPreNot).Slop(100000).InOrder(false)));
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    switch (strSearch.ToUpper())
                    {
                        case "(":
                            intParenthesis++;
                            break;
                        case (")"):
                            intParenthesis--;
                            break;
                    }
                    if (strParenth == null)
                    { strParenth = strSearch; }
                    else
                    { strParenth = strParenth + (char)0 + strSearch; }
                }
            }

            // An unclosed bracket means the group tokens were never rebuilt, so the query is
            // rejected.
            if (intParenthesis > 0)
            {
                throw new ServiceException("Brackets MUST be Closed and MUST have a space on either side of them.");
            }

            // Operator strings are returned in mixed case; callers uppercase them before the
            // switch.
            return Tuple.Create(boolNoNot, strPreMethod, strPostMethod, rtnFiltersPreNot, rtnFiltersPostNot);
        }

        /// <summary>
        /// Returns the stats of the shared IndexingJob instance.
        /// </summary>
        public IndexingJobStats GetIndexingJobStats()
        {
            return IndexingJob.Instance.GetStats();
        }

        /// <summary>
        /// Clears the repository cache before Get, so this read is not served from an earlier
        /// cached copy.
        /// </summary>
        public IndexingConfig GetIndexingConfig()
        {
            var idxRepo = IndexingRepositoryFactory.GetIndexingConfigRepository();
            idxRepo.ClearCache();
            return idxRepo.Get();
        }

        /// <summary>
        /// Writes the given config through the repository; no cache is cleared here.
        /// </summary>
        public void SaveIndexingConfig(IndexingConfig idxConfig)
        {
            var repo = IndexingRepositoryFactory.GetIndexingConfigRepository();
            repo.Update(idxConfig);
        }

        public void PauseIndexing()
        {
            IndexingJob.Instance.Pause();
        }

        public void ResumeIndexing()
        {
            IndexingJob.Instance.Resume();
        }

        /// <summary>
        /// Passes the same 5000 value DeleteIndex uses; the result of Stop is not checked here.
        /// </summary>
        public void StopIndexing()
        {
            IndexingJob.Instance.Stop(5000);
        }

        public void RestartIndexing()
        {
            // Starts a new indexing job through IndexingJob.StartNew, whatever state the current
            // instance is in.
            IndexingJob.StartNew();
        }

        /// <summary>
        /// Order matters: the job is stopped before the index is dropped, the SQL state is updated
        /// after a successful delete, and the job restarts only if it had been running.
        /// </summary>
        public void DeleteIndex()
        {
            // Read before Stop, since Stop changes the running state that decides the restart at
            // the end.
            var wasRunning = IndexingJob.Instance.IsRunning;

            // A false result means the job did not stop in time, and nothing is deleted.
            var stopped = IndexingJob.Instance.Stop(5000);
            if (!stopped)
                throw new TimeoutException("Could not delete index because indexing job did not respond to stop request within specified timeout.");

            var idxCfg = IndexingRepositoryFactory.GetIndexingConfigRepository().Get();
            // Deletes the index whose name is stored in the indexing config.
            var response = IndexingRepositoryFactory.GetEsClient().Indices.Delete(idxCfg.ElasticSearchIndexName);
            // Fails unless the server acknowledged the delete and reported no error; the message
            // adds the error type and the error text when they are present.
            if (!response.Acknowledged || response.ServerError != null)
            {
                var message = new StringBuilder("Delete index failed.");
                if (response.ServerError != null &&
                    !string.IsNullOrEmpty(response.ServerError.Error.Type))
                {
                    message.AppendFormat(" {0}", response.ServerError.Error.Type);
                }

                if (response.ServerError != null &&
                    !string.IsNullOrEmpty(response.ServerError.Error.ToString()))
                {
                    message.AppendFormat(" {0}", response.ServerError.Error);
                }

                throw new ApplicationException(message.ToString());
            }

            // Runs the skip procedure first, then the row-version update with the fixed value;
            // both swallow and log their own failures, so the restart still happens.
            UpdateFolioAsSkipIfDeleted();
            UpdateFolioNextIndex("0x0000000000000000");

            // A job that was stopped before the call stays stopped.
            if (wasRunning)
                IndexingJob.StartNew();
        }

        /// <summary>
        /// Calls srvmfrt_rowver_update with p_next_row_ver set to nextRowVer. Any exception is
        /// logged at Debug level and not rethrown, so callers cannot tell whether the update
        /// happened.
        /// </summary>
        public void UpdateFolioNextIndex(string nextRowVer)
        {
            //Update Data
            try
            {
                // The using block disposes the connection even when the procedure call throws.
                using (var connection = SqlManager.CreateConnection(true))
                {
                    var storedProcStatement = new StoredProcStatement("srvmfrt_rowver_update");
                    storedProcStatement.Parameters.Add(new Parameter("p_next_row_ver", nextRowVer));
                    var command = storedProcStatement.Command;
                    command.Connection = connection;
                    SqlManager.ExecuteNonQuery(command);
                }
            }
            catch (Exception exception)
            {
                log.Debug("UpdateFolioNextIndex " + exception.Message);
            }
        }

        /// <summary>
        /// Calls srvmfrt_rowver_skip with no parameters; like UpdateFolioNextIndex, it logs
        /// failures at Debug level and does not rethrow.
        /// </summary>
        public void UpdateFolioAsSkipIfDeleted()
        {
            //Mark as Skip for all the Deleted Folio's
            try
            {
                using (var connection = SqlManager.CreateConnection(true))
                {
                    var storedProcStatement = new StoredProcStatement("srvmfrt_rowver_skip");
                    var command = storedProcStatement.Command;
                    command.Connection = connection;
                    SqlManager.ExecuteNonQuery(command);
                }
            }
            catch (Exception exception)
            {
                log.Debug("UpdateFolioAsSkipIfDeleted " + exception.Message);
            }
        }
    }
}
