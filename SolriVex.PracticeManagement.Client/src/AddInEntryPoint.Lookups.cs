using System.Collections.Generic;
using System.Data;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.ApplicationService.Matter;
using SolriVex.PracticeManagement.ApplicationService.NewClientEnquiry;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.Resources;
using SolriVex.PracticeManagement.ApplicationService.Systems;
using SolriVex.PracticeManagement.ApplicationService.TaskManagement;

namespace SolriVex.PracticeManagement.OutlookAddIn.Client
{
    /// <summary>
    /// The checks and lookups of files, workflow, resources and locations: a check gives the description of a
    /// code that exists (an empty optional code is valid); a lookup shows the rows of its search in the list
    /// dialog and gives back the row picked.
    /// </summary>
    public partial class AddInEntryPoint
    {
        private const int LookupRows = 500;

        public bool IsLicensed(string module)
        {
            return new SystemManager().CheckIfModuleIsLicensed(module);
        }

        /// <summary>
        /// A matter the user may see (M), a new-client enquiry (Q) or a folio the user may see (F): its description,
        /// whether the desktop client can open it, and its workflow template.
        /// </summary>
        public bool ValidateFile(string fileInd, string fileNo, ref string fileDescription, ref bool canConnect, ref string workflowTemplate)
        {
            fileDescription = "";
            canConnect = false;
            workflowTemplate = "";
            int number;
            if (!int.TryParse(fileNo, out number))
            {
                return false;
            }

            string description = null;
            switch (fileInd)
            {
                case "M":
                    description = new MatterManager().SearchByMatterNo(number, 1, _secLevels, Username).Matters
                        .Where(m => m.Field<int>("cma_matter") == number).Select(m => m.Field<string>("cma_desc") ?? "").FirstOrDefault();
                    break;
                case "Q":
                    description = new NewClientManager().SearchByEnquiryNo(number)
                        .Select(Name).FirstOrDefault();
                    break;
                case "F":
                    description = new FoliosManager().SearchByFolioNo(number, _secLevels, Username).Folios.Select(f => f.Field<string>("wt_text") ?? "").FirstOrDefault();
                    break;
            }
            if (description == null)
            {
                return false;
            }

            fileDescription = description;
            canConnect = true;
            if (fileInd != "F")
            {
                workflowTemplate = new TaskManagementManager().GetTemplate(fileInd, number);
            }
            return true;
        }

        /// <summary>The matters (from the number typed on) or enquiries of the file type to pick from.</summary>
        public bool LookupFile(string fileInd, string fileNo, ref string resultFileNo, ref string resultFileDescription, ref bool resultCanConnect)
        {
            int from;
            int.TryParse(fileNo, out from);
            IEnumerable<KeyValuePair<string, string>> files;
            switch (fileInd)
            {
                case "M":
                    files = Matters(from);
                    break;
                case "Q":
                    files = Enquiries();
                    break;
                default:
                    return false;
            }

            if (!LookupForm.Pick("Files", files, ref resultFileNo, ref resultFileDescription))
            {
                return false;
            }
            resultCanConnect = true;
            return true;
        }

        /// <summary>The matter picked, or 0.</summary>
        public int MatterLookup(string fileType)
        {
            string matter = "0", description = "";
            LookupForm.Pick(fileType, Matters(0), ref matter, ref description);
            return int.Parse(matter);
        }

        /// <summary>The new-client enquiry picked, or 0.</summary>
        public int NewClientEnquiryLookup()
        {
            string enquiry = "0", description = "";
            LookupForm.Pick("New client enquiries", Enquiries(), ref enquiry, ref description);
            return int.Parse(enquiry);
        }

        private IEnumerable<KeyValuePair<string, string>> Matters(int from)
        {
            return new MatterManager().SearchByMatterNo(from, LookupRows, _secLevels, Username).Matters
                .Select(m => Row(m.Field<int>("cma_matter").ToString(), m.Field<string>("cma_desc")));
        }

        private static IEnumerable<KeyValuePair<string, string>> Enquiries()
        {
            return new NewClientManager().Search("", "", LookupRows).Select(e => Row(e.nce_enq_no.ToString(), Name(e)));
        }

        private static string Name(DataRow enquiry)
        {
            return (enquiry.Field<string>("nce_first_names") + " " + enquiry.Field<string>("nce_surname")).Trim();
        }

        /// <summary>The appointment locations: the parameters of type LO.</summary>
        public bool AppointmentLocationLookup(ref string locationCode, ref string location)
        {
            return LookupForm.Pick("Locations", Parameters("LO"), ref locationCode, ref location);
        }

        /// <summary>The workflow templates: the parameters of type TM.</summary>
        public bool LookupWorkflowTemplate(ref string templateCode, ref string templateDescription)
        {
            return LookupForm.Pick("Workflow templates", Parameters("TM"), ref templateCode, ref templateDescription);
        }

        public bool LookupWorkflowEvent(string templateCode, ref string eventCode, ref string eventDescription)
        {
            var events = new TaskManagementManager().LoadEvents(templateCode).Matter_Events.Select(e => Row(e.mpd_event, e.Field<string>("mpd_desc")));
            return LookupForm.Pick("Events of " + templateCode, events, ref eventCode, ref eventDescription);
        }

        public bool LookupWorkflowTask(string templateCode, string eventCode, ref string taskCode, ref string taskDescription)
        {
            var tasks = new TaskManagementManager().LoadTasks(templateCode, eventCode).Matter_Event_Tasks.Select(t => Row(t.met_task, t.Field<string>("met_desc")));
            return LookupForm.Pick("Tasks of " + templateCode + " " + eventCode, tasks, ref taskCode, ref taskDescription);
        }

        public bool ValidateWorkflowTemplate(string templateCode, ref string templateDescription)
        {
            return Check(templateCode, Parameters("TM").Where(p => p.Key == templateCode), ref templateDescription);
        }

        public bool ValidateWorkflowEvent(string templateCode, string eventCode, ref string eventDescription)
        {
            return Check(eventCode, new TaskManagementManager().LoadEvent(templateCode, eventCode).Matter_Events.Select(e => Row(e.mpd_event, e.Field<string>("mpd_desc"))),
                ref eventDescription);
        }

        public bool ValidateWorkflowTask(string templateCode, string eventCode, string taskCode, ref string taskDescription)
        {
            return Check(taskCode, new TaskManagementManager().LoadTask(templateCode, eventCode, taskCode).Matter_Event_Tasks.Select(t => Row(t.met_task, t.Field<string>("met_desc"))),
                ref taskDescription);
        }

        public bool LookupResource(ref string resourceCode, ref string resourceDescription)
        {
            var resources = new ResourcesManager().GetAllResources("ALL").Resources.Select(r => Row(r.re_res_no, r.Field<string>("re_descript")));
            return LookupForm.Pick("Resources", resources, ref resourceCode, ref resourceDescription);
        }

        public bool ValidateResource(string resourceCode, ref string resourceDescription)
        {
            return Check(resourceCode, new ResourcesManager().GetResourceByResourceNo(resourceCode).Resources.Select(r => Row(r.re_res_no, r.Field<string>("re_descript"))),
                ref resourceDescription);
        }

        /// <summary>An empty code is valid without a description; any other must be among the rows found.</summary>
        private static bool Check(string code, IEnumerable<KeyValuePair<string, string>> found, ref string description)
        {
            description = "";
            if (string.IsNullOrEmpty(code))
            {
                return true;
            }

            var row = found.FirstOrDefault();
            if (row.Key == null)
            {
                return false;
            }
            description = row.Value;
            return true;
        }

        private static IEnumerable<KeyValuePair<string, string>> Parameters(string type)
        {
            return new ParametersManager().SearchByParType(type, "ASC", false).Parameters.Select(p => Row(p.Par_Code, p.Field<string>("Par_Descript")));
        }

        private static KeyValuePair<string, string> Row(string code, string description)
        {
            return new KeyValuePair<string, string>(code, description ?? "");
        }
    }
}
