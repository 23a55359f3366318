/*
 * Creates new folios, optionally with an attached file, in the document management service (DMS)
 * chosen for a matter, and streams a folio's attachment back to the browser. Both public methods
 * first find a DMS client for the file or folio. They then copy the token from the request cookie
 * named by DMS_COOKIE_NAME onto that client. Finally they run the client's asynchronous call to
 * completion through TaskHelper.ExecuteSync. Any AggregateException is turned into an
 * ApplicationException that carries the root cause's message.
 */
using System;
using System.Threading;
using SolriVex.PracticeManagement.ApplicationService.DMS;
using DMSModels = SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.DataSets.ModelConverters;
using FolioDocsApp = SolriVex.PracticeManagement.ApplicationService.Folios.FoliosManager;
using SolriVex.Common;
using System.IO;
using System.Web;
using ClientWebAccess;

namespace ClientWebAccess
{
    public static class ASPFolios
	{
        public const string DMS_COOKIE_NAME = "cwaDMScookie";

		/// <summary>
		/// Reads the cookie from HttpContext.Current, so it works only inside a request. When the
		/// cookie is missing it returns false and leaves the client untouched, and each caller
		/// decides how to fail. A cookie that is present passes whatever its value.
		/// </summary>
		private static bool SetDmsClientAuthenticationTokenFromCookie(SolriVex.DocumentManagement.Client.Http.DmsClient client)
		{
			var cookie = HttpContext.Current.Request.Cookies[DMS_COOKIE_NAME];
			if (cookie == null)
			{
				return false;
			}

			client.SetAuthenticationToken(cookie.Value);

			return true;
		}

        /// <summary>
        /// Returns the folio number that the DMS call hands back. A non-null inputStream selects
        /// the attachment upload, and postedFileName is then used for its extension. It throws
        /// ApplicationException when no DMS matches the file, when the cookie is missing, or when
        /// the upload fails.
        /// </summary>
        public static int CreateFolio(string toFrom, string fileInd, int fileNo, string folioText, Stream inputStream, string postedFileName, string userId)
        {
            FolioDocsApp LibraryFolios = new FolioDocsApp();
            
            FoliosDataSet ds = LibraryFolios.GetNewFolioRecord();
            // The number set here is not what the caller gets back; the returned number comes from
            // the DMS call below.
            ds.Folios[0].Folio_No = 0;
            ds.Folios[0].mfo_file_ind = fileInd;
            ds.Folios[0].mfo_matter = fileNo;
            ds.Folios[0].mfo_event = "";
            ds.Folios[0].wt_text = folioText;
            // These fixed values mark every folio from this path as inward, discoverable,
            // important and visible to client web access, with the same user as both actioning
            // user and author.
            ds.Folios[0].mfo_type = "INWARDS";
            ds.Folios[0].mfo_orig_fol = "";
            ds.Folios[0].mfo_act_user = userId;
            ds.Folios[0].mfo_discoverable = "Y";
            ds.Folios[0].mfo_importance = "Y";
            ds.Folios[0].mfo_author = userId;
            ds.Folios[0].mfo_to_from = toFrom;
            ds.Folios[0].mfo_client_web_access = "Y";

			// The client is resolved and authenticated before the model is built, so a missing DMS
			// or cookie fails before any conversion work.
			var client = DmsClientInstancesManager.GetClientForFileAssociation(fileInd, fileNo);
			if (client == null)
			{
				throw new ApplicationException(string.Format("Could not find appropriate DMS to upload folio to file {0}-{1}", fileInd, fileNo));
			}

			// Sets the DMS client authentication token if a valid token is present in the existing cookie.
			if (!SetDmsClientAuthenticationTokenFromCookie(client))
			{
				throw new ApplicationException("Failed to set authentication for DMS client. Try logging in again.");
			}

			// The conversion comes after all row fields are set, so the model carries them.
			var newFolioModel = FolioModelConverter.FromDataRow(ds.Folios[0]);

			if (inputStream != null)
			{
				newFolioModel.HasAttachment = true;
				newFolioModel.AttachmentClientWebAccessVisible = true;
				// Path.GetExtension keeps the leading dot, which TrimStart removes: "letter.pdf"
				// gives "pdf", and a name with no extension gives an empty string.
				newFolioModel.AttachmentFileExtension = Path.GetExtension(postedFileName).TrimStart('.');
				newFolioModel.AttachmentFileName = string.Empty;
			}

			var newFolioNo = 0;
			try
			{
				// This blocks the request thread until the DMS call finishes. The ternary picks
				// the attachment upload or a plain AddFolio, and both return the new folio number.
				newFolioNo = TaskHelper.ExecuteSync(() => inputStream != null
					? client.UploadNewFolioWithAttachment(newFolioModel, inputStream, postedFileName)
					: client.AddFolio(newFolioModel));
			}
			catch (AggregateException ex)
			{
				// Flatten merges nested aggregates, so InnerException is the first underlying
				// failure. Its message is appended for the user, and the exception itself is kept
				// as the inner exception.
				var exRoot = ex.Flatten().InnerException;
				throw new ApplicationException(string.Format("Error uploading new folio. {0}", exRoot.Message), exRoot);
			}

			return newFolioNo;
        }
        
        /// <summary>
        /// Writes the attachment bytes straight into the response output stream. A missing cookie
        /// sets a 401 status and returns false without writing a body.
        /// </summary>
        public static bool DownloadFolio(int folioNo, HttpResponse response)
        {
			var client = DmsClientInstancesManager.GetClientForFolio(folioNo);
			if (client == null)
			{
				throw new ApplicationException(string.Format("Could not find appropriate DMS to download folio attachment {0}", folioNo));
			}

			// Sets the DMS client authentication token if a valid token is present in the existing cookie.
			// Respond with "Unauthorized" if the token could not be found in cookie.
			if (!SetDmsClientAuthenticationTokenFromCookie(client))
			{
				response.StatusCode = 401;
				response.StatusDescription = "401 Unauthorized";

				return false;
			}

			var attachmentPath = string.Empty;
			try
			{
				// Clearing first discards any output already buffered, so the client receives only
				// the attachment bytes.
				response.Clear();
				attachmentPath = TaskHelper.ExecuteSync(() => client.DownloadFolioAttachment(folioNo, CancellationToken.None, response.OutputStream));
				// The headers are set after the download because the file name used in
				// Content-Disposition is the value the download call returns.
				response.ContentType = "application/octet-stream";
				response.AddHeader("Content-Disposition", "attachment; filename=\"" + attachmentPath + "\"");
				// End sends the buffered output and stops further processing of the request.
				response.End();
			}
			catch (AggregateException ex)
			{
				var exRoot = ex.Flatten().InnerException;
				throw new ApplicationException(string.Format("Failed to download folio {0}. {1}", folioNo, exRoot.Message), exRoot);
			}

			return true;
        }

	}
}
