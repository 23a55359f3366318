/*
 * Turns bring-up records fetched through BringUpsManager into HTML list markup or JSON for the web
 * client, and passes create, update and action requests back to it. The two search methods choose
 * a search by user or by matter and hand the resulting table to BuildBringUpDisplay, which renders
 * one templated row per record. The write methods parse the string arguments sent by the client,
 * fill a row of the manager's dataset and save it. They return an empty string on success and an
 * HTML error dialog when anything throws. Each method reads the signed-in user from the current
 * HttpContext, so it must run inside a request.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using SolriVex.PracticeManagement.ApplicationService.BringUps;

namespace ZenvaTra.ApplicationService
{
	/// <summary>
	/// Will be a proxy for SolriVex.PracticeManagement.ApplicationService
	/// </summary>
	public  class BringupsService : IRequiresSessionState
	{
		#region Bringup Methods
		/// <summary>
		/// This will get all the bring ups for the user - as owner or delegated
		/// </summary>
		public static string GetBringupsForUser(bool delegated = true) {
			var manager = new BringUpsManager();
			// When delegated is true (the default), the search covers bring-ups delegated to the
			// current user; otherwise it covers only those the user owns. Both searches span
			// Common.minDate to Common.maxDate, so in practice no date filter applies.
			if (delegated) {
				return BuildBringUpDisplay(manager.SearchByDelegatedUser(HttpContext.Current.User.Identity.Name, Common.minDate, Common.maxDate, false, HttpContext.Current.User.Identity.Name, 0, StateHelper.SecurityClass,
				                                                   HttpContext.Current.User.Identity.Name.ToUpper()).BringUps);
			}
			return BuildBringUpDisplay(manager.SearchByOwner(HttpContext.Current.User.Identity.Name, Common.minDate, Common.maxDate, false, 0, HttpContext.Current.User.Identity.Name, StateHelper.SecurityClass,
			                                                 HttpContext.Current.User.Identity.Name.ToUpper()).BringUps);
		}

		public static string GetBringupsForMatter(string matterNoString) {
			// Searches by file reference with type "M" and the matter number as given; the number
			// is passed as text and not parsed here.
			return BuildBringUpDisplay(new BringUpsManager().SearchByFileNo("M", matterNoString, Common.minDate, Common.maxDate, false, 50, HttpContext.Current.User.Identity.Name, StateHelper.SecurityClass, HttpContext.Current.User.Identity.Name.ToUpper()).BringUps);
		}

		private static string BuildBringUpDisplay(SolriVex.PracticeManagement.DataSets.BringUpsSearchDataSet.BringUpsDataTable bdt) {

			var sb = new StringBuilder();
			foreach (SolriVex.PracticeManagement.DataSets.BringUpsSearchDataSet.BringUpsRow row in bdt.Rows) {

				string bgColor = string.IsNullOrEmpty(row.wt_icon) ? "White" : row.wt_icon;//Upon check-in with the database, we found the wt_icon contains the background colour for the bring-up
				string details = row.tdl_details;
				string fileNo = string.IsNullOrEmpty(row.tdl_ref_no) ? "&nbsp;&nbsp;" : row.tdl_ref_no;
				string description = "&nbsp;&nbsp;";
				// A row gets wt_details as its description only when wt_type reads MATTER in any
				// letter case and wt_details is not empty. Other rows keep the non-breaking-space
				// placeholder so the cell is never empty.
				if (row.wt_type.ToUpper() == "MATTER" && !String.IsNullOrEmpty(row.wt_details)) {
					description = row.wt_details;
				}
				string finalRow = HtmlTemplates.PopulateBringupListRow(row.tdl_item_no.ToString(), bgColor, row.tdl_limit_date, row.wt_type, fileNo, description, details);
				sb.Append(finalRow);
			}
			string htm = sb.ToString();
			// An empty table produces no rows, so the client gets this plain message instead of
			// empty markup.
			if (String.IsNullOrEmpty(htm)) {
				htm = "No bring-ups available";
			}
			return htm;
		}

		public static string ActionBringup(string bringupIdString, string actionDateString) {
			string html = string.Empty;
			try {
				var manager = new BringUpsManager();
				DateTime actionDate;
				// An empty return signals success. An unparsable date returns a plain message,
				// while a non-numeric id makes int.Parse throw into the catch.
				if (DateTime.TryParse(actionDateString, out actionDate)) {
					int bringupId = int.Parse(bringupIdString);
					manager.ActionBringUp(bringupId, HttpContext.Current.User.Identity.Name, actionDate);
				}
				else {
					html = "Unable to action bring up due to an issue with the action date, please consult support.";
				}
			}
			catch (Exception ex) {
				html = HtmlTemplates.GetErrorDialog(ex);
			}
			return html;
		}

		public static string UpdateBringup(string bringupIdString, string limitDateString, string details, string priorityString) {

			var html = string.Empty;
			try {
				int bringupId = int.Parse(bringupIdString);
				int priority = int.Parse(priorityString);
				var limitDate = DateTime.Parse(limitDateString);

				var manager = new BringUpsManager();

				var ds = manager.GetBringUpRecord(bringupId);
				// First throws if no record has that id; the catch turns this, and any parse
				// failure above, into an error dialog.
				var bringup = ds.To_Do_List.First();
				bringup.tdl_details = details;
				bringup.tdl_priority = priority;
				bringup.tdl_limit_date = limitDate;
				// Records the current user id as the acting user, then UpdateBringUps saves the
				// edited dataset.
				bringup.tdl_act_user = StateHelper.UserId;
				manager.UpdateBringUps(ds);
			}
			catch (Exception ex) {
				html = HtmlTemplates.GetErrorDialog(ex);
			}
			return html;
		}


		internal static string GetBringup(string bringupNoString) {

			int bringupNo = -1;
			// A non-numeric id returns an empty string rather than an error dialog.
			if (int.TryParse(bringupNoString, out bringupNo)) {
				var manager = new BringUpsManager();
				var ds = manager.GetBringUpRecord(bringupNo);
				var row = ds.To_Do_List.FirstOrDefault();
				// tdl_act_date is passed as a timestamp column so it keeps its time of day; other
				// date columns are cut to the short date.
				return Common.DataRowToJSON(row, "tdl_act_date");
			}
			else {
				return String.Empty;
			}
		}


		#endregion

		internal static string AddBringup(String tdl_ref_ind, String tdl_ref_no, String tdl_limit_date, String tdl_details, String tdl_priority) {
			var limitDate = DateTime.Now;
			var priority = -1;
			var html = String.Empty;
			try {
				// Both fields must parse. Otherwise the throw below lands in the catch, so the
				// caller gets the same error dialog as for any other failure.
				if (DateTime.TryParse(tdl_limit_date, out limitDate) && Int32.TryParse(tdl_priority, out priority)) {
					var manager = new BringUpsManager();
					var ds = manager.GetNewBringUpRecord();
					var bringup = ds.To_Do_List.First();
					bringup.tdl_details = tdl_details;
					bringup.tdl_priority = priority;
					bringup.tdl_limit_date = limitDate;
					bringup.tdl_act_user = StateHelper.UserId;
					bringup.tdl_ref_ind = tdl_ref_ind;
					bringup.tdl_ref_no = tdl_ref_no;
					// The current user becomes acting user, owner and officer, and the action date
					// is the current server time.
					bringup.tdl_act_date = DateTime.Now;
					bringup.tdl_owner = StateHelper.UserId;
					bringup.tdl_officer = StateHelper.UserId;
					manager.UpdateBringUps(ds);
					ds.Dispose();
				}
				else {
					throw new Exception("Limit date and priority are mandatory.");
				}
			}
			catch (Exception ex) {
				html = HtmlTemplates.GetErrorDialog(ex);
			}
			return html;
		}
	}
}
