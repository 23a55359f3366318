using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using SolriVex.DocumentManagement.Models;
using SolriVex.DMS.Models;
using SolriVex.Jobs;
using SolriVex.PracticeManagement.ApplicationService.FileReferrals;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.PrecedentReg;
using SolriVex.PracticeManagement.ApplicationService.Resources;
using SolriVex.PracticeManagement.ApplicationService.Search;
using SolriVex.PracticeManagement.ApplicationService.SearchProvider;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.SearchProviders;
using SolriVex.SearchProviders.Exceptions;
using Exception = System.Exception;

namespace SolriVex.DMS.Jobs
{
	/// <summary>
	/// Job to process SolriVex.SearchProviders
	/// </summary>
	/// <remarks>
	/// Supported providers are PelvaNix, SAI and GlobalX
	/// 
	/// Expected Job XML
	/// --------------------
	/// <SearchProviderJob>
	///		<SearchProvider>PelvaNix</SearchProvider>
	/// </SearchProviderJob>
	/// </remarks>
	public class SearchProviderJob : BaseJob
	{
		/// <summary>
		/// Name of the Search Provider
		/// </summary>
		private string _name;

		/// <summary>
		/// PROADM user
		/// </summary>
		private const string ACT_USER_PROADM = "PROADM";

		/// <summary>
		/// Provider info
		/// </summary>
		private ParametersDataSet.ParametersRow _providerRow;

		/// <summary>
		/// File system watcher
		/// </summary>
		private FileSystemWatcher _pelvaNixFileSystemWatcher;

		/// <summary>
		/// Object to lock on when checking PelvaNix processing status
		/// </summary>
		private object _pelvaNixProcessLock = new object();

		/// <summary>
		/// Indicates if the PelvaNix process is running
		/// </summary>
		private bool _pelvaNixProcessRunning;

		/// <summary>
		/// Indicates a queue process is required
		/// </summary>
		/// <remarks>
		/// Files sometimes get dropped while processing of a previous file is
		/// still running
		/// </remarks>
		private bool _pelvaNixQueueProcess;

		/// <summary>
		/// Indicates a cancel has been requested
		/// </summary>
		private bool _pelvaNixCancel;

		/// <summary>
		/// PelvaNix processing task
		/// </summary>
		private Task _pelvaNixProcessTask;

		/// <summary>
		/// Configures the job
		/// </summary>
		/// <param name="jobId"></param>
		/// <param name="detailsXml">Format: <SearchProviderJob><SearchProvider>PelvaNix</SearchProvider></SearchProviderJob></param>
		/// <param name="userId">User who scheduled job</param>
		/// <param name="jobDataService">Service to load/save job data</param>
		public override void Configure(int jobId, string detailsXml, string userId, IJobDataService jobDataService)
		{
			// Require .NET 4.5
			ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;

			// The base configuration runs before the empty-details check, so it applies even when
			// detailsXml is blank; in that case _name stays null and InnerRun later logs that the
			// job is not configured and does nothing.
			base.Configure(jobId, detailsXml, userId, jobDataService);
			
			if (string.IsNullOrWhiteSpace(detailsXml))
			{
				return;
			}

			// XElement.Parse throws on malformed XML, and when there is no SearchProvider child,
			// Element returns null so reading Value throws; either way the exception leaves
			// Configure and _name is not set.
			XElement xEleJob = XElement.Parse(detailsXml);
			// The stored name is lower-cased in InnerRun before matching, so "PelvaNix" and
			// "pelvanix" select the same branch; a name matching none of the three cases makes
			// InnerRun do nothing.
			_name = xEleJob.Element("SearchProvider").Value;
		}

		/// <summary>
		/// Runs the job
		/// </summary>
		protected override void InnerRun()
		{
			// Also reached when Configure got blank details, because _name is only assigned from a
			// parsed SearchProvider element.
			if (_name == null)
			{
				Log("Job not configured. name is empty", BaseJob.ErrorLogType.Error, null);
				return;
			}

			try
			{
				// PersistJob starts false on every run; only the pelvanix case sets it back to
				// true, because that case leaves a watcher and a background task running after
				// InnerRun returns, while the other two cases finish all their work inside this
				// call.
				PersistJob = false;

				switch (_name.ToLower())
				{
					case "pelvanix":
						try
						{
							_unknownCompletion = true;

							// Initialise cancel flag
							_pelvaNixCancel = false;

							// Initialise the file system watcher
							PersistJob = true;
							// The watcher is started before the first processing task, so a file
							// dropped while that task runs still raises a Created event. If the
							// drop folder setting is missing or invalid, PelvaNixWatchDropFolder
							// logs, ends the job log and calls OnCompleted itself instead of
							// throwing, so the processing task below is still started.
							PelvaNixWatchDropFolder();

							// Check for any files or orders requiring processing
							_pelvaNixProcessTask = PelvaNixProcessAsync();
						}
						catch (Exception ex)
						{
							Log("Exception processing PelvaNix Response", BaseJob.ErrorLogType.Critical, ex);
							EndJobLog();
						}
						break;
					case "sai":
						try
						{
							// One options dictionary is built here and reused for every call
							// below; the first call uses whatever UserName and Password the
							// provider properties hold at firm level.
							Dictionary<string, string> saiGlobalOptions = GetSaiProviderOptions();

							SaiGetResponseAndProcess(saiGlobalOptions);

                            // After the firm-level pass, every resource returned for "ALL" is
                            // checked for its own saved login, so orders placed under individual
                            // credentials are fetched as well.
                            ResourcesManager resourcesManager = new ResourcesManager();
                            ResourcesDataSet resourcesDataSet = resourcesManager.GetAllResources("ALL");
                            foreach (ResourcesDataSet.ResourcesRow res in resourcesDataSet.Resources)
                            {
                                // Resources without a saved login for the SAI parameter code get
                                // null and are skipped; each resource that has one triggers a
                                // complete fetch-and-process run of its own.
                                SearchLogin savedSearchLogin = resourcesManager.GetSavedSearchLoginForCurrentUser(SearchProvider.SAI.ParCode, res.re_res_no);

                                if (savedSearchLogin != null)
                                {
                                    // The shared dictionary is overwritten in place, so each later
                                    // call sees only the latest resource's credentials; all other
                                    // option keys stay the same between runs.
                                    saiGlobalOptions["UserName"] = savedSearchLogin.User;
                                    saiGlobalOptions["Password"] = savedSearchLogin.Password;

                                    // Each run ends with its own SetResult call, and an exception
                                    // escaping one run stops the loop, since the whole loop sits
                                    // inside one try block whose catch only logs.
                                    SaiGetResponseAndProcess(saiGlobalOptions);
                                }
                            }
						}
						catch (Exception ex)
						{
							Log("Exception processing Dye & Durham Response", BaseJob.ErrorLogType.Critical, ex);
						}
						break;
					case "globalx":
						try
						{
							// GlobalXGetResponseAndProcess gathers the individual user logins
							// itself, so a single call covers the firm and its users.
							GlobalXGetResponseAndProcess();
						}
						catch (Exception ex)
						{
							Log("Exception processing GlobalX Response", BaseJob.ErrorLogType.Critical, ex);
						}
						break;
				}
			}
			catch (Exception ex)
			{
				// Catches whatever is thrown outside the three inner try blocks; the inner catches
				// log the provider-specific messages instead.
				Log(ex.Message, BaseJob.ErrorLogType.Critical, ex);
			}
		}

		/// <summary>
		/// Stops the job executing
		/// </summary>
		/// <param name="immediate">Indicates if the job should stop immediately</param>
		public override void Stop(bool immediate)
		{
			// PelvaNixStop runs for every provider; when the job ran the sai or globalx path the
			// watcher and task fields are still null, so it only sets the cancel flag before the
			// base stop.
			PelvaNixStop(immediate);

			// The base stop comes after the watcher has been disposed and any running task has
			// been waited for, and the cancel flag already makes later Created events do nothing.
			base.Stop(immediate);
		}

		/// <summary>
		/// Gets PelvaNix search results and uses them to update the existing search log
		/// </summary>
		public void PelvaNixGetResponseAndProcess()
		{
			// The same parameter code keys the provider properties, the SPR parameter row, the
			// saved user logins and the search-result-folio links used in this method.
			string parCode = SearchProvider.PelvaNix.ParCode;

			// Default PelvaNix property map
			Dictionary<string, string> defaultProperties = new Dictionary<string, string>
			{
				{ "MatterReferenceMapping", "ClientReference" },
				{ "ClientIdMapping", "OrderedBy" },
				{ "OrderIdMapping", "OrderId" },
				{ "OrderDateMapping", "DateOrdered" },
				{ "OrderStatusMapping", "Status" },
				{ "SequenceNumberMapping", "SequenceNumber" },
				{ "TransactionAmountMapping", "TotalFee" },
				{ "TransactionGSTAmountMapping", "TotalFeeGST" },
				{ "TransactionDescriptionMapping", "Description" },
				{ "DownloadUrlMapping", "DownloadUrl" },
				{ "OrderStatusMessageMapping", "StatusMessage" },
				{ "OnlineUrlMapping", "OnlineUrl" },
				{ "ParentOrderIdMapping", "ParentOrderId" },
				{ "FileHashMapping", "FileHash" },
				{ "ServiceNameMapping", "ServiceName" },
				{ "IsBillableMapping", "IsBillable" }
			};

			// Get Client ID, Client Secret and Org ID configured for PelvaNix
			Dictionary<string, string> providerProperties = new SearchProviderManager().GetProviderProperties(parCode);

			// Add paths from xml to properties
			foreach (KeyValuePair<string, string> entry in defaultProperties)
			{
				// Each default mapping replaces any stored value under the same key, so the
				// database cannot override these mappings, while stored keys not in the default
				// map pass through untouched; for example a stored ClientIdMapping with another
				// value is removed and re-added as OrderedBy.
				if (providerProperties.ContainsKey(entry.Key))
				{
					providerProperties.Remove(entry.Key);
				}

				providerProperties.Add(entry.Key, entry.Value);
			}

			// The order service is built from the merged map, and the same instance is reused
			// later for each attachment download through GetDocumentAsync.
			PelvaNixOrder pelvaNixOrderService = new PelvaNixOrder(providerProperties);
			// Result blocks this thread until the fetch finishes; a failure arrives wrapped in an
			// AggregateException and, being outside the per-order try, ends the whole run, which
			// PelvaNixProcessAsync then logs when it is the caller.
			List<IDictionary<string, object>> result = pelvaNixOrderService.GetOrderDetailsAsync().Result;

			// if there are results, process each one
			if (result != null && result.Count > 0)
			{
				Log(string.Format("{0} orders to process", result.Count), ErrorLogType.Info, null);

				ParametersManager parametersManager = new ParametersManager();
				// The provider row supplies the description used as the Search_Results provider
				// name, the cost codes, the folio template and the referral reason; Parameters[0]
				// throws if no SPR row exists for the code, ending the run before any order is
				// handled.
				ParametersDataSet parameters = parametersManager.SearchByParTypeAndCode("SPR", parCode);

				// The field is reassigned on every run that reaches this point, so changes to the
				// parameter row are picked up on the next run.
				_providerRow = parameters.Parameters[0];

				// order the data so dispute orders come first and upgrade orders are ordered by SequenceNumber
				SortOrderDetails(result);

				// processedOrders counts every item whose handling did not throw, including items
				// only logged as invalid; failedOrders counts the items whose handling threw.
				int processedOrders = 0;
				int failedOrders = 0;
				foreach (IDictionary<string, object> searchItem in result)
				{
					// These locals live outside the try so the catch can still write an Error row
					// using whatever order id, matter, user, description and date were read before
					// the failure.
					SearchesDataSet.Search_ResultsDataTable searchResults = null;
					string orderId = null;
					int matterNo = 0;
					string userId = null;
					string searchDescription = "Description missing from order";
					DateTime? searchDateTime = null;
					try
					{
						// Items lacking either key are not processed; the else branch logs their
						// keys and they still count as processed.
						if (searchItem.ContainsKey("OrderId") && searchItem.ContainsKey("MatterReference"))
						{
							orderId = searchItem["OrderId"].ToString();
							string matterReference = searchItem["MatterReference"].ToString();
							int folioId;
							bool isForCompletedDoc = false;
							bool completedDocSigned = false;
							bool certificateSigned = false;
							int signITSearchParentOrderId = 0;

							// SplitMatterReference can throw a FormatException for more than three
							// parts or a non-numeric matter; that happens before searchResults is
							// loaded, so the catch counts the failure but writes no Error row.
							SplitMatterReference(matterReference, out matterNo, out userId, out folioId, orderId);

							// test this is a SignIT order
							if (folioId != 0)
							{
								isForCompletedDoc = true;
							}

							// Get provider user credentials
							SearchLogin savedSearchLogin = new ResourcesManager().GetSavedSearchLoginForCurrentUser(parCode, userId);

							string userName = null;
							string password = null;
							if (savedSearchLogin != null)
							{
								userName = savedSearchLogin.User;
								password = savedSearchLogin.Password;
							}

							// "** Error **" becomes "Error", and a status over ten characters
							// keeps its first seven plus "..", so "Processing Complete" (19
							// characters) is stored as "Process.."; statuses of ten characters or
							// fewer pass unchanged, and a missing status becomes an empty string.
							string orderStatus = searchItem.ContainsKey("OrderStatus") ? searchItem["OrderStatus"].ToString() : "";
							if (orderStatus == "** Error **")
							{
								orderStatus = "Error";
							}
							else if (orderStatus.Length > 10)
							{
								orderStatus = string.Concat(orderStatus.Substring(0, 7), "..");
							}

							if (searchItem.ContainsKey("TransactionDescription"))
							{
								searchDescription = searchItem["TransactionDescription"].ToString();

								// Add parent order reference to cost description
								decimal tAmount;
								// The parent id TryParse runs whenever ParentOrderId is present,
								// so signITSearchParentOrderId keeps the parsed value even when
								// the amount test fails, and the certificate-signed path below
								// uses it to find the parent row. The suffix itself needs a
								// positive parent id and a negative amount, e.g. ParentOrderId
								// "1234" with TransactionAmount "-25.00" appends " (Original Ref
								// 1234)".
								if (searchItem.ContainsKey("ParentOrderId") && int.TryParse(searchItem["ParentOrderId"].ToString(), out signITSearchParentOrderId) &&
									signITSearchParentOrderId > 0 && searchItem.ContainsKey("TransactionAmount") && decimal.TryParse(searchItem["TransactionAmount"].ToString(), out tAmount) &&
									tAmount < 0)
								{
									searchDescription += string.Format(" (Original Ref {0})", signITSearchParentOrderId);
								}
							}
							else if (searchItem.ContainsKey("Transaction[0]") && searchItem["Transaction[0]"] is Dictionary<string, object>)
							{
								Dictionary<string, object> tran0 = (Dictionary<string, object>)searchItem["Transaction[0]"];
								if (tran0.ContainsKey("TransactionDescription"))
								{
									searchDescription = tran0["TransactionDescription"].ToString();
								}
							}

							string orderDescriptionMessage = null;
							if (searchItem.ContainsKey("OrderStatusMessage"))
							{
								orderDescriptionMessage = searchItem["OrderStatusMessage"].ToString();
							}

							string onlineUrl = null;
							if (searchItem.ContainsKey("OnlineUrl"))
							{
								onlineUrl = searchItem["OnlineUrl"].ToString();
							}

							// Expects UTC date time
							DateTime dtTemp;
							// A parseable OrderDate is relabelled as UTC and converted to the
							// server's local time; an unparseable or missing date leaves
							// searchDateTime null, and UpdateSearchResult then keeps the stored
							// date.
							if (searchItem.ContainsKey("OrderDate") && DateTime.TryParse(searchItem["OrderDate"].ToString(), out dtTemp))
							{
								searchDateTime = DateTime.SpecifyKind(dtTemp, DateTimeKind.Utc).ToLocalTime();
							}

							// CREATE or UPDATE Search_Results record
							searchResults = GetSearchResult(_providerRow.Par_Descript, orderId, matterNo);

							// Check for an order attachment
							int? searchLogFolioNo = null;
							// An attachment is handled only when both the file name and its hash
							// are present. The link guid joins order id and hash, e.g. order
							// "1001" with hash "ab12" gives "1001:ab12", so a file already linked
							// for that order is not downloaded again, while a new hash on the same
							// order produces a new folio.
							if (searchItem.ContainsKey(LegalSearchProviderResource.OrderDictionaryKeyName_Attachments) && searchItem.ContainsKey(LegalSearchProviderResource.OrderDictionaryKeyName_FileHash))
							{
								string fileName = (string)searchItem[LegalSearchProviderResource.OrderDictionaryKeyName_Attachments];
								string fileHash = (string)searchItem[LegalSearchProviderResource.OrderDictionaryKeyName_FileHash];

								string pelvaNixGuid = string.Format("{0}:{1}", orderId, fileHash);
								if (GetSearchResultFolioRow(parCode, matterNo, pelvaNixGuid) == null)
								{
									// The download blocks on Result and uses the resource's saved
									// credentials; a null document skips folio creation and leaves
									// searchLogFolioNo null.
									Tuple<string, byte[]> document = pelvaNixOrderService.GetDocumentAsync(fileName, userName, password).Result;
									if (document != null)
									{
										string fileNameAndExt = document.Item1;
										byte[] attachment = document.Item2;

										// A folio already referencing this order id under
										// "pelvanix" means an earlier attachment exists; the last
										// such row is replaced by a new folio built with the
										// par_details_4 template, and the old folio and its
										// referral are deleted afterwards.
										FoliosDataSet orderDataSet = new FoliosManager().SearchBySearchProviderAndReferenceNo(orderId, "pelvanix");
										if (orderDataSet.Folios.Any())
										{
											// Order attachment already downloaded (SignIT)
											FoliosDataSet.FoliosRow oldFolio = orderDataSet.Folios.Last();

											string infoType = new PrecedentRegManager().GetInfoTypeOrDefault(_providerRow.par_details_4);

											// Create new folio
											searchLogFolioNo = AddFolio(userId, matterNo, fileNameAndExt, attachment, _providerRow.par_details_4, searchDescription, orderId, infoType);
											UpdateSearchResultFolio(parCode, matterNo, pelvaNixGuid, searchLogFolioNo.Value);

											// Add referral so it shows in folios list
											AddReferralForFolio(userId, searchLogFolioNo.Value, _providerRow.par_details_1, searchDescription);

											//Delete now redundant old Folio
											DeleteReferralForFolio(oldFolio.Folio_No);
											DeleteFolio(oldFolio);
										}
										else
										{
											// These start empty so the fallbacks below fill them
											// from par_details_4 when the completed-document
											// settings do not supply them.
											string infoType = string.Empty;
											string folioTemplateCode = string.Empty;
											bool sendDateAssignedAsDiscDate = false;
											if (isForCompletedDoc)
											{
												// Update original folio information
												FoliosDataSet oldFolioDataSet = GetFolio(folioId);
												// When the original folio is found, its text is used
												// to rebuild the description for the two signed
												// document types; any other description is kept as
												// received.
												if (oldFolioDataSet.Folios.Count > 0)
												{
													FoliosDataSet.FoliosRow oldFolio = oldFolioDataSet.Folios[0];
													// The description must equal a resource string
													// exactly; a match rewrites it from the original
													// folio's text, e.g. text "Lease" becomes "Lease -
													// Completed Document - SIGNED", and the certificate
													// match also sets the original folio's status to
													// "s".
													if (searchDescription == LegalSearchProviderResource.SignITCompleteDocument)
													{
														// Update precis
														searchDescription = oldFolio.wt_text + " - Completed Document - SIGNED";
														completedDocSigned = true;
													}
													else if (searchDescription == LegalSearchProviderResource.SignITCertificate)
													{
														// Completed the order
														searchDescription = oldFolio.wt_text + " - Certificate - SIGNED";

														UpdateSignITStatus(folioId, "s", userId);

														certificateSigned = true;
													}
												}

												// Update folio template and info type for new folio
												try
												{
													// par_details7 holds Property elements keyed by a
													// name attribute. Any exception in this block is
													// swallowed and values assigned before it are kept:
													// if SignITDocumentTemplate is found but
													// SignITSendDate is missing, the template code and
													// info type stay set and sendDateAssignedAsDiscDate
													// stays false.
													XElement details7Properties = XElement.Parse(_providerRow.par_details7);
													XElement templateProperty = details7Properties.Elements("Property").FirstOrDefault(xe => xe.Attribute("name").Value == "SignITDocumentTemplate");
													if (templateProperty != null)
													{
														folioTemplateCode = templateProperty.Value;
														infoType = new PrecedentRegManager().GetInfoTypeOrDefault(templateProperty.Value);
													}

													// Only a value that bool.TryParse accepts as true,
													// such as "true" or "True", makes the new folio copy
													// the original's disclosure date later.
													bool.TryParse(details7Properties.Elements("Property").FirstOrDefault(xe => xe.Attribute("name").Value == "SignITSendDate").Value, out sendDateAssignedAsDiscDate);
												}
												catch { }
											}

											// Create info type where not provided from other logic
											if (string.IsNullOrEmpty(infoType))
											{
												// Used both for ordinary orders and for
												// completed-document orders whose template property
												// was absent or unreadable.
												infoType = new PrecedentRegManager().GetInfoTypeOrDefault(_providerRow.par_details_4);
											}

											// Folio template
											if (string.IsNullOrEmpty(folioTemplateCode))
											{
												folioTemplateCode = _providerRow.par_details_4;
											}

											// Create new folio
											searchLogFolioNo = AddFolio(userId, matterNo, fileNameAndExt, attachment, folioTemplateCode, searchDescription, orderId, infoType);
											// AddFolio returns 0 when saving fails, so only a
											// positive number gets a search-result link and a
											// referral; otherwise searchLogFolioNo becomes null
											// and no folio is recorded on the search row.
											if (searchLogFolioNo.HasValue && searchLogFolioNo.Value > 0)
											{
												// Add guid to search results linked folios
												AddSearchResultFolio(parCode, matterNo, pelvaNixGuid, searchLogFolioNo.Value);

												// Add referral so it shows in folios list
												AddReferralForFolio(userId, searchLogFolioNo.Value, _providerRow.par_details_1, searchDescription);
											}
											else
											{
												searchLogFolioNo = null;
											}

											// Update new folio with SignIT details
											if (isForCompletedDoc)
											{
												// The new folio takes file indicator, retention
												// type, security level and status from the original
												// folio, and its disclosure details only when
												// SignITSendDate was true.
												UpdateSignITFolioDetails(folioId, searchLogFolioNo.Value, sendDateAssignedAsDiscDate);

												// Only the two signed document types are finalised;
												// any other completed-document attachment is left
												// unfinalised.
												if (completedDocSigned || certificateSigned)
												{
													// Finalise new folio
													FinaliseFolio(searchLogFolioNo.Value);
												}
											}
										}
									}
								}
							}

							int? cost_id = null;
							// An existing row gets a disbursement only while its cost id is null,
							// so processing the same order again records no second charge;
							// UpdateSearchResult is passed a null name so the row's method name is
							// kept.
							if (searchResults.Rows.Count > 0)
							{
								if (((SearchesDataSet.Search_ResultsRow)searchResults.Rows[0]).Issr_cost_idNull())
								{
									cost_id = RecordDisbursement(parCode, matterNo, userId, orderId, searchDescription, _providerRow, searchItem, isForCompletedDoc);
								}

								UpdateSearchResult(searchResults, userId, searchDateTime, orderStatus, cost_id, searchLogFolioNo, null, orderDescriptionMessage, onlineUrl);
							}
							else
							{
								// A new row always attempts a disbursement; RecordDisbursement
								// returns null when there is no billable non-zero amount, and the
								// row then stores a null cost id.
								cost_id = RecordDisbursement(parCode, matterNo, userId, orderId, searchDescription, _providerRow, searchItem, isForCompletedDoc);

								// Completed-document orders that are not yet signed link the new
								// row to the original folio instead of the downloaded attachment.
								if (isForCompletedDoc && !completedDocSigned && !certificateSigned)
								{
									//search for signit attachments - attach this to the SignIT folio
									CreateSearchResult(searchDescription, _providerRow.Par_Descript, orderId, matterNo, userId, searchDateTime, orderStatus, cost_id, folioId, orderDescriptionMessage, onlineUrl);
								}
								else
								{
									//save search with the folio of any attachment
									CreateSearchResult(searchDescription, _providerRow.Par_Descript, orderId, matterNo, userId, searchDateTime, orderStatus, cost_id, searchLogFolioNo, orderDescriptionMessage, onlineUrl);
								}

								// Existing search results need updated to show cert has been signed as final step of SignIT service
								if (isForCompletedDoc && certificateSigned)
								{
									// When the certificate is signed, the parent order's row,
									// found through signITSearchParentOrderId, is also updated
									// with the current status and the original folio number.
									searchResults = GetSearchResult(_providerRow.Par_Descript, signITSearchParentOrderId.ToString(), matterNo);
									UpdateSearchResult(searchResults, userId, searchDateTime, orderStatus, cost_id, folioId, null, orderDescriptionMessage, onlineUrl);
								}
							}

							Log(string.Format("Order {0} processed", orderId), ErrorLogType.Info, null);
						}
						else
						{
							// Order item expects to have an orderid but doesnt
							string invalidOrder = "Invalid Order\nContains Keys: ";
							// Each key is appended with a trailing separator, e.g. an item holding
							// only OrderId and Status logs "Invalid Order\nContains Keys: OrderId,
							// Status, ".
							foreach (KeyValuePair<string, object> kvp in searchItem)
							{
								invalidOrder = invalidOrder + kvp.Key + ", ";
							}

							Log(invalidOrder, ErrorLogType.Error, null);
						}

						processedOrders++;
					}
					catch (Exception ex)
					{
						failedOrders++;
						Log("Exception in order", ErrorLogType.Critical, ex);

						// The error write has its own try so a failure while saving the Error
						// status is logged without stopping the remaining orders.
						try
						{
							// Ensure search result reflects error status in order to be found for reprocessing
							if (searchResults != null)
							{
								// searchResults is non-null only once the lookup ran; an existing
								// row gets status "Error" with the exception message and keeps its
								// cost and folio because null arguments change nothing, while a
								// missing row is created with status Error and no cost or folio.
								if (searchResults.Rows.Count > 0)
								{
									UpdateSearchResult(searchResults, userId, searchDateTime, "Error", null, null, null, "Process failed. " + ex.Message);
								}
								else
								{
									CreateSearchResult(searchDescription, _providerRow.Par_Descript, orderId, matterNo, userId, searchDateTime, "Error", null, null, "Process failed. " + ex.Message, null);
								}
							}
						}
						catch (Exception exUpdate)
						{
							Log("Exception in order and attempt to update search results failed.", ErrorLogType.Critical, exUpdate);
						}
					}
				}

				// For example five items with one throwing give "Orders Completed: 4\nOrders
				// Failed: 1".
				SetResult(string.Format("Orders Completed: {0}\nOrders Failed: {1}", processedOrders, failedOrders));
			}
			else
			{
				// Reached for both a null result and an empty list.
				SetResult("No orders");
			}
		}

		/// <summary>
		/// Will delete a folio and its attachment(s)
		/// </summary>
		/// <param name="currentFolio">Folio to be deleted</param>
		private void DeleteFolio(FoliosDataSet.FoliosRow currentFolio)
		{
			FoliosManager foliosManager = new FoliosManager();

			DeleteDataSet deleteDataSet = new DeleteDataSet();

			// The delete request carries the folio number, the folio's current mfo_act_date and
			// PROADM as acting user in a single-row DeleteDataSet handed to FoliosManager.
			DeleteDataSet.DeleteRow deleteRow = deleteDataSet.Delete.NewDeleteRow();
			deleteRow.id = currentFolio.Folio_No;
			deleteRow.act_date = currentFolio.mfo_act_date;
			deleteRow.act_user = ACT_USER_PROADM;

			deleteDataSet.Delete.AddDeleteRow(deleteRow);

			foliosManager.DeleteFolio(deleteDataSet);
		}

		/// <summary>
		/// Will delete the referral associated with a folio
		/// </summary>
		/// <param name="currentFolioNo">The referral folio to be deleted</param>
		private void DeleteReferralForFolio(int currentFolioNo)
		{
			FileReferralsManager fileReferralsManager = new FileReferralsManager();

			// Referrals are looked up by the "F" indicator and the folio number as text, the same
			// pair AddReferralForFolio writes; only the first referral found is deleted, and when
			// none is found nothing happens.
			FileReferralsDataSet.File_ReferralsDataTable fileReferrals = fileReferralsManager.GetByFile("F", currentFolioNo.ToString());
			if (fileReferrals.Any())
			{
				DeleteDataSet deleteDataSet = new DeleteDataSet();

				DeleteDataSet.DeleteRow deleteRow = deleteDataSet.Delete.NewDeleteRow();
				deleteRow.id = fileReferrals[0].ref_id;
				deleteRow.act_date = fileReferrals[0].ref_act_date;
				deleteRow.act_user = ACT_USER_PROADM;

				deleteDataSet.Delete.AddDeleteRow(deleteRow);

				fileReferralsManager.DeleteFileReferral(deleteDataSet);
			}
		}

		/// <summary>
		/// Watches the drop folder for Results XML
		/// </summary>
		private void PelvaNixWatchDropFolder()
		{
			try
			{
				SearchProviderManager providerManager = new SearchProviderManager();
				Dictionary<string, string> providerProperties = providerManager.GetProviderProperties(SearchProvider.PelvaNix.ParCode);

				const string dropFolderLocationKey = "DropFolderLocation";
				// The folder setting must be present, non-blank and an existing directory; any
				// failure throws into the catch below, which ends the job instead of retrying.
				if (!providerProperties.ContainsKey(dropFolderLocationKey) || string.IsNullOrWhiteSpace(providerProperties[dropFolderLocationKey]) || !Directory.Exists(providerProperties[dropFolderLocationKey]))
				{
					throw new DirectoryNotFoundException("Invalid OnCompletedDrop Folder");
				}

				// Only .xml files directly inside the folder are watched and only Created events
				// are handled. The file's contents are never read here; its arrival only triggers
				// a fresh fetch of all orders from the provider.
				_pelvaNixFileSystemWatcher = new FileSystemWatcher(providerProperties[dropFolderLocationKey], "*.xml");
				_pelvaNixFileSystemWatcher.IncludeSubdirectories = false;
				_pelvaNixFileSystemWatcher.EnableRaisingEvents = true;
				_pelvaNixFileSystemWatcher.Created += new FileSystemEventHandler(PelvaNixFileWatcher_Created);

				Log("PelvaNix File System Watcher has started..", ErrorLogType.Info, null);
			}
			catch (Exception ex)
			{
				Log("Failed to start PelvaNix File System Watcher!", ErrorLogType.Critical, ex);

				// Stop job since it cant watch any more folders
				EndJobLog();
				OnCompleted(null);
			}
		}
		
		/// <summary>
		/// Callback for when results xml file is created
		/// </summary>
		/// <param name="sender">Sender the results file</param>
		/// <param name="e"></param>
		protected void PelvaNixFileWatcher_Created(object sender, FileSystemEventArgs e)
		{
			// FileSystemWatcher raises Created on thread-pool threads, so the lock serialises this
			// handler with the end of PelvaNixProcessAsync and with PelvaNixStop over the running,
			// queued and cancel flags.
			lock (_pelvaNixProcessLock)
			{
                // Once PelvaNixStop has set the cancel flag, new files are ignored.
                if (!_pelvaNixCancel)
				{
					Log(String.Format("Watched file {0} created", e.Name), ErrorLogType.Info, null);

					// If it is already running and an event is raised, it is possible an order might have been added while running
					// so need to raise a queued process
					if (_pelvaNixProcessRunning)
					{
						// Any number of files arriving during one run collapse into a single
						// follow-up run, which the current task's finally block starts.
						_pelvaNixQueueProcess = true;
					}
					else
					{
						_pelvaNixProcessRunning = true;
						_pelvaNixQueueProcess = false;
						// PelvaNixProcessAsync runs synchronously up to its first await, so
						// BeginJobLog and the start log entry happen while this lock is still
						// held.
						_pelvaNixProcessTask = PelvaNixProcessAsync();
					}
				}
			}
		}

		/// <summary>
		/// Processes the PelvaNix Response asynchronously
		/// </summary>
		/// <returns>Asynchronous task</returns>
		private async Task PelvaNixProcessAsync()
		{
			try
			{
				// Each run opens its own job log, which the finally block closes whether or not
				// processing throws.
				BeginJobLog();

				Log("PelvaNix processing started..", ErrorLogType.Info, null);

				// Task.Run moves the synchronous, Result-blocking provider calls onto the thread
				// pool, so the caller gets a Task back straight away.
				await Task.Run(() =>
				{
					PelvaNixGetResponseAndProcess();
				});

				Log("PelvaNix processing complete", ErrorLogType.Info, null);
			}
			catch (Exception exception)
			{
				Log("Exception processing PelvaNix Response", ErrorLogType.Critical, exception);
			}
			finally
			{
				// The job log is closed before the flags are examined, so a follow-up run started
				// below opens a fresh job log of its own.
				EndJobLog();

				lock (_pelvaNixProcessLock)
				{
					// If cancelled don't reset process running since it will not then return
					// until all tasks completed in Stop method
					if (!_pelvaNixCancel)
					{
						// Clearing the running flag and task here, under the lock the watcher also
						// takes, is what lets the next Created event start a new run; while
						// cancelled both are left as they are.
						_pelvaNixProcessRunning = false;
						_pelvaNixProcessTask = null;

						// Requeue a process since it might not have looked for
						// a file created during the last process
						if (_pelvaNixQueueProcess)
						{
							_pelvaNixQueueProcess = false;
							_pelvaNixProcessRunning = true;
							// The follow-up run replaces the task field, so Stop waits on the
							// newest run.
							_pelvaNixProcessTask = PelvaNixProcessAsync();
						}
					}
				}
			}
		}

		/// <summary>
		/// Indicates the PelvaNix processing to stop
		/// </summary>
		/// <param name="immediate">Indicates if cancellation should stop immediately</param>
		private void PelvaNixStop(bool immediate)
		{
			lock (_pelvaNixProcessLock)
			{
				// The cancel flag blocks both new watcher-triggered runs and the follow-up run
				// that the finally block would otherwise start.
				_pelvaNixCancel = true;

				if (_pelvaNixFileSystemWatcher != null)
				{
					// Disposing the watcher stops further Created events; clearing the field makes
					// a repeated stop skip this step.
					_pelvaNixFileSystemWatcher.Dispose();
					_pelvaNixFileSystemWatcher = null;
				}

				if (!immediate && _pelvaNixProcessTask != null)
				{
					// A non-immediate stop waits up to 10 * 1000 milliseconds for the current run;
					// Wait returns when the task ends or the time runs out and does not cancel it,
					// and an immediate stop does not wait at all.
					_pelvaNixProcessTask.Wait(10 * 1000);
				}
			}
		}

        /// <summary>
        /// Gets search results and uses them to update the existing search log
        /// </summary>
        public void SaiGetResponseAndProcess(Dictionary<string, string> options)
        {
            // A new order service is built from the options on every call, so the credentials held
            // in the options at call time are the ones used.
            SAIGlobalOrder getOrder = new SAIGlobalOrder(options);

            Dictionary<string, object> clientInfo = new Dictionary<string, object>();
            // The client code and token come from the UserName and Password options; if either key
            // is absent the indexer throws before any fetch and the exception leaves this method.
            clientInfo.Add("clientInfo.clientCode", options["UserName"]);
            clientInfo.Add("clientInfo.clientToken", options["Password"]);
            clientInfo.Add("clientInfo.termsAndConditionsAccepted", true);

            List<IDictionary<string, object>> result = null;

            // Get order details from SAI Global
            try
            {
                // GetAwaiter().GetResult() rethrows the original exception rather than an
                // AggregateException, which lets a SearchProviderException be caught by type here;
                // other exception types escape to the caller.
                result = getOrder.GetOrderDetailsAsync(clientInfo).GetAwaiter().GetResult();
            }
            catch (SearchProviderException saiGlobalException)
            {
                // A provider error is only a warning: result stays null and the run ends with "No
                // orders".
                Log(saiGlobalException.Message, ErrorLogType.Warning, null);
            }

            // if there are results, process each one
            if (result != null && result.Count > 0)
            {
                Log(string.Format("{0} orders to process", result.Count), ErrorLogType.Info, null);

                ParametersManager parametersManager = new ParametersManager();
                // Parameters[0] throws when no SPR row exists for the SAI code, ending the run
                // before any order is handled.
                ParametersDataSet parameters = parametersManager.SearchByParTypeAndCode("SPR", SearchProvider.SAI.ParCode);

                ParametersDataSet.ParametersRow providerRow = parameters.Parameters[0];

                // order the data so dispute orders come first and upgrade orders are ordered by SequenceNumber
                SortOrderDetails(result);

                int processedOrders = 0;
                int failedOrders = 0;

                foreach (IDictionary<string, object> searchItem in result)
                {
                    SearchesDataSet.Search_ResultsDataTable searchResults = null;
                    string orderId = null;
                    int matterNo = 0;
                    string userId = null;
                    string searchDescription = "Description missing from order";
                    DateTime? searchDateTime = null;

                    try
                    {
                        // Items without both keys are logged with their keys and still counted as
                        // processed.
                        if (searchItem.ContainsKey("OrderId") && searchItem.ContainsKey("MatterReference"))
                        {
                            orderId = searchItem["OrderId"].ToString();

                            string orderStatus = searchItem.ContainsKey("OrderStatus") ? searchItem["OrderStatus"].ToString() : "";
                            // Same status normalisation as the other providers: "** Error **"
                            // becomes "Error" and over ten characters become the first seven plus
                            // "..".
                            if (orderStatus == "** Error **") orderStatus = "Error";
                            else if (orderStatus.Length > 10) orderStatus = orderStatus.Substring(0, 7) + "..";

                            // Split matter, user and folioid from the dg or sai matter ref
                            string matterReference = searchItem["MatterReference"].ToString(); // GET MATTER, USER and FOLIO NUMBERS from the matter reference

                            // If the SAI order isnt from solrivex exclude it and mark it as read
                            try
                            {
                                // The FormatException caught below covers too many parts and a
                                // non-numeric matter, e.g. "ABC|XYZ" fails on int.Parse("ABC"); an
                                // OverflowException from a matter number too large for int is not
                                // caught here and reaches the per-order catch.
                                SplitMatterReference(matterReference, out matterNo, out userId, out int folioId, orderId);
                            }
                            catch (FormatException exFormat)
                            {
                                // Orders still InProgress are not marked read, while any other
                                // status is; in both cases the order counts as failed and continue
                                // skips the processedOrders increment.
                                if (!string.Equals(orderStatus, "InProgress", StringComparison.OrdinalIgnoreCase))
                                {
                                    getOrder.MarkAsRead(clientInfo, orderId).Wait();
                                }

                                failedOrders++;

                                Log(exFormat.Message + ". It is likely this SAI order was not created from SolriVex.", ErrorLogType.Error, null);
                                continue;
                            }

                            // The default text is also the marker used further down to spot
                            // existing folios whose text was never replaced by a product name.
                            string defaultDescription = "Dye & Durham Search";
                            searchDescription = defaultDescription;

                            string orderDescriptionMessage = null;
                            if (searchItem.ContainsKey("OrderStatusMessage"))
                            {
                                orderDescriptionMessage = searchItem["OrderStatusMessage"].ToString();
                            }

                            searchDateTime = null;
                            // Unlike the PelvaNix path, the parsed date is stored as parsed, with
                            // no UTC conversion.
                            if (searchItem.ContainsKey("OrderDate") && DateTime.TryParse(searchItem["OrderDate"].ToString(), out DateTime parsedDateTime))
                            {
                                searchDateTime = parsedDateTime;
                            }

                            // Create Folio from Attachment
                            List<OrderCertificateDetails> certificateDetails = new List<OrderCertificateDetails>();
                            int? searchLogFolioNo = null;
                            if (searchItem.ContainsKey(LegalSearchProviderResource.OrderDictionaryKeyName_AttachmentCertificates))
                            {
                                if (searchItem[LegalSearchProviderResource.OrderDictionaryKeyName_AttachmentCertificates] is IEnumerable<SAIGlobalCertificateInfo> certificates)
                                {
                                    Dictionary<string, string> transactionProductNames = new Dictionary<string, string>();
                                    // Every key containing "Transaction" is cast to a dictionary
                                    // and scanned for certificateReference and productName, and
                                    // entries with both become a certificate-to-product map; a
                                    // repeated certificate reference makes Add throw, failing the
                                    // whole order.
                                    foreach (KeyValuePair<string, object> kvp in searchItem.Where(kvp => kvp.Key.Contains("Transaction")))
                                    {
                                        string ref4 = "";
                                        string prodname = "";
                                        foreach (KeyValuePair<string, object> kvp2 in ((Dictionary<string, object>)kvp.Value))
                                        {
                                            if (kvp2.Key == "certificateReference")
                                            {
                                                ref4 = kvp2.Value.ToString();
                                            }

                                            if (kvp2.Key == "productName")
                                            {
                                                prodname = kvp2.Value.ToString();
                                            }
                                        }
                                        if (ref4 != "" && prodname != "")
                                        {
                                            transactionProductNames.Add(ref4, prodname);
                                        }
                                    }

                                    foreach (SAIGlobalCertificateInfo certificateAttach in certificates)
                                    {
                                        OrderCertificateDetails orderCertificateDetails = new OrderCertificateDetails();

                                        // The guid joins order id and certificate reference, e.g.
                                        // order "1001" with certificate "C7" gives "1001:C7"; it
                                        // serves as the folio link key, the folio reference number
                                        // and the Search_Results provider reference.
                                        string saiGuid = $"{orderId}:{certificateAttach.CertificateReference}";

                                        orderCertificateDetails.OrderCertificateMapping = saiGuid;
                                        // A product name from the transactions wins; otherwise the
                                        // certificate's own product name and reference are
                                        // combined, e.g. "Title - C7".
                                        if (transactionProductNames.TryGetValue(certificateAttach.CertificateReference, out string productName))
                                        {
                                            searchDescription = productName;
                                        }
                                        else
                                        {
                                            searchDescription = $"{certificateAttach.ProductName} - {certificateAttach.CertificateReference}";
                                        }

                                        // Does Folio for this order and certificate already exist?
                                        SearchResultFoliosDataSet.Search_Result_FoliosRow existingCertificateFolio = GetSearchResultFolioRow(SearchProvider.SAI.ParCode, matterNo, saiGuid);
                                        // There are three outcomes: no link row means the document
                                        // is downloaded and saved as a new folio; a link with a
                                        // folio number reuses that folio; a link whose folio
                                        // number is null does neither, leaving FolioNo null.
                                        if (existingCertificateFolio == null) // no, save attachment as a folio
                                        {
                                            Tuple<string, byte[]> document = getOrder.GetDocumentAsync(clientInfo, certificateAttach.CertificateReference).Result;
                                            if (document != null)
                                            {
                                                string fileNameAndExt = document.Item1;
                                                byte[] attachment = document.Item2;

                                                string infoType = new PrecedentRegManager().GetInfoTypeOrDefault(providerRow.par_details_4);

                                                // Create new folio
                                                searchLogFolioNo = AddFolio(userId, matterNo, fileNameAndExt, attachment, providerRow.par_details_4, searchDescription, saiGuid, infoType);
                                                if (searchLogFolioNo.HasValue && searchLogFolioNo.Value > 0)
                                                {
                                                    // Add guid to search results linked folios
                                                    AddSearchResultFolio(SearchProvider.SAI.ParCode, matterNo, saiGuid, searchLogFolioNo.Value);

                                                    // Add referral so it shows in folios list
                                                    AddReferralForFolio(userId, searchLogFolioNo.Value, providerRow.par_details_1, searchDescription);
                                                }
                                                else
                                                {
                                                    searchLogFolioNo = null;
                                                }

                                                // Downloaded documents are also gathered into the
                                                // item's Attachments entry keyed by file name; an
                                                // existing Attachments value must already be a
                                                // Dictionary<string, byte[]>, and a repeated file
                                                // name makes Add throw.
                                                if (!searchItem.ContainsKey("Attachments"))
                                                {
                                                    searchItem.Add("Attachments", new Dictionary<string, byte[]>());
                                                }

                                                ((Dictionary<string, byte[]>)searchItem["Attachments"]).Add(document.Item1, document.Item2);
                                            }
                                        }
                                        else if (!existingCertificateFolio.Issrf_folio_noNull())
                                        {
                                            searchLogFolioNo = existingCertificateFolio.srf_folio_no;

                                            // Existing folio for attachment needs updated to be consistent with other providers
                                            try
                                            {
                                                FoliosDataSet ds = GetFolio(existingCertificateFolio.srf_folio_no);
                                                if (ds.Folios.Count > 0)
                                                {
                                                    FoliosDataSet.FoliosRow rFol = ds.Folios[0];
                                                    // The folio text is replaced only when it still
                                                    // equals the default description and wt_summary is
                                                    // not null; other folios keep their text and no
                                                    // update is sent.
                                                    if (!rFol.Iswt_summaryNull() && rFol.wt_text == defaultDescription)
                                                    {
                                                        rFol.wt_text = searchDescription;
                                                        UpdateFolio(ds);
                                                    }
                                                }
                                                else
                                                {
                                                    Log(string.Format("Order linked to folio {0} but the folio record does not exist.", existingCertificateFolio.srf_folio_no), ErrorLogType.Notice, null);
                                                }
                                            }
                                            catch (SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException exService)
                                            {
                                                // Only a ServiceException from the folio read or
                                                // update is turned into a warning; any other
                                                // exception fails the order.
                                                Log("Exception updating folio description", ErrorLogType.Warning, exService);
                                            }
                                        }

                                        orderCertificateDetails.FolioNo = searchLogFolioNo;
                                        orderCertificateDetails.Description = searchDescription;

                                        certificateDetails.Add(orderCertificateDetails);

                                        // Resetting here keeps one certificate's folio number or
                                        // description from carrying over to the next.
                                        searchLogFolioNo = null;
                                        searchDescription = defaultDescription;
                                    }
                                }
                            }

                            // Create or update Search_Results record
                            int? costId = null;
                            foreach (OrderCertificateDetails orderCertificateDetails in certificateDetails)
                            {
                                costId = null;
                                // Rows are matched on the order-and-certificate guid first.
                                searchResults = GetSearchResult(providerRow.Par_Descript, orderCertificateDetails.OrderCertificateMapping, matterNo);

                                if (searchResults.Rows.Count == 0) // Look for orders from prior to certificate references added to save guid for attachments
                                {
                                    // The fallback key is the text before the first ':', e.g.
                                    // "1001:C7" gives "1001"; the in-memory rewrite of the
                                    // provider reference is persisted by the UpdateSearchResult
                                    // call below, which saves whenever GetChanges is non-null.
                                    string oldGuid = orderCertificateDetails.OrderCertificateMapping.Substring(0, orderCertificateDetails.OrderCertificateMapping.IndexOf(':'));
                                    searchResults = GetSearchResult(providerRow.Par_Descript, oldGuid, matterNo);

                                    // Update cert ref from SAI to ensure its found on next job run
                                    if (searchResults.Rows.Count > 0)
                                    {
                                        searchResults[0].sr_provider_reference = orderCertificateDetails.OrderCertificateMapping;
                                    }
                                }

                                if (searchResults.Rows.Count > 0)
                                {
                                    // A first disbursement is recorded only while the row has no
                                    // cost id and the order is not cancelled.
                                    if (((SearchesDataSet.Search_ResultsRow)searchResults.Rows[0]).Issr_cost_idNull() && !string.Equals(orderStatus, LegalSearchProviderResource.OrderStatusCancelled, StringComparison.OrdinalIgnoreCase))
                                    {
                                        costId = RecordDisbursement(SearchProvider.SAI.ParCode, matterNo, userId, orderCertificateDetails.OrderCertificateMapping, orderCertificateDetails.Description, providerRow, searchItem);
                                    }
                                    else if (string.Equals(orderStatus, LegalSearchProviderResource.OrderStatusCancelled, StringComparison.OrdinalIgnoreCase) && !((SearchesDataSet.Search_ResultsRow)searchResults.Rows[0]).Issr_cost_idNull())
                                    {
                                        searchDescription += string.Format(" (Refunded Cost ID {0})", ((SearchesDataSet.Search_ResultsRow)searchResults.Rows[0]).sr_cost_id);
										costId = RecordDisbursement(SearchProvider.SAI.ParCode, matterNo, userId, orderCertificateDetails.OrderCertificateMapping, orderCertificateDetails.Description, providerRow, searchItem);
                                    }

                                    // The certificate description is passed as the method name, so
                                    // the row's name follows the latest product name; status
                                    // details and URL are passed as null and keep their stored
                                    // values.
                                    UpdateSearchResult(searchResults, userId, searchDateTime, orderStatus, costId, orderCertificateDetails.FolioNo, orderCertificateDetails.Description, null, null);
                                }
                                else
                                {
                                    // A certificate with no matching row always attempts a
                                    // disbursement and gets a new row linked to its folio, if it
                                    // has one.
                                    costId = RecordDisbursement(SearchProvider.SAI.ParCode, matterNo, userId, orderCertificateDetails.OrderCertificateMapping, orderCertificateDetails.Description, providerRow, searchItem);

                                    CreateSearchResult(orderCertificateDetails.Description,
                                        providerRow.Par_Descript, orderCertificateDetails.OrderCertificateMapping, matterNo, userId, searchDateTime, orderStatus, costId, orderCertificateDetails.FolioNo, orderDescriptionMessage, null);
                                }
                            }

                            // Only archive searches 30 days after completion
                            if (string.Equals(orderStatus, LegalSearchProviderResource.OrderStatusComplete, StringComparison.OrdinalIgnoreCase) &&
                                (searchResults.Rows.Count > 0 &&
                                !((SearchesDataSet.Search_ResultsRow)searchResults.Rows[0]).Issr_cost_idNull() ||
                                costId != null) ||
                                (string.Equals(orderStatus, LegalSearchProviderResource.OrderStatusCancelled, StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(orderStatus, LegalSearchProviderResource.OrderStatusComplete, StringComparison.OrdinalIgnoreCase) &&
                                searchDateTime.HasValue && searchDateTime.Value < DateTime.Today.AddDays(-30)))
                            {
                                // Reached, with && binding tighter than ||, when the order is
                                // complete and the last certificate's row has a cost id or a cost
                                // was just recorded, when it is cancelled, or when it is complete
                                // with an order date more than 30 days before today; only the last
                                // certificate's searchResults and costId are tested, so a complete
                                // order with no cost and a 40-day-old date is still marked read.
                                // Wait wraps failures in an AggregateException for the per-order
                                // catch.
                                getOrder.MarkAsRead(clientInfo, orderId).Wait();
                            }

                            Log(string.Format("Order {0} processed", orderId), ErrorLogType.Info, null);
                        }
                        else
                        {
                            // Order item expects to have an orderid but doesnt
                            string invalidOrder = "Invalid Order\nContains Keys: ";
                            foreach (KeyValuePair<string, object> kvp in searchItem)
                            {
                                invalidOrder = invalidOrder + kvp.Key + ", ";
                            }

                            Log(invalidOrder, ErrorLogType.Error, null);
                        }

                        processedOrders++;
                    }
                    catch (Exception ex)
                    {
                        failedOrders++;

                        Log(string.Concat("Exception in order"), ErrorLogType.Critical, ex);

                        try
                        {
                            // Ensure search result reflects error status in order to be found for reprocessing
                            if (searchResults != null)
                            {
                                // As in the PelvaNix path, an Error status is written only once a
                                // Search_Results lookup has run, which for this provider means at
                                // least one certificate reached the row loop.
                                if (searchResults.Rows.Count > 0)
                                {
                                    UpdateSearchResult(searchResults, userId, searchDateTime, "Error", null, null, null, "Process failed. " + ex.Message);
                                }
                                else
                                {
                                    CreateSearchResult(searchDescription, providerRow.Par_Descript, orderId, matterNo, userId, searchDateTime, "Error", null, null, "Process failed. " + ex.Message, null);
                                }
                            }
                        }
                        catch (Exception exUpdate)
                        {
                            Log("Exception in order and attempt to update search results failed.", ErrorLogType.Critical, exUpdate);
                        }
                    }
                }

                // output results to the return string XML
                SetResult(string.Format("Orders Completed: {0}\nOrders Failed: {1}", processedOrders, failedOrders));
            }
            else
            {
                // Also reached when the fetch raised a SearchProviderException, since result then
                // stays null.
                SetResult("No orders");
            }
        }

        /// <summary>
        /// Builds dictionary of provider parameters
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetSaiProviderOptions()
        {
            string parCode = SearchProvider.SAI.ParCode;

            // Get properties - Client Id, and user name and password.
            Dictionary<string, string> providerProperties = new SearchProviderManager().GetProviderProperties(parCode);

            // Default SAI property map
            Dictionary<string, string> defaultProperties = new Dictionary<string, string>
            {
                { "BaseAddress", providerProperties["BaseAddressResponse"] },
                { "RequestAddressUri", providerProperties["ResponseAddressUri"] },
                { "CertificateMapping", "certificate" },
                { "CertificateReferenceMapping", "certificateReference" },
                { "ProductNameMapping", "productName" },
                { "DownloadUrlMapping", "pdfDocument" },
                { "ClientIdMapping", "clientInfo.clientCode" },
                { "MatterReferenceMapping", "syndicationUniqueRefNo" },
                { "MatterClientReferenceMapping", "clientReference" },
                { "OrderIdMapping", "orderId" },
                { "MatterOrderIdMapping", "orderReference" },
                { "OrderStatusMapping", "orderStatus" },
                { "OrderDateMapping", "orderDateTime" },
                { "TransactionAmountMapping", "productFee" },
                { "TransactionGSTAmountMapping", "productFeeGST" },
                { "TransactionServiceAmountMapping", "serviceFee" },
                { "TransactionServiceGSTAmountMapping", "serviceFeeGST" },
                { "TransactionDescriptionMapping", "productName" },
                { "PlacedByB2BMapping", "placedByB2B" },
                { "ReturnPDFMapping", "options.returnPDF" },
                { "DocumentReferenceMapping", "documentReference" },
                { "ProductNameFullMapping", "productName" },
            };

            // Update default properties with properties configured in database
            foreach (KeyValuePair<string, string> entry in defaultProperties)
            {
                // Defaults replace stored values with the same key. BaseAddressResponse and
                // ResponseAddressUri must exist in the stored properties or building the defaults
                // throws KeyNotFoundException; their values are copied under BaseAddress and
                // RequestAddressUri while the original keys remain. Several mappings name the same
                // field, e.g. ProductNameMapping and TransactionDescriptionMapping both give
                // productName.
                if (providerProperties.ContainsKey(entry.Key))
                {
                    providerProperties.Remove(entry.Key);
                }

                providerProperties.Add(entry.Key, entry.Value);
            }

            // The returned dictionary is the same one InnerRun later edits in place with each
            // resource's credentials.
            return providerProperties;
        }

        /// <summary>
        /// Gets search results and uses them to update the existing search log
        /// </summary>
        public void GlobalXGetResponseAndProcess()
        {
            // This literal keys the properties, saved logins, SPR row and folio links in this
            // method; RecordDisbursement converts cents to dollars only when the code it receives
            // equals SearchProvider.GlobalX.ParCode.
            string parCode = "GLOBALX";

            // Get properties - Client Id, and user name and password.
            Dictionary<string, string> saiGlobalProperties = new SearchProviderManager().GetProviderProperties(parCode);

            // Default GlobalX property map
            Dictionary<string, string> defaultProperties = new Dictionary<string, string>
            {
                { "BaseAddress", saiGlobalProperties["BaseAddressResponse"] },
                { "RequestAddressUri", saiGlobalProperties["ResponseAddressUri"] },
                { "MatterOrderIdMapping", "matter" },
                { "ClientIdMapping", "userId" },
                { "OrderIdMapping", "transId" },
                { "OrderStatusMapping", "DocStatus" },
                { "OrderDateMapping", "dateTime" },
                { "TransactionDescriptionMapping", "productDescription"},
                { "TransactionAmountMapping", "retailPrice" },
                { "TransactionGSTAmountMapping", "retailGst" },
                { "MatterReferenceMapping", "MatterReference" },
                { "UsersReferenceMapping", "Users[0].string" },
                { "DownloadUrlMapping", "File" },
                { "CertificateReferenceMapping", "FileType" },
                { "DocumentReferenceMapping", "DocumentId" },
                { "SearchReferenceMapping", "reference" },
                { "DocumentCriteriaMapping", "Criteria" },
				{ "DocumentDescriptionMapping", "DocumentDescription" }
			};

            // Update default properties with properties configured in database
            foreach (KeyValuePair<string, string> entry in defaultProperties)
            {
                // Same merge rule as the other providers: defaults overwrite stored keys, and
                // BaseAddressResponse and ResponseAddressUri must be present for the defaults to
                // be built.
                if (saiGlobalProperties.ContainsKey(entry.Key))
                {
                    saiGlobalProperties.Remove(entry.Key);
                }

                saiGlobalProperties.Add(entry.Key, entry.Value);
            }

            // The merged string properties are copied into an object-valued dictionary so the user
            // list can be added alongside them.
            Dictionary<string, object> clientInfo = saiGlobalProperties.ToDictionary(bo => bo.Key, bo => (object)bo.Value);

            // Add all individual users associated with the firm to retrieve orders for
            ResourcesManager rMgr = new ResourcesManager();
            // Every resource with a saved login for this code contributes its login user name;
            // resources without one are dropped by the null filter, and the order service receives
            // the list under IndividualUsersList.
            List<string> individualUsers = rMgr.GetAllResources("ALL").Resources.
                Select(resource => rMgr.GetSavedSearchLoginForCurrentUser(parCode, resource.re_res_no)).
                Where(login => login != null).Select(login => login.User).ToList();

            clientInfo.Add("IndividualUsersList", individualUsers);

            GlobalXOrder getOrder = new GlobalXOrder(clientInfo);

            // firmId comes from the UserName property; a missing key throws KeyNotFoundException
            // and the run fails in InnerRun's catch.
            Dictionary<string, object> options = new Dictionary<string, object>
            {
                {"firmId", clientInfo["UserName"]}
            };

            // The row is loaded only while the field is null, so a row loaded earlier by this job
            // instance is reused without reloading.
            if (_providerRow == null)
            {
                ParametersManager providerParametersManager = new ParametersManager();
                _providerRow = providerParametersManager.SearchByParTypeAndCode("SPR", parCode).Parameters[0];
            }

            // get historic orders, added days are number of hours after settling time (Par_Num2 is hours)
            options.Add("dateTime", _providerRow.Par_Num2 > 0 && _providerRow.Par_Num2 < 768 ? DateTime.Now.AddHours((double)(_providerRow.Par_Num2 * -1)) : DateTime.Now.AddDays(-1));
            // The dateTime option just added reaches back Par_Num2 hours when that value is above
            // 0 and below 768, e.g. 48 gives now minus 48 hours; any other value, including 0,
            // falls back to one day back.
            options.Add("transId", 0);

            // Get order details from GlobalX
            List<IDictionary<string, object>> result = getOrder.GetOrderDetailsAsync(options).Result;

            // if there are results, process each one
            if (result != null && result.Count > 0)
            {
                Log(string.Format("{0} orders/attachments to process", result.Count), ErrorLogType.Info, null);

                if (_providerRow == null)
                {
                    ParametersManager parametersManager = new ParametersManager();
                    ParametersDataSet parameters = parametersManager.SearchByParTypeAndCode("SPR", parCode);

                    _providerRow = parameters.Parameters[0];
                }

                // order the data so dispute orders come first and upgrade orders are ordered by SequenceNumber
                SortOrderDetails(result);

                int processedOrders = 0;
                int failedOrders = 0;

                foreach (IDictionary<string, object> searchItem in result)
                {
                    SearchesDataSet.Search_ResultsDataTable searchResults = null;
                    string orderId = null;
                    int matterNo = 0;
                    string userId = null;
                    int? parentSearchResultFolioNo = null;
                    string searchDescription = "Description missing from order";
                    string orderStatusMessage = null;
                    DateTime? searchDateTime = null;

                    try
                    {
                        // Items with an order id are search orders; items with only a matter
                        // reference and attachments are document deliveries; items with
                        // DocumentItems are only logged.
                        if (searchItem.ContainsKey("OrderId") && searchItem.ContainsKey("MatterReference"))
                        {
                            // orderId is from the GlobalX TransId element
                            orderId = searchItem["OrderId"].ToString();

                            // get the matter No from the "MatterReference"
                            string matterReference = searchItem["MatterReference"].ToString(); // GET MATTER, USER and FOLIO NUMBERS from the matter reference

                            // A reference that fails to split throws before searchResults is set,
                            // so the order counts as failed without an Error row.
                            SplitMatterReference(matterReference, out matterNo, out userId, out int folioId, orderId);

                            string orderStatus = searchItem.ContainsKey("OrderStatus") ? searchItem["OrderStatus"].ToString() : "";
                            if (orderStatus == "** Error **")
                            {
                                orderStatus = "Error";
                            }
                            else if (orderStatus.Length > 10)
                            {
                                orderStatus = string.Concat(orderStatus.Substring(0, 7), "..");
                            }

                            searchDescription = "Description missing from order";

                            if (searchItem.ContainsKey("TransactionDescription"))
                            {
                                // When TransactionDescription is present SearchReference must be
                                // too, e.g. "Title search" with reference "R1" gives "Title search
                                // - R1"; a missing SearchReference throws and fails the order.
                                searchDescription = searchItem["TransactionDescription"].ToString() + " - " + searchItem["SearchReference"].ToString();

                                // Add parent order reference to cost description
                                int parentOrderid;
                                decimal tAmount;
                                if (searchItem.ContainsKey("ParentOrderId") && int.TryParse(searchItem["ParentOrderId"].ToString(), out parentOrderid) &&
                                    parentOrderid > 0 && searchItem.ContainsKey("TransactionAmount") && decimal.TryParse(searchItem["TransactionAmount"].ToString(), out tAmount) &&
                                    tAmount < 0)
                                {
                                    searchDescription += string.Format(" (Original Ref {0})", parentOrderid);
                                }
                            }
                            else if (searchItem.ContainsKey("Transaction[0]") && searchItem["Transaction[0]"] is Dictionary<string, object>)
                            {
                                Dictionary<string, object> tran0 = (Dictionary<string, object>)searchItem["Transaction[0]"];
                                if (tran0.ContainsKey("TransactionDescription"))
                                {
                                    searchDescription = tran0["TransactionDescription"].ToString();
                                }
                            }

                            orderStatusMessage = null;
                            if (searchItem.ContainsKey("OrderStatusMessage"))
                            {
                                orderStatusMessage = searchItem["OrderStatusMessage"].ToString();
                            }

                            string onlineUrl = null;
                            if (searchItem.ContainsKey("OnlineUrl"))
                            {
                                onlineUrl = searchItem["OnlineUrl"].ToString();
                            }

                            searchDateTime = null;
                            // The parsed date is stored as parsed, without the UTC conversion the
                            // PelvaNix path applies.
                            if (searchItem.ContainsKey("OrderDate") && DateTime.TryParse(searchItem["OrderDate"].ToString(), out DateTime parsedDateTime))
                            {
                                searchDateTime = parsedDateTime;
                            }

                            // CREATE or UPDATE Search_Results record
                            searchResults = GetSearchResult(_providerRow.Par_Descript, orderId, matterNo);

                            int? cost_id = null;
                            // As for the other providers, an existing row is charged only while
                            // its cost id is null; false selects the ordinary cost codes, and the
                            // folio argument is null so the row's stored folio is left alone.
                            if (searchResults.Rows.Count > 0)
                            {
                                if (((SearchesDataSet.Search_ResultsRow)searchResults.Rows[0]).Issr_cost_idNull())
                                {
                                    cost_id = RecordDisbursement(parCode, matterNo, userId, orderId, searchDescription, _providerRow, searchItem, false);
                                }

                                UpdateSearchResult(searchResults, userId, searchDateTime, orderStatus, cost_id, parentSearchResultFolioNo, null, orderStatusMessage, onlineUrl);
                            }
                            else
                            {
                                // A new row is charged whenever RecordDisbursement finds a
                                // non-zero amount, which for this code means the amounts after
                                // division by 100.
                                cost_id = RecordDisbursement(parCode, matterNo, userId, orderId, searchDescription, _providerRow, searchItem, false);

                                CreateSearchResult(searchDescription, _providerRow.Par_Descript, orderId, matterNo, userId, searchDateTime, orderStatus, cost_id, parentSearchResultFolioNo, orderStatusMessage, onlineUrl);
                            }

                            Log(string.Format("Order {0} processed, matter reference: {1},"
                                + " order status: {2}, description: {3}, order status message: {4},"
                                + " order date: {5}",
                                orderId, matterReference,
                                orderStatus, searchDescription, orderStatusMessage,
                                searchDateTime), ErrorLogType.Info, null);
                        }
                        else if (!searchItem.ContainsKey("OrderId") && searchItem.ContainsKey("MatterReference") && searchItem.ContainsKey("Attachments"))
                        {
                            // Attachment items carry no order id, so orderId is null here and a
                            // split error names the order as "Unknown".
                            string matterReference = searchItem["MatterReference"].ToString(); // GET MATTER, USER and FOLIO NUMBERS from the matter reference

                            SplitMatterReference(matterReference, out matterNo, out userId, out int folioId2, orderId);

                            // Create folios from attachments
                            if (searchItem.ContainsKey("Attachments"))
                            {
                                Dictionary<string, byte[]> attachments = (Dictionary<string, byte[]>)searchItem["Attachments"];
                                foreach (KeyValuePair<string, byte[]> attachment in attachments)
                                {
                                    string fileName = attachment.Key;
                                    byte[] fileDoc = attachment.Value;

                                    // The link key is the file name without its extension, e.g.
                                    // "DOC123.pdf" gives "DOC123", so a file already linked for
                                    // the matter is skipped.
                                    SearchResultFoliosDataSet.Search_Result_FoliosRow searchResFol = GetSearchResultFolioRow(parCode, matterNo, Path.GetFileNameWithoutExtension(fileName));
                                    if (searchResFol == null)
                                    {
                                        // DocumentDescription and DocumentCriteria must both be
                                        // present; they form the folio precis, e.g. "Plan" and
                                        // "Lot 5" give "Plan - Lot 5".
                                        searchDescription = searchItem["DocumentDescription"].ToString() + " - " + searchItem["DocumentCriteria"].ToString();

                                        string infoType = new PrecedentRegManager().GetInfoTypeOrDefault(_providerRow.par_details_4);

                                        // No reference number is set on these folios. AddFolio
                                        // returns 0 on failure, and AddSearchResultFolio then
                                        // stores the link with a null folio number, so that file
                                        // is skipped on later runs too.
                                        int searchLogFolioNo = AddFolio(userId, matterNo, fileName, fileDoc, _providerRow.par_details_4, searchDescription, null, infoType);

                                        AddSearchResultFolio(parCode, matterNo, Path.GetFileNameWithoutExtension(fileName), searchLogFolioNo);

                                        AddReferralForFolio(userId, searchLogFolioNo, _providerRow.par_details_1, searchDescription);
                                    }
                                }

                                Log(string.Format("Order GlobalX Attachment processed on matter {0}, User: {1}", matterNo, userId), ErrorLogType.Info, null);
                            }
                        }
                        else if (searchItem.ContainsKey("DocumentItems"))
                        {
                            //"DocumentItems" search result not saved and no new folio
                            string result2 = searchItem["DocumentItems"].ToString();

                            // These items create no search row or folio; their content is only
                            // written to the log.
                            Log(string.Format("Document log details: {0}", result2), ErrorLogType.Info, null);
                        }
                        else
                        {
                            // Order item expects to have an orderid but doesnt
                            string invalidOrder = "Invalid Order\nContains Keys: ";
                            foreach (KeyValuePair<string, object> kvp in searchItem)
                            {
                                invalidOrder = invalidOrder + kvp.Key + ", ";
                            }

                            Log(invalidOrder, ErrorLogType.Error, null);
                        }

                        processedOrders++;
                    }
                    catch (Exception ex)
                    {
                        failedOrders++;

                        Log("Exception in order", ErrorLogType.Critical, ex);

                        try
                        {
                            // Ensure search result reflects error status in order to be found for reprocessing
                            if (searchResults != null)
                            {
                                // Attachment-only and DocumentItems items never set searchResults,
                                // so their failures write no Error row.
                                if (searchResults.Rows.Count > 0)
                                {
                                    UpdateSearchResult(searchResults, userId, searchDateTime, "Error", null, null, null, "Process failed. " + ex.Message);
                                }
                                else
                                {
                                    CreateSearchResult(searchDescription, _providerRow.Par_Descript, orderId, matterNo, userId, searchDateTime, "Error", null, null, "Process failed. " + ex.Message, null);
                                }
                            }
                        }
                        catch (Exception exUpdate)
                        {
                            Log("Exception in order and attempt to update search results failed.", ErrorLogType.Critical, exUpdate);
                        }
                    }
                }

                // output results to the return string XML
                SetResult(string.Format("Orders Completed: {0}\nOrders Failed: {1}", processedOrders, failedOrders));
            }
            else
            {
                // Reached for a null or empty list from the provider.
                SetResult("No orders");
            }
        }

        /// <summary>
        /// Sorts the data in way that dispute orders will be processed before upgrade orders and upgrade
        ///   orders are sorted by SequenceNumber
        /// </summary>
        /// <param name="result">the result</param>
        private void SortOrderDetails(List<IDictionary<string, object>> result)
        {
            // sort items by orderid
            result.Sort(new Comparison<IDictionary<string, object>>(delegate(IDictionary<string, object> firstPair, IDictionary<string, object> nextPair)
            {
                // compare is written only by XOR when exactly one side is true; otherwise it stays
                // 0, and each early return hands back its current value.
                int compare = 0;
                // XOR returns true only when both checks are true, meaning the comparison can go
                // on; a one-sided true sets compare to 1 or -1 and returns false, and two false
                // checks leave 0.
                Func<bool, bool, bool> XOR = delegate(bool checkOne, bool checkTwo)
                {
                    if (checkOne == true && checkTwo == false)
                        compare = 1;
                    else if (checkOne == false && checkTwo == true)
                        compare = -1;
                    else if (checkOne == true && checkTwo == true)
                        return true;

                    return false;
                };

                // An item with an OrderId sorts after one without, so attachment items lacking an
                // order id come first; two items without ids compare equal.
                if (!XOR(firstPair.ContainsKey("OrderId"), nextPair.ContainsKey("OrderId")))
                    return compare;

                string order1 = firstPair["OrderId"].ToString();
                string order2 = nextPair["OrderId"].ToString();

                int intOrderId1 = 0;
                int intOrderId2 = 0;

                bool isNumber1 = int.TryParse(order1, out intOrderId1);
                bool isNumber2 = int.TryParse(order2, out intOrderId2);

                // Numeric ids sort after non-numeric ones and two non-numeric ids compare equal,
                // so a no-id item, "ABC", "5" and "12" end up in that order.
                if (!XOR(isNumber1, isNumber2))
                    return compare;

                // Two numeric ids sort ascending.
                if (intOrderId1 < intOrderId2)
                    return -1;
                if (intOrderId1 > intOrderId2)
                    return 1;

                // With equal ids, an item having a SequenceNumber sorts after one without.
                if (!XOR(firstPair.ContainsKey("SequenceNumber"), nextPair.ContainsKey("SequenceNumber")))
                    return compare;

                // if the order ids are equal check the sequence number
                string sequence1 = firstPair["SequenceNumber"].ToString();
                string sequence2 = nextPair["SequenceNumber"].ToString();

                int intSequence1 = 0;
                int intSequence2 = 0;
                
                bool isSeqNumber1 = int.TryParse(sequence1, out intSequence1);
                bool isSeqNumber2 = int.TryParse(sequence2, out intSequence2);

                // Numeric sequence numbers sort ascending; when only one is numeric, XOR sets
                // compare so the numeric one goes after; two non-numeric sequences compare equal.
                if (XOR(isSeqNumber1, isSeqNumber2))
                {
                    if (intSequence1 < intSequence2)
                        return -1;
                    if (intSequence1 > intSequence2)
                        return 1;
                }

                // List.Sort is not stable, so items comparing equal here may change their relative
                // order.
                return compare;
            }));
        }

		/// <summary>
		/// Splits a matter reference string into a useful parts
		/// </summary>
		/// <param name="matterReference">Matter reference separated by something..must have [matter], [firmuser] and optionally [foliono]</param>
		/// <param name="matterNo">Matter number</param>
		/// <param name="userId">User id</param>
		/// <param name="folioNo">folio number</param>
		/// <param name="orderId">Order id</param>
		private void SplitMatterReference(string matterReference, out int matterNo, out string userId, out int folioNo, string orderId = null)
		{
			string[] split = null;
			// The separator is chosen by priority: ':' if present anywhere, else '|', else space,
			// so "1234|ABC:5" splits on ':' into "1234|ABC" and "5" and then fails on the matter
			// parse.
			if (matterReference.Contains(":"))
			{
				split = matterReference.Split(":".ToCharArray());
			}
			else if (matterReference.Contains("|"))
			{
				split = matterReference.Split("|".ToCharArray());
			}
			else
			{
				split = matterReference.Split(" ".ToCharArray());
			}

			// More than three parts throws a FormatException naming the order id, or "Unknown"
			// when none was passed; Split always returns at least one element.
			if (split == null || split.Length > 3)
			{
				throw new FormatException(string.Format("Expects Client ID to be split into Matter and User (Order ID {0})", (orderId == null ? "Unknown" : orderId)));
			}

			// Both "SolriVex_" and "SolriVex" prefixes are removed before parsing, e.g.
			// "SolriVex_1234" gives 1234; non-numeric text throws FormatException and a number too
			// big for int throws OverflowException.
			matterNo = int.Parse(split[0].Replace("SolriVex_", "").Replace("SolriVex", ""));

			if (split.Length > 1)
			{
				// The second part is kept only if it matches an existing resource number;
				// otherwise, or with no second part, the user falls back to PROADM. E.g.
				// "1234:ABC:567" gives matter 1234, user ABC if ABC is a resource, and folio 567.
				userId = split[1];

				ResourcesManager resourceManager = new ResourcesManager();
				ResourcesDataSet resources = resourceManager.GetResourceByResourceNo(userId);

				// Confirm is actual user
				if (resources.Resources.Rows.Count == 0)
				{
					userId = ACT_USER_PROADM;
				}
			}
			else
			{
				userId = ACT_USER_PROADM;
			}

			if (split.Count() > 2)
			{
				// A third part must be numeric; when absent the folio is 0, which callers read as
				// no linked folio.
				folioNo = int.Parse(split[2]);
			}
			else
			{
				folioNo = 0;
			}
		}

        /// <summary>
        /// Used by the PelvaNix and GlobalX paths; returns the cost id when a non-zero amount was
        /// recorded and null otherwise, and signITSearch switches to the SignIT cost codes.
        /// </summary>
        private int? RecordDisbursement(string searchProviderParCode, int matterNo, string userId, string orderId, string description,
            ParametersDataSet.ParametersRow providerRow, IDictionary<string, object> orderDetails, bool signITSearch)
        {
            // GlobalX amounts arrive in cents and are divided by this, e.g. 2750 and 275 become
            // 27.50 and 2.75.
            int CENTS_TO_DOLLARS = 100;

            decimal? transactionValue = null;
            decimal? transactionGSTValue = null;

            string providerName = providerRow.Par_Descript;
            string costCode = providerRow.par_details_2;
            string costCodeExclGst = providerRow.par_details_3;

            string cososupplier = "";
            string costsupplier2 = "";
            string costbank = "";
            string paymethod = "";

            // Collect disbursement cost code options and configure SignIT costing where needed //
            if (providerRow.par_details7 != "")
            {
                // Cost supplier, bank, payment method and disbursement type come from named
                // Property elements; a missing property gives an empty string.
                XElement xEleProperties = XElement.Parse(providerRow.par_details7);
                costsupplier2 = TryGetDetails7Property(xEleProperties, "CostSupplier");
                costbank = TryGetDetails7Property(xEleProperties, "CostBank");
                paymethod = TryGetDetails7Property(xEleProperties, "CostPaymentMethod");
                cososupplier = TryGetDetails7Property(xEleProperties, "CostDisbType");

                if (signITSearch)
                {
                    // For completed-document orders both cost codes are replaced from the
                    // properties, becoming empty strings when those properties are absent.
                    costCode = TryGetDetails7Property(xEleProperties, "SignITDisbCode");
                    costCodeExclGst = TryGetDetails7Property(xEleProperties, "SignITDisbCodeExclGst");
                }
            }

            // Both amount keys are required; without either one no disbursement is recorded.
            if (orderDetails.ContainsKey("TransactionAmount") && orderDetails.ContainsKey("TransactionGSTAmount"))
            {
                if (searchProviderParCode == SearchProvider.GlobalX.ParCode) // divide amount by 100 (convert cents to dollars)
                {
                    transactionValue = decimal.Parse(orderDetails["TransactionAmount"].ToString()) / CENTS_TO_DOLLARS;
                    transactionGSTValue = decimal.Parse(orderDetails["TransactionGSTAmount"].ToString()) / CENTS_TO_DOLLARS;
                }
                else // other providers amounts can be used as presented or dont have an amount
                {
                    // Other providers' amounts are used only when IsBillable reads "true" in any
                    // letter case; otherwise both values stay null and nothing is recorded.
                    if (orderDetails.ContainsKey("IsBillable") && orderDetails["IsBillable"].ToString().ToLower() == "true")
                    {
                        transactionValue = decimal.Parse(orderDetails["TransactionAmount"].ToString());
                        transactionGSTValue = decimal.Parse(orderDetails["TransactionGSTAmount"].ToString());
                    }
                }
            }

            // At least one of the two amounts must be non-zero, so a free item records nothing.
            if (transactionValue.HasValue && transactionGSTValue.HasValue && (transactionValue.Value != 0 || transactionGSTValue.Value != 0))
            {
                // A zero GST amount selects the GST-exclusive code, e.g. 27.50 with 0 GST uses
                // par_details_3 or its SignIT replacement.
                string costCodeBeingUsed = transactionGSTValue == 0 ? costCodeExclGst : costCode;

                int cost_id = new SearchProviderManager().RecordDisbursement(matterNo, ACT_USER_PROADM, userId, orderId, description,
                    transactionValue.Value, transactionGSTValue.Value, providerName, costCodeBeingUsed, cososupplier,
                    costsupplier2, costbank, paymethod);

                // A cost id of zero or less from the manager is treated as nothing recorded.
                if (cost_id > 0)
                {
                    return cost_id;
                }
            }

            return null;
        }

        /// <summary>
        /// Used by the SAI path; orderId here is the order-and-certificate guid, and the amounts
        /// come from the matching nested transaction instead of top-level keys.
        /// </summary>
        private int? RecordDisbursement(string searchProviderParCode, int matterNo, string userId, string orderId, string description,
                                      ParametersDataSet.ParametersRow providerRow, IDictionary<string, object> orderDetails)
        {
            // Both amounts default to zero, so when no transaction matches nothing is recorded.
            decimal transactionValue = 0, transactionGSTValue = 0;
            string providerName = providerRow.Par_Descript;
            string costCode = providerRow.par_details_2;
            string costCodeExclGst = providerRow.par_details_3;
            string cososupplier = "";
            string costsupplier2 = "";
            string costbank = "";
            string paymethod = "";

            if (providerRow.par_details7 != "")
            {
                XElement xEleProperties = XElement.Parse(providerRow.par_details7);
                costsupplier2 = TryGetDetails7Property(xEleProperties, "CostSupplier");
                costbank = TryGetDetails7Property(xEleProperties, "CostBank");
                paymethod = TryGetDetails7Property(xEleProperties, "CostPaymentMethod");
                cososupplier = TryGetDetails7Property(xEleProperties, "CostDisbType");
            }

            // Nested transactions are searched only when Transaction[0] exists.
            if (orderDetails.ContainsKey("Transaction[0]"))
            {
                foreach (KeyValuePair<string, object> searchItem in orderDetails)
                {
                    // Only keys of the exact form Transaction[n] count; each must hold a
                    // dictionary with orderId and certificateReference entries, and the first
                    // whose joined value equals orderId supplies the amounts, e.g. orderId "1001"
                    // with certificateReference "C7" matches "1001:C7".
                    if (Regex.IsMatch(searchItem.Key, @"^Transaction\[\d+\]$"))
                    {
                        if (Convert.ToString(((Dictionary<string, object>) searchItem.Value)["orderId"]) +
                            ":" +
                            Convert.ToString(((Dictionary<string, object>) searchItem.Value)["certificateReference"]) ==
                            orderId)
                        {
                            // Amounts are used as given, with no IsBillable check and no cents
                            // conversion.
                            transactionValue = Convert.ToDecimal(((Dictionary<string, object>)searchItem.Value)["TransactionAmount"]);
                            transactionGSTValue = Convert.ToDecimal(((Dictionary<string, object>)searchItem.Value)["TransactionGSTAmount"]);
                            break;
                        }
                    }
                }
            }

            if (transactionValue != 0 || transactionGSTValue != 0)
            {
                // Non-zero GST picks par_details_2 and zero GST picks par_details_3, the same
                // choice the other overload makes.
                string costCodeBeingUsed = transactionGSTValue != 0 ? costCode : costCodeExclGst;

                int cost_id = new SearchProviderManager().RecordDisbursement(matterNo, ACT_USER_PROADM, userId, orderId,
                    description, transactionValue, transactionGSTValue, 
                    providerName, costCodeBeingUsed, cososupplier, costsupplier2, costbank, paymethod);

                if (cost_id > 0)
                {
                    return cost_id;
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves the corresponding row from Search_Results table 
        ///   grabs the first (or any) for provider equal to stateSearch.provider, and providerreference equal to stateSearch.orderid
        /// </summary>
        /// <param name="provider">The provider for the order</param>
        /// <param name="providerReference">The provider reference for the order</param>
        /// <returns>The Search_Results rows</returns>
        private SearchesDataSet.Search_ResultsDataTable GetSearchResult(string provider, string providerReference, int matterNo)
        {
            // Only provider, provider reference and matter number are filled in; the other filters
            // are passed empty, zero or null.
            return new SearchManager().SearchResult(string.Empty, provider, providerReference, 0, string.Empty, matterNo, string.Empty, null, null, 1).Search_Results;
        }

        /// <summary>
        /// Adds a new Search_Result record
        /// </summary>
        /// <param name="searchName">the search method name</param>
        /// <param name="provider">the external information service provider</param>
        /// <param name="orderId">the order number</param>
        /// <param name="matterNo">the matter number</param>
        /// <param name="searchUser">the user id of the user who performed the search</param>
        /// <param name="searchDate">the date the search was performed</param>
        /// <param name="searchStatus">the status of the search</param>
        /// <param name="costId">the cost id</param>
        /// <param name="folioNo">the folio number of any requisition issued to retrieve documents</param>
        /// <param name="statusDetails">additional info</param>
        /// <param name="onlineUrl">online url for delayed retrieval of results</param>
        private void CreateSearchResult(string searchName, string provider, string orderId, int matterNo, string searchUser, DateTime? searchDate, string searchStatus, int? costId, int? folioNo, string statusDetails, string onlineUrl)
        {
            // A table from a new dataset holds just this one added row, which UpdateSearchResults
            // then saves.
            SearchesDataSet.Search_ResultsDataTable dtSearchResults = new SearchesDataSet().Search_Results;
            SearchesDataSet.Search_ResultsRow rowToUpdateSearch_Results = (SearchesDataSet.Search_ResultsRow)((DataTable)dtSearchResults).NewRow();

            rowToUpdateSearch_Results.sr_ins_user = ACT_USER_PROADM;
            rowToUpdateSearch_Results.sr_act_user = ACT_USER_PROADM;
            rowToUpdateSearch_Results.sr_search_user = searchUser;
            rowToUpdateSearch_Results.sr_ins_date = DateTime.Now;
            rowToUpdateSearch_Results.sr_act_date = DateTime.Now;

            if (folioNo.HasValue)
            {
                rowToUpdateSearch_Results.sr_folio_no = folioNo.Value;
            }
            else
            {
                rowToUpdateSearch_Results.Setsr_folio_noNull();
            }

            // Input parameters, output and client reference are saved as empty strings.
            rowToUpdateSearch_Results.sr_input_parameters = string.Empty;
            rowToUpdateSearch_Results.sr_output = string.Empty;

            rowToUpdateSearch_Results.sr_matter_id = matterNo;
            rowToUpdateSearch_Results.sr_status = searchStatus;
            rowToUpdateSearch_Results.sr_zsm_id = -1; //holds the csm_id which is NOT nullable so i defaulted to -1
            rowToUpdateSearch_Results.sr_provider = provider;
            rowToUpdateSearch_Results.sr_provider_reference = orderId;
            rowToUpdateSearch_Results.sr_client_reference = string.Empty; // may not have a client reference from either system
            rowToUpdateSearch_Results.sr_method_name = searchName;

            if (costId.HasValue)
            {
                rowToUpdateSearch_Results.sr_cost_id = costId.Value;
            }
            else
            {
                rowToUpdateSearch_Results.Setsr_cost_idNull();
            }

            rowToUpdateSearch_Results.sr_status_details = statusDetails;
            rowToUpdateSearch_Results.sr_online_url = onlineUrl;

            // With no date, sr_search_date is not assigned and keeps whatever the new row holds by
            // default.
            if (searchDate.HasValue)
            {
                rowToUpdateSearch_Results.sr_search_date = searchDate.Value;
            }

            dtSearchResults.AddSearch_ResultsRow(rowToUpdateSearch_Results);

            SearchProviderManager searchProviderManager = new SearchProviderManager();
            searchProviderManager.UpdateSearchResults(dtSearchResults);
        }

        /// <summary>
        /// Updates the Search_Result record
        /// </summary>
        /// <param name="dtSearchResults">Search results dataset to be updated</param>
        /// <param name="searchUser">the user id of the user who performed the search</param>
        /// <param name="searchDate">the date the search was performed</param>
        /// <param name="searchStatus">the status of the search</param>
        /// <param name="costId">the cost id</param>
        /// <param name="folioNo">the folio id of any requisition issued to retrive documents</param>
        /// <param name="searchName">the search method name</param>
        /// <param name="statusDetails">additional info</param>
        /// <param name="onlineUrl">online url for delayed retrieval of results</param>
        private void UpdateSearchResult(SearchesDataSet.Search_ResultsDataTable dtSearchResults, string searchUser, DateTime? searchDate, string searchStatus, int? costId, int? folioNo, string searchName = null, string statusDetails = null, string onlineUrl = null)
        {
            // Only the first row is updated, and each column is assigned only when its value
            // differs, so a call that changes nothing leaves GetChanges null and skips the save.
            // Apart from the status, which is always applied, null or blank arguments keep the
            // stored values, so those columns can be set here but not cleared.
            const string actUser = ACT_USER_PROADM;

            SearchesDataSet.Search_ResultsRow rowToUpdateSearch_Results = ((SearchesDataSet.Search_ResultsRow)dtSearchResults.Rows[0]);

            // LAST MODIFIED USER
            if (rowToUpdateSearch_Results.sr_act_user != actUser)
            {
                rowToUpdateSearch_Results.sr_act_user = actUser;
            }

            // STATUS
            if (rowToUpdateSearch_Results.sr_status != searchStatus)
            {
                rowToUpdateSearch_Results.sr_status = searchStatus;
            }

            // SEARCH DATE
            if (searchDate != null)
            {
                if (rowToUpdateSearch_Results.Issr_search_dateNull() || rowToUpdateSearch_Results.sr_search_date != searchDate)
                {
                    rowToUpdateSearch_Results.sr_search_date = (DateTime)searchDate;
                }
            }

            // SEARCH USER - originall set as user who performed the search, but if no user match then in most cases should be proadm user
            if (!string.IsNullOrWhiteSpace(searchUser))
            {
                if (rowToUpdateSearch_Results.Issr_search_userNull() || rowToUpdateSearch_Results.sr_search_user != searchUser)
                {
                    rowToUpdateSearch_Results.sr_search_user = searchUser;
                }
            }

            // COST ID
            if (costId != null)
            {
                if (rowToUpdateSearch_Results.Issr_cost_idNull() || rowToUpdateSearch_Results.sr_cost_id != costId)
                {
                    rowToUpdateSearch_Results.sr_cost_id = costId.Value;
                }
            }

            // FOLIO ID
            if (folioNo != null)
            {
                if (rowToUpdateSearch_Results.Issr_folio_noNull() || rowToUpdateSearch_Results.sr_folio_no != folioNo)
                {
                    rowToUpdateSearch_Results.sr_folio_no = (int)folioNo;
                }
            }

            // SEARCH NAME
            if (!string.IsNullOrWhiteSpace(searchName) && rowToUpdateSearch_Results.sr_method_name != searchName)
            {
                rowToUpdateSearch_Results.sr_method_name = searchName;
            }

            // SEARCH STATUS DETAILS
            if (!string.IsNullOrWhiteSpace(statusDetails))
            {
                if (rowToUpdateSearch_Results.Issr_status_detailsNull() || rowToUpdateSearch_Results.sr_status_details != statusDetails)
                {
                    rowToUpdateSearch_Results.sr_status_details = statusDetails;
                }
            }

            // SEARCH ONLINEURL
            if (!string.IsNullOrWhiteSpace(onlineUrl))
            {
                if (rowToUpdateSearch_Results.Issr_online_urlNull() || rowToUpdateSearch_Results.sr_online_url != onlineUrl)
                {
                    rowToUpdateSearch_Results.sr_online_url = onlineUrl;
                }
            }

            // If changes were made save it
            if (dtSearchResults.GetChanges() != null)
            {
                // UPDATE THE RECORD
                SearchProviderManager searchProviderManager = new SearchProviderManager();
                // GetChanges also picks up edits made to the row before the call, such as the
                // provider-reference rewrite in the SAI path.
                searchProviderManager.UpdateSearchResults(dtSearchResults);
            }
        }

        /// <summary>
        /// Adds the referral to the folio
        /// </summary>
        /// <param name="userId">the user to be referred to</param>
        /// <param name="folioId">the folio id to be referred</param>
        /// <param name="reason">reason for the referral</param>
        /// <param name="remarks">remarks for the referral</param>
        private void AddReferralForFolio(string userId, int folioId, string reason, string remarks)
        {
            FileReferralsDataSet.File_ReferralsDataTable referralTable = new FileReferralsDataSet.File_ReferralsDataTable();
            FileReferralsDataSet.File_ReferralsRow referralRow = referralTable.NewFile_ReferralsRow();

            referralRow.ref_ins_date = DateTime.Now;
            referralRow.ref_ins_user = ACT_USER_PROADM;
            referralRow.ref_act_date = DateTime.Now;
            referralRow.ref_last_referred_by = ACT_USER_PROADM;
            referralRow.ref_last_referred_date = DateTime.Now;
            // "F" with the folio number as text is the pair DeleteReferralForFolio searches on to
            // find this referral again.
            referralRow.ref_file_ind = "F";
            referralRow.ref_file_no = folioId.ToString();
            // The referral goes to userId; every caller in this class passes the provider's
            // par_details_1 as the reason and the folio description as the remarks.
            referralRow.wt_referred_to = userId;
            referralRow.ref_reason = reason;
            referralRow.ref_priority = 0;
            referralRow.Setref_letter_of_instructionNull();
            referralRow.ref_remarks = remarks;
            referralRow.ref_issue_type = "";
            referralRow.ref_act_user = ACT_USER_PROADM;

            referralTable.AddFile_ReferralsRow(referralRow);

            FileReferralsManager referralsManager = new FileReferralsManager();
            referralsManager.UpdateFileReferral(referralTable, ACT_USER_PROADM);
        }

        /// <summary>
        /// Creates a folio for the matter no based on a provided attachment
        /// </summary>
        /// <param name="userId">user the folio will be referred too</param>
        /// <param name="matterNo">the matter for the folio</param>
        /// <param name="fileNameAndExt">The file name for the attachment</param>
        /// <param name="attachment">The attachment in bytes</param>
        /// <param name="documentType">The Document type for the folio</param>
        /// <param name="precis">The precis for the folio</param>
        /// <param name="referenceNo">The reference number the folio will be linked with</param>
        private int AddFolio(string userId, int matterNo, string fileNameAndExt, byte[] attachment, string documentType,
            string precis, string referenceNo = null, string infoType = null)
        {
            // The site's App_Data folder (as the upload formatter finds it): a job runs outside any request, where
            // Mono's HostingEnvironment.MapPath gives null.
            string tempFilePath = Path.Combine(AppDomain.CurrentDomain.GetData("DataDirectory").ToString(), string.Format("{0}.tmp", Guid.NewGuid().ToString()));
            // The attachment is written to a uniquely named .tmp file whose path the repository
            // receives; a write failure here is not caught and propagates to the caller.
            File.WriteAllBytes(tempFilePath, attachment);

            // "M" is passed as the file indicator for every folio created here.
            const string fileinddraftFolioDatabase = "M";
            string fileExtension = Path.GetExtension(fileNameAndExt);
            // The leading dot is dropped, e.g. "report.pdf" gives "pdf"; a name without an
            // extension gives an empty string.
            if (fileExtension.Length > 0 && fileExtension[0] == '.')
            {
                fileExtension = fileExtension.Substring(1);
            }

            Folio folio = new Folio(ACT_USER_PROADM, userId, fileinddraftFolioDatabase, matterNo, documentType);

            folio.InfoType = infoType;
            folio.Precis = precis;
            folio.HasAttachment = true;
            folio.AttachmentFileExtension = fileExtension;

            // A null reference number leaves the folio's ReferenceNo unset, as happens for GlobalX
            // attachment folios.
            if (referenceNo != null)
            {
                folio.ReferenceNo = referenceNo;
            }
            int folioNo = 0;

            // Save failures are logged, not rethrown, and the method then returns 0, which callers
            // test before linking the folio.
            try
            {
                FoliosRepository repo = new FoliosRepository();
                folioNo = repo.AddFolioSkippingConstraintChecks(folio, ACT_USER_PROADM, tempFilePath);
            }
            catch (Exception ex) // the full file as not been saved or connection failed
            {
                Log("Error saving folio attachment", ErrorLogType.Critical, ex);
            }

            return folioNo;
        }

        /// <summary>
        /// Gets an existing link between folio and search log
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="matterNo"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        private SearchResultFoliosDataSet.Search_Result_FoliosRow GetSearchResultFolioRow(string provider, int matterNo, string guid)
        {
            SearchResultFoliosDataSet.Search_Result_FoliosDataTable foliosTable = new SearchManager().GetSearchResultFolio(provider, matterNo, guid);
            SearchResultFoliosDataSet.Search_Result_FoliosRow row = null;
            // Only the first matching link is returned, or null when none exists.
            if (foliosTable.Count > 0)
            {
                row = foliosTable[0];
            }

            return row;
        }

        /// <summary>
        /// Link details of folio to search log
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="matterNo"></param>
        /// <param name="guid"></param>
        /// <param name="folioNo"></param>
        private void AddSearchResultFolio(string provider, int matterNo, string guid, int folioNo)
        {
            SearchResultFoliosDataSet.Search_Result_FoliosDataTable dataTable = new SearchResultFoliosDataSet.Search_Result_FoliosDataTable();
            SearchResultFoliosDataSet.Search_Result_FoliosRow row = dataTable.NewSearch_Result_FoliosRow();

            // The new row gets srf_id -1 and PROADM as insert and acting user.
            row.srf_id = -1;
            row.srf_matter = matterNo;
            row.srf_act_user = ACT_USER_PROADM;
            row.srf_act_date = DateTime.Now;
            row.srf_guid = guid;
            row.srf_ins_date = DateTime.Now;
            row.srf_ins_user = ACT_USER_PROADM;
            row.srf_provider = provider;

            // A folio number of zero or less is stored as null, so the link still exists and marks
            // the guid as handled.
            if (folioNo <= 0)
            {
                row.Setsrf_folio_noNull();
            }
            else
            {
                row.srf_folio_no = folioNo;
            }

            dataTable.AddSearch_Result_FoliosRow(row);

            UpdateSearchResultFolio(dataTable);
        }

        /// <summary>
        /// Updates the link between search and folio
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="matterNo"></param>
        /// <param name="guid"></param>
        /// <param name="folioNo"></param>
        private void UpdateSearchResultFolio(string provider, int matterNo, string guid, int folioNo)
        {
            SearchResultFoliosDataSet.Search_Result_FoliosDataTable foliosTable = new SearchManager().GetSearchResultFolio(provider, matterNo, guid);
            // Only an existing link is changed, the first one found; with no row for the guid
            // nothing is written. The insert date is reset too, and a folio number of zero or less
            // is stored as null.
            if (foliosTable.Any())
            {
                SearchResultFoliosDataSet.Search_Result_FoliosRow row = foliosTable.First();

                row.srf_act_date = DateTime.Now;
                row.srf_act_user = ACT_USER_PROADM;
                row.srf_folio_no = folioNo;
                row.srf_ins_date = DateTime.Now;

                if (folioNo <= 0)
                {
                    row.Setsrf_folio_noNull();
                }
                else
                {
                    row.srf_folio_no = folioNo;
                }

                UpdateSearchResultFolio(foliosTable);
            }
        }

        /// <summary>
        /// Updates search to folio link
        /// </summary>
        /// <param name="dt"></param>
        private void UpdateSearchResultFolio(SearchResultFoliosDataSet.Search_Result_FoliosDataTable dt)
        {
            SearchManager searchManager = new SearchManager();
            searchManager.UpdateSearchResultFolio(dt);
        }

        /// <summary>
        /// Gets folio record
        /// </summary>
        /// <param name="folioNo"></param>
        /// <returns></returns>
        private FoliosDataSet GetFolio(int folioNo)
        {
            return new FoliosManager().GetFoliosRecord(folioNo);
        }

        /// <summary>
        /// Updates folio record
        /// </summary>
        /// <param name="ds">Folios dataset to be updated</param>
        private void UpdateFolio(FoliosDataSet ds)
        {
            // UPDATE THE RECORD
            FoliosManager foliosManager = new FoliosManager();
            foliosManager.UpdateFolios(ds, ACT_USER_PROADM);
        }

        /// <summary>
        /// Updates the SignIT status of a folio
        /// </summary>
        /// <param name="folioNo"></param>
        /// <param name="status"></param>
        /// <param name="user"></param>
        private void UpdateSignITStatus(int folioNo, string status, string user)
        {
            FoliosManager foliosManager = new FoliosManager();
            foliosManager.UpdateSignITStatus(folioNo, status, user);
        }

        /// <summary>
        /// Updates properties from the origainal folio to the new folio required by SignIT
        /// </summary>
        /// <param name="originalFolioNo"></param>
        /// <param name="newFolioNo"></param>
        /// <param name="reuseDiscDateForSendDate"></param>
        private void UpdateSignITFolioDetails(int originalFolioNo, int newFolioNo, bool reuseDiscDateForSendDate)
        {
            // Both folios must exist, since row 0 of each dataset is read without a check.
            FoliosDataSet originalFolioDataSet = GetFolio(originalFolioNo);
            FoliosDataSet newFolioDataSet = GetFolio(newFolioNo);

            newFolioDataSet.Folios[0].mfo_file_ind = originalFolioDataSet.Folios[0].mfo_file_ind;
            newFolioDataSet.Folios[0].mfo_retention_type = originalFolioDataSet.Folios[0].mfo_retention_type;
            newFolioDataSet.Folios[0].mfo_sec_level = originalFolioDataSet.Folios[0].mfo_sec_level;
            newFolioDataSet.Folios[0].mfo_status = originalFolioDataSet.Folios[0].mfo_status;

            if (reuseDiscDateForSendDate)
            {
                // Copied from completed doc folio or switched on in configuration.
                newFolioDataSet.Folios[0].mfo_disclosed = originalFolioDataSet.Folios[0].mfo_disclosed;
                // The disclosure date is copied only when the original has one, while the
                // disclosed flag is copied whenever the option is on.
                if (!originalFolioDataSet.Folios[0].Ismfo_date_disclosedNull())
                {
                    newFolioDataSet.Folios[0].mfo_date_disclosed = originalFolioDataSet.Folios[0].mfo_date_disclosed;
                }
            }

            UpdateFolio(newFolioDataSet);
        }

        /// <summary>
        /// Finnalises a folio
        /// </summary>
        /// <param name="folioNo"></param>
        private void FinaliseFolio(int folioNo)
        {
            FoliosDataSet originalFolioDataSet = GetFolio(folioNo);

            // Finalisation works on the folio's wt_1st_fs_id rather than its folio number, with
            // PROADM as the user.
            new FoliosStorageManager().Finalise(ACT_USER_PROADM, originalFolioDataSet.Folios[0].wt_1st_fs_id, false);
        }

        /// <summary>
        /// Attempts to get parameter value
        /// </summary>
        /// <param name="xEleProperties">XML element with details</param>
        /// <param name="propertyName">Name to look for</param>
        /// <returns>Value of match, blank otherwise</returns>
        private string TryGetDetails7Property(XElement xEleProperties, string propertyName)
        {
            // Every Property element needs a name attribute, since reading Value from a missing
            // attribute throws; the first element whose name matches wins, and no match returns an
            // empty string.
            XElement xElem = xEleProperties.Elements("Property").FirstOrDefault(p => p.Attribute("name").Value == propertyName);

            if (xElem == null)
            {
                return "";
            }

            return xElem.Value;
        }

        /// <summary>
        /// Details of an order certificate and the folio it was saved to
        /// </summary>
        private class OrderCertificateDetails
        {
            /// <summary>
            /// Order and certificate reference
            /// </summary>
            public string OrderCertificateMapping { get; set; }

            /// <summary>
            /// Description of the certificate
            /// </summary>
            public string Description { get; set; }

            /// <summary>
            /// Folio the certificate was saved to
            /// </summary>
            public int? FolioNo { get; set; }
        }
    }
}
