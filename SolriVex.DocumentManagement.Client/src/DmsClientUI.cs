/*
 * Static entry points that UI code calls to move folios, folio attachments, document precedents,
 * forms processing forms and folio emails to and from DMS servers. Each public method resolves a
 * DmsClient through DmsClientInstancesManager and runs the work either inside
 * DmsProgressForm.RunActionWithProgressDisplay, which supplies a cancellation token, or through
 * TaskHelper.ExecuteSync for short calls. Failures go to HandleAggregateException, which shows a
 * message box, unless handleExceptions is false; in that case the first flattened inner exception
 * is rethrown. Folio uploads over 2 GiB are sent in 128 MB chunks through a temporary file. Folio
 * downloads request numbered chunks and join them on disk. Precedent and form uploads raise static
 * events on success.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SolriVex.Common;
using SolriVex.Common.ExtensionMethods;
using SolriVex.DocumentManagement.Client.Http;
using PathHelpers = SolriVex.DocumentManagement.Client.Http.PathHelpers;
using SolriVex.DocumentManagement.Client.Http.Errors;
using SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.ApplicationService.DMS;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.DataSets.ModelConverters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using SolriVex.LogProvider;

namespace SolriVex.DocumentManagement.Client
{


	public class DmsClientUI
	{
		/// <summary>
		/// Shared by HandleAggregateException and the folio upload, and passed to LMLogger by the
		/// bulk download, so all their output goes to the one named logger.
		/// </summary>
		private static readonly Logger           _logger = LogManager.GetLogger("SolriVex.DMSClient");

		/// <summary>
		/// Returned by UploadNewFolioWithAttachment. A handled failure yields FolioNo 0 and an
		/// empty DmsServer, which is why CheckInFolioAttachment and AddFolioAttachment compare
		/// FolioNo with the expected id to decide success.
		/// </summary>
		public class UploadNewFolioResult
		{
			public int FolioNo { get; set; }
			public string DmsServer { get; set; }
		}


		#region Events

		/// <summary>
		/// Static events, so every subscriber hears uploads made through any call of this class.
		/// They are raised only after an upload reports success.
		/// </summary>
		public static event EventHandler<DocumentPrecedentUploadedEventArgs> DocumentPrecedentUploaded;
		public static event EventHandler<FormsProcessingFormUploadedEventArgs> FormsProcessingFormUploaded;

		/// <summary>
		/// The null-conditional invoke makes raising the event a no-op when nobody has subscribed.
		/// </summary>
		protected static void OnDocumentPrecedentUploaded(object sender, DocumentPrecedentUploadedEventArgs args)
		{
			DocumentPrecedentUploaded?.Invoke(sender, args);
		}

		protected static void OnFormsProcessingFormUploaded(object sender, FormsProcessingFormUploadedEventArgs args)
		{
			FormsProcessingFormUploaded?.Invoke(sender, args);
		}

		#endregion Events

		#region General

		private static void ShowErrorMessageBox(Exception ex)
		{
			ShowErrorMessageBox(ex.Message);
		}

		private static void ShowErrorMessageBox(string message)
		{
			MessageBoxHelper.Show(message, "SolriVex", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// The central failure path. It flattens the aggregate, logs the first inner exception, and
		/// then chooses by its type. A cancellation shows "timed out" only when the caller did not
		/// pass cancelled = true, so a user cancel stays silent. A DmsClientException shows its own
		/// message. Any other type is rethrown, so even callers that handle exceptions still
		/// propagate unexpected failures.
		/// </summary>
		private static void HandleAggregateException(AggregateException aex, bool cancelled = false)
		{
			// Flatten lifts nested AggregateExceptions, so InnerException is the first real
			// failure. For example, Aggregate(Aggregate(DmsClientException)) yields the
			// DmsClientException.
			var innerException = aex.Flatten().InnerException;

			LMLogger.WriteErrorLog(innerException, "Error occurred.", _logger, "HandleAggregateException");

			switch (innerException)
			{
				case OperationCanceledException _:
					if (!cancelled)
					{
						ShowErrorMessageBox("DMS operation timed out");
					}
					break;
				case DmsClientException ae:
					ShowErrorMessageBox(ae);
					break;
				default:
					throw innerException;
			}
		}
		#endregion General

		#region Folio

		/// <summary>
		/// The shared upload engine, in one of three modes. checkIn PUTs a new file to an existing
		/// folio and wins over addFolioAttachment. addFolioAttachment POSTs an extra attachment to
		/// BasedOnFolioId. Otherwise a new folio is POSTed to api/folios on the server that serves
		/// the folio's file association. In every mode the stream is sent as one multipart request,
		/// or as chunked requests when it is larger than 2,147,483,648 bytes.
		/// </summary>
		public static UploadNewFolioResult UploadNewFolioWithAttachment(
			Folio newFolio,
			Stream fileStream,
			string fileName,
			bool handleExceptions = true,
			string existingServer = "",
			int existingFolioId = 0,
			bool checkIn = false,
			bool addFolioAttachment = false)
		{
			// The token starts as the default token and is replaced by the progress form's token
			// once the lambda runs. The catch blocks can then tell a user cancel from a timeout. A
			// failure before the lambda starts leaves IsCancellationRequested false.
			CancellationToken tok = new CancellationToken();
			DmsClient dmsClient = null;

			// The client lookups sit outside the try block. A missing server configuration throws
			// a DmsClientException to the caller even when handleExceptions is true.
			if (checkIn)
			{
				dmsClient = DmsClientInstancesManager.GetClient(existingServer);

				if (dmsClient == null)
					throw new DmsClientException($"Could not retrieve configuration for server {existingServer}");
			}
			else if (addFolioAttachment)
			{
				dmsClient = DmsClientInstancesManager.GetClient(existingServer);

				if (dmsClient == null)
					throw new DmsClientException($"Could not retrieve configuration for server {existingServer}");

				if (!string.IsNullOrEmpty(newFolio.OverrideFileName) && newFolio.OverrideFileName.Length > 64)
				{
					//File name in Storage is nvarchar(64) so we need to limit to that before sending to server
					newFolio.OverrideFileName = newFolio.OverrideFileName.Substring(0, 64);
				}

				// Sets the flag on the caller's Folio object itself, so the caller sees the change
				// after the call returns.
				newFolio.HasAttachment = true;
			}
			else
			{
				// A new folio has no server yet, so one is chosen from its FileInd and FileNo.
				dmsClient = DmsClientInstancesManager.GetClientForFileAssociation(newFolio.FileInd, newFolio.FileNo);
				_logger.Debug("Fetched DMS instance");
				if (dmsClient == null)
				{
					_logger.Debug("DMS instance is null");
					throw new DmsClientException($"Could not find suitable DMS server for new folio associated with file {newFolio.FileInd}-{newFolio.FileNo}");
				}

				// The name is stripped of illegal characters and then passed to
				// DmsClient.TruncateFileName together with the full path. An empty or null
				// AttachmentFileName is left untouched.
				if (!string.IsNullOrEmpty(newFolio.AttachmentFileName))
				{
					var strippedFileName = Path.GetFileName(newFolio.AttachmentFileName).StripIllegalCharacters();
					newFolio.AttachmentFileName = DmsClient.TruncateFileName(Path.GetFullPath(newFolio.AttachmentFileName), strippedFileName);
				}
			}

			try
			{
				// Captured before the upload so the result can report which server now holds the
				// folio.
				string DmsServer = dmsClient.ServerMnemonic;

				_logger.Debug("Begin Folio upload with DMSProgressForm");

				// The async lambda's int result becomes the folio number. The first catch below
				// deals with AggregateException raised out of this call.
				int newFolioNo = DmsProgressForm.RunActionWithProgressDisplay(async cancellationToken =>
				{
					tok = cancellationToken;

					_logger.Debug("Try to upload folio and return task");

					// The whole file is treated as one chunk (1% done, 100% to add). The chunked
					// path overwrites these values before each chunk.
					DmsProgressForm.ChunksAlreadyDonePercent    = 1;
					DmsProgressForm.CurrentChunkWillAddPercent = 100;

					// Read from the file on disk by name, not from the stream. It is sent with
					// every chunk and with add-attachment requests.
					DateTime lastWriteTimeUtc = File.GetLastWriteTimeUtc(fileName);
					// Only a brand-new folio gets the current time. Check-in and add-attachment
					// keep the caller's ChangeDate, which check-in sends as
					// StorageRecordChangeDate.
					if (!checkIn && !addFolioAttachment)
					{
						newFolio.ChangeDate = DateTime.Now;
					}

					_logger.Debug("Starting folio upload");


					// Length requires a seekable stream. This total decides both the chunking
					// threshold and the end condition of the chunk loop.
					var totalLenth = fileStream.Length;
					DmsPerformanceLogger perfLog;
					MultipartContent uploadContent;                              //Upload Folio Multipart-Content
					StreamContent strmContent = null;                            //Upload Folio Content

					// Chunking starts strictly above 2,147,483,648 bytes. For example, a
					// 3,221,225,472-byte file is read as 24 chunks of 134,217,728 bytes, if every
					// Read fills the buffer. A file of exactly 2,147,483,648 bytes still goes as a
					// single request.
					if(totalLenth > 2147483648)
					{
						//180602 Chunk Upload
						int chunkCounter = 0;
						byte[] buffer = new byte[134217728];        //128 MB Buffer to read chunks up to 128 MB at once from Filestream
						long chunkUploadedLength = 0;               //Length of Chunk already uploaded inside the next for loop
						long chunkLength = 0;                       //Chunk Length that will be uploaded next in for loop
						long totalBytesRead = 0;                    //reset necessary as this loop may invoke this method multiple times

						int resultNoFolio = 0;
						newFolio.FileChunkLast = false;
						// Keeps everything up to and including the last backslash. If fileName has
						// no backslash, LastIndexOf gives -1, the substring is empty and the temp
						// chunk is created relative to the current directory.
						string fileNameDir = fileName.Substring(0,fileName.LastIndexOf(@"\") + 1); //refers to already created temp Dir for temp files +1 because includes the last \
		
						//180604 Chunk Upload - Temp Buffer Name in DB for all temp chunks that shall work
						string tmpUploadChunk = fileNameDir + "Fno_" + newFolio.Id.ToString();

						//Start Timer to log process duration per folio here... Last step finish timer;
						perfLog = DmsPerformanceLogger.StartNewUpload(fileStream);

						// Each pass reads up to 128 MB, writes it to the temp file, reopens that
						// file as the request body, uploads it, and deletes it. The loop ends when
						// the bytes read reach the stream length, or earlier when Read returns 0.
						do
						{
							// Reading starts at the stream's current position. A zero-byte read
							// leaves the loop even if the total was not reached, and FileChunkLast
							// then stays false.
							int bytesRead = fileStream.Read(buffer, 0, buffer.Length);
							if (bytesRead == 0)
							{
								break;
							}

							// Chunk numbers sent to the server start at 1.
							chunkCounter++;

							//Check if a partial has been left before. Delete it and Recreate new Partial locally temp
							if (File.Exists(tmpUploadChunk))
							{
								File.Delete(tmpUploadChunk);
							}

							//create file part here
							using (FileStream strmFile = File.Create(tmpUploadChunk))
							{
								strmFile.Write(buffer, 0, bytesRead);
							}

							//Now upload the file part
							using (FileStream strmFile = File.OpenRead(tmpUploadChunk))
							{
								
								// Equals bytesRead, because the temp file was just written with
								// exactly that many bytes.
								chunkLength = strmFile.Length;
								// A fresh multipart body for every chunk, because the finally
								// block below disposes it after each request.
								uploadContent = new MultipartContent();

								try
								{
									strmContent = new StreamContent(strmFile);
									//200212 Delta Chunk Upload with LastWriteTimeUtc
									newFolio.LastWriteTimeUtc = lastWriteTimeUtc;
									newFolio.FileChunkNo = chunkCounter;
									// The last chunk is the one whose bytes bring the running
									// total to the stream length. In the 3 GiB example, chunk 24
									// ends at 23 × 134,217,728 + 134,217,728 = 3,221,225,472.
									if (totalBytesRead + bytesRead == totalLenth)
									{
										//Identify either here or in DMS-Server that the Upload is completed. 
										newFolio.FileChunkLast = true;
									}


									var httpClient = dmsClient.InnerClient;

									// Integer percentages of the whole file, with totals below 1
									// replaced by 1 to avoid division by zero. For example, after
									// 12 chunks of a 3 GiB file: 1,610,612,736 × 100 /
									// 3,221,225,472 = 50 done. The current chunk adds 134,217,728
									// × 100 / 3,221,225,472 = 4, truncated from 4.17.
									DmsProgressForm.ChunksAlreadyDonePercent = (int)((chunkUploadedLength == 0 ? 1 : chunkUploadedLength) * 100 / (totalLenth < 1 ? 1 : totalLenth));
									DmsProgressForm.CurrentChunkWillAddPercent = (int)((chunkLength == 0 ? 1 : chunkLength) * 100 / (totalLenth < 1 ? 1 : totalLenth));

									// A chunked check-in targets BasedOnFolioId, while the
									// single-request path below uses existingFolioId.
									// CheckInFolioAttachment sets both to the same folio. The
									// LastWriteTimeUtc cast is safe here because the value was
									// assigned just above.
									if (checkIn)
									{
										uploadContent.Add( dmsClient.ConvertObjectToStreamContent(new CheckInAttachmentRequest
										{
											StorageRecordChangeDate = newFolio.ChangeDate,
											FileChunkNo = newFolio.FileChunkNo,
											FileChunkLast = newFolio.FileChunkLast,
											LastWriteTimeUtc = (DateTime)newFolio.LastWriteTimeUtc
										}));
										_logger.Debug("Added folio data to multipart upload content : " + chunkCounter.ToString());
										uploadContent.Add(strmContent);
										_logger.Debug("Added folio file to multipart upload content : " + chunkCounter.ToString());

										using (HttpResponseMessage result = await httpClient.PutAsync($"api/folios/{newFolio.BasedOnFolioId}/CheckInAttachment", uploadContent, cancellationToken))
										{
											perfLog.StopAndLog($"Check in folio attachment {newFolio.BasedOnFolioId.ToString()}");

											// Each chunk's response goes through UnwrapExceptions
											// before the folio id is recorded.
											dmsClient.UnwrapExceptions(result);

											// The result is the folio that was checked in, not a
											// number taken from the response.
											resultNoFolio = (int)newFolio.BasedOnFolioId;
										}
									}
									else if (addFolioAttachment)
									{
										// Builds the attachment metadata from OverrideFileName,
										// which was cut to 64 characters earlier. The extension
										// comes from the file name, without its dot.
										uploadContent.Add(dmsClient.ConvertObjectToStreamContent(new AddAttachmentRequest
										{
											AttachmentClientWebAccessVisible = newFolio.AttachmentClientWebAccessVisible,
											AttachmentFileName = newFolio.OverrideFileName,
											AttachmentFileExtension = Path.GetExtension(fileName).TrimStart('.'),
											AttachmenCheckSum = newFolio.AttachmentCheckSum,
											FileChunkNo = newFolio.FileChunkNo,
											FileChunkLast = newFolio.FileChunkLast,
											LastWriteTimeUtc = (DateTime)newFolio.LastWriteTimeUtc
										}));
										uploadContent.Add(strmContent);

										// Restarted per chunk, so each add-attachment chunk is
										// timed and logged on its own.
										perfLog = DmsPerformanceLogger.StartNewUpload(strmFile);

										using (HttpResponseMessage result =
											await httpClient.PostAsync($"api/folios/{newFolio.BasedOnFolioId}/attachment", uploadContent, cancellationToken))
										{
											perfLog.StopAndLog($"Add attachment to folio {newFolio.BasedOnFolioId.ToString()}");

											dmsClient.UnwrapExceptions(result);

											resultNoFolio = (int)newFolio.BasedOnFolioId;
										}
									}
									else
									{
										// For a new folio the whole Folio, including this chunk's
										// number, last flag and write time, is serialized into
										// each chunk request.
										uploadContent.Add(dmsClient.ConvertObjectToStreamContent(newFolio));
										_logger.Debug("Added folio data to multipart upload content : " + chunkCounter.ToString());
										uploadContent.Add(strmContent);
										_logger.Debug("Added folio file to multipart upload content : " + chunkCounter.ToString());


										using (HttpResponseMessage result = await httpClient.PostAsync("api/folios", uploadContent, cancellationToken))
										{
											// Overwritten on every chunk, so the folio number
											// returned is the one parsed from the final chunk's
											// response.
											resultNoFolio = dmsClient.AddFolioContinuation(result);
										}
									}
								}
								finally
								{
									// The content is disposed even when a request throws. The
									// surrounding using still closes the temp file, and the next
									// run deletes any leftover chunk file before reuse.
									if (strmContent != null)
									{
										strmContent.Dispose();
									}

									uploadContent.Dispose();
								}
							}

							//Delete Temp Buffer File
							File.Delete(tmpUploadChunk);

							// The running total feeds the next chunk's ChunksAlreadyDonePercent.
							chunkUploadedLength = chunkUploadedLength + chunkLength;
							totalBytesRead += bytesRead;
						} while (!(totalBytesRead == totalLenth));
						perfLog.StopAndLog("Uploaded new folio.");

						return resultNoFolio;
					}

					// Files up to 2 GiB are sent straight from the caller's stream, with no temp
					// file.
					uploadContent = new MultipartContent();

					try
					{

						// Disposing a StreamContent also disposes the stream it wraps, so the
						// caller's fileStream is closed once the finally block runs.
						strmContent = new StreamContent(fileStream);

						perfLog = DmsPerformanceLogger.StartNewUpload(fileStream);
						var httpClient = dmsClient.InnerClient;

						// A single-request check-in sends only the change date, with no chunk
						// fields. It returns existingFolioId once UnwrapExceptions has seen the
						// response.
						if (checkIn)
						{
							uploadContent.Add(dmsClient.ConvertObjectToStreamContent(new CheckInAttachmentRequest
							{
								StorageRecordChangeDate = newFolio.ChangeDate
							}));
							uploadContent.Add(strmContent);

							using (HttpResponseMessage result = await httpClient.PutAsync($"api/folios/{existingFolioId}/CheckInAttachment", uploadContent, cancellationToken))
							{
								perfLog.StopAndLog($"Check in folio attachment {existingFolioId}");

								dmsClient.UnwrapExceptions(result);
								return existingFolioId;
							}
						}

						// A single-request attachment add carries no chunk number or last flag. It
						// sends the disk write time read earlier.
						if (addFolioAttachment)
						{
							uploadContent.Add(dmsClient.ConvertObjectToStreamContent(new AddAttachmentRequest
							{
								AttachmentClientWebAccessVisible = newFolio.AttachmentClientWebAccessVisible,
								AttachmentFileName = newFolio.OverrideFileName,
								AttachmentFileExtension = Path.GetExtension(fileName).TrimStart('.'),
								AttachmenCheckSum = newFolio.AttachmentCheckSum,
								LastWriteTimeUtc = lastWriteTimeUtc
							}));
							uploadContent.Add(strmContent);

							using (HttpResponseMessage result = await httpClient.PostAsync($"api/folios/{newFolio.BasedOnFolioId}/attachment", uploadContent, cancellationToken))
							{
								perfLog.StopAndLog($"Add attachment to folio {newFolio.BasedOnFolioId.ToString()}");

								dmsClient.UnwrapExceptions(result);
								return (int)newFolio.BasedOnFolioId;
							}
						}

						uploadContent.Add(dmsClient.ConvertObjectToStreamContent(newFolio));
						_logger.Debug("Added folio data to multipart upload content");
						uploadContent.Add(strmContent);
						_logger.Debug("Added folio file to multipart upload content");


						// The folio number comes from AddFolioContinuation parsing the server's
						// response.
						using (HttpResponseMessage result = await httpClient.PostAsync("api/folios", uploadContent, cancellationToken))
						{
							perfLog.StopAndLog("Uploaded new folio.");
							return dmsClient.AddFolioContinuation(result);
						}
					}
					finally
					{
						if (strmContent != null)
						{
							strmContent.Dispose();
						}

						uploadContent.Dispose();
					}
				}, dmsClient, DmsProgressForm.ProgressReportType.Upload);

				_logger.Debug($"FolioNo is {newFolioNo}");

				return new UploadNewFolioResult() { DmsServer = DmsServer, FolioNo = newFolioNo };
			}
			catch (AggregateException aex)
			{
				_logger.Error(aex, "Error in UploadNewFolioResult");

				if (!handleExceptions)
				{
					throw aex.Flatten().InnerException;
				}

				HandleAggregateException(aex, tok.IsCancellationRequested);
				return new UploadNewFolioResult() { FolioNo = 0, DmsServer = string.Empty };
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Error in UploadNewFolioResult");

				if (!handleExceptions)
				{
					throw;
				}

				HandleAggregateException(new AggregateException(ex), false);
				return new UploadNewFolioResult() { FolioNo = 0, DmsServer = string.Empty };
			}
		}

		/// <summary>
		/// Opens the file with FileShare.ReadWrite so other programs may keep writing to it. It
		/// always creates a new folio.
		/// </summary>
		public static UploadNewFolioResult UploadNewFolioWithAttachment(
			Folio newFolio,
			string fileName,
			bool handleExceptions = true)
		{
			using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return UploadNewFolioWithAttachment(newFolio, fileStream, fileName, handleExceptions, "");
			}
		}

		/// <summary>
		/// Downloads a folio attachment as one or more numbered chunks and returns the local path
		/// of the joined file, or an empty string on a handled failure. For a checkout, the first
		/// request is a POST to CheckOutAttachment that marks the folio as checked out. Later
		/// requests GET attachment/{chunkNo}.
		/// </summary>
		public static string DownloadFolioAttachment(string server, int folioId, bool handleExceptions = true, bool checkoutDownload = false, string payrollPassword = "", string userId = "", string overrideCheckoutFileName = "")
		{
			CancellationToken tok = new CancellationToken();
			DmsClient dmsClient = DmsClientInstancesManager.GetClient(server);

			if (dmsClient == null)
				throw new DmsClientException($"Could not retrieve configuration for server {server}");

			string checkOutDir = "";
			string checkOutFileName = "";

			// A checkout goes either to the folio's standard checkout folder or to the folder and
			// file name of overrideCheckoutFileName.
			if (checkoutDownload)
			{
				if (string.IsNullOrWhiteSpace(overrideCheckoutFileName))
				{
					checkOutDir = DmsClient.Globals.GetFolioCheckOutDir(folioId);
					checkOutFileName = "";
				}
				else
				{
					checkOutDir = Path.GetDirectoryName(overrideCheckoutFileName);
					checkOutFileName = Path.GetFileName(overrideCheckoutFileName);
				}
			}
			// Declared outside the lambda so the catch block can delete the partial file after a
			// failure.
			string Chunktempdownloadfilename = null;

			try
			{
				return DmsProgressForm.RunActionWithProgressDisplay(async cancellationToken =>
				{
					tok = cancellationToken;
					DmsProgressForm.ChunksAlreadyDonePercent = 1;
					DmsProgressForm.CurrentChunkWillAddPercent = 100;
					HttpResponseMessage response;
					HttpRequestMessage request;

					// Plain downloads use the read-only download folder. Checkouts use the
					// checkout folder.
					var downloadDir = string.IsNullOrWhiteSpace(checkOutDir) ? DmsClient.Globals.GetFolioReadOnlyDownloadDir(folioId) : checkOutDir;
					DateTime lastWriteTimeUtc = DateTime.MinValue;

					// The chunk number starts at -1 and becomes 0 on the first pass. fileChunkLast
					// starts true, so the loop runs once unless the server reports more chunks.
					int fileChunkNo = -1;
					bool fileChunkLast = true;
					long chunkDownloadedLength = 0;
					long originalFileLength = 0;
					IEnumerable<string> values;
					long responseContentLength = 0;
					// Counts the attempts for the current chunk. It is reset to 0 after a
					// successful chunk, and it drives the limit of five tries.
					int trydownloading = 0;

					do   //200204 Chunk Downloading
					{
						fileChunkNo++;
						trydownloading++;
						try
						{
							HttpMethod httpMethod = null;
							string url = null;
							// Only the very first request of a checkout is a POST. The {1}
							// placeholder is filled only in the GET form of the URL.
							if (checkoutDownload && fileChunkNo == 0)
							{
								httpMethod = HttpMethod.Post;
								url = "api/folios/{0}/CheckOutAttachment";
								downloadDir = checkOutDir;
							}
							else
							{
								httpMethod = HttpMethod.Get;
								url = "api/folios/{0}/attachment/{1}";
							}

							using (request = new HttpRequestMessage(httpMethod, string.Format(url, folioId, fileChunkNo)))
							{
								if (checkoutDownload && fileChunkNo == 0)
								{
									// The JSON body tells the server where the client stores the
									// checked-out file, on which machine, and for which user.
									request.Content = new ObjectContent<CheckOutAttachmentRequest>(new CheckOutAttachmentRequest
									{
										DownloadAttachment = true,
										ClientCheckOutDir = checkOutDir,
										ClientCheckOutFileName = checkOutFileName,
										ClientMachineName = Environment.MachineName,
										ClientUserId = userId
									}, new JsonMediaTypeFormatter(), JsonMediaTypeFormatter.DefaultMediaType);
								}
								else if (!string.IsNullOrEmpty(payrollPassword))
								{
									// The payroll password header is added to every request except
									// the first request of a checkout.
									request.Headers.Add("SolriVexPayroll", payrollPassword);
								}

								//Chunk Download works with caching for First Chunk and after all chunks are downloaded join files together
								var localCacheFilePath = DmsClient.FindLocalCacheFileAndAddEtag(
									downloadDir,
									null,
									request,
									EtagBasis.Attachment);

								DmsPerformanceLogger perfLog = DmsPerformanceLogger.StartNewHeaders();

								// ResponseHeadersRead returns once the headers arrive, so the
								// chunk headers can be read before DownloadFileInner streams the
								// body.
								using (response = await dmsClient.InnerClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
								{
									perfLog.StopAndLog($"Folio {folioId}.");

									// Only checkout responses pass through UnwrapExceptions here.
									// The catch below relies on that for its Forbidden, Not Found
									// and Precondition Failed handling.
									if (checkoutDownload)
									{
										dmsClient.UnwrapExceptions(response);
									}

									//Added below 3 to get infos about chunk-downloading
									if (response.Headers.TryGetValues("FileChunkNo", out values))
									{
										try
										{
											fileChunkNo = int.Parse(values.FirstOrDefault().ToString());
										}
										catch
										{
											fileChunkNo = 0;
										}
									}

									if (response.Headers.TryGetValues("FileChunkLast", out values))
									{
										// Only the exact text "True", which is bool.ToString,
										// counts as last. Any other value, including "true", means
										// more chunks follow.
										fileChunkLast = values.FirstOrDefault().ToString() == true.ToString() ? true : false;
									}

									if (response.Headers.TryGetValues("OriginalFileLength", out values))
									{
										// long.Parse throws on a malformed header. The catch below
										// wraps that in an AggregateException.
										originalFileLength = long.Parse(values.FirstOrDefault().ToString());
									}

									if (response.Content.Headers.LastModified != null)
									{
										// Takes the clock time of the LastModified offset, treats
										// it as UTC, and converts it to local time. That matches
										// File.SetLastWriteTime, which expects local time.
										lastWriteTimeUtc = ((DateTimeOffset)response.Content.Headers.LastModified).DateTime.ToLocalTime();
									}

									// The cast throws if the response has no Content-Length
									// header.
									responseContentLength = (long)response.Content.Headers.ContentLength;

									// Percentages of the whole file from OriginalFileLength. For
									// example, with 268,435,456 bytes done of 3,221,225,472, the
									// form shows 8% done.
									DmsProgressForm.ChunksAlreadyDonePercent = (int)((chunkDownloadedLength == 0 ? 1 : chunkDownloadedLength) * 100 / (originalFileLength < 1 ? 1 : originalFileLength));
									DmsProgressForm.CurrentChunkWillAddPercent = (int)((responseContentLength == 0 ? 1 : responseContentLength) * 100 / (originalFileLength < 1 ? 1 : originalFileLength));

									// Returns this chunk's local file. The variable always holds
									// the latest chunk's path, which the end of the method
									// returns.
									Chunktempdownloadfilename = dmsClient.DownloadFileInner(request, response, downloadDir, cancellationToken, localCacheFilePath);
									chunkDownloadedLength = chunkDownloadedLength + responseContentLength;
								}
							}

							// Every chunk numbered above 0 is followed by a DELETE for that
							// chunk's server-side buffer. Its response goes through
							// UnwrapExceptions.
							if (fileChunkNo > 0)
							{
								//After first chunk delete Chunk_DB-Buffer
								using (request = new HttpRequestMessage(HttpMethod.Delete, string.Format("api/folios/{0}/DeleteTempBufferName/{1}", folioId, fileChunkNo)))
								using (HttpResponseMessage result = await dmsClient.InnerClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
								{
									dmsClient.UnwrapExceptions(result);
								}
							}

							// A single-chunk download, chunk 0 and also last, skips the joining
							// below and is returned exactly as DownloadFileInner saved it.
							if (fileChunkLast == false || fileChunkNo >= 1)
							{
								string oldpartfilename = null;
								string downloadfilesubdirectoryfilename = null;

								byte[] bbuffer = new byte[134217728];        // 128 MB read buffer
								var lastslashpos =
									Chunktempdownloadfilename.LastIndexOf(@"\");

								//Figure out ChunkName
								downloadfilesubdirectoryfilename = Chunktempdownloadfilename.Substring(0, lastslashpos + 1) + "Fno_" + folioId.ToString() + "__" +
									fileChunkNo.ToString();

								// Chunks 0 and 1 start a joined file. Each later chunk is appended
								// to the part named after the previous chunk number.
								if (fileChunkNo > 1)
								{
									//If chunk is above 1 append it to file /first 1 created by Webserver
									oldpartfilename = Chunktempdownloadfilename.Substring(0, lastslashpos + 1) + "Fno_" + folioId.ToString() + "__" + ((int)(fileChunkNo - 1)).ToString();

									// If the previous part is missing, the chunks cannot be
									// joined. The resulting DmsClientException is rebuilt by the
									// catch below.
									if (!File.Exists(oldpartfilename))
									{
										throw new DmsClientException("Missing File chunk " + oldpartfilename + Environment.NewLine + "Something went wrong with the download process. Please try it again.");
									}

									//Read bytes from lates part we just downloaded
									using (FileStream reader = File.OpenRead(Chunktempdownloadfilename))
									{
										int bytesRead = reader.Read(bbuffer, 0, bbuffer.Length);
										//append them to the temp part file that was downloaded earlier
										using (FileStream writer = File.OpenWrite(oldpartfilename))
										{
											// OpenWrite starts at offset 0, so moving to the end
											// makes the write an append instead of an overwrite.
											writer.Position = writer.Length;
											writer.Write(bbuffer, 0, bytesRead);
										}
									}
									File.Delete(Chunktempdownloadfilename);     //Delete Temp Chunk-File

									if (File.Exists(downloadfilesubdirectoryfilename))   //Just in case...
									{
										File.Delete(downloadfilesubdirectoryfilename);  //delete to make space for the new one
									}
									File.Move(oldpartfilename, downloadfilesubdirectoryfilename);  //rename it for next part
								}
								else
								{
									if (File.Exists(downloadfilesubdirectoryfilename))   //Just in case...
									{
										File.Delete(downloadfilesubdirectoryfilename);  //delete to make space for the new one
									}
									File.Move(Chunktempdownloadfilename, downloadfilesubdirectoryfilename);

									// The server's Last-Modified time is carried onto the joined
									// file. DateTime.MinValue means no header was seen.
									if (lastWriteTimeUtc != DateTime.MinValue)
									{
										File.SetLastWriteTime(downloadfilesubdirectoryfilename, lastWriteTimeUtc);
									}
								}

								// On the last chunk the joined file is moved to the path of the
								// final chunk's download, which is the path the method returns.
								if (fileChunkLast)
								{
									File.Move(downloadfilesubdirectoryfilename, Chunktempdownloadfilename);
									if (lastWriteTimeUtc != DateTime.MinValue)
									{
										File.SetLastWriteTime(Chunktempdownloadfilename, lastWriteTimeUtc);
									}
								}
							}

							trydownloading = 0;		//reset after success

						}
						catch (Exception ex)
						{
							//try again when webexception
							if (ex.InnerException is WebException)
							{
								//Log exception at debug level
								if (trydownloading == 1)
								{
									LogManager.GetCurrentClassLogger().Log(LogLevel.Debug,
										"Repeat Get in DmsClient.DownloadFolioAttachment  for Folio: " + folioId.ToString() + " Chunk: " + fileChunkNo.ToString() +
										" due to: " + ex.Message + " : " + ex.InnerException.Message);
								}

								if (trydownloading > 1)
								{
									LogManager.GetCurrentClassLogger().Log(LogLevel.Debug,
										"This is the " + trydownloading.ToString() + " try for : Folio No " + folioId.ToString() + " : Chunk No " + fileChunkNo.ToString() + " : " + ex.Message +
										" : " + ex.InnerException.Message);
								}

								//try max 5 times
								if (trydownloading > 4)
								{
									throw new AggregateException(ex.Message + Environment.NewLine +
										"Tried downloading : Folio No " + folioId.ToString() + " : Chunk No " + fileChunkNo.ToString() + ". 5 times.", ex);
								}

								fileChunkNo--;
								fileChunkLast = false;
								continue;
							}

							// Other failures are rethrown in new wrappers. An AggregateException
							// is rewrapped around its own inner exception. Any unrecognised type
							// ends up inside a new AggregateException.
							if (ex is AggregateException)
							{
								throw new AggregateException(ex.InnerException);
							}

							if (ex is DmsClientException)
							{
								// For a checkout's first requests, the inner exception is kept
								// only when its message is one of those three HTTP reason phrases.
								// In every other case only the message text survives.
								if (checkoutDownload && fileChunkNo < 2 && ex.InnerException != null)
								{
									var error = ex.InnerException.Message;

									if (error == "Forbidden" || error == "Not Found" || error == "Precondition Failed")
									{
										throw new DmsClientException(ex.Message, ex.InnerException);
									}
									else
									{
										throw new DmsClientException(ex.Message);
									}
								}
								else
								{
									throw new DmsClientException(ex.Message);
								}
							}
							throw new AggregateException(ex);
						}
					} while (!fileChunkLast);
					return Chunktempdownloadfilename;
				}, dmsClient, DmsProgressForm.ProgressReportType.Download);
			}
			catch (AggregateException aex)
			{
				// The undo is attempted when the chain of inner exceptions is less than three
				// levels deep, or when the third level's message is "A task was canceled.".
				// Otherwise the checkout and its files are left in place.
				if (checkoutDownload) { 
					//200312 Try to Reset Status to available for download without Payroll
					//if doing Payrolldownload do not change anything because it did not Check-Out
					//And on Count will bind Payroll available to every available that would be wrong because other users may can't download yet.
					//Zoom into Exceptions Inner First Inner Second. Not so perfect here but to check if action is Cancelled by user.
					//Normal checkout action throws more inner exceptions.

					if (aex.InnerException == null ||
						aex.InnerException.InnerException == null ||
						aex.InnerException.InnerException.InnerException == null ||

						(aex.InnerException != null || aex.InnerException.InnerException != null || aex.InnerException.InnerException.InnerException != null)
						&&
						aex.InnerException.InnerException.InnerException.Message == "A task was canceled.")
					{
						// Reverts the storage record's check-out for userId, then removes the
						// local file and the check-out folder, but not the folder of a file name
						// the caller chose. Folder delete errors are ignored.
						FoliosStorageManager foliosStorageMngr = new FoliosStorageManager();
						// The first storage row for the folio is used. Without one, no undo is
						// sent, but the local cleanup below still runs.
						var storageInfo = foliosStorageMngr.SearchByFolioNo(folioId).Folios_Storage.FirstOrDefault();
						if (storageInfo != null)
						{
							foliosStorageMngr.UndoCheckout(storageInfo.fs_id, userId);
						}

						//Call FolderCheckOut to Cleanup temp Files
						CheckOutControlHelper.DeleteLocalDMSFile(Chunktempdownloadfilename, true, true);

						try
						{ 
							if (string.IsNullOrWhiteSpace(overrideCheckoutFileName))
								Directory.Delete(checkOutDir, true);	
						}
						catch (Exception)
						{
						}

					}
				}

				// After a failed plain download, the partial file and its whole folder are
				// removed. Errors while deleting the folder, including a null path when no chunk
				// was saved, are ignored.
				if(!checkoutDownload) {
					CheckOutControlHelper.DeleteLocalDMSFile(Chunktempdownloadfilename, true, true);

					try
					{ 
						Directory.Delete(Path.GetDirectoryName(Chunktempdownloadfilename), true);	
					}
					catch (Exception)
					{
					}
				}

				// Checkout cleanup always runs before the exception is rethrown or shown, so the
				// caller never sees a half-finished checkout folder.
				if (!handleExceptions)
				{
					throw aex.Flatten().InnerException;
				}

				HandleAggregateException(aex, tok.IsCancellationRequested);
				return string.Empty;
			}
		}

		/// <summary>
		/// Downloads every attachment of the rows whose wt_attachments is "Y", in any case. Rows
		/// are grouped by fs_server, with one progress display per server and up to five parallel
		/// downloads inside it. Each file is renamed to {folioNo}{extension} in its download
		/// folder. The result maps folio numbers to paths, or is null after a user cancel or a
		/// handled failure, even if earlier servers succeeded.
		/// </summary>
		public static Dictionary<int, string> DownloadMultipleFolioAttachments(FoliosDataSet.FoliosDataTable folioDocument, bool handleExceptions = true)
		{
			// Per managed thread id, the duration in milliseconds of each download. It is used
			// only for the debug and trace logs below.
			ConcurrentDictionary<int, List<double>> threadStatData = new ConcurrentDictionary<int, List<double>>();
			ConcurrentDictionary<int, string> downloadedFiles     = new ConcurrentDictionary<int, string>();

			// Counts the qualifying rows across all servers, so the shared intCounter gives an
			// overall percentage. For example, 3 of 8 files done shows 37%. With no qualifying
			// rows there are no server groups, so no division by zero occurs.
			var totalNumber = (from fr in folioDocument.Cast<FoliosDataSet.FoliosRow>()
				where fr.wt_attachments.ToUpper() == "Y"
				select fr).Count();

			int intCounter = 0;
			var tok = new CancellationToken();

			foreach (var server in from row in folioDocument.Cast<FoliosDataSet.FoliosRow>()
				where row.wt_attachments.ToUpper() == "Y"
				group row by row.fs_server
				into grp
				select new {grp.Key})
			{
				// A missing server configuration throws outside the try block, ignoring
				// handleExceptions.
				DmsClient dmsClient = DmsClientInstancesManager.GetClient(server.Key);

				if (dmsClient == null)
					throw new DmsClientException($"Could not retrieve configuration for server {server.Key}");

				try
				{
					// The lambda is not async. It blocks until the parallel work ends, and then
					// hands back the task of whichever row finished last.
					DmsProgressForm.RunActionWithProgressDisplay(cancellationToken =>
					{
						// Set when each server's display opens, so the progress continues from the
						// files done for earlier servers.
						DmsProgressForm.FilesAlreadyDonePercent = intCounter * 100 / totalNumber;

						tok = cancellationToken;

						Task<string> returnTask = null;

						try
						{
							IEnumerable<FoliosDataSet.FoliosRow> folioRows = folioDocument.
								Cast<FoliosDataSet.FoliosRow>().
								Where(fr => fr.wt_attachments.ToUpper() == "Y" && fr.fs_server.ToUpper() == server.Key.ToUpper());

							// Wait blocks until every parallel download for this server has
							// finished. Download failures then surface as AggregateException in
							// the catch below.
							Task.Factory.StartNew(() =>
							{
								Parallel.ForEach(
									folioRows,
									new ParallelOptions { MaxDegreeOfParallelism = 5 },
									fdr =>
									{
										int threadId = Thread.CurrentThread.ManagedThreadId;
										DateTime startTime = DateTime.Now;

										// Each row is downloaded with the progress form's token
										// captured above. Waiting on the task keeps the parallel
										// worker busy until its file is saved.
										var task = Task.Run(() => dmsClient.DownloadFolioAttachment(fdr.Folio_No, tok));
										task.Wait();

										// An empty result skips the rename, the count and the map
										// entry, but the time spent is still recorded.
										if (!string.IsNullOrEmpty(task.Result))
										{
											//Rename downloaded file to {folioNo}.{extension}
											var destinationName = Path.Combine(
												Path.GetDirectoryName(task.Result),
												$"{fdr.Folio_No}{Path.GetExtension(task.Result)}");

											// Any earlier file with the target name is replaced.
											// If the delete or move fails, the error is ignored
											// and the map still records the target name.
											try
											{
												if (File.Exists(destinationName))
												{
													File.Delete(destinationName);
												}

												File.Move(task.Result, destinationName);
											}
											catch
											{
												//ignored
											}

											// TryAdd keeps the first path when the same folio
											// number appears in more than one row.
											downloadedFiles.TryAdd(fdr.Folio_No, destinationName);

											intCounter++;
											DmsProgressForm.FilesAlreadyDonePercent = intCounter * 100 / totalNumber;

										}

										TimeSpan ts = (DateTime.Now).Subtract(startTime);

										// The first file a thread downloads creates that thread's
										// list. Later files on the same thread append to it.
										if (threadStatData.ContainsKey(threadId))
										{
											threadStatData[threadId].Add(ts.TotalMilliseconds);
										}
										else
										{
											threadStatData[threadId] = new List<double>() { ts.TotalMilliseconds };
										}

										returnTask = task;
									}
								);
							}
							).Wait();

							LMLogger.WriteDebugLog($"Total files downloaded: {downloadedFiles.Count}", DmsClientUI._logger, "DownloadMultipleFolioAttachments");
							LMLogger.WriteDebugLog($"Total number of threads used {threadStatData.Count}.", DmsClientUI._logger, "DownloadMultipleFolioAttachments");

							// Per-thread counts and averages are built only when trace logging is
							// enabled.
							if (DmsClientUI._logger.IsTraceEnabled)
							{
								foreach (KeyValuePair<int, List<double>> kvp in threadStatData)
								{
									LMLogger.WriteTraceLog($"{kvp.Value.Count} files downloaded by thread {kvp.Key} " +
										$"with an average time (in milliseconds) of: {kvp.Value.Average()}.", DmsClientUI._logger, "DownloadMultipleFolioAttachments");
								}
							}
						}
						catch (AggregateException aex)
						{
							if (!handleExceptions)
							{
								throw aex.Flatten().InnerException;
							}

							HandleAggregateException(aex, tok.IsCancellationRequested);
							return null;
						}

						return returnTask;
					}, dmsClient, DmsProgressForm.ProgressReportType.BulkDownload);
				}
				catch (AggregateException aex)
				{
					// A user cancel, recognised by this exact message, returns null without a
					// message box.
					if (aex.InnerException != null && aex.InnerException.Message == "Cancelled by user.")
					{
						return null;
					}
					if (!handleExceptions)
					{
						throw aex.Flatten().InnerException;
					}

					HandleAggregateException(aex, tok.IsCancellationRequested);
					return null;
				}
			}

			// Copied into a plain Dictionary so callers receive an ordinary, non-concurrent map.
			return new Dictionary<int, string>(downloadedFiles);
		}

		#endregion Folio

		#region DocumentPrecedent

		/// <summary>
		/// Downloads document precedent and returns the local file path where it can be found
		/// </summary>
		public static string DownloadDocumentPrecedent(PrecedentRegSearchDataSet.Precedent_RegRow row, bool useEditPath = false)
		{
			// Branded rows download by prb_id and other rows by pre_ID. The target folder comes
			// from PathHelpers.DocTemplateEditDir for the row's DMS id, and a non-blank prb_brand
			// marks the precedent as branded.
			return DownloadDocumentPrecedent(
				row.w_isbranded ? row.prb_id : row.pre_ID,
				row.pre_type,
				row.pre_doc_full_name,
				true,
				PathHelpers.DocTemplateEditDir.GetDocTemplatePath(row.w_prec_dms_id, useEditPath),
				!string.IsNullOrWhiteSpace(row.prb_brand));
		}

		/// <summary>
		/// Always uses the configured document templates server. A blank setting or a missing
		/// client throws before the try block, whatever handleExceptions says.
		/// </summary>
		private static string DownloadDocumentPrecedent(
			Int32 precedentId,
			string precedentType,
			string docFullName,
			bool handleExceptions = true,
			string overrideDownloadDir = "",
			bool isBranded = false)
		{
			CancellationToken tok = new CancellationToken();
			if (string.IsNullOrEmpty(DmsClient.Globals.DocumentTemplatesServer))
			{
				throw new DmsClientException("Could not download document precedent, there is no default document templates server configured");
			}

			DmsClient dmsClient = DmsClientInstancesManager.GetClient(DmsClient.Globals.DocumentTemplatesServer);

			if (dmsClient == null)
				throw new DmsClientException($"Could not retrieve configuration for server {DmsClient.Globals.DocumentTemplatesServer}");

			// The local name is the last segment of precedentType after unifying slashes, with the
			// extension taken from docFullName. For example, "Letters/Client/Engagement" with
			// "engage.docx" gives "Engagement.docx". Without an extension the bare segment is
			// kept.
			string fileName = precedentType.Replace('/', '\\').Split('\\').Last();

			string extension = System.IO.Path.GetExtension(docFullName);

			if (!string.IsNullOrEmpty(extension))
			{
				fileName = System.IO.Path.ChangeExtension(fileName, extension);
			}

			try
			{
				return DmsProgressForm.RunActionWithProgressDisplay(cancellationToken =>
				{
					tok = cancellationToken;
					// Branded ids are sent with a "B-" prefix. For example, 17 becomes "B-17".
					string overriddenId = isBranded ? "B-" + precedentId.ToString() : precedentId.ToString();
					return dmsClient.DownloadDocumentPrecedent(overriddenId, cancellationToken, fileName, overrideDownloadDir);
				}, dmsClient, DmsProgressForm.ProgressReportType.Download);
			}
			catch (AggregateException aex)
			{
				if (!handleExceptions)
				{
					throw aex.Flatten().InnerException;
				}

				HandleAggregateException(aex, tok.IsCancellationRequested);
				return string.Empty;
			}
		}

		/// <summary>
		/// Uploads a precedent from a stream to the document templates server. On success
		/// DocumentPrecedentUploaded is raised with an empty file name. A handled failure returns
		/// false and raises no event.
		/// </summary>
		public static bool UploadDocumentPrecedent(string precedentId, Stream fileStream, bool handleExceptions = true)
		{
			CancellationToken tok = new CancellationToken();
			if (string.IsNullOrEmpty(DmsClient.Globals.DocumentTemplatesServer))
			{
				throw new DmsClientException("Could not upload document precedent, there is no default document templates server configured");
			}

			DmsClient dmsClient = DmsClientInstancesManager.GetClient(DmsClient.Globals.DocumentTemplatesServer);

			if (dmsClient == null)
				throw new DmsClientException($"Could not retrieve configuration for server {DmsClient.Globals.DocumentTemplatesServer}");

			try
			{
				bool success = DmsProgressForm.RunActionWithProgressDisplay(cancellationToken =>
				{
					tok = cancellationToken;
					return dmsClient.UploadDocumentPrecedent(precedentId, fileStream, cancellationToken);
				}, dmsClient, DmsProgressForm.ProgressReportType.Upload);

				if (success)
				{
					OnDocumentPrecedentUploaded(
						dmsClient,
						new DocumentPrecedentUploadedEventArgs(precedentId, string.Empty));
				}

				return success;
			}
			catch (AggregateException aex)
			{
				if (!handleExceptions)
				{
					throw aex.Flatten().InnerException;
				}

				HandleAggregateException(aex, tok.IsCancellationRequested);
				return false;
			}
		}

		/// <summary>
		/// The same upload from a file path. The event then carries that path.
		/// </summary>
		public static bool UploadDocumentPrecedent(string precedentId, string fileName, bool handleExceptions = true)
		{
			CancellationToken tok = new CancellationToken();
			if (string.IsNullOrEmpty(DmsClient.Globals.DocumentTemplatesServer))
			{
				throw new DmsClientException("Could not upload document precedent, there is no default document templates server configured");
			}

			DmsClient dmsClient = DmsClientInstancesManager.GetClient(DmsClient.Globals.DocumentTemplatesServer);

			if (dmsClient == null)
				throw new DmsClientException($"Could not retrieve configuration for server {DmsClient.Globals.DocumentTemplatesServer}");

			try
			{
				bool success = DmsProgressForm.RunActionWithProgressDisplay(cancellationToken =>
				{
					tok = cancellationToken;
					return dmsClient.UploadDocumentPrecedent(precedentId, fileName, cancellationToken);
				}, dmsClient, DmsProgressForm.ProgressReportType.Upload);

				if (success)
				{
					OnDocumentPrecedentUploaded(
						dmsClient,
						new DocumentPrecedentUploadedEventArgs(precedentId, fileName));
				}

				return success;
			}
			catch (AggregateException aex)
			{
				if (!handleExceptions)
				{
					throw aex.Flatten().InnerException;
				}

				HandleAggregateException(aex, tok.IsCancellationRequested);
				return false;
			}
		}

		/// <summary>
		/// A synchronous delete without a progress display or cancellation token, so a cancellation
		/// reaching HandleAggregateException is reported as a timeout.
		/// </summary>
		public static bool DeleteDocumentPrecedent(string precedentId, DateTime changeDate, bool handleExceptions = true)
		{
			if (string.IsNullOrEmpty(DmsClient.Globals.DocumentTemplatesServer))
			{
				throw new DmsClientException("Could not upload forms processing form, there is no default document templates server configured");
			}

			DmsClient dmsClient = DmsClientInstancesManager.GetClient(DmsClient.Globals.DocumentTemplatesServer);

			if (dmsClient == null)
				throw new DmsClientException($"Could not retrieve configuration for server {DmsClient.Globals.DocumentTemplatesServer}");

			try
			{
				return TaskHelper.ExecuteSync(() => dmsClient.DeleteDocumentPrecedent(precedentId, changeDate), false);
			}
			catch (AggregateException aex)
			{
				if (!handleExceptions)
				{
					throw aex.Flatten().InnerException;
				}

				HandleAggregateException(aex);
				return false;
			}
			catch (Exception ex)
			{
				if (!handleExceptions)
				{
					throw;
				}

				HandleAggregateException(new AggregateException(ex));
				return false;
			}
		}

		#endregion DocumentPrecedent

		#region FormsProcessingForm

		/// <summary>
		/// Downloads a form into the folder chosen by PathHelpers.FormEditDir for the form, brand
		/// and edit-path flag, and returns the local path or an empty string.
		/// </summary>
		public static string DownloadFormsProcessingForm(string formId, string brand = null, bool handleExceptions = true, bool useEditPath = false)
		{
			CancellationToken tok = new CancellationToken();
			if (string.IsNullOrEmpty(DmsClient.Globals.DocumentTemplatesServer))
			{
				throw new DmsClientException("Could not download forms processing form, there is no default document templates server configured");
			}

			DmsClient dmsClient = DmsClientInstancesManager.GetClient(DmsClient.Globals.DocumentTemplatesServer);

			if (dmsClient == null)
				throw new DmsClientException($"Could not retrieve configuration for server {DmsClient.Globals.DocumentTemplatesServer}");

			try
			{
				return DmsProgressForm.RunActionWithProgressDisplay(cancellationToken =>
				{
					tok = cancellationToken;

					return dmsClient.DownloadFormsProcessingForm(
						formId,
						brand,
						cancellationToken,
						PathHelpers.FormEditDir.GetFormPath(formId, brand, useEditPath));
				}, dmsClient, DmsProgressForm.ProgressReportType.Download);
			}
			catch (AggregateException aex)
			{
				if (!handleExceptions)
				{
					throw aex.Flatten().InnerException;
				}

				HandleAggregateException(aex, tok.IsCancellationRequested);
				return string.Empty;
			}
		}

		/// <summary>
		/// Uploads a form from a stream. On success FormsProcessingFormUploaded is raised with an
		/// empty file name.
		/// </summary>
		public static bool UploadFormsProcessingForm(string formId, string brand, Stream fileStream, bool handleExceptions = true)
		{
			CancellationToken tok = new CancellationToken();
			if (string.IsNullOrEmpty(DmsClient.Globals.DocumentTemplatesServer))
			{
				throw new DmsClientException("Could not upload forms processing form, there is no default document templates server configured");
			}

			DmsClient dmsClient = DmsClientInstancesManager.GetClient(DmsClient.Globals.DocumentTemplatesServer);

			if (dmsClient == null)
				throw new DmsClientException($"Could not retrieve configuration for server {DmsClient.Globals.DocumentTemplatesServer}");

			try
			{
				bool success = DmsProgressForm.RunActionWithProgressDisplay(cancellationToken =>
				{
					tok = cancellationToken;
					return dmsClient.UploadFormsProcessingForm(formId, brand, fileStream, cancellationToken);
				}, dmsClient, DmsProgressForm.ProgressReportType.Upload);

				if (success)
				{
					OnFormsProcessingFormUploaded(
						dmsClient,
						new FormsProcessingFormUploadedEventArgs(formId, string.Empty));
				}

				return success;
			}
			catch (AggregateException aex)
			{
				if (!handleExceptions)
				{
					throw aex.Flatten().InnerException;
				}

				HandleAggregateException(aex, tok.IsCancellationRequested);
				return false;
			}
		}

		/// <summary>
		/// The file-path overload takes brand after fileName, unlike the stream overload. Its event
		/// carries the file name.
		/// </summary>
		public static bool UploadFormsProcessingForm(string formId, string fileName, string brand = "", bool handleExceptions = true)
		{
			CancellationToken tok = new CancellationToken();
			if (string.IsNullOrEmpty(DmsClient.Globals.DocumentTemplatesServer))
			{
				throw new DmsClientException("Could not upload forms processing form, there is no default document templates server configured");
			}

			DmsClient dmsClient = DmsClientInstancesManager.GetClient(DmsClient.Globals.DocumentTemplatesServer);

			if (dmsClient == null)
				throw new DmsClientException($"Could not retrieve configuration for server {DmsClient.Globals.DocumentTemplatesServer}");

			try
			{
				bool success = DmsProgressForm.RunActionWithProgressDisplay(cancellationToken =>
				{
					tok = cancellationToken;
					return dmsClient.UploadFormsProcessingForm(formId, fileName, brand, cancellationToken);
				}, dmsClient, DmsProgressForm.ProgressReportType.Upload);

				if (success)
				{
					OnFormsProcessingFormUploaded(
						dmsClient,
						new FormsProcessingFormUploadedEventArgs(formId, fileName));
				}

				return success;
			}
			catch (AggregateException aex)
			{
				if (!handleExceptions)
				{
					throw aex.Flatten().InnerException;
				}

				HandleAggregateException(aex, tok.IsCancellationRequested);
				return false;
			}
		}

		/// <summary>
		/// A synchronous delete of a branded or unbranded form, with the same exception rules as
		/// the precedent delete.
		/// </summary>
		public static bool DeleteFormsProcessingForm(string formId, DateTime changeDate, string brand = "", bool handleExceptions = true)
		{
			if (string.IsNullOrEmpty(DmsClient.Globals.DocumentTemplatesServer))
			{
				throw new DmsClientException("Could not upload forms processing form, there is no default document templates server configured");
			}

			DmsClient dmsClient = DmsClientInstancesManager.GetClient(DmsClient.Globals.DocumentTemplatesServer);

			if (dmsClient == null)
				throw new DmsClientException($"Could not retrieve configuration for server {DmsClient.Globals.DocumentTemplatesServer}");

			try
			{
				return TaskHelper.ExecuteSync(() => dmsClient.DeleteFormsProcessingForm(formId, changeDate, brand), false);
			}
			catch (AggregateException aex)
			{
				if (!handleExceptions)
				{
					throw aex.Flatten().InnerException;
				}

				HandleAggregateException(aex);
				return false;
			}
			catch (Exception ex)
			{
				if (!handleExceptions)
				{
					throw;
				}

				HandleAggregateException(new AggregateException(ex));
				return false;
			}
		}

		#endregion FormsProcessingForm

		#region Folio Attachments

		/// <summary>
		/// Asks the server to check the folio out into the standard checkout folder, without a
		/// progress display or cancellation. If the server's path differs from localCheckOutFile,
		/// the local file is moved or copied there. The returned path is then made writable. It
		/// returns the server's path, or an empty string when the checkout call itself failed and
		/// was handled.
		/// </summary>
		public static string CheckOutFolioAttachmentLocal(string server, int folioId, string localCheckOutFile, string userId, bool moveToCheckOutFolder = true, bool handleExceptions = true)
		{
			DmsClient dmsClient = DmsClientInstancesManager.GetClient(server);

			if (dmsClient == null)
				throw new DmsClientException($"Could not retrieve configuration for server {server}");

			string actualCheckOutFile;

			try
			{
				actualCheckOutFile = TaskHelper.ExecuteSync(() => dmsClient.CheckOutFolioAttachment(folioId, DmsClient.Globals.GetFolioCheckOutDir(folioId), CancellationToken.None, userId), false);
			}
			catch (AggregateException aex)
			{
				if (!handleExceptions)
				{
					throw aex.Flatten().InnerException;
				}

				HandleAggregateException(aex);
				return "";
			}
			catch (Exception ex)
			{
				if (!handleExceptions)
				{
					throw ex;
				}

				HandleAggregateException(new AggregateException(ex));
				return "";
			}

			try
			{
				//Rename and keep it in actual checkout folder
				if (!Equals(localCheckOutFile, actualCheckOutFile))
				{
					//Check if destination folder available CheckOut/Fno...
					var actualCheckOutFileDir = Path.GetDirectoryName(actualCheckOutFile);

					if (!Directory.Exists(actualCheckOutFileDir))
					{
						Directory.CreateDirectory(actualCheckOutFileDir);
					}

					// Move or Copy the checked-out file into the CheckOut directory
					if (moveToCheckOutFolder)
					{
						// Both Move and Copy throw an IOException when the target file already
						// exists. The catch below reports that.
						File.Move(localCheckOutFile, actualCheckOutFile);
					}
					else
					{
						File.Copy(localCheckOutFile, actualCheckOutFile);
					}
				}

				FileAttributes attributes = File.GetAttributes(actualCheckOutFile);
				// Only the ReadOnly bit is cleared. The file's other attributes are kept.
				if (attributes.HasFlag(FileAttributes.ReadOnly))
				{
					File.SetAttributes(actualCheckOutFile, attributes & ~FileAttributes.ReadOnly);
				}
			}
			catch (IOException e)
			{
				// After a handled IOException the user is told, but the server-side checkout stays
				// in place and its path is still returned.
				string err = string.Format("Could not {0} checked-out file to check-out path. {1}",
					moveToCheckOutFolder ? "move" : "copy", e.Message);
				if (!handleExceptions)
				{
					throw new DmsClientException(err, e);
				}
				ShowErrorMessageBox(err);
			}
			return actualCheckOutFile;
		}

		/// <summary>
		/// Reuses the upload engine in check-in mode. FileShare.None keeps other processes from
		/// opening the file during the upload. The result is true only when the returned folio
		/// number equals folioId, and a handled failure returns 0.
		/// </summary>
		public static bool CheckInFolioAttachment(string server, int folioId, string checkOutPath, DateTime changeDate, bool handleExceptions = true)
		{
			Folio newFolio = new Folio();
			newFolio.BasedOnFolioId = folioId;
			newFolio.ChangeDate = changeDate;
			using (var fileStream = new FileStream(checkOutPath, FileMode.Open, FileAccess.Read, FileShare.None))
			{
				return UploadNewFolioWithAttachment(newFolio, fileStream, checkOutPath, handleExceptions, server, folioId, true).FolioNo == folioId;
			}
		}

		/// <summary>
		/// Every exception type is caught here. When handled, its own message is shown directly
		/// instead of going through HandleAggregateException.
		/// </summary>
		public static bool DeleteFolioAttachment(string server, int folioId, DateTime changeDate, bool handleExceptions = true)
		{
			DmsClient dmsClient = DmsClientInstancesManager.GetClient(server);

			if (dmsClient == null)
				throw new DmsClientException($"Could not retrieve configuration for server {server}");

			try
			{
				return TaskHelper.ExecuteSync(() => dmsClient.DeleteFolioAttachment(folioId, changeDate), false);
			}
			catch (Exception ex)
			{
				if (!handleExceptions)
				{
					throw;
				}
				ShowErrorMessageBox(ex);
				return false;
			}
		}

		/// <summary>
		/// Loads the existing folio record, copies the attachment details onto its model, and
		/// uploads in add-attachment mode against BasedOnFolioId. The stored extension keeps its
		/// dot. The request itself builds the extension from the file name without the dot.
		/// </summary>
		public static bool AddFolioAttachment(string server, int folioId, string fileToUpload, string attachmentName, string attachmentCheckSum, bool clientWebAccessVisible, bool handleExceptions = true)
		{
			var foliosMngr = new FoliosManager();
			var dataset = foliosMngr.GetFoliosRecord(folioId);

			if (dataset == null || dataset.Folios == null || dataset.Folios[0] == null)
				throw new ApplicationException("Could not file Folio No: " + folioId.ToString());

			var folioModel = FolioModelConverter.FromDataRow(dataset.Folios[0]);
			folioModel.BasedOnFolioId = folioId;
			folioModel.AttachmentCheckSum = attachmentCheckSum;
			folioModel.AttachmentClientWebAccessVisible = clientWebAccessVisible;
			folioModel.OverrideFileName = attachmentName;
			folioModel.AttachmentFileExtension = Path.GetExtension(fileToUpload);

			using (var fileStream = new FileStream(fileToUpload, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return UploadNewFolioWithAttachment(folioModel, fileStream, fileToUpload, handleExceptions, server, 0, false, true).FolioNo == folioId;
			}
			
		}
		/// <summary>
		/// Only AggregateException is caught, so other exception types reach the caller even when
		/// handleExceptions is true.
		/// </summary>
		public static bool UpdateExistingFolio(string server, int folioId, Folio updatedFolio, bool handleExceptions = true)
		{
			DmsClient dmsClient = DmsClientInstancesManager.GetClient(server);

			if (dmsClient == null)
				throw new DmsClientException($"Could not retrieve configuration for server {server}");

			try
			{
				return TaskHelper.ExecuteSync(() => dmsClient.UpdateExistingFolio(folioId, updatedFolio), false);
			}
			catch (AggregateException aex)
			{
				if (!handleExceptions)
				{
					throw aex.Flatten().InnerException;
				}

				HandleAggregateException(aex);
				return false;
			}
		}

		#endregion Folio Attachments

		#region Folio Email

		/// <summary>
		/// A direct synchronous call without a progress display. Only a WebException is handled.
		/// Any other exception type goes to the caller.
		/// </summary>
		public static OutlookMessageInfo GetFolioEmailInfo(string server, int folioId, bool handleExceptions = true, string payrollPassword = "")
		{
			DmsClient dmsClient = DmsClientInstancesManager.GetClient(server);

			if (dmsClient == null)
				throw new DmsClientException($"Could not retrieve configuration for server {server}");

			try
			{
				return dmsClient.GetFolioEmailInfo(folioId, payrollPassword);
			}
			catch (WebException webex)
			{
				if (!handleExceptions)
				{
					throw;
				}

				string message = webex.Message;

				// If the error response body is a JSON object with a non-blank Message, that text
				// is shown after the web error, separated by a blank line.
				if (webex.Response != null)
				using (var response = webex.Response)
				using (var stream = response.GetResponseStream())
				{
					string errjson = new StreamReader(stream).ReadToEnd();
					if (!string.IsNullOrWhiteSpace(errjson))
					{
						if (JsonConvert.DeserializeObject(errjson) is JObject json && !string.IsNullOrWhiteSpace(json.Value<string>("Message")))
						{
							message = message + "\n\n" + json.Value<string>("Message");
						}
					}
				}

				ShowErrorMessageBox(message);
				return null;
			}
		}

		/// <summary>
		/// Downloads the email and its metadata under a progress display. It returns null after a
		/// handled failure.
		/// </summary>
		public static OutlookMessageInfo DownloadFolioEmailWithMetadata(string server, int folioId, bool handleExceptions = true, string payrollPassword = "")
		{
			CancellationToken tok = new CancellationToken();
			DmsClient dmsClient = DmsClientInstancesManager.GetClient(server);

			if (dmsClient == null)
				throw new DmsClientException($"Could not retrieve configuration for server {server}");

			try
			{
				return DmsProgressForm.RunActionWithProgressDisplay(cancellationToken =>
				{
					tok = cancellationToken;
					return dmsClient.DownloadFolioEmailWithMetadata(folioId, cancellationToken, payrollPassword);
				}, dmsClient, DmsProgressForm.ProgressReportType.Download);
			}
			catch (AggregateException aex)
			{
				if (!handleExceptions)
				{
					throw aex.Flatten().InnerException;
				}

				HandleAggregateException(aex, tok.IsCancellationRequested);
				return null;
			}
		}

		/// <summary>
		/// Downloads one numbered attachment of a folio email. The empty fifth argument and
		/// attachmentFilename are passed to DmsClient unchanged, and an empty string is returned
		/// after a handled failure.
		/// </summary>
		public static string DownloadFolioEmailAttachment(string server, int folioId, int attachmentNumber, bool handleExceptions = true, string payrollPassword = "", string attachmentFilename = "")
		{
			CancellationToken tok = new CancellationToken();
			DmsClient dmsClient = DmsClientInstancesManager.GetClient(server);

			if (dmsClient == null)
				throw new DmsClientException($"Could not retrieve configuration for server {server}");

			try
			{
				return DmsProgressForm.RunActionWithProgressDisplay(cancellationToken =>
				{
					tok = cancellationToken;
					return dmsClient.DownloadFolioEmailAttachment(folioId, attachmentNumber, cancellationToken, payrollPassword, "", attachmentFilename);
				}, dmsClient, DmsProgressForm.ProgressReportType.Download);
			}
			catch (AggregateException aex)
			{
				if (!handleExceptions)
				{
					throw aex.Flatten().InnerException;
				}

				HandleAggregateException(aex, tok.IsCancellationRequested);
				return string.Empty;
			}
		}

		#endregion Folio Email
	}
}
