/*
 * Builds HTML fragments for finding and showing contacts, with each contact row coming from a
 * `ClientsDataTable`. The two string list builders choose a source in the same way: empty search
 * text gives the current user's resource contacts, numeric text gives the contacts of that matter,
 * and other text runs a name search. Rows are de-duplicated by client number and rendered through
 * `HtmlTemplates`. `GetEntity` assembles a single contact's detail page, including phone, SMS,
 * email and address sections, and ends with the contact's matters listed through `MatterService`.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.SessionState;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Entity;
using SolriVex.PracticeManagement.ApplicationService.ResList;
using System.Collections.Generic;
using SolriVex.PracticeManagement.ApplicationService.Matter;
using SolriVex.PracticeManagement.ApplicationService.Folios;

namespace ZenvaTra.ApplicationService
{
    /// <summary>
    /// Performs contact (or entity) related actions
    /// </summary>
    public class EntityService: IRequiresSessionState
    {
        internal static string GetEmailRecipientSelectList(string searchText, string maxRecordsString, string selectedRecipients)
        {
            EntitySearchDataSet.ClientsDataTable entities;
            int matterNo = 0;
            // Only an exactly empty string selects the user's own contacts; whitespace goes to the
            // name search.
            if (searchText == string.Empty)
                entities = GetUserEntities();
            else
            {
                int maxRecords;
                // An unparsable limit falls back to the session limit. The limit only affects the
                // text search, because the matter search has its own fixed cap of 50.
                if (!int.TryParse(maxRecordsString, out maxRecords))
                    maxRecords = StateHelper.SessionMaxRecords;
                // `matterNo` stays 0 unless the text parses as an integer, for example "1234".
                // That value later decides which "nothing found" message is shown.
                if (int.TryParse(searchText, out matterNo))
                    entities = GetMatterEntities(matterNo);
                else
                    entities = SearchEntities(searchText, maxRecords);
            }
            var htmlString = new StringBuilder();
            var options = new List<string>();
            foreach (EntitySearchDataSet.ClientsRow e in entities)
            {
                // The primary address is used, and the second address only when the primary is
                // null or empty.
                string eAddress = string.IsNullOrEmpty(e.cm_email_address) ? e.cm_email_address1 : e.cm_email_address;
                // This skips rows whose address already occurs, as a substring, in
                // `selectedRecipients`. It also skips further rows for a client number already
                // listed, so only the first row per client is rendered.
                if (Parse.IsValue(eAddress) && !selectedRecipients.Contains(eAddress) && !options.Contains(e.cm_client_no)) {
                    options.Add(e.cm_client_no);
                    var list_html = HtmlTemplates.PopulateEmailRecipientSelectRow(e, eAddress);
                    htmlString.Append(list_html);
                }
            }
            var result = htmlString.ToString();
            if (string.IsNullOrEmpty(result)) {
                // A matter search with no usable recipients asks the user to search by text,
                // because a matter's contacts are only a narrow subset.
                if (matterNo > 0)
                    result = "<div>Type some text in the box above and press the search button to find more contacts.</div>";
                else
                    result = "<div>No matching recipients found.</div>";
            }
            else
                result = HtmlTemplates.WrapControlGroupList(result, "");
            // The table is disposed here after rendering, so callers receive only the HTML string.
            entities.Dispose();
            entities = null;
            return result;
        }

        internal static string GetEntities(string searchText, string maxRecordsString)
        {
            int matterNo = 0;
            EntitySearchDataSet.ClientsDataTable entities;
            if (searchText == string.Empty)
                entities = GetUserEntities();
            else
            {
                int maxRecords;
                if (!int.TryParse(maxRecordsString, out maxRecords))
                    maxRecords = StateHelper.SessionMaxRecords;
                // The parsed matter number is also passed to each row template. For a text search
                // or an empty search it is 0.
                if (int.TryParse(searchText, out matterNo))
                    entities = GetMatterEntities(matterNo);
                else
                    entities = SearchEntities(searchText, maxRecords);
            }
            var htmlString = new StringBuilder();
            var options = new List<string>();
            foreach (EntitySearchDataSet.ClientsRow e in entities)
            {
                // Only the first row for each client number is rendered, because the searches can
                // return one client more than once.
                if (!options.Contains(e.cm_client_no)) {
                    options.Add(e.cm_client_no);
                    var list_html = HtmlTemplates.PopulateEntityListRow(e, matterNo);
                    htmlString.Append(list_html);
                }
            }
            var result = htmlString.ToString();
            if (string.IsNullOrEmpty(result)) {
                result = "No contacts found";
            }
            entities.Dispose();
            entities = null;
            return result;
        }

        /// <summary>
        /// This overload returns the table itself rather than HTML, and the caller owns it and must
        /// dispose it.
        /// </summary>
        internal static EntitySearchDataSet.ClientsDataTable GetEntities(string entityIds, int entityCount)
        {
            var em = new EntityManager();
            return em.SearchByEntityIds(entityIds, entityCount).Clients;
        }

        internal static string GetEntity(string entityNo, string fileInd, string fileNo)
        {
            var em = new EntityManager();
            var entityDetails = em.GetEntityDetails(entityNo);
            var e = entityDetails.Entity.FirstOrDefault();
            // `FirstOrDefault` takes the first matching entity record; any further rows in the
            // details set are ignored.
            string htmlString = HtmlTemplates.PopulateHeading(HtmlTemplates.HeadingLevel.heading1, e.cm_init_name)
                + HtmlTemplates.PopulateHeading(HtmlTemplates.HeadingLevel.heading2, "Phone Numbers");
            htmlString += HtmlTemplates.PopulatePhoneButton(e.cm_bus_phone, "tel:", "Business: ");
            htmlString += HtmlTemplates.PopulatePhoneButton(e.cm_dir_phone, "tel:", "Direct: ");
            htmlString += HtmlTemplates.PopulatePhoneButton(e.cm_prv_phone, "tel:", "Private: ");
            // The star marks the preferred SMS number only when the alternate mobile is also
            // present. For example, with `cm_pref_sms` "1" and both numbers set, the label becomes
            // "Mobile: *"; with only one number there is nothing to choose between, so no star
            // appears.
            string highlight = e.cm_pref_sms == "1" && Parse.IsValue(e.cm_mobile_phone1) ? "*" : "";
            htmlString += HtmlTemplates.PopulatePhoneButton(e.cm_mobile_phone, "tel:", "Mobile: " + highlight);
            // SMS buttons are added only when an SMS gateway is configured.
            if (Parse.IsValue(StateHelper.SMSGateway))
                htmlString += HtmlTemplates.PopulateSMSSubButton(e.cm_mobile_phone, fileInd, fileNo);
            // This mirrors the rule above: preference "2" stars the alternate mobile when the
            // primary mobile also has a value.
            highlight = e.cm_pref_sms == "2" && Parse.IsValue(e.cm_mobile_phone) ? "*" : "";
            htmlString += HtmlTemplates.PopulatePhoneButton(e.cm_mobile_phone1, "tel:", "Alt. Mobile: " + highlight);
            if (Parse.IsValue(StateHelper.SMSGateway))
                htmlString += HtmlTemplates.PopulateSMSSubButton(e.cm_mobile_phone1, fileInd, fileNo);
            // The fax button is given an empty scheme instead of "tel:".
            htmlString += HtmlTemplates.PopulatePhoneButton(e.cm_fax_no, "", "Fax: ");
            htmlString += HtmlTemplates.PopulateHeading(HtmlTemplates.HeadingLevel.heading2, "Emails");
            htmlString += HtmlTemplates.PopulateEmailButton(e.cm_email_address, fileInd, fileNo);
            htmlString += HtmlTemplates.PopulateEmailButton(e.cm_email_address1, fileInd, fileNo);
            htmlString += HtmlTemplates.PopulateHeading(HtmlTemplates.HeadingLevel.heading2, "Addresses");
            htmlString += HtmlTemplates.PopulateEntityAddress(HtmlTemplates.HeadingLevel.heading3,
                "Mailing Address",
                e.cm_mstreet_name1, e.cm_mstreet_name2,
                e.cm_msuburb, e.cm_mcountry, e.cm_mpost_code);
            htmlString += HtmlTemplates.PopulateEntityAddress(HtmlTemplates.HeadingLevel.heading3,
                "Site Address",
                e.cm_sstreet_name1, e.cm_sstreet_name2,
                e.cm_ssuburb, e.cm_scountry, e.cm_spost_code);
            htmlString += HtmlTemplates.PopulateEntityAddress(HtmlTemplates.HeadingLevel.heading3,
                "Registered Address",
                e.cm_rstreet_name1, e.cm_rstreet_name2,
                e.cm_rsuburb, e.cm_rcountry, e.cm_rpost_code);
            htmlString += HtmlTemplates.PopulateHeading(HtmlTemplates.HeadingLevel.heading2, "Matters");
            var mm = new MatterManager();
            // The matters are limited by the user's security class and user id and capped at the
            // session's record limit.
            string matters = MatterService.PrepareMattersHtml(mm.SearchByEntity(entityNo, "", 0, StateHelper.SecurityClass,
                StateHelper.UserId, StateHelper.SessionMaxRecords).Matters);
            htmlString += matters;
            // The details set is disposed once all the values have been read into the HTML string.
            entityDetails.Dispose();
            e = null;
            return htmlString;
        }

        internal static EntitySearchDataSet.ClientsDataTable GetUserEntities()
        {
            var rlm = new ResListManager();
            // Returns the current user's resource contacts, capped at the session's record limit.
            var entities = rlm.GetResourceContacts(StateHelper.UserId, StateHelper.SessionMaxRecords);
            return entities.Clients;
        }

        private static EntitySearchDataSet.ClientsDataTable GetMatterEntities(int matterNo)
        {
            var em = new EntityManager();
            // The cap of 50 is fixed here and ignores the caller's record limit.
            return em.SearchByMatter(matterNo, false, 50).Clients;
        }

        private static EntitySearchDataSet.ClientsDataTable SearchEntities(string searchText, int maxRecords)
        {
            var fm = new FoliosManager();
            // The raw text is first converted by `SQLContainsString`, and the result is used as
            // the word search over the "name" field.
            string search = fm.SQLContainsString(searchText);
            var em = new EntityManager();
            return em.SearchByWordsInText("name", maxRecords, search, string.Empty, string.Empty, false).Clients;
        }
    }
}
