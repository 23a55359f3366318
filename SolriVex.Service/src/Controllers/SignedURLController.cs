using System.IO;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using SolriVex.DMS.FileUpload;
using SolriVex.DMS.Models;
using SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.Service.Models.Repositories;

namespace SolriVex.Service.Controllers
{
    /// <summary>
    /// Takes the signed URLs that the service hands out, without a login, while their records hold: a folio's
    /// (api/folios/{folioNo}/signedurl) and a container's upload URL (api/V4/matters/{matterNo}/foliouploadurl).
    /// </summary>
    [AllowAnonymous]
    public class SignedURLController : ApiController
    {
        /// <summary>
        /// The attribute routes below use these constants as their paths.
        /// </summary>
        public const string AttachmentRoute = "api/signedurl/attachment", UploadRoute = "api/signedurl/folios";

        private readonly FolioRepository _folioRepo = new FolioRepository();

        /// <summary>
        /// The attachment of the folio that the URL was signed for, as GetFolioAttachment answers it.
        /// </summary>
        [Route(AttachmentRoute)]
        [HttpGet]
        public HttpResponseMessage GetFolioAttachment()
        {
            // The whole request URI, query included, is looked up. Null means the URL is unknown
            // or has expired.
            int? folioNo = _folioRepo.GetSignedURLFolio(Request.RequestUri);
            if (folioNo == null)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, "The signed URL is not known or has expired"));
            }
            // The response is built by FoliosController, the same as for an authenticated
            // attachment request.
            return FoliosController.AttachmentResponse(Request, _folioRepo.GetAttachment(folioNo.Value), folioNo.Value);
        }

        /// <summary>
        /// Files the posted file (with its folio's details, as the DMS service's POST api/folios takes them) as a new
        /// folio of the container that the URL names, under the user it was signed for.
        /// </summary>
        [Route(UploadRoute)]
        [HttpPost]
        public HttpResponseMessage PostFolio(string fileInd, int fileNo, string user, FileUpload<Folio> upload)
        {
            // Only a URL that GetSignedURLFolio maps to 0 gets past this check. Null and any folio
            // number are refused, as is a user not authorised for fileInd and fileNo.
            if (_folioRepo.GetSignedURLFolio(Request.RequestUri) != 0 || !new AuthorisationRepository().UserIsAuthorisedToAssociateFolio(user, fileInd, fileNo))
            {
                // Files posted with a refused request are deleted before answering 403.
                foreach (var file in upload.FileList)
                    File.Delete(file);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.Forbidden, "You do not have permission to perform this operation"));
            }
            // Missing metadata yields an empty folio. The container always comes from the query,
            // overriding the metadata.
            var folio = upload.MetaData ?? new Folio();
            folio.FileInd = fileInd;
            folio.FileNo = fileNo;
            folio.HasAttachment = upload.FileList.Count > 0;
            if (folio.HasAttachment && string.IsNullOrWhiteSpace(folio.AttachmentFileExtension))
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "The attachment's file extension is missing.");
            }
            // Only the first posted file becomes the folio's attachment.
            int folioNo = new FoliosRepository().AddFolioSkippingConstraintChecks(folio, user, upload.FileList.Count > 0 ? upload.FileList[0] : null);
            var response = Request.CreateResponse(HttpStatusCode.Created, new FolioCreated(folioNo));
            response.Headers.Location = new System.Uri(Url.Link("FolioGet", new { folioNo }));
            return response;
        }
    }
}
