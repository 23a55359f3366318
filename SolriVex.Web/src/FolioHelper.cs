using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SolriVex.Common;
using SolriVex.DocumentManagement.Client.Http;
using SolriVex.DocumentManagement.Client.Http.Errors;
using SolriVex.PracticeManagement.ApplicationService;
using SolriVex.PracticeManagement.ApplicationService.DMS;
using SolriVex.PracticeManagement.ApplicationService.Parameters;

namespace SolriVex.Web
{
    /// <summary>
    /// Provides helper functions for uploading/downloading Folio attachments to and from the server
    /// </summary>
    public static class FolioHelper
    {
        /// <summary>
        /// Downloads the Folio attachment specified 
        /// </summary>
        /// <param name="folioNo">The folio no</param>
        /// <param name="outputStream">The File Stream</param>
        /// <param name="authenticationToken">Authentication Token</param>
        /// <returns>The document's file name</returns>
        public static string DownloadFolio(int folioNo, Stream outputStream, string authenticationToken)
        {
            // Throws when no DMS client is configured for this folio, so a missing configuration
            // never reaches the download call.
            DmsClient folioClient = DmsClientInstancesManager.GetClientForFolio(folioNo);
            if(folioClient == null)
            {
                throw new ApplicationException($"Unable to retrieve DMS configuration associated with folio {folioNo}");
            }
            // The token must be set on the shared client before the download, because the request
            // below runs with it.
            folioClient.SetAuthenticationToken(authenticationToken);

            try
            {
                // Runs the async download synchronously and writes the content into outputStream;
                // the returned value is the document's file name.
                return TaskHelper.ExecuteSync(() =>
                        folioClient.DownloadFolioAttachment(folioNo, CancellationToken.None, outputStream), false);
            }
            catch(AggregateException ae)
            {
                // Flatten unwraps nested AggregateExceptions so the message is the first
                // underlying error's, not the wrapper's.
                Exception e = ae.Flatten().InnerException;
                throw new DmsClientException($"Error downloading folio attachment {folioNo}. {e.Message}", e);
            }
        }

		/// <summary>
		/// Despite the name, the parameter list acts as an allow-list: a contained file name
		/// survives only if its extension appears in par_details7. This is a lazy iterator, so the
		/// parameter lookup runs on first enumeration, not at call time.
		/// </summary>
		public static IEnumerable<BlacklistedFile> FilterFolioBlacklistedFiles(IEnumerable<BlacklistedFile> bfs)
		{
			if (bfs == null)
				yield break;

			// To start with, only allow a small number of file types to be sent to folio
			// If a file does not appear in this list, the file is removed before being added to folio
			string[] parameters = { "FBL", "FOLBLKLST" };
			var parametersManager = new ParametersManager();
			var result = parametersManager.SearchByParTypeAndCode(parameters[0], parameters[1]);
			var firstRow = result.Parameters.FirstOrDefault();

			// If the parameter row is missing, nothing is yielded and every file is dropped.
			if (firstRow != null)
			{
				// Comparison is upper-case on both sides, e.g. "pdf,DOCX" becomes {"PDF","DOCX"}
				// and matches "a.Pdf".
				HashSet<string> blacklistedExt = firstRow["par_details7"].ToString().ToUpper().Split(',').ToHashSet<string>();
				if (blacklistedExt != null)
				{
					foreach (var file in bfs)
					{
						if (file != null)
						{
							var fileNamesToRetain = file.AllFileNames;
							foreach (var fileName in file.AllFileNames)
							{
								// A name without an extension is compared as a whole, upper-cased.
								var extension = Path.HasExtension(fileName) ? Path.GetExtension(fileName).TrimStart('.').ToUpper() : fileName.ToUpper();
								if (!blacklistedExt.Contains(extension))
								{
									file.RemoveContainedFileName(fileName);
									fileNamesToRetain.Remove(fileName);
								}
							}
							// Files left with no permitted names are not yielded at all.
							if (fileNamesToRetain.Count > 0)
								yield return file;
						}
					}
				}
			}
		}
	}
}
