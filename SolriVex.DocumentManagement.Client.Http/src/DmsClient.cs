/*
 * Talks to a document-management web API over HTTP: it downloads folio attachments, email messages
 * and their attachments, precedents and forms into local cache directories or streams, and it
 * uploads folios, precedents and forms. Downloads first call FindLocalCacheFileAndAddEtag to send
 * an If-None-Match ETag taken from a cached file. DownloadFileInner then either keeps that cached
 * file or has DownloadFileInnerContent stream the body into a temp file under
 * Globals.DownloadProgressDir and move it into place. Responses are checked by UnwrapExceptions,
 * which turns failure statuses into DmsClientException or ModelStateException. The static session
 * token must be set before a client is constructed, because the constructor copies it into the
 * default headers. Large attachments travel as numbered chunks that are joined on disk through
 * files named "Fno_" plus the folio id.
 */
using SolriVex.DocumentManagement.Client.Http.Errors;
using SolriVex.DocumentManagement.Models;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Handlers;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace SolriVex.DocumentManagement.Client.Http
{
    /// <summary>
    /// Each instance owns one HttpClient, built in the constructor and released by Dispose. The
    /// static session token and Globals are shared by all instances.
    /// </summary>
    public class DmsClient :IDisposable
    {
        /// <summary>
        /// Header name for the authentication token, used both in HttpClient default headers and in
        /// WebClient requests.
        /// </summary>
        public const string AUTH_TOKEN_KEY = "SolriVexAuth"; 
        /// <summary>
        /// Header name for the payroll password. HttpClient requests add it only when the password
        /// is non-empty.
        /// </summary>
        private const string PAYROLL_AUTH_KEY = "SolriVexPayroll";

        /// <summary>
        /// Used only for the cache-hit trace in DownloadFileInner. The per-operation timings go
        /// through DmsPerformanceLogger.
        /// </summary>
        private static readonly Logger logPerformance = LogManager.GetLogger("SolriVexPerformance.DMS");
        private static readonly Logger _logger = LogManager.GetLogger("SolriVex.DMSClient");

        /// <summary>
        /// Static, so one value serves every instance. The constructor reads it once, while
        /// GetWebClient reads it on every call; a later SetSessionToken therefore reaches WebClient
        /// calls but not existing HttpClient headers.
        /// </summary>
        private static string _sessionAuthenticationToken = null;

        /// <summary>
        /// Supplies the folio, template, forms and download-progress directories used by the
        /// download methods. Replacing it through Globals affects all instances at once.
        /// </summary>
        private static HttpDmsGlobals _globals = new HttpDmsGlobals();
        public static HttpDmsGlobals Globals { get { return _globals; } set { _globals = value; } }
        public static void SetSessionToken(string token) { _sessionAuthenticationToken = token; }

        /// <summary>
        /// Becomes null after Dispose(true), so request methods need an undisposed instance.
        /// </summary>
        private HttpClient _innerClient;
        private ProgressMessageHandler _progressHandler;
        public HttpClient InnerClient { get { return _innerClient; } }
        public string ServerMnemonic { get; }

        // Constructor
        public DmsClient(string serviceAddress, string serverMnemonic, bool reportsProgress = true)
        {
            // This is needed to use Tls 1.2 with .NET 4.0
            System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            if (!serviceAddress.EndsWith("/"))
                serviceAddress += "/";

            ServerMnemonic = serverMnemonic;

            // With reportsProgress false the list stays empty, HttpClientFactory.Create builds a
            // client with no extra handler, and the progress events never fire.
            var clientHandlers = new List<DelegatingHandler>();
            if (reportsProgress)
            {
                _progressHandler = new ProgressMessageHandler();
                _progressHandler.HttpSendProgress += ProgressHandler_HttpSendProgress;
                _progressHandler.HttpReceiveProgress += ProgressHandler_HttpReceiveProgress;
                clientHandlers.Add(_progressHandler);
            }

            _innerClient = HttpClientFactory.Create(clientHandlers.ToArray());
            // Timeout and BaseAddress are set before any request is sent, because HttpClient
            // refuses changes to them after its first request.
            _innerClient.Timeout = new TimeSpan(0, 10, 0);
            _innerClient.BaseAddress = new Uri(serviceAddress);
            // The token is captured once here; later changes go through SetAuthenticationToken for
            // this instance.
            var authHeaderVal = _sessionAuthenticationToken;
            if (!string.IsNullOrWhiteSpace(authHeaderVal))
                _innerClient.DefaultRequestHeaders.Add(AUTH_TOKEN_KEY, authHeaderVal);
        }

        // Destructor
        ~DmsClient()
        {
            // The finalizer passes false, so it releases nothing; the HttpClient and handler are
            // left to their own finalizers.
            Dispose(false);
        }

        // Public implementation of Dispose pattern
        public void Dispose()
        {
            // Disposes the client and the progress handler. Repeated calls do nothing further,
            // because each field is set to null once its Dispose succeeds.
            Dispose(true);
        }

        // Protected implementation
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Exceptions from disposal are swallowed. If Dispose throws, the field keeps its
                // reference.
                if (_innerClient != null)
                {
                    try
                    {
                        _innerClient.Dispose();
                        _innerClient = null;
                    }
                    catch (Exception) { }
                }

                if (_progressHandler != null)
                {
                    try
                    {
                        _progressHandler.Dispose();
                        _progressHandler = null;
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Replaces the token header on this instance only. Remove comes before Add because adding
        /// to an existing header would append a second value rather than replace it.
        /// </summary>
        public void SetAuthenticationToken(string authToken)
        {
            // Locking on the client serialises concurrent token changes on the same instance, so
            // two callers cannot interleave Remove and Add.
            lock (_innerClient)
            {
                if (_innerClient.DefaultRequestHeaders.Contains(AUTH_TOKEN_KEY))
                    _innerClient.DefaultRequestHeaders.Remove(AUTH_TOKEN_KEY);
                _innerClient.DefaultRequestHeaders.Add(AUTH_TOKEN_KEY, authToken);
            }
        }

        /// <summary>
        /// Used by the synchronous GetFolioEmailInfo. The token comes from the static session
        /// field, not from this instance's headers. The payroll header is added whenever the
        /// password is not null, so the default empty string still sends an empty header.
        /// </summary>
        protected virtual WebClient GetWebClient(string payrollPassword = "")
        {
            WebClient wClient = new WebClient();
            wClient.Headers.Add(AUTH_TOKEN_KEY, _sessionAuthenticationToken);
            if (payrollPassword != null) wClient.Headers.Add(PAYROLL_AUTH_KEY, payrollPassword);
            return wClient;
        }

        /// <summary>
        /// The arguments raised are the HttpProgressEventArgs from ProgressMessageHandler, which
        /// derive from ProgressChangedEventArgs. The sender is the handler, not this client.
        /// </summary>
        public event EventHandler<System.ComponentModel.ProgressChangedEventArgs> HttpSendProgress;
        public event EventHandler<System.ComponentModel.ProgressChangedEventArgs> HttpReceiveProgress;
        private void ProgressHandler_HttpSendProgress(object sender, HttpProgressEventArgs e)
        {
            // Without subscribers the event is null, and invoking it would throw.
            if (HttpSendProgress != null)
            {
                HttpSendProgress(sender, e);
            }
        }
        private void ProgressHandler_HttpReceiveProgress(object sender, HttpProgressEventArgs e)
        {
            if (HttpReceiveProgress != null)
            {
                HttpReceiveProgress(sender, e);
            }
        }

        /// <summary>
        /// Buffer size for CopyToAsync when writing downloads to the temp file in
        /// DownloadFileInnerContent.
        /// </summary>
        private const int BUFFER_SIZE = 1024 * 4;

        /// <summary>
        /// Fetches the attachment one chunk at a time from api/folios/{id}/attachment/{n}, starting
        /// at n = 0. The server's FileChunkNo and FileChunkLast headers decide the numbering and
        /// when to stop. A single last chunk numbered 0 returns DownloadFileInner's path as it
        /// stands. Otherwise each chunk is appended to a "Fno_{id}__{n}" file next to the
        /// downloaded file, and after the last chunk that file is renamed to the downloaded name.
        /// </summary>
        public async Task<string> DownloadFolioAttachment(int folioId, CancellationToken cancellationToken, string payrollPassword = "", string overrideDownloadDir = "")
        {
            var downloadDir = string.IsNullOrWhiteSpace(overrideDownloadDir) ?
                        Globals.GetFolioReadOnlyDownloadDir(folioId) :
                        overrideDownloadDir;

            string downloadedFileInnerName = null;
            DateTime fileWriteTime = DateTime.MinValue;

            // Starts at -1 so the first increment requests chunk 0.
            int fileChunkNo = -1;
            // Defaults to true, so a response without a FileChunkLast header ends the loop after
            // one pass.
            bool fileChunkLast = true;
            long chunkLength = 0;
            do
            {
                fileChunkNo++;
                IEnumerable<string> headerValues;
                // Any exception in this attempt, cancellation included, leads to one identical
                // retry in the catch block. A failure in the retry propagates to the caller.
                try
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Get, $"api/folios/{folioId}/attachment/{fileChunkNo}"))
                    {
                        if (!string.IsNullOrEmpty(payrollPassword))
                            request.Headers.Add(PAYROLL_AUTH_KEY, payrollPassword);

                        // Takes the cache file from downloadDir and sends its contents-based ETag.
                        // If the server answers 304, DownloadFileInner returns that cached path
                        // unchanged.
                        var localCacheFilePath = FindLocalCacheFileAndAddEtag(
                            downloadDir,
                            null,
                            request,
                            EtagBasis.Contents); // It's too costly to track changes to attachments at this level

                        DmsPerformanceLogger perfLog = DmsPerformanceLogger.StartNewHeaders();
                        // ResponseHeadersRead lets the chunk headers be inspected before
                        // DownloadFileInner streams the body to disk.
                        using (var response = await _innerClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                        {
                            perfLog.StopAndLog($"Folio {folioId}.");
                            // The chunk number the server reports replaces the one requested. An
                            // unparsable value becomes 0, which skips the delete call and, if the
                            // chunk is last, ends the loop without joining.
                            if (response.Headers.TryGetValues("FileChunkNo", out headerValues))
                            {
                                try { fileChunkNo = int.Parse(headerValues.FirstOrDefault().ToString()); }
                                catch { fileChunkNo = 0; }
                            }
                            // Only the exact text produced by true.ToString(), "True", marks the
                            // last chunk. Any other value means more chunks follow.
                            if (response.Headers.TryGetValues("FileChunkLast", out headerValues))
                                fileChunkLast = headerValues.FirstOrDefault().ToString() == true.ToString();
                            // The server's Last-Modified, converted to local time, is stamped on
                            // the joined file.
                            if (response.Content.Headers.LastModified.HasValue)
                                fileWriteTime = response.Content.Headers.LastModified.Value.DateTime.ToLocalTime();
                            // Reads Content-Length through .Value, which throws when the header is
                            // absent; in the first attempt that sends control to the retry.
                            chunkLength = response.Content.Headers.ContentLength.Value;

                            // Returns the cached file on 304 or matching ETag, or the newly
                            // downloaded file named from Content-Disposition.
                            downloadedFileInnerName = DownloadFileInner(request, response, downloadDir, cancellationToken, localCacheFilePath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The retry is logged at Debug with the folio id and the first exception's
                    // message.
                    NLog.Logger LMLogger = NLog.LogManager.GetCurrentClassLogger();
                    LMLogger.Log(LogLevel.Debug, "Repeat Get in DmsClient.DownloadFolioAttachment  for Folio: " + folioId.ToString() + " due to: " + ex.Message);
                    // The same request is rebuilt, because the first HttpRequestMessage was
                    // disposed and cannot be sent twice.
                    using (var request = new HttpRequestMessage(HttpMethod.Get, $"api/folios/{folioId}/attachment/{fileChunkNo}"))
                    {
                        if (!string.IsNullOrEmpty(payrollPassword))
                            request.Headers.Add(PAYROLL_AUTH_KEY, payrollPassword);

                        var localCacheFilePath = FindLocalCacheFileAndAddEtag(
                            downloadDir,
                            null,
                            request,
                            EtagBasis.Contents); // It's too costly to track changes to attachments at this level

                        DmsPerformanceLogger perfLog = DmsPerformanceLogger.StartNewHeaders();
                        using (var response = await _innerClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                        {
                            perfLog.StopAndLog($"Folio {folioId}.");
                            if (response.Headers.TryGetValues("FileChunkNo", out headerValues))
                            {
                                try { fileChunkNo = int.Parse(headerValues.FirstOrDefault().ToString()); }
                                catch { fileChunkNo = 0; }
                            }
                            if (response.Headers.TryGetValues("FileChunkLast", out headerValues))
                                fileChunkLast = headerValues.FirstOrDefault().ToString() == true.ToString();
                            if (response.Content.Headers.LastModified.HasValue)
                                fileWriteTime = response.Content.Headers.LastModified.Value.DateTime.ToLocalTime();
                            chunkLength = response.Content.Headers.ContentLength.Value;

                            downloadedFileInnerName = DownloadFileInner(request, response, downloadDir, cancellationToken, localCacheFilePath);
                        }
                    }
                }

                // For chunk numbers above 0, a DELETE is sent for that chunk. Its response is
                // disposed without a status check, so a failed delete does not stop the download.
                if (fileChunkNo > 0)
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Delete, $"api/folios/{folioId}/DeleteTempBufferName/{fileChunkNo}"))
                    {
                        using (var response = await _innerClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                        {
                        }
                    }
                }

                // Add chunk
                if (fileChunkLast && fileChunkNo < 1)
                    break;
                // Reached only for multi-chunk downloads. The accumulator names are built in the
                // folder of the downloaded file. For example, folio 42, chunk 3 and "C:\dl\x.pdf"
                // give "C:\dl\Fno_42__2" as the previous accumulator and "C:\dl\Fno_42__3" as the
                // new one.
                var dirPosition = downloadedFileInnerName.LastIndexOf("\\");
                // A single Read call moves up to 128 MiB of the downloaded chunk into the
                // accumulator.
                var blockSize = 1024 * 1024 * 128;
                byte[] buffer = new byte[blockSize];
                string tempBufferNameLast = downloadedFileInnerName.Substring(0, dirPosition + 1) + "Fno_" + folioId.ToString() + "__" + (fileChunkNo - 1).ToString();
                string tempBufferNameNew = downloadedFileInnerName.Substring(0, dirPosition + 1) + "Fno_" + folioId.ToString() + "__" + fileChunkNo.ToString();
                // Chunks after the first are appended to the accumulator left by the previous
                // chunk. The first chunk (number 1, or 0 when it is not last) simply becomes the
                // accumulator.
                if (fileChunkNo > 1)
                {
                    // The previous accumulator must exist. If a chunk number is skipped or the
                    // file was removed, the download stops with a DmsClientException.
                    if (!File.Exists(tempBufferNameLast))
                    {
                        throw new DmsClientException("Missing File chunk " + tempBufferNameLast);
                    }

                    FileStream memoryStreamRead = File.OpenRead(downloadedFileInnerName);
                    var read = memoryStreamRead.Read(buffer, 0, buffer.Length);

                    FileStream memoryStreamWrite = File.OpenWrite(tempBufferNameLast);
                    // Moving to the end makes the write append instead of overwriting from the
                    // start.
                    memoryStreamWrite.Position = memoryStreamWrite.Length;
                    memoryStreamWrite.Write(buffer, 0, read);
                    memoryStreamWrite.Close();
                    memoryStreamRead.Close();

                    // After the append, the chunk file is deleted and the accumulator is renamed
                    // to the current chunk number, so the next pass finds it under its "last"
                    // name.
                    File.Delete(downloadedFileInnerName);
                    if (File.Exists(tempBufferNameNew)) File.Delete(tempBufferNameNew);
                    File.Move(tempBufferNameLast, tempBufferNameNew);
                }
                else
                {
                    // The first chunk's file is renamed to become the accumulator. Any leftover
                    // file with that name is removed first, because File.Move fails when the
                    // target exists.
                    if (File.Exists(tempBufferNameNew)) File.Delete(tempBufferNameNew);
                    File.Move(downloadedFileInnerName, tempBufferNameNew);
                    if (fileWriteTime != DateTime.MinValue)
                        File.SetLastWriteTime(tempBufferNameNew, fileWriteTime);
                }

                // if last chunk, rename file.
                if (fileChunkLast)
                {
                    // The downloaded chunk file was deleted or moved earlier in this pass, so its
                    // name is free. For example, Fno_42__3 becomes x.pdf.
                    File.Move(tempBufferNameNew, downloadedFileInnerName);
                    if (fileWriteTime != DateTime.MinValue)
                        File.SetLastWriteTime(downloadedFileInnerName, fileWriteTime);
                }
            } while (!fileChunkLast);

            // Holds the final joined file, or the single-chunk path when the loop broke early.
            return downloadedFileInnerName;
        }

        /// <summary>
        /// Streams the whole attachment into outputStream without chunks or cache, and returns the
        /// server's file name rather than a path.
        /// </summary>
        public Task<string> DownloadFolioAttachment(int folioId, CancellationToken cancellationToken, Stream outputStream)
        {
            return DownloadFile($"api/folios/{folioId}/attachment", cancellationToken, outputStream);
        }

        /// <summary>
        /// Posts the folio as JSON and returns the id that AddFolioContinuation reads from the
        /// Location header.
        /// </summary>
        public async Task<int> AddFolio(Folio newFolio)
        {
            using (HttpResponseMessage response = await _innerClient.PostAsJsonAsync("api/folios", newFolio))
                return AddFolioContinuation(response);
        }

        /// <summary>
        /// postedFileName supplies both the last-write time sent with chunked uploads and the
        /// folder for the temporary chunk file. inputStream must support Length, which non-seekable
        /// streams do not.
        /// </summary>
        public async Task<int> UploadNewFolioWithAttachment(Folio newFolio, Stream inputStream, string postedFileName, CancellationToken cancellationToken = default)
        {
            var lastWriteTimeUtc = File.GetLastWriteTimeUtc(postedFileName);
            // ChangeDate is set before either branch, so every JSON part sent carries the same
            // value.
            newFolio.ChangeDate = DateTime.Now;

            _logger.Debug("Starting folio upload");


            var totalLenth = inputStream.Length;

            // Added for attachments larger than 2b (2147483648)
            if (totalLenth > 2147483648)
            {
                // The stream is cut into 128 MiB pieces numbered from 1. For example, 2 GiB plus
                // one byte gives sixteen full chunks and a seventeenth chunk of one byte, which is
                // flagged last.
                var blockSize = 1024 * 1024 * 128;
                byte[] buffer = new byte[blockSize];
                int chunkCounter = 0;
                Int64 totalBytesRead = 0; // Count of how much has already been read
                int retFolio = 0;

                // FirstChunk, Create file, last chunk update file. 
                newFolio.FileChunkLast = false;
                // The chunk file sits next to postedFileName and is named "Fno_" plus the folio's
                // Id. Splitting on a backslash assumes Windows separators.
                var dirPosition = postedFileName.LastIndexOf("\\");
                string tmpUploadChunk = postedFileName.Substring(0, dirPosition + 1) + "Fno_" + newFolio.Id.ToString();


                // A single timing covers all chunk posts together.
                DmsPerformanceLogger perfLog = DmsPerformanceLogger.StartNewUpload(inputStream);

                while (true)
                {
                    var read = inputStream.Read(buffer, 0, buffer.Length);
                    // A zero-byte read means the end of the stream; it stops the loop even if the
                    // byte count never reached the total.
                    if (read == 0)
                        break;

                    // Each chunk is written to disk and reopened so that StreamContent reads a
                    // file holding exactly this chunk's bytes.
                    chunkCounter++;
                    if (File.Exists(tmpUploadChunk)) File.Delete(tmpUploadChunk);
                    FileStream memoryStream = File.Create(tmpUploadChunk);
                    memoryStream.Write(buffer, 0, read);
                    memoryStream.Close();

                    using (FileStream strmFile = File.OpenRead(tmpUploadChunk))
                    {
                        using (MultipartContent uploadContent = new MultipartContent())
                        {
                            using (StreamContent strmContent = new StreamContent(strmFile))
                            {
                                // Every chunk post repeats the folio JSON with its chunk number
                                // and source file time. FileChunkLast turns true once the bytes
                                // read reach the total length.
                                newFolio.LastWriteTimeUtc = lastWriteTimeUtc;
                                newFolio.FileChunkNo = chunkCounter;
                                if (totalBytesRead + read == totalLenth)
                                    newFolio.FileChunkLast = true;

                                uploadContent.Add(ConvertObjectToStreamContent(newFolio));
                                _logger.Debug("Added folio data to multipart upload content : " + chunkCounter.ToString());
                                uploadContent.Add(strmContent);
                                _logger.Debug("Added folio file to multipart upload content : " + chunkCounter.ToString());

                                // Each response goes through AddFolioContinuation, so every chunk
                                // must return a valid Location, and retFolio ends up holding the
                                // id from the last chunk.
                                using (HttpResponseMessage response = await _innerClient.PostAsync("api/folios", uploadContent, cancellationToken))
                                    retFolio = AddFolioContinuation(response);
                            }
                        }
                    }
                    // Deleted after each post so the next chunk can create the file afresh.
                    File.Delete(tmpUploadChunk);

                    totalBytesRead += read; // Keep track of how much has already been read
                    // Stopping when the count matches the total avoids one extra read at the end
                    // of the stream.
                    if (totalBytesRead == totalLenth)
                        break;
                }
                perfLog.StopAndLog("Uploaded new folio.");
            return retFolio;
            }
            //End added for attachments larger than 2b (2147483648)


            using (MultipartContent uploadContent = new MultipartContent())
            {
                // Smaller streams go in one multipart request with the same order: folio JSON
                // first, then the file bytes, with no chunk fields set.
                using (StreamContent strmContent = new StreamContent(inputStream))
                {
                    uploadContent.Add(ConvertObjectToStreamContent(newFolio));
                    _logger.Debug("Added folio data to multipart upload content");
                    uploadContent.Add(strmContent);
                    _logger.Debug("Added folio file to multipart upload content");

                    DmsPerformanceLogger perfLog = DmsPerformanceLogger.StartNewUpload(inputStream);
                    using (HttpResponseMessage response = await _innerClient.PostAsync("api/folios", uploadContent, cancellationToken))
                    {
                        perfLog.StopAndLog("Uploaded new folio.");
                        return AddFolioContinuation(response);
                    }

                }
            }

        }

        /// <summary>
        /// Opens the file and passes its name on, so the last-write time and chunk folder come from
        /// that file.
        /// </summary>
        public async Task<int> UploadNewFolioWithAttachment(Folio newFolio, string fileName, CancellationToken cancellationToken = default)
        {
            using (FileStream strmFile = File.OpenRead(fileName))
                return await UploadNewFolioWithAttachment(newFolio, strmFile, fileName, cancellationToken);
        }

        /// <summary>
        /// Returns the local path of the precedent in the templates folder or in the override
        /// folder. A whitespace-only override is used as given, because only null or empty falls
        /// back.
        /// </summary>
        public Task<string> DownloadDocumentPrecedent(string precedentId, CancellationToken cancellationToken, string overrideFileName = "", string overrideDownloadDir = "")
        {
            var downloadDir = string.IsNullOrEmpty(overrideDownloadDir) ?
                Globals.DocumentTemplatesReadOnlyPath :
                overrideDownloadDir;

            // overrideFileName names the cached file whose contents ETag is sent. On a 304 the
            // value returned is that name joined to the download directory.
            return DownloadFile($"api/precedents/{precedentId}", downloadDir, cancellationToken, overrideFileName);
        }

        /// <summary>
        /// Sends the stream as the raw PUT body. The method returns true on success and otherwise
        /// throws from UnwrapExceptions.
        /// </summary>
        public async Task<bool> UploadDocumentPrecedent(string precedentId, Stream fileStream, CancellationToken cancellationToken)
        {
            using (StreamContent uploadContent = new StreamContent(fileStream))
            {
                DmsPerformanceLogger perfLog = DmsPerformanceLogger.StartNewUpload(fileStream);

                using (HttpResponseMessage response = await _innerClient.PutAsync($"api/precedents/{precedentId}", uploadContent, cancellationToken))
                {
                    perfLog.StopAndLog($"Upload document precedent {precedentId}");
                    UnwrapExceptions(response);
                }
            }

            return true;
        }

        /// <summary>
        /// Same as the stream overload, with the file opened here and closed once the PUT
        /// completes.
        /// </summary>
        public async Task<bool> UploadDocumentPrecedent(string precedentId, string fileName, CancellationToken cancellationToken)
        {
            using (Stream strmFile = File.OpenRead(fileName))
            using (StreamContent uploadContent = new StreamContent(strmFile))
            {
                DmsPerformanceLogger perfLog = DmsPerformanceLogger.StartNewUpload(strmFile);
                using (HttpResponseMessage response = await _innerClient.PutAsync($"api/precedents/{precedentId}", uploadContent, cancellationToken))
                {
                    perfLog.StopAndLog($"Upload document precedent {precedentId}");
                    UnwrapExceptions(response);
                }
            }

            return true;
        }
        /// <summary>
        /// Sends an If-Match header whose ETag is built from changeDate. Under HTTP, the server can
        /// then refuse the delete when the precedent's current tag differs.
        /// </summary>
        public async Task<bool> DeleteDocumentPrecedent(string precedentId, DateTime changeDate)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Delete, $"api/precedents/{precedentId}"))
            {
                request.Headers.IfMatch.Add(new EntityTagHeaderValue(ETagHelper.CreateETag(changeDate)));
                using (HttpResponseMessage response = await _innerClient.SendAsync(request))
                    UnwrapExceptions(response);
            }

            return true;
        }

        public Task<string> DownloadFormsProcessingForm(string formId, string brand, CancellationToken cancellationToken , string overrideDownloadDir = "")
        {
            // Forms are cached in Globals.FormsReadOnlyPath unless an override is given.
            string downloadDir = string.IsNullOrWhiteSpace(overrideDownloadDir) ? Globals.FormsReadOnlyPath : overrideDownloadDir;

            // Try to find the form - Note that we can't use ETags to check for changes to the form. 
            // The server form file is named as the form, but ETag-related file is named with ticks. 
            string newFileFileName = string.Empty;
            if (Directory.Exists(downloadDir))
            {
                // The first file matching "{formId}.*" becomes the cached file whose contents ETag
                // is sent. When none exists, the name stays empty or null, and no If-None-Match is
                // sent.
                var files = Directory.GetFiles(downloadDir, formId + ".*");
                newFileFileName = files.FirstOrDefault(f => !f.StartsWith("~"));
            }

            // A non-blank brand adds a path segment: form "F1" with brand "B" gives
            // "api/forms/F1/B", and a blank brand gives "api/forms/F1".
            return DownloadFile($"api/forms/{formId}{(string.IsNullOrWhiteSpace(brand) ? "" : ("/" + brand))}", downloadDir, cancellationToken, newFileFileName);
        }

        /// <summary>
        /// Sends the stream as the PUT body to the same form URL that the download uses.
        /// </summary>
        public async Task<bool> UploadFormsProcessingForm(string formId, string brand, Stream fileStream, CancellationToken cancellationToken)
        {
            using (StreamContent uploadContent = new StreamContent(fileStream))
            {
                DmsPerformanceLogger perfLog = DmsPerformanceLogger.StartNewUpload(fileStream);

                using (HttpResponseMessage response = await _innerClient.PutAsync($"api/forms/{formId}{(string.IsNullOrWhiteSpace(brand) ? "" : ("/" + brand))}", uploadContent, cancellationToken))
                {
                    perfLog.StopAndLog($"Upload form '{formId}', brand '{brand}'");
                    UnwrapExceptions(response);
                }
            }

            return true;
        }

        /// <summary>
        /// The file overload, with parameters ordered formId, fileName, brand.
        /// </summary>
        public async Task<bool> UploadFormsProcessingForm(string formId, string fileName, string brand, CancellationToken cancellationToken)
        {
            using (Stream strmFile = File.OpenRead(fileName))
            using (StreamContent uploadContent = new StreamContent(strmFile))
            {
                DmsPerformanceLogger perfLog = DmsPerformanceLogger.StartNewUpload(strmFile);
                using (HttpResponseMessage response = await _innerClient.PutAsync($"api/forms/{formId}{(string.IsNullOrWhiteSpace(brand) ? "" : ("/" + brand))}", uploadContent, cancellationToken))
                {
                    perfLog.StopAndLog($"Upload form '{formId}', brand '{brand}'");
                    UnwrapExceptions(response);
                }
            }

            return true;
        }
        /// <summary>
        /// Deletes with an If-Match ETag built from changeDate, like DeleteDocumentPrecedent.
        /// </summary>
        public async Task<bool> DeleteFormsProcessingForm(string formId, DateTime changeDate, string brand)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Delete, $"api/forms/{formId}{(string.IsNullOrWhiteSpace(brand) ? "" : ("/" + brand))}"))
            {
                request.Headers.IfMatch.Add(new EntityTagHeaderValue(ETagHelper.CreateETag(changeDate)));
                using (HttpResponseMessage response = await _innerClient.SendAsync(request))
                    UnwrapExceptions(response);
            }

            return true;
        }

        /// <summary>
        /// Asks the server to check out the attachment for this machine and user.
        /// DownloadAttachment is false and the body is not read. The result is checkOutDir joined
        /// with the file name from the response's Content-Disposition.
        /// </summary>
        public async Task<string> CheckOutFolioAttachment(int folioId, string checkOutDir, CancellationToken cancellationToken, string userId, string checkOutFileName = "")
        {
            DmsPerformanceLogger perfLog = DmsPerformanceLogger.StartNewHeaders();
            using (var request = new HttpRequestMessage(HttpMethod.Post, $"api/folios/{folioId}/CheckOutAttachment"))
            {
                request.Content = new ObjectContent<CheckOutAttachmentRequest>(new CheckOutAttachmentRequest
                {
                    DownloadAttachment = false,
                    ClientCheckOutDir = checkOutDir,
                    ClientCheckOutFileName=checkOutFileName,
                    ClientMachineName = Environment.MachineName,
                    ClientUserId = userId,
                }, new JsonMediaTypeFormatter(), JsonMediaTypeFormatter.DefaultMediaType);

                using (HttpResponseMessage response = await _innerClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    perfLog.StopAndLog($"Check out folio {folioId}");

                    UnwrapExceptions(response);
                    // GetServerFileName throws when the disposition or its file name is missing or
                    // empty.
                    return Path.Combine(checkOutDir, GetServerFileName(response));
                }
            }
        }

        /// <summary>
        /// Removes the attachment, guarded by an If-Match ETag built from changeDate.
        /// </summary>
        public async Task<bool> DeleteFolioAttachment(int folioId, DateTime changeDate)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Delete, $"api/folios/{folioId}/attachment"))
            {
                request.Headers.IfMatch.Add(new EntityTagHeaderValue(ETagHelper.CreateETag(changeDate)));
                using (HttpResponseMessage response = await _innerClient.SendAsync(request))
                    UnwrapExceptions(response);
            }

            return true;
        }

        /// <summary>
        /// The folio id in the URL selects the record, and the JSON body carries the new values.
        /// </summary>
        public async Task<bool> UpdateExistingFolio(int folioId, Folio updatedFolio)
        {
            using (HttpResponseMessage response = await _innerClient.PutAsJsonAsync($"api/folios/{folioId}", updatedFolio))
                UnwrapExceptions(response);

            return true;
        }

        /// <summary>
        /// The target folio is in the URL and the source folio in the JSON body.
        /// </summary>
        public async Task<bool> CopyFolioAttachment(int fromFolioId, int toFolioId)
        {
            var request = new CopyAttachmentRequest
            {
                FromFolioId = fromFolioId
            };

            using (HttpResponseMessage response = await _innerClient.PostAsJsonAsync($"api/folios/{toFolioId}/CopyAttachment", request))
                UnwrapExceptions(response);

            return true;
        }

        /// <summary>
        /// Posts an empty body; only the success status matters.
        /// </summary>
        public async Task<bool> FolioArchiveAction(int folioArchiveId)
        {
            var emptyContent = new ByteArrayContent(new byte[0]);

            using (HttpResponseMessage response = await _innerClient.PostAsync($"api/folioarchives/{folioArchiveId}/PerformArchiveAction", emptyContent))
                UnwrapExceptions(response);

            return true;
        }

        /// <summary>
        /// The multipart body holds the request JSON first and the attachment second. The request
        /// cannot be cancelled.
        /// </summary>
        public async Task<bool> AddRequestFolio(ReqSystemAddFileNoteRequest fileNoteReq, Stream attachmentInputStream)
        {
            using (MultipartContent uploadContent = new MultipartContent())
            {
                using (StreamContent strmContent = new StreamContent(attachmentInputStream))
                {
                    uploadContent.Add(ConvertObjectToStreamContent(fileNoteReq));
                    uploadContent.Add(strmContent);

                    using (HttpResponseMessage response = await _innerClient.PostAsync("api/requestfolios", uploadContent, CancellationToken.None))
                        UnwrapExceptions(response);
                }
            }

            return true;
        }

        /// <summary>
        /// After the status check, the JSON body is read into a list of results.
        /// </summary>
        public async Task<List<FolioSearchResult>> SearchFolios(FolioSearchRequest searchRequest)
        {
            using (HttpResponseMessage response = await _innerClient.PostAsJsonAsync("api/FoliosSearch", searchRequest))
            {
                UnwrapExceptions(response);

                return await response.Content.ReadAsAsync<List<FolioSearchResult>>();
            }
        }

        /// <summary>
        /// Posts an empty body and reads the docx check result from the JSON reply.
        /// </summary>
        public async Task<FolioAttachmentDocxResult> FolioAttachmentDocxCheck(int folioId)
        {
            var emptyContent = new ByteArrayContent(new byte[0]);

            using (HttpResponseMessage response = await _innerClient.PostAsync($"api/folios/{folioId}/AttachmentDocxCheck", emptyContent))
            {
                UnwrapExceptions(response);

                return await response.Content.ReadAsAsync<FolioAttachmentDocxResult>();
            }
        }

        /// <summary>
        /// Triggers the job and returns once the status check passes.
        /// </summary>
        public async Task JobSchedulerRun(int jobId)
        {
            var emptyContent = new ByteArrayContent(new byte[0]);

            using (HttpResponseMessage response = await _innerClient.PostAsync($"api/jobscheduler/{jobId}/run", emptyContent))
                UnwrapExceptions(response);
        }

        /// <summary>
        /// Posts an empty body to restart the scheduler and throws on failure.
        /// </summary>
        public async Task JobSchedulerRestart()
        {
            var emptyContent = new ByteArrayContent(new byte[0]);

            using (HttpResponseMessage response = await _innerClient.PostAsync($"api/jobscheduler/restart", emptyContent))
                UnwrapExceptions(response);
        }

        /// <summary>
        /// Blocks the caller while WebClient fetches the JSON. The URL is built by string
        /// concatenation, which relies on the trailing slash added in the constructor.
        /// </summary>
        public OutlookMessageInfo GetFolioEmailInfo(int folioId, string payrollPassword = "")
        {
            using (WebClient webClient = GetWebClient(payrollPassword))
            {
                string emailInfoStriung = webClient.DownloadString(_innerClient.BaseAddress + $"api/folios/{folioId}/emailinfo");
                return JsonConvert.DeserializeObject<OutlookMessageInfo>(emailInfoStriung);
            }
        }

        /// <summary>
        /// Caches the message under the folio's download folder in "em". The reply must be
        /// multipart: part 0 is the JSON metadata, and an optional part 1 is the message file. With
        /// one part, the cached file is reused and renamed to the server's name.
        /// </summary>
        public async Task<OutlookMessageInfo> DownloadFolioEmailWithMetadata(int folioId, CancellationToken cancellationToken, string payrollPassword = "")
        {
            var dirEmailMsg = "em";
            var dldDirEmailMsg = Path.Combine(Globals.GetFolioReadOnlyDownloadDir(folioId), dirEmailMsg);

            var url = $"api/folios/{folioId}/email";

            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                if (!string.IsNullOrEmpty(payrollPassword))
                    request.Headers.Add(PAYROLL_AUTH_KEY, payrollPassword);

                // The ETag is based on the cached file's creation time. TryUpdateCreationTime
                // below resets that time whenever the cached copy is reused.
                var localCacheFilePath = FindLocalCacheFileAndAddEtag(
                    dldDirEmailMsg, null,
                    request,
                    EtagBasis.CreationTime);

                using (HttpResponseMessage response = await this._innerClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    UnwrapExceptions(response);

                    // The name comes from the outer response's Content-Disposition, so that header
                    // must be present even when no file part follows.
                    string serverFileName = GetServerFileName(response);
                    serverFileName = TruncateFileName(dldDirEmailMsg, serverFileName);

                    // This is the final file name 
                    var finalLocalFilePath = Path.Combine(dldDirEmailMsg, serverFileName);

                    if (!response.Content.IsMimeMultipartContent())
                        throw new DmsClientException("Unexpected content received");

                    // The whole multipart body is buffered in memory before the parts are read.
                    MultipartMemoryStreamProvider content = await response.Content.ReadAsMultipartAsync();
                    if (content.Contents.Count == 0)
                        throw new DmsClientException("Unexpected content received");


                    HttpContent contentEmailInfo = content.Contents[0];
                    // .Result blocks until the JSON part has been read as text.
                    string jsonStr = contentEmailInfo.ReadAsStringAsync().Result;

                    var emailInfo = JsonConvert.DeserializeObject<OutlookMessageInfo>(jsonStr);

                    // One part means the server sent no file, so a cached file must exist or the
                    // call throws.
                    if (content.Contents.Count == 1)
                    { // No file came from the server.
                        if (string.IsNullOrWhiteSpace(localCacheFilePath))
                            throw new DmsClientException("Server indicated no change in local cache file, but no local cache file was specified");

                        // When the server's name differs from the cached file's name, the cached
                        // file is moved to the server's name. If that name already exists, the
                        // delete and move are attempted and any failure is ignored.
                        if (!string.IsNullOrEmpty(serverFileName) && !Equals(serverFileName, Path.GetFileName(localCacheFilePath)))
                        {
                            if (File.Exists(finalLocalFilePath))
                            {
                                // Maybe we need to move the old file since we don't know if it's the same content
                                try
                                {
                                    File.Delete(finalLocalFilePath);

                                    File.Move(localCacheFilePath, finalLocalFilePath);
                                }
                                catch { }
                            }
                            else
                                File.Move(localCacheFilePath, finalLocalFilePath);
                        }

                        // Select somewhat random date
                        TryUpdateCreationTime(finalLocalFilePath);
                    }
                    else
                    {
                        // The second part is written through the same temp-file path as other
                        // downloads. Its own Content-Disposition name supplies the temp file's
                        // extension.
                        HttpContent contentEmail = content.Contents[1];
                        DownloadFileInnerContent(contentEmail, finalLocalFilePath, dldDirEmailMsg, GetServerFileName(contentEmail), cancellationToken);
                    }

                    // FileName is overwritten with the full local path, whether the file was
                    // reused or downloaded.
                    emailInfo.FileName = finalLocalFilePath;

                    return emailInfo;
                }
            }
        }

        /// <summary>
        /// When code is handling attachment downloading, this function finds the one existing attachment in the directory. The idea is the directory always contains only one attachment
        /// </summary>
        public static string FindLocalCacheFileAndAddEtag(string downloadDir, string preferredFileName, HttpRequestMessage request, EtagBasis etagBasis)
        {
            // Returns the chosen cache file, or null when the folder is missing or empty, in which
            // case no If-None-Match header is added.
            string localCacheFilePath = null;
            if (!Directory.Exists(downloadDir)) return null;
            
            // A preferred name that exists in the folder wins over the general search.
            if (!string.IsNullOrWhiteSpace(preferredFileName) && File.Exists(Path.Combine(downloadDir, preferredFileName)))
            {
                localCacheFilePath = Path.Combine(downloadDir, preferredFileName);
            }
            else
            {
                var files = Directory.GetFiles(downloadDir);
                // Sorting makes the same .msg file win on every call when several exist.
                var msgFile = files.
                    OrderBy(f => f). // Try to get consistent results in case of errors
                    FirstOrDefault(f => Path.GetExtension(f).Equals(".msg", StringComparison.OrdinalIgnoreCase)); // Emails are sent in a .msg file

                if (!string.IsNullOrEmpty(msgFile))
                {
                    localCacheFilePath = msgFile;
                }
                else
                {
                    // Without a .msg file, the first non-hidden file in the order
                    // Directory.GetFiles returns is used.
                    foreach (var file in files)
                    {
                        var attributes = File.GetAttributes(file);
                        if (!attributes.HasFlag(FileAttributes.Hidden)) // Dir slot - Do not pick, just for tracking
                        {
                            localCacheFilePath = file;
                            break;
                        }
                    }
                }
            }


            if (!string.IsNullOrEmpty(localCacheFilePath))
            {
                string etag = ETagHelper.CreateETag(localCacheFilePath, etagBasis);
                // Only the first If-None-Match value is compared later by DownloadFileInner.
                request.Headers.IfNoneMatch.Add(new EntityTagHeaderValue(etag));
            }

            return localCacheFilePath;
        }

        /// <summary>
        /// Throws DmsClientException when the disposition, its file name or the cleaned name is
        /// missing, so callers can rely on a non-empty name.
        /// </summary>
        private string GetServerFileName(HttpResponseMessage response)
        {
            if (response.Content.Headers.ContentDisposition == null)
                throw new DmsClientException("DMS download error - Unknown content disposition");

            if (response.Content.Headers.ContentDisposition.FileName == null)
                throw new DmsClientException("DMS download error - Content disposition does not specify filename");

            string serverFileName = GetServerFileName(response.Content);
            if (serverFileName == "")
                throw new DmsClientException("DMS download error - Server specified empty filename");

            return serverFileName;
        }

        private string GetServerFileName(HttpContent content)
        {
            // Strips surrounding spaces and quotes, then keeps only the last path component. For
            // example, " "sub\report.pdf" " becomes "report.pdf".
            return Path.GetFileName(content.Headers.ContentDisposition.FileName.Trim().TrimStart('"').TrimEnd('"').Trim());
        }


        public async Task<string> DownloadFolioEmailAttachment(int folioId, int attachmentNumber, CancellationToken cancellationToken, string payrollPassword = "", string overrideDownloadDir = "", string attachmentFilename = "")
        {
            // Each attachment number gets its own cache folder under "ea", so caches of different
            // attachments do not mix.
            var downloadDir = string.IsNullOrWhiteSpace(overrideDownloadDir) ? Path.Combine(Globals.GetFolioReadOnlyDownloadDir(folioId), "ea", attachmentNumber.ToString()) : overrideDownloadDir;

            using (var request = new HttpRequestMessage(HttpMethod.Get, $"api/folios/{folioId}/emailattachment/{attachmentNumber}"))
            {
                if (!string.IsNullOrEmpty(payrollPassword))
                    request.Headers.Add(PAYROLL_AUTH_KEY, payrollPassword);

                // attachmentFilename is tried first as the cache file, before the folder search.
                var localCacheFilePath = FindLocalCacheFileAndAddEtag(
                    downloadDir, attachmentFilename,
                    request,
                    EtagBasis.CreationTime);

                using (HttpResponseMessage response = await this._innerClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                {
                    return DownloadFileInner(request, response, downloadDir, cancellationToken, localCacheFilePath);
                }
            }
        }

        /// <summary>
        /// Sends a contents-based ETag only when overrideFileName names an existing file in
        /// destinationDir. The cache path passed on is that combined path, or the empty or null
        /// name when there is no override.
        /// </summary>
        private async Task<string> DownloadFile(string fileUrl, string destinationDir, CancellationToken cancellationToken, string overrideFileName = "")
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, fileUrl))
            {
                if (!string.IsNullOrEmpty(overrideFileName))
                {
                    string finalLocalFilePath = System.IO.Path.Combine(destinationDir, overrideFileName);

                    if (System.IO.File.Exists(finalLocalFilePath))
                        request.Headers.IfNoneMatch.Add(new EntityTagHeaderValue(ETagHelper.CreateETag(finalLocalFilePath, EtagBasis.Contents)));
                }

                DmsPerformanceLogger perfLog = DmsPerformanceLogger.StartNewHeaders();
                using (HttpResponseMessage response = await this._innerClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                {
                    perfLog.StopAndLog($"Downloaded headers for {request.RequestUri}");
                    return DownloadFileInner(request, response, destinationDir, cancellationToken, string.IsNullOrEmpty(overrideFileName) ? overrideFileName : Path.Combine(destinationDir, overrideFileName));
                }
            }
        }

        /// <summary>
        /// Streams the response into outputStream and returns the server's file name, with no local
        /// caching.
        /// </summary>
        private async Task<string> DownloadFile(string fileUrl, CancellationToken cancellationToken, Stream outputStream)
        {
            using (HttpResponseMessage response = await _innerClient.GetAsync(fileUrl, cancellationToken))
            {
                return await DownloadFileInner(response, cancellationToken, outputStream);
            }
        }

        /// <summary>
        /// Serialises value to JSON in a MemoryStream and returns it as an application/json part
        /// for the multipart uploads. The Wait blocks until writing finishes.
        /// </summary>
        public StreamContent ConvertObjectToStreamContent<T>(T value)
        {
            MemoryStream streamMemory = new MemoryStream();
            var formatter = new JsonMediaTypeFormatter();
            formatter.WriteToStreamAsync(typeof(T), value, streamMemory, null, null).Wait();
            // Rewinding is required; otherwise StreamContent would start at the end and send an
            // empty part.
            streamMemory.Seek(0, SeekOrigin.Begin);

            StreamContent streamContentMemory = new StreamContent(streamMemory);
            streamContentMemory.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return streamContentMemory;
        }

        /// <summary>
        /// Checks the status and the file name before copying, so an error reply is never written
        /// to outputStream.
        /// </summary>
        private async Task<string> DownloadFileInner(HttpResponseMessage response, CancellationToken cancellationToken, Stream outputStream)
        {
            UnwrapExceptions(response);
            string serverFileName = GetServerFileName(response);

            using (var downloadStream = await response.Content.ReadAsStreamAsync())
            {
                DmsPerformanceLogger perfLog = DmsPerformanceLogger.StartNewDownload(outputStream);

                cancellationToken.ThrowIfCancellationRequested();
                // The copy is synchronous, so cancellation is checked only before and after it.
                downloadStream.CopyTo(outputStream);
                cancellationToken.ThrowIfCancellationRequested();

                perfLog.StopAndLog(null);
            }

            return serverFileName;
        }

        /// <summary>
        /// Turns a download response into a local path. A 304 returns the cache path, and a 200
        /// whose ETag equals the one sent reuses the cached file under the server's name. Any other
        /// success streams the body to a new file.
        /// </summary>
        public string DownloadFileInner(HttpRequestMessage request, HttpResponseMessage response, string destinationDir, CancellationToken cancellationToken, string localCacheFilePath = "")
        {
            // NotModified is allowed here so that a 304 reaches the cache branch instead of
            // throwing.
            UnwrapExceptions(response, HttpStatusCode.NotModified);

            // Returned unchanged, so callers get whatever cache path they passed, possibly empty.
            if (response.StatusCode == HttpStatusCode.NotModified) // We already have this file in the local cache
                return localCacheFilePath;

            string serverFileName = GetServerFileName(response);

            // Shortens the name so that folder plus name stays within 200 characters.
            serverFileName = TruncateFileName(destinationDir, serverFileName);

            // At this point, there are two naming possibilities for the local file. If we come from cache, localCacheFilePath in the local cache, else a new name
            // We prefer the server name though but whatever the case it can only be one of the two.

            string finalLocalFilePath = Path.Combine(destinationDir, serverFileName);

            // Takes the first If-None-Match tag, or null when none was sent.
            string ifNoneMatchTag = (request.Headers.IfNoneMatch?.Count ?? 0) == 0 ? null : request.Headers.IfNoneMatch.First().Tag;

            // A 200 whose ETag equals the tag that was sent is treated as unchanged content, and
            // the body is not read.
            if (ifNoneMatchTag == response.Headers.ETag?.Tag) // We did not get an updated file anyway. Use local cache file
            {
                if (string.IsNullOrWhiteSpace(localCacheFilePath))
                    throw new DmsClientException("Server indicated no change in local cache file, but no local cache file was specified");

                // The cached file is renamed when the server's name differs from it.
                if (!Equals(serverFileName, Path.GetFileName(localCacheFilePath)))
                    File.Move(localCacheFilePath, finalLocalFilePath);

                // Select somewhat random date
                TryUpdateCreationTime(finalLocalFilePath);

                // Checking IsTraceEnabled first avoids building the message when tracing is off.
                if (logPerformance.IsTraceEnabled)
                    logPerformance.Trace("Cache hit. Remote address: {0} Local file: {1}", response.RequestMessage.RequestUri, finalLocalFilePath);
            }
            else // Download a file
            {
                HttpContent content = response.Content;
                DownloadFileInnerContent(content, finalLocalFilePath, destinationDir, serverFileName, cancellationToken);
            }

            return finalLocalFilePath;
        }

        /// <summary>
        /// Streams content into a temp file in Globals.DownloadProgressDir, then replaces
        /// finalLocalFilePath with it. A partial download therefore never overwrites the final
        /// file, and failures remove the temp file.
        /// </summary>
        private void DownloadFileInnerContent(HttpContent content, string finalLocalFilePath, string destinationDir, string serverFileName, CancellationToken cancellationToken)
        {
            if (!Directory.Exists(destinationDir))
                Directory.CreateDirectory(destinationDir);

            // Create a place to store temp download file
            string downloadTempFileName = Path.GetRandomFileName() + Path.GetExtension(serverFileName) + ".download";
            // For example, a random name "w143kxnu.idn" and server name "a.pdf" give
            // "w143kxnu.idn.pdf.download".
            string downloadTempFilePath = Path.Combine(Globals.DownloadProgressDir, downloadTempFileName);

            int progressFileTry = 0;
            // On a collision, "_1", "_2" and so on are added after the whole name until a free
            // path is found.
            while (File.Exists(downloadTempFilePath)) // Ensure we don't hit files that already exist
            {
                progressFileTry++;
                downloadTempFilePath = Path.Combine(Globals.DownloadProgressDir, $"{downloadTempFileName}_{progressFileTry}");
            }

            // Created after the collision loop; File.Exists simply returns false while the folder
            // is missing.
            if (!Directory.Exists(Globals.DownloadProgressDir))
                Directory.CreateDirectory(Globals.DownloadProgressDir);

            try
            {
                // Truncate the final downloaded temp file if the name is too long
                var downloadTempFileNameAfterTruncation = Path.GetFileName(downloadTempFilePath);
                var temporaryDownloadDir = Path.GetDirectoryName(downloadTempFilePath);

                // For ".download" names, TruncateFileName keeps the inner extension and drops
                // ".download" when it has to shorten.
                downloadTempFileNameAfterTruncation = TruncateFileName(temporaryDownloadDir, downloadTempFileNameAfterTruncation);
                downloadTempFilePath = Path.Combine(temporaryDownloadDir, downloadTempFileNameAfterTruncation);

                // Both .Result and .Wait block the calling thread. A cancelled copy therefore
                // surfaces wrapped in an AggregateException.
                using (Stream downloadStream = content.ReadAsStreamAsync().Result)
                using (FileStream downloadTempFileStream = System.IO.File.Create(downloadTempFilePath)) // Create a place to store temp download file
                {
                    DmsPerformanceLogger perfLog = DmsPerformanceLogger.StartNewDownload(downloadTempFileStream);

                    cancellationToken.ThrowIfCancellationRequested();
                    downloadStream.CopyToAsync(downloadTempFileStream, BUFFER_SIZE, cancellationToken).Wait();
                    cancellationToken.ThrowIfCancellationRequested();


                    perfLog.StopAndLog(null);
                }
            }
            catch (Exception)
            {
                // The partial temp file is removed before the exception is rethrown.
                if (File.Exists(downloadTempFilePath))
                {
                    try { File.Delete(downloadTempFilePath); }
                    catch (Exception) { }
                }

                throw;
            }

            // Ok we have the file, finalize it.
            try
            {
                // A read-only target would make File.Delete throw, so that flag is cleared first.
                if (File.Exists(finalLocalFilePath))
                {
                    FileAttributes attributes = File.GetAttributes(finalLocalFilePath);
                    if (attributes.HasFlag(FileAttributes.ReadOnly))
                        File.SetAttributes(finalLocalFilePath, attributes & ~FileAttributes.ReadOnly);

                    File.Delete(finalLocalFilePath);
                }

                // Move the temp file to the final location
                File.Move(downloadTempFilePath, finalLocalFilePath);
            }
            catch
            {
                // Fail safe, try to get rid of the temp file
                try { File.Delete(downloadTempFilePath); }
                catch { }
                // The temp file is deleted and the original exception is rethrown, leaving the
                // final file untouched if the move failed.
                throw;
            }

            // The server's Last-Modified, converted to local time, becomes the file's write time.
            if (content.Headers.LastModified.HasValue)
                File.SetLastWriteTime(finalLocalFilePath, content.Headers.LastModified.Value.DateTime.ToLocalTime());
        }

        // Parse an error message from the response content and report a suitable error to the client
        public void UnwrapExceptions(HttpResponseMessage response, params HttpStatusCode[] permittedStatusCodes)
        {
            // Returns when the status is 2xx or appears in permittedStatusCodes;
            // DownloadFileInner, for example, permits 304. Otherwise it always throws.
            if (response.IsSuccessStatusCode || permittedStatusCodes.Contains(response.StatusCode))
                return;

            ServiceError error = null;
            // Only JSON error bodies are parsed; anything else falls through to the generic status
            // message.
            if (response.Content.Headers.ContentType != null && response.Content.Headers.ContentType.MediaType == "application/json")
            {
                try
                {
                    // .Result blocks. A body that cannot be parsed leaves error null, and the
                    // generic message below is used.
                    error = response.Content.ReadAsAsync<ServiceError>().Result;
                }
                catch (AggregateException ae)
                {
                    ae.Handle(x => true);
                }
                catch (Exception) { }
            }


            if (error != null)
            {
                // Validation details take precedence over any message text.
                if (error.ModelState != null)
                    throw new ModelStateException(error);

                string excMessage = null;

                // When both texts are present they are joined: "Invalid request." with "Id
                // missing" gives "Invalid request. Id missing", and "Invalid request" gives
                // "Invalid request - Id missing".
                if (!string.IsNullOrWhiteSpace(error.Message) && !string.IsNullOrWhiteSpace(error.ExceptionMessage))
                    throw new DmsClientException(error.Message + (error.Message.EndsWith(".") ? " " : " - ") + error.ExceptionMessage);
                else if (!string.IsNullOrWhiteSpace(error.Message))
                    excMessage = error.Message;
                else if (!string.IsNullOrWhiteSpace(error.ExceptionMessage))
                    excMessage = error.ExceptionMessage;


                if (excMessage != null)
                    throw new DmsClientException(excMessage, new Exception(response.ReasonPhrase));
            }

            // Fallback message, for example "404 Not Found".
            throw new DmsClientException($"{(int)response.StatusCode} {response.ReasonPhrase}", new Exception(response.ReasonPhrase));
        }

        public int AddFolioContinuation(HttpResponseMessage response)
        {
            UnwrapExceptions(response);
            if (response.Headers.Location == null)
                throw new DmsClientException("DMS did not return location of new folio after upload");


            string locationStringUrl = response.Headers.Location.ToString().ToLower();
            int locationFolioIdStart = locationStringUrl.IndexOf("api/folios/");

            if (locationFolioIdStart == -1)
                throw new DmsClientException("DMS returned invalid location of new folio after upload");

            int folioId;
            if (!int.TryParse(locationStringUrl.Substring(locationFolioIdStart + "api/folios/".Length).TrimEnd('/'), out folioId))
                throw new DmsClientException("DMS returned invalid folio number after upload");


            // Zero and negative ids are rejected even when they parse.
            if (folioId <= 0)
                throw new DmsClientException("DMS did not return valid folio number");

            return folioId;
        }

        /// <summary>
        /// Sets the file's creation time, to now by default, and restores a ReadOnly flag it had to
        /// clear. It returns false on a missing file or any failure. DebuggerStepThrough makes the
        /// debugger step over it.
        /// </summary>
        [DebuggerStepThrough]
        private bool TryUpdateCreationTime(string file, DateTime? creationTime = null)
        {
            if (!File.Exists(file))
                return false;

            var targetTime = creationTime ?? DateTime.Now;

            try
            {
                var attributes = File.GetAttributes(file);

                bool resetAttributes = false;
                // ReadOnly is lifted only for the change, and the original attributes are restored
                // afterwards.
                if (attributes.HasFlag(FileAttributes.ReadOnly))
                {
                    resetAttributes = true;
                    File.SetAttributes(file, attributes & ~FileAttributes.ReadOnly);
                }

                File.SetCreationTime(file, targetTime);

                if (resetAttributes)
                    File.SetAttributes(file, attributes);

                return true;
            }
            catch (Exception)
            {
                // Callers ignore the result, so a failure here never stops a download.
                return false;
            }
        }

        // http://stackoverflow.com/a/1993403
        public static string TruncateFileName(string originalPath, string originalFileName)
        {
            // The 200-character limit counts the folder and the name without a separator.
            int totalFilePathLen = originalPath.Length + originalFileName.Length;

            if (totalFilePathLen > 200)
            {
                var subsetMaxLength = 200 - originalPath.Length;

                // When the folder alone uses up the 200 characters, no name can fit, and an
                // ApplicationException is thrown.
                if (subsetMaxLength <= 0)
                    throw new ApplicationException("File path too long.  Please review your filename attributes and settings.");

                if (totalFilePathLen < subsetMaxLength)
                    subsetMaxLength = originalFileName.Length;

                // The cut never goes past the base name, so the extension is re-added rather than
                // clipped.
                if (Path.GetFileNameWithoutExtension(originalFileName).Length < subsetMaxLength)
                    subsetMaxLength = Path.GetFileNameWithoutExtension(originalFileName).Length;



                // For example, a 180-character folder leaves 20 characters, so "Quarterly report
                // final.docx" becomes "Quarterly report fin.docx". A ".download" name keeps only
                // its inner extension, and a name with no extension is just cut.
                if (Path.GetExtension(originalFileName) == ".download")
                    return originalFileName.Substring(0, subsetMaxLength).Trim()+ Path.GetExtension(Path.GetFileNameWithoutExtension(originalFileName));
                else if (Path.GetExtension(originalFileName) == "")
                    return originalFileName.Substring(0, subsetMaxLength).Trim();
                else
                    return originalFileName.Substring(0, subsetMaxLength).Trim() + Path.GetExtension(originalFileName);
            }

            // Names within the limit are only trimmed of surrounding spaces.
            return originalFileName.Trim();
        }
    }
}
