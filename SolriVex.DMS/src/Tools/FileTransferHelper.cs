using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using SolriVex.DocumentManagement.Models;
using SolriVex.Common.ExtensionMethods;
using Newtonsoft.Json;

namespace SolriVex.DMS.Tools
{
    /// <summary>
    /// Generates the file transfer responses
    /// </summary>
    public class FileTransferHelper
    {
        private const int MaxOpenAttempts = 50;
        private const int OpenRetryDelayMs = 100;

        /// <summary>
        /// Creates the file transfer response.
        /// </summary>
        /// <param name="fileToTransfer">The file to transfer.</param>
        /// <param name="folioId">The folio identifier.</param>
        /// <param name="fileChunkNo">The file chunk no.</param>
        /// <param name="transferNameOverride">The transfer name override.</param>
        /// <param name="headersOnly">Whether only the headers are returned.</param>
        /// <param name="ifNoneMatchTag">The etag the client already holds.</param>
        /// <returns>The response.</returns>
        public static HttpResponseMessage CreateFileTransferResponse(string fileToTransfer, int folioId, int fileChunkNo, string transferNameOverride = "", bool headersOnly = false, string ifNoneMatchTag = null)
        {
            string etag = ETagHelper.CreateETag(fileToTransfer, EtagBasis.FileName);

            var sourceFile = new FileInfo(fileToTransfer);

            long fullFileLength = sourceFile.Length;
            DateTime lastWriteTimeUtc = sourceFile.LastWriteTimeUtc;

            int fileChunkCounter = 0;
            bool lastChunk = false;
            var response = new HttpResponseMessage(HttpStatusCode.OK);
            // A HEAD-style request or a matching ETag gets an empty body, but status stays 200 and
            // headers are still set below. The empty body is a stream: an empty buffered body loses the
            // response's headers when served by Mono's ASP.NET.
            if (headersOnly || etag == ifNoneMatchTag)
            {
                response.Content = new StreamContent(new MemoryStream());
            }
            else
            {
                string tempFilePath = null;

                // Chunking applies only when a folio id is given and the file exceeds 2 GiB
                // (2147483648 bytes); otherwise the whole file is streamed and reported as chunk
                // 0, last.
                if (folioId > 0 && sourceFile.Length > 2147483648)
                {
                    if (fileChunkNo < 1)
                    {
                        fileChunkNo = 1;
                    }
                    // Each chunk is 128 MiB, so chunk n covers bytes (n-1)*128 MiB up to n*128
                    // MiB; a 3 GiB file yields chunks 1 to 24.
                    var buffer = new byte[1024 * 1024 * 128];
                    // The temp file name depends only on folio id and chunk number, so concurrent
                    // requests for the same chunk write to the same path.
                    tempFilePath = HostingEnvironment.MapPath("~/App_Data/") + "Fno_" + folioId.ToString() +
                                   "__" + fileChunkNo.ToString();

                    using (FileStream sourceFileStream = File.OpenRead(sourceFile.FullName))
                    {
                        FileStream tempFileStream = null;
                        bool writeSucceeded = false;
                        // Retries with a short delay until the temp file opens; after a
                        // limited number of attempts the IOException is rethrown.
                        int openAttempts = 0;
                        do
                        {
                            try
                            {
                                // Create truncates, so a longer file left at this path does not
                                // keep trailing bytes beyond what is written now.
                                tempFileStream = File.Create(tempFilePath);
                                writeSucceeded = true;
                            }
                            catch (IOException)
                            {
                                if (++openAttempts >= MaxOpenAttempts) throw;
                                Thread.Sleep(OpenRetryDelayMs);
                            }

                        } while (!writeSucceeded);

                        long WrittenBytes = 0;
                        using (tempFileStream)
                        {
                            // Reads sequentially from the start, skipping earlier chunks by
                            // reading and discarding them, so chunk n costs n reads of up to 128
                            // MiB.
                            while (true)
                            {
                                // The counter is incremented before the read, so when a requested
                                // chunk lies past the end of the file it finishes one higher than
                                // the last real chunk.
                                fileChunkCounter ++;
                                int bytesRead = sourceFileStream.Read(buffer, 0, buffer.Length);
                                if (bytesRead == 0) break;
                                if (fileChunkCounter == fileChunkNo)
                                {
                                    tempFileStream.Write(buffer, 0, bytesRead);
                                }

                                WrittenBytes += bytesRead;
                                // Marks the last chunk once the bytes read so far reach the full
                                // source length.
                                lastChunk = WrittenBytes >= sourceFile.Length;

                                // Stops as soon as the requested chunk has been written.
                                if (fileChunkCounter >= fileChunkNo)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // From here on, length, file name and content come from the temp chunk file
                    // rather than the source.
                    sourceFile = new FileInfo(tempFilePath);
                }
                else
                {
                    fileChunkCounter = 0;
                    lastChunk = true;
                }
                bool readSucceeded = false;

                // Also retries a limited number of times, since the temp chunk file may still be
                // held open by another request.
                int readAttempts = 0;
                do
                {
                    try
                    {
                        response.Content = new StreamContent(tempFilePath != null
                            ? new FileStream(tempFilePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, 4096, FileOptions.DeleteOnClose)
                            : sourceFile.OpenRead());
                        readSucceeded = true;
                    }
                    catch (IOException)
                    {
                        if (++readAttempts >= MaxOpenAttempts) throw;
                        Thread.Sleep(OpenRetryDelayMs);
                    }
                } while (!readSucceeded);
                response.Content.Headers.ContentLength = sourceFile.Length;
                // The MIME type comes from the source file name, because the temp chunk file has
                // no extension.
                response.Content.Headers.ContentType = new MediaTypeHeaderValue(MimeMapping.GetMimeMapping(fileToTransfer));
                // Custom headers let the client reassemble chunks: the chunk index, whether it is
                // the last, and the total source size.
                response.Headers.Add("FileChunkNo", fileChunkCounter.ToString());
                response.Headers.Add("FileChunkLast", lastChunk.ToString());
                response.Headers.Add("OriginalFileLength", fullFileLength.ToString());
            }
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("inline");
            string fileName = sourceFile.Name.StripIllegalCharacters();
            string nameOverride = string.IsNullOrWhiteSpace(transferNameOverride) ? "" : transferNameOverride.StripIllegalCharacters();
            // Quoted file name; a non-blank override wins, otherwise the name of the file actually
            // sent is used, which for chunks is the temp file name.
            response.Content.Headers.ContentDisposition.FileName = string.Format("\"{0}\"", string.IsNullOrWhiteSpace(nameOverride) ? fileName : nameOverride);
            response.Content.Headers.LastModified = lastWriteTimeUtc;
            response.Headers.ETag = new EntityTagHeaderValue(etag);

            return response;
        }

        /// <summary>
        /// Creates the file transfer response.
        /// </summary>
        /// <param name="dataToTransfer">The data to transfer.</param>
        /// <param name="lastWriteTimeUtc">The last write time UTC.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="headersOnly">Whether only the headers are returned.</param>
        /// <param name="ifNoneMatchTag">The etag the client already holds.</param>
        /// <param name="etagDateOnly">Creates an etag that only takes date into account</param>
        /// <returns>The response.</returns>
        public static HttpResponseMessage CreateFileTransferResponse(MemoryStream dataToTransfer, DateTime lastWriteTimeUtc, string fileName, bool headersOnly = false, string ifNoneMatchTag = null, bool etagDateOnly = false)
        {
            // With etagDateOnly the ETag ignores the content length, so the same timestamp with
            // different data gives the same tag.
            string etag = etagDateOnly ? ETagHelper.CreateETag(lastWriteTimeUtc, false, null) : ETagHelper.CreateETag(lastWriteTimeUtc, false, dataToTransfer.Length);
            var response = new HttpResponseMessage(HttpStatusCode.OK);

            // The client's matching ETag yields an empty 200 body rather than 304 (an empty stream, as above).
            if (headersOnly || etag == ifNoneMatchTag)
            {
                response.Content = new StreamContent(new MemoryStream());
            }
            else
            {
                response.Content = new StreamContent(dataToTransfer);
                response.Content.Headers.ContentLength = dataToTransfer.Length;
                response.Content.Headers.ContentType = new MediaTypeHeaderValue(MimeMapping.GetMimeMapping(fileName));
            }
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("inline");
            response.Content.Headers.ContentDisposition.FileName = string.Format("\"{0}\"", fileName);
            response.Content.Headers.LastModified = lastWriteTimeUtc;
            response.Headers.ETag = new EntityTagHeaderValue(etag);

            return response;
        }

        /// <summary>
        /// Creates the file transfer response.
        /// </summary>
        /// <param name="emailInfo">The email information.</param>
        /// <param name="lastWriteTimeUtc">The last write time UTC.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="emailStream">The email stream.</param>
        /// <returns>The response.</returns>
        public static HttpResponseMessage CreateFileTransferResponse(OutlookMessageInfo emailInfo,
            DateTime lastWriteTimeUtc, string fileName, Stream emailStream = null)
        {
            // The ETag is based only on the timestamp, and there is no If-None-Match short-circuit
            // here.
            string etag = ETagHelper.CreateETag(lastWriteTimeUtc, false, null);
            var response = new HttpResponseMessage(HttpStatusCode.OK);
            // A random boundary per response; part order is fixed: the JSON metadata first, then
            // the optional message file.
            var multiPartResponse = new MultipartContent("form-data", Guid.NewGuid().ToString());
            multiPartResponse.Headers.ContentDisposition = new ContentDispositionHeaderValue("inline");
            multiPartResponse.Headers.ContentDisposition.FileName = string.Format("\"{0}\"", fileName);
            response.Content = multiPartResponse;


            HttpContent jsonContent = new StringContent(JsonConvert.SerializeObject(emailInfo));
            jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            multiPartResponse.Add(jsonContent);

            if (emailStream != null)
            {
                HttpContent fileContent = new StreamContent(emailStream);
                fileContent.Headers.ContentType = new MediaTypeHeaderValue(MimeMapping.GetMimeMapping(fileName));
                fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("inline");
                fileContent.Headers.ContentDisposition.FileName = string.Format("\"{0}\"", fileName);
                fileContent.Headers.LastModified = lastWriteTimeUtc;
                multiPartResponse.Add(fileContent);
            }


            response.Headers.ETag = new EntityTagHeaderValue(etag);
            response.Content.Headers.LastModified = lastWriteTimeUtc;

            return response;
        }
    }
}
