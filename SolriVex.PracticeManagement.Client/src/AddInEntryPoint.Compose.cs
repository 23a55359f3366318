using System.Data;
using System.Linq;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using SolriVex.Common;
using SolriVex.PracticeManagement.ApplicationService.DMS;
using SolriVex.PracticeManagement.ApplicationService.Entity;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.ApplicationService.Matter;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.TaskManagement;
using SolriVex.PracticeManagement.OutlookAddIn.Common;
using SolriVex.PracticeManagement.OutlookAddIn.Common.Exceptions;

namespace SolriVex.PracticeManagement.OutlookAddIn.Client
{
    /// <summary>Writing a mail: a new mail of a matter, the standard clauses, template variables, folio attachments and addresses.</summary>
    public partial class AddInEntryPoint
    {
        /// <summary>Opens a new SolriVex mail in Outlook for the matter picked, to be filed as a folio of it when sent.</summary>
        public void NewEmail()
        {
            var matterNo = MatterLookup("Matter");
            if (matterNo <= 0)
            {
                return;
            }

            var outlook = new Application();
            var mail = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
            var properties = new MailItemWrapper(mail);
            properties.SetPropertyDefaults();
            properties.AppServiceName = _appServiceName;
            properties.FileInd = "M";
            properties.FileNo = matterNo;
            properties.FolioCreate = true;
            mail.Subject = new MatterManager().GetMatter(matterNo).Matters[0].Field<string>("cma_desc");
            outlook.Inspectors.Add(mail).Activate();
        }

        /// <summary>The text of the standard clause picked (the parameters of type SC, their text in par_details_1), or empty.</summary>
        public string StandardClause()
        {
            string code = "", description = "";
            if (!LookupForm.Pick("Standard clauses", Parameters("SC"), ref code, ref description))
            {
                return "";
            }
            return new ParametersManager().SearchByParTypeAndCode("SC", code).Parameters.Select(p => p.Field<string>("par_details_1")).FirstOrDefault() ?? "";
        }

        /// <summary>The variable of the mail's template picked, as the merge writes it ([name]), or empty.</summary>
        public string InsertVariable(string template)
        {
            string name = "", description = "";
            var variables = new TaskManagementManager().GetHotdocsVariables(template).Hotdocs_Variables
                .Select(v => Row(v.Field<string>("hdv_app_variable"), v.Field<string>("hdv_app_variable_description")));
            return LookupForm.Pick("Variables of " + template, variables, ref name, ref description) ? "[" + name + "]" : "";
        }

        /// <summary>Attaches the stored document of the folio picked from the mail's file, downloaded from its DMS service.</summary>
        public void DisplayFolioAttachments(ref MailItem mail)
        {
            var properties = new MailItemWrapper(mail);
            var folios = new FoliosManager().SearchByFileNo(properties.FileInd, properties.FileNo).Folios
                .Where(f => f.Field<string>("wt_attachments") == "Y").Select(f => Row(f.Folio_No.ToString(), f.Field<string>("wt_text")));
            string folio = "", description = "";
            if (!LookupForm.Pick("Folios of " + properties.FileInd + properties.FileNo, folios, ref folio, ref description))
            {
                return;
            }

            var dms = DmsClientInstancesManager.GetClientForFolio(int.Parse(folio));
            if (dms == null)
            {
                throw new SolriVexAddInException("No DMS service is set up for folio " + folio + ".");
            }
            var path = TaskHelper.ExecuteSync(() => dms.DownloadFolioAttachment(int.Parse(folio), CancellationToken.None));
            mail.Attachments.Add(path);
        }

        /// <summary>Adds the address of the entity of the mail's matter picked to the mail's recipients, and the entity to the mail's entities.</summary>
        public void DisplayAddressBook(ref MailItem mail)
        {
            var properties = new MailItemWrapper(mail);
            var entities = new EntityManager().SearchByMatter(properties.FileNo, true, LookupRows).Tables[0].AsEnumerable()
                .Where(e => !string.IsNullOrEmpty(e.Field<string>("cm_email_address")))
                .Select(e => Row(e.Field<string>("cm_email_address"), e.Field<int>("cm_file_no").ToString()));
            string address = "", entity = "";
            if (!LookupForm.Pick("Addresses", entities, ref address, ref entity))
            {
                return;
            }

            mail.To = string.IsNullOrEmpty(mail.To) ? address : mail.To + "; " + address;
            var listed = mail.UserProperties.Find("SolriVexEntities", null) ?? mail.UserProperties.Add("SolriVexEntities", OlUserPropertyType.olText);
            var known = System.Convert.ToString(listed.Value);
            listed.Value = string.IsNullOrEmpty(known) ? entity : known + "," + entity;
        }
    }
}
