using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web.Http;
using SolriVex.DMS.FileUpload;
using SolriVex.DMS.Models;
using SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.RequestFault;

namespace SolriVex.DMS.Controllers
{
    /// <summary>
    /// File notes that the request workbench adds to requests (its ASPFolios.AddFolio), sent without a ticket
    /// (web.config lets this route through): the validation key stands for the sender, the client user it names.
    /// </summary>
    public class RequestFoliosController : ApiController
    {
        /// <summary>
        /// Adds the file as a new folio of the request (file "R"), from the client, once its validation key is
        /// the one the request workbench makes today.
        /// </summary>
        [HttpPost, Route("api/requestfolios")]
        public HttpResponseMessage Post(FileUpload<ReqSystemAddFileNoteRequest> upload)
        {
            var request = upload.MetaData;
            if (request.ValidationKey != ValidationKey())
            {
                return Request.CreateErrorResponse(HttpStatusCode.Forbidden, "The validation key of the request is not valid.");
            }
            string user = request.ClientId;
            new RequestFaultManager().GetRequestNo(request.RequestNo, false, user, true);
            var folio = new Folio(user, user, "R", request.RequestNo)
            {
                Precis = request.Precis,
                ToFrom = request.ClientName,
                HasAttachment = true,
                AttachmentFileName = Path.GetFileNameWithoutExtension(request.UploadFileName),
                AttachmentFileExtension = Path.GetExtension(request.UploadFileName).TrimStart('.')
            };
            int folioNo = new FoliosRepository().AddFolioSkippingConstraintChecks(folio, user, upload.FileList.Single());
            return Request.CreateResponse(HttpStatusCode.Created, new FolioCreated(folioNo));
        }

        /// <summary>The SHA-256 of the first DS/REQ parameter row's fields and today's date, as the workbench makes it.</summary>
        private static string ValidationKey()
        {
            var par = new ParametersManager().SearchByParTypeAndCode("DS", "REQ").Parameters.FirstOrDefault();
            if (par == null)
            {
                return null;
            }
            var clearString = $"{par.par_act_date:yyyy-MM-dd h:mm tt}{DateTime.Today:yyyy-MM-dd h:mm tt}{par.Par_Acct1}{par.par_act_usr}{par.Par_Descript}{par.par_details_1}{par.par_details_2}{par.par_details_3}{par.par_details_4}";
            using (SHA256 hash = SHA256.Create())
            {
                return Convert.ToBase64String(hash.ComputeHash(Encoding.ASCII.GetBytes(clearString)));
            }
        }
    }
}
