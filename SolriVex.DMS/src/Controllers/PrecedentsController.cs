using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SolriVex.PracticeManagement.ApplicationService.PrecedentReg;

namespace SolriVex.DMS.Controllers
{
    /// <summary>
    /// The files of document precedents by their document store id (a template's id, or "B-" and a branded
    /// variant's), named as DmsClientUI names them: the last part of the template's type with the extension of
    /// its document.
    /// </summary>
    [RoutePrefix("api/precedents")]
    public class PrecedentsController : TemplateFileController
    {
        [HttpGet, Route("{id}")]
        public HttpResponseMessage Get(string id) => DownloadFile(PrecedentPath(id));

        [HttpPut, Route("{id}")]
        public Task<HttpResponseMessage> Put(string id) => UploadFile(PrecedentPath(id));

        [HttpDelete, Route("{id}")]
        public HttpResponseMessage Delete(string id) => DeleteFile(PrecedentPath(id));

        /// <summary>Where the file of the template is kept; null when the register has no such template.</summary>
        private static string PrecedentPath(string id)
        {
            var row = new PrecedentRegManager().SearchByDmsIds(new[] { id.ToUpper() }, 1).Precedent_Reg.FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            string fileName = row.pre_type.Replace('/', '\\').Split('\\').Last();
            string extension = Path.GetExtension(row.Ispre_doc_full_nameNull() ? "" : row.pre_doc_full_name);
            return TemplatePath("Precedents", row.w_prec_dms_id, string.IsNullOrEmpty(extension) ? fileName : Path.ChangeExtension(fileName, extension));
        }
    }
}
