using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SolriVex.DMS.Tools;
using SolriVex.DocumentManagement.Helpers;
using SolriVex.DocumentManagement.Models;

namespace SolriVex.DMS.Controllers
{
    /// <summary>
    /// The files of templates (document precedents, forms), one a folder under the docs directory: download (or
    /// only the headers when the caller's ETag matches), upload of the whole body, delete as last read (If-Match:
    /// the ETag of the file's change time).
    /// </summary>
    public abstract class TemplateFileController : ApiController
    {
        protected static string TemplatePath(params string[] parts)
        {
            return Path.Combine(new[] { DmsConfig.DocsDirectory }.Concat(parts).ToArray());
        }

        protected HttpResponseMessage DownloadFile(string path)
        {
            if (path == null || !File.Exists(path))
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, "The template has no file.");
            }
            return FileTransferHelper.CreateFileTransferResponse(path, 0, 0, "", false, Request.Headers.IfNoneMatch.FirstOrDefault()?.Tag);
        }

        protected async Task<HttpResponseMessage> UploadFile(string path)
        {
            if (path == null)
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, "The template is not in the register.");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path))
            {
                await Request.Content.CopyToAsync(file);
            }
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        protected HttpResponseMessage DeleteFile(string path)
        {
            if (path == null || !File.Exists(path))
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, "The template has no file.");
            }
            var ifMatch = Request.Headers.IfMatch.FirstOrDefault()?.Tag;
            if (ifMatch != null && ifMatch != ETagHelper.CreateETag(File.GetLastWriteTimeUtc(path)))
            {
                return Request.CreateErrorResponse(HttpStatusCode.PreconditionFailed, "The template's file was changed by another user.");
            }
            File.Delete(path);
            return Request.CreateResponse(HttpStatusCode.OK);
        }
    }
}
