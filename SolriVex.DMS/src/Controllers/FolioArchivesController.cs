using System.IO;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using SolriVex.DocumentManagement.Helpers;
using SolriVex.PracticeManagement.ApplicationService.Folios;

namespace SolriVex.DMS.Controllers
{
    /// <summary>The archive actions queued for stored files (ArchiveHelper's DmsClient calls).</summary>
    public class FolioArchivesController : ApiController
    {
        /// <summary>
        /// Moves the file of the action's storage record into the folio's archive directory (else the docs
        /// directory's Archive folder), under the database's name and the folio's folder, and records the outcome.
        /// </summary>
        [HttpPost, Route("api/folioarchives/{id:int}/PerformArchiveAction")]
        public HttpResponseMessage PerformArchiveAction(int id)
        {
            var manager = new FoliosStorageManager();
            var action = manager.GetArchivedFolioAction(id);
            if (action.Rows.Count == 0)
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, $"Archive action {id} was not found.");
            }
            string from = (string)action.Rows[0]["fa_locator"];
            int folioNo = (int)action.Rows[0]["fs_folio_no"];
            string archiveDirectory = new FoliosManager().GetFoliosRecord(folioNo).Folios[0].mfo_archive_directory;
            if (string.IsNullOrWhiteSpace(archiveDirectory))
            {
                archiveDirectory = Path.Combine(DmsConfig.DocsDirectory, "Archive");
            }
            string to = Path.Combine(archiveDirectory, DmsConfig.DatabaseName,
                PracticeManagement.DataSets.Classes.FolioHelper.GetFolioSubDir(folioNo), Path.GetFileName(from));
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Move(from, to);
            }
            catch (IOException)
            {
                manager.UpdateArchivedStorageRecord(User.Identity.Name, id, from, true);
                throw;
            }
            manager.UpdateArchivedStorageRecord(User.Identity.Name, id, to, false);
            return Request.CreateResponse(HttpStatusCode.OK);
        }
    }
}
