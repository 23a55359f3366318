/*
 * Wraps application-service managers so pages can fetch matter data as DataTables keyed by a
 * resource ID and, for per-matter calls, a matter number. Each method creates a fresh manager per
 * call and keeps no state between calls; when the ID is empty or the matter is zero it returns an
 * empty, column-less DataTable instead of calling the service.
 */
using System.Data;
using SolriVex.DocumentManagement;
using SolriVex.PracticeManagement.ApplicationService.ClientAccess;
using SolriVex.PracticeManagement.ApplicationService.TemplateViews;

namespace ClientWebAccess
{
    public class CWADataLayer
    {
        // ClientAccessManager
        public DataTable GetMattersDataTable(string resourceID)
        {
            DataTable result = new DataTable();
            // Only an empty string takes the empty-table path; Length is read directly, so a null
            // resourceID throws here rather than returning an empty table.
            if (resourceID.Length > 0)
            {
                ClientAccessManager clientAccessManager = new ClientAccessManager();
                result = clientAccessManager.GetMatters(resourceID);
            }
            return result;
        }
        // TemplateViewsManager
        public DataTable GetMatterSummary(string resourceID, int matter)
        {
            DataTable result = new DataTable();
            if (resourceID.Length > 0 && matter != 0)
            {
                TemplateViewsManager templateViewsManager = new TemplateViewsManager();
                // Asks for the matter's template view values with the fixed view code "C" and
                // returns only their Template_View_Value table.
                result = templateViewsManager.GetTemplateViewValues(resourceID, matter, "C").Template_View_Value;
            }
            return result;
        }

        // ClientAccessManager
        public DataTable GetMatterWorkDone(string resourceID, int matter, bool includeTasks, bool includeFileNotes, bool includeDocuments)
        {
            DataTable result = new DataTable();
            if (resourceID.Length > 0 && matter != 0)
            {
                ClientAccessManager clientAccessManager = new ClientAccessManager();
                // The manager takes its arguments in a different order from this method: matter
                // first, then resourceID, then the three include flags unchanged.
                result = clientAccessManager.GetMatterWorkDone(matter, resourceID, includeTasks, includeFileNotes, includeDocuments);
            }
            return result;
        }

        // ClientAccessManager
        public DataTable GetMatterWorkToDo(string resourceID, int matter)
        {
            DataTable result = new DataTable();
            if (resourceID.Length > 0 && matter != 0)
            {
                ClientAccessManager clientAccessManager = new ClientAccessManager();
                result = clientAccessManager.GetMatterWorkToDo(matter, resourceID);
            }
            return result;
        }
    }
}
