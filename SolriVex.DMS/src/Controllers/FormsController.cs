using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SolriVex.DMS.Filters;
using SolriVex.PracticeManagement.ApplicationService.Forms;

namespace SolriVex.DMS.Controllers
{
    /// <summary>
    /// The files of forms processing forms, and of their branded variants, named as the form with the extension
    /// of its template.
    /// </summary>
    [RoutePrefix("api/forms"), AllowNullParameters]
    public class FormsController : TemplateFileController
    {
        [HttpGet, Route("{id}/{brand?}")]
        public HttpResponseMessage Get(string id, string brand = null) => DownloadFile(FormPath(id, brand));

        [HttpPut, Route("{id}/{brand?}")]
        public Task<HttpResponseMessage> Put(string id, string brand = null) => UploadFile(FormPath(id, brand));

        [HttpDelete, Route("{id}/{brand?}")]
        public HttpResponseMessage Delete(string id, string brand = null) => DeleteFile(FormPath(id, brand));

        /// <summary>Where the file of the form (or its variant) is kept; null when there is no such form or variant.</summary>
        private static string FormPath(string id, string brand)
        {
            var row = new FormsManager().SearchFormsByFormNo(id, brand ?? "").FirstOrDefault();
            if (row == null || (brand != null && (row.IsNull("wpb_brand") || (string)row["wpb_brand"] != brand)))
            {
                return null;
            }
            string fileName = id + Path.GetExtension((row["wp_template"] as string) ?? "");
            return brand == null ? TemplatePath("Forms", id, fileName) : TemplatePath("Forms", id, brand, fileName);
        }
    }
}
