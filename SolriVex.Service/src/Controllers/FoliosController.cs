/*
 * Serves folios under api/folios: lookup by number, search with optional filters, and a signed URL
 * or file download for a single folio. Every lookup goes through one FolioRepository. The
 * signed-URL and attachment actions first call the repository with the caller's name and
 * Constants.UrlAuthorizeTime, and treat a null answer as 404. AttachmentResponse then checks that
 * the stored path belongs to this database before returning the file.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using SolriVex.DMS.Tools;
using SolriVex.Models;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.Service.Filters;
using System.Collections.Generic;
using SolriVex.Service.Models;
using SolriVex.Service.Models.Repositories;
using SolriVex.Web.Helpers;
using System.Linq;

namespace SolriVex.Service.Controllers
{
    [RoutePrefix("api/folios")]
    public class FoliosController : ApiController
    {
        private readonly FolioRepository _folioRepo = new FolioRepository();

        [Route("{folioNo:int}", Name = "FolioGet")]
        [HttpGet, HttpHead]
        [AllowNullParameters]
        public Folio Get(int folioNo, string filterUser = null, string filterUserCwa = null)
        {
            List<Folio> folios;
            try
            {
                // Passes 0 as maxRecords, the same default GetBySearch uses, and forwards both
                // filter arguments unchanged.
                folios = _folioRepo.Get(folioNo, null, null, null, 0, filterUser, filterUserCwa);
            }
            catch (Exception e)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
            }

            // An empty list gives 404 naming the folio number. Otherwise only the first match is
            // returned.
            if (folios.Count==0)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, string.Format("Folio {0} not found", folioNo)));
            }
            return folios.First();
        }

        [Route("{folioNo:int}/signedurl", Name = "SignedURL")]
        [HttpGet]
        public string GetFolioSignedURL(int folioNo)
        {
            try
            {
            var userName = User.Identity.Name;
            // This check runs before any URL is built. A null result is reported as 404, and
            // GetFolioSignedURL is never called.
            if (null == _folioRepo.Get(folioNo, userName, Constants.UrlAuthorizeTime))
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, string.Format("Folio {0} not found", folioNo)));
            }
            return _folioRepo.GetFolioSignedURL(Request.RequestUri.AbsoluteUri, folioNo, userName);
            }
            catch (HttpResponseException)
            {
                // Lets the 404 above through unchanged instead of turning it into 500 in the catch
                // below.
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.InnerException);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message));
            }
        }

        /// <summary>
        /// The folio's attachment, when the user may see the folio.
        /// </summary>
        [Route("{folioNo}/attachment", Name = "GetFolioAttachment")]
        [HttpGet]
        public HttpResponseMessage GetFolioAttachment(int folioNo)
        {
            // When the access check returns null, null is passed as the attachment and
            // GetAttachment is not called. AttachmentResponse then answers 404, exactly as for a
            // folio with no attachment.
            return AttachmentResponse(Request, _folioRepo.Get(folioNo, User.Identity.Name, Constants.UrlAuthorizeTime) == null ? null : _folioRepo.GetAttachment(folioNo), folioNo);
        }

        /// <summary>
        /// The folio's stored file (404 without one, 500 when it was not stored under this database's docs folder).
        /// </summary>
        internal static HttpResponseMessage AttachmentResponse(HttpRequestMessage request, PracticeManagement.DataSets.DmsDataSet.FolioDocumentRow attachment, int folioNo)
        {
            if (attachment == null)
            {
                throw new HttpResponseException(request.CreateErrorResponse(HttpStatusCode.NotFound, string.Format("Folio {0} attachment not found", folioNo)));
            }
            // A null fs_status is passed as an empty string. If PathHelper does not accept the
            // locator for this database, the response is 500 with its message and no file is
            // served.
            if (!PathHelper.IsFolioPathForThisDatabase(attachment.fs_locator, attachment.Isfs_statusNull() ? "" : attachment.fs_status))
            {
                throw new HttpResponseException(request.CreateErrorResponse(HttpStatusCode.InternalServerError, PathHelper.FormatInvalidDatabaseErrorMessage(folioNo)));
            }
            // The download file name comes from FolioHelper, using the FOLIO_ATT code and the
            // folio record fetched again through FoliosManager.
            return FileTransferHelper.CreateFileTransferResponse(attachment.fs_locator, folioNo, 0,
                FolioHelper.GetFileName(FolioHelper.ParamCode.FOLIO_ATT, folioNo, new FoliosManager().GetByFolioNo(folioNo), null, true, true, true));
        }

        [Route("")]
        [AllowNullParameters]
        public List<Folio> GetBySearch(int? folioNo = null, string fileInd = null, int? fileNo = null, string author = null, int maxRecords = 0, string filterUser = null, string filterUserCwa = null)
        {
            // Every filter is optional and goes to the repository unchanged.
            return _folioRepo.Get(folioNo, fileInd, fileNo, author, maxRecords, filterUser, filterUserCwa);
        }
    }
}
