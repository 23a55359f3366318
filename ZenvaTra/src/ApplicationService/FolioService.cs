/*
 * Serves folio lookups, document lists, new folios and reply or forward email drafts to the web
 * client as HTML fragments or JSON strings. A folio search picks either the configurable indexer
 * or the legacy search helper, depending on an INDEXING parameter and whether search text was
 * given, and then renders each matching row through HtmlTemplates. Document lists share one
 * private loader that downloads every stored document, adds icon, display-name and path columns,
 * and drops rows whose file could not be fetched. Email drafts are built either from a stored .msg
 * message or from the folio's own fields, then get folio identifiers added before JSON
 * serialisation.
 */
using Independentsoft.Msg;
using SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.ApplicationService.DMS;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.DataSets.ModelConverters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;

namespace ZenvaTra.ApplicationService
{
	/// <summary>
	/// The class is used only through static members; IRequiresSessionState is the ASP.NET marker
	/// that gives the request read/write session state, which StateHelper's user, security class
	/// and max-records values come from.
	/// </summary>
	public class FolioService : IRequiresSessionState
	{
		/// <summary>
		/// Comma-separated register codes passed unchanged as the register filter to both the
		/// indexed and the legacy search.
		/// </summary>
		private static string RegisterTypes = "I,O,X";//All Registers including Notes and Loose Filing

		/// <summary>
		/// Every argument arrives as a string from the request and is parsed leniently, so a bad
		/// value falls back to a default instead of failing. Returns HTML folio rows, an error
		/// dialog, or the plain text "No folios found".
		/// </summary>
		internal static string GetFolios(string matterNoString, string dateFromString, string dateToString, string searchText, string searchWithinDocumentsString, string maxRecordsString)
		{
			bool searchWithinDocuments = false;
			bool.TryParse(searchWithinDocumentsString, out searchWithinDocuments);

			// An unparseable or missing maxRecordsString keeps the session's own record limit.
			int maxRecords = StateHelper.SessionMaxRecords;
			if (!int.TryParse(maxRecordsString, out maxRecords)) maxRecords = StateHelper.SessionMaxRecords;

			DateTime dateFrom = Common.minDate;
			DateTime dateTo = Common.maxDate;

			if (!string.IsNullOrEmpty(dateFromString))
			{
				DateTime.TryParse(dateFromString, out dateFrom);																												
			}
			if (!string.IsNullOrEmpty(dateToString))
			{
				DateTime.TryParse(dateToString, out dateTo);																												
			}

			// -1 means "no matter given". For example, "1234" gives showFileNo false and status
			// "M", while an empty string gives showFileNo true and status "N".
			int matterNo = -1;
			if (!string.IsNullOrEmpty(matterNoString))
			{
				int.TryParse(matterNoString, out matterNo);
			}

			bool showFileNo = matterNo < 0;
			
			//Supporting OLD style
			string showNewStatus = matterNo > 0 ? "M" : "N";
			string userDirectory = string.Empty;

			string results = string.Empty;
			try
			{
				string loginCookie = null; 
				var cookie = HttpContext.Current.Request.Cookies["iBenchDMSCookie"];
				if (cookie != null) loginCookie = cookie.Value;

				// The indexer is enabled only when the first INDEXING row under parameter type
				// "00" has a Par_Flag of "Y", in any case. A missing row counts as disabled.
				var indexingParameter = new ParametersManager()
					.SearchByParTypeAndCode("00", "INDEXING")
					.Parameters.FirstOrDefault();

				var dmsIndexingEnabled = indexingParameter != null && indexingParameter.Par_Flag.Equals("Y", StringComparison.OrdinalIgnoreCase);

				// Default to legacy indexing
				var m2 = new FolioSearchHelper.FolioSearchHelperResult();

				// Only use configurable indexing if indexing parameter in LM_PARAMETERS table is enabled "Y"
				if (dmsIndexingEnabled && !string.IsNullOrWhiteSpace(searchText))
				{
					// The indexer is used only with non-blank search text; a date-only or
					// matter-only search always goes through the legacy search below.
					var indexingManager = new SolriVex.Indexing.IndexingManager();
					var indexResult = indexingManager.Search(searchWithinDocuments, searchText, RegisterTypes, dateFrom, dateTo, showNewStatus, matterNo, userDirectory, StateHelper.SecurityClass, StateHelper.UserId, maxRecords, false);
					m2.Result = indexResult;
				}
				else
				{					
					// Default to legacy ODBC search
					m2 = FolioSearchHelper.Search(searchWithinDocuments, searchText, RegisterTypes, dateFrom, dateTo, showNewStatus, matterNo, userDirectory, StateHelper.SecurityClass, StateHelper.UserId, maxRecords, loginCookie);
				}

				// Errors take priority over results: any error message, joined one per line,
				// yields an error dialog even if folios were also found.
				if (m2.Errors.Count > 0)
					results = HtmlTemplates.GetErrorDialog(string.Join(Environment.NewLine, m2.Errors));
				else if (m2.Result.Folios.Count > 0)
					results = FoliosDataTableToHtml(m2.Result.Folios, false, showFileNo);
				else
					results = "No folios found";
			}
			catch (Exception ex)
			{
				// Any exception from parameter lookup, searching or rendering becomes an error
				// dialog, so the caller always receives a string.
				results = HtmlTemplates.GetErrorDialog(ex);
			}

			return results;
		}

		/// <summary>
		/// This static method converts a set of folio records to html rows.
		/// </summary>
		private static string FoliosDataTableToHtml(FoliosDataSet.FoliosDataTable fdt, bool showFrom, bool showFileNo)
		{
			StringBuilder result = new StringBuilder();
			// Rows are concatenated with no wrapper element, so the caller supplies the enclosing
			// table.
			foreach (FoliosDataSet.FoliosRow fr in fdt.Rows)
			{
				var frRows = HtmlTemplates.PopulateFolioRow(fr, showFrom, showFileNo);
				result.Append(frRows);
			}

			return result.ToString();
		}

		public static FoliosDataSet.FoliosRow GetFolio(int folioNo)
		{
			var fm = new FoliosManager();
			// First throws InvalidOperationException when no folio matches or the security filter
			// hides it; callers such as GetFolioEmailData let that propagate.
			return fm.SearchByFolioNo(folioNo, StateHelper.SecurityClass, StateHelper.UserId).Folios.First();
		}

		/// <summary>
		/// Loads the folio's stored documents and adds imagePath, friendlyName and path columns.
		/// Each document is downloaded, and any row whose file cannot be fetched is removed, so
		/// callers see only openable documents.
		/// </summary>
		private static FoliosStorageDataSet.Folios_StorageDataTable SearchByFolioNo(int folioNo)
		{
			var fsd = new FoliosStorageManager().SearchByFolioNo(folioNo);
			//downloading any documents that may not exist on disk
			string imagesDirectory = HttpContext.Current.Request.PhysicalApplicationPath + @"\Styles\Images\";
			fsd.Folios_Storage.Columns.Add("imagePath");
			fsd.Folios_Storage.Columns.Add("friendlyName");
			fsd.Folios_Storage.Columns.Add("path");

			var missingStorage = new List<FoliosStorageDataSet.Folios_StorageRow>();
			foreach (FoliosStorageDataSet.Folios_StorageRow row in fsd.Folios_Storage.Rows)
			{
				//determine image icon
				string fsStorageExtension = "txt.png";
				// The icon is the PNG named after the storage type when one exists in
				// Styles\Images; for example, storage "pdf" gives "../Styles/images/pdf.png", and
				// any type without an image falls back to txt.png.
				if (System.IO.File.Exists(imagesDirectory + row.fs_storage + ".png"))
					fsStorageExtension = row.fs_storage + ".png";
				string imagePath = "../Styles/images/" + fsStorageExtension;

				row["imagePath"] = imagePath;
				row["friendlyName"] = row.fs_file_name;
            
				//searches file on disk
				//if does not exist then download

				try
				{
					// Both a thrown download error and a returned path with no file behind it send
					// the row to missingStorage.
					var fsPath = DMSService.Download(row.fs_folio_no, row.fs_id);
					row["path"] = fsPath;
					if (!File.Exists(fsPath))
					{
						missingStorage.Add(row);
					}
					else
					{
						// For MSG documents the display name becomes the message subject in place
						// of the stored file name.
						if (row.fs_storage.ToUpper() == "MSG")
						{
							Message msg = new Message(row["path"].ToString());
							row["friendlyName"] = msg.Subject;
							msg = null;				   
						}
						// The physical path is turned into a relative URL under Temp; "#" is used
						// if the file vanished after the earlier check.
						if (File.Exists(row["path"].ToString())) row["path"] = DocumentVirtualPath(row["path"].ToString());
						else row["path"] = "#";
					}
				}
				catch
				{
					missingStorage.Add(row);
				}
			}
			//strip non-existent files
			foreach (FoliosStorageDataSet.Folios_StorageRow row in missingStorage)
				row.Delete();
			// Deletion is deferred until after the loop so Rows is not changed mid-enumeration.
			// AcceptChanges then removes the deleted rows, so later enumeration and JSON
			// conversion never see them.
			fsd.Folios_Storage.AcceptChanges();
			return fsd.Folios_Storage;
		}
		
		/// <summary>
		/// Maps a physical path under a Temp folder to a relative URL. For example,
		/// "C:\site\Temp\ab\x.pdf" becomes "../Temp/ab/x.pdf". A path with no "\Temp\" segment, or
		/// one that starts with it, is returned unchanged.
		/// </summary>
		private static string DocumentVirtualPath(string physicalPath)
		{
			int tempIndex = physicalPath.IndexOf(@"\Temp\");
			if (tempIndex <= 0)
				return physicalPath;
			else return (".." + physicalPath.Substring(tempIndex)).Replace(@"\", "/");
		}

		/// <summary>
		/// int.TryParse sets the value to 0 on failure, so a non-numeric folio number searches for
		/// folio 0 rather than -1.
		/// </summary>
		private static FoliosStorageDataSet.Folios_StorageDataTable SearchByFolioNo(string folioNo)
		{
			int folioNoInt = -1;
			int.TryParse(folioNo, out folioNoInt);

			return SearchByFolioNo(folioNoInt);
		}
		internal static string GetFolioDocuments(string folioNo)
		{
			// Converts the already filtered storage rows, which hold only downloadable documents,
			// to JSON, passing this column-name list to Common.DataTableToJSON.
			return Common.DataTableToJSON(SearchByFolioNo(folioNo),	new string[] { "fs_id", "fs_folio_no", "fs_storage", "fs_locator", "fs_act_date", "imagePath" });
		}

		/// <summary>
		/// Builds one HTML row per downloadable document: a checked "folioAttachment" button
		/// carrying the fs_id on the left, and a button that opens the document in a new window on
		/// the right.
		/// </summary>
		internal static string GetFolioDocumentSelectList(string folioNo)
		{
			FoliosStorageDataSet.Folios_StorageDataTable fsdt =  SearchByFolioNo(folioNo);

			StringBuilder fsList = new StringBuilder();

			foreach (FoliosStorageDataSet.Folios_StorageRow fsRow in fsdt.Rows)
			{
				// The label is id, storage type and a two-digit day/month/year date; for example,
				// id 17 stored as "pdf" shows as "17.pdf" followed by the date.
				string rowTemplate = "{0}.{1} {2:dd/MM/yy}";
				// Each value is encoded for where it lands: the icon path as an HTML attribute,
				// the label as HTML text, and the document path as a JavaScript string inside
				// window.open.
				string img = "<img height=\"15px\" src=\"" + HttpUtility.HtmlAttributeEncode(fsRow["imagePath"].ToString()) + "\">";
				string rowDisplay = HttpUtility.HtmlEncode(string.Format(rowTemplate, fsRow.fs_id, fsRow.fs_storage, fsRow.fs_act_date));

				string txt = "<div class=\"leftColumn\">" + HtmlTemplates.PopulateCheckableRow(fsRow.fs_id.ToString()
																							   , true
																							   , ""
																							   , fsRow.fs_id.ToString()
																							   , "folioAttachment"
																							   , " ") + "</div>";

				txt = "<div class=\"leftColumn\">" + HtmlTemplates.PopulateButton2('c', "folioAttachment ui-checked", "", "#", "", "", "style=\"height:39px;width:39px;position:relative;top:-5px\" fs_id=\"" + fsRow.fs_id.ToString() + "\" checked=\"true\" ", "") + "</div>";

				string txt2 = "<div class=\"rightColumn\">" + HtmlTemplates.PopulateButton2('c', "", "", "javascript:window.open('" + HttpUtility.JavaScriptStringEncode(fsRow["path"].ToString()) + "')", "", rowDisplay, "style=\"height:39px;position:relative;top:-5px\"", img) + "</div>";

				string row = "<div class=\"row\">" + txt + txt2 + "</div>";
				fsList.Append(row);
			}

			string res = fsList.ToString();
			// The container div is added only when Parse.IsValue accepts the built markup.
			if (Parse.IsValue(res)) res = "<div class=\"contain\">" + res + "</div>";

			return res;
		}

		/// <summary>
		/// FirstOrDefault returns null when no storage row has this fs_id, so callers must check
		/// for null.
		/// </summary>
		internal static DmsDataSet.FolioDocumentRow GetFolioStorageRow(int fs_id)
		{
			return new FoliosStorageManager().GetByStorageID(fs_id).FolioDocument.FirstOrDefault();
		}

		public static void UpdateTimeEntryTables(int matterNo, string text, 
			string timeExpenseType, string timeNarrative, decimal timeUnits, decimal timeScaleUnits, decimal timeAmount, decimal timeCost, decimal timeValue)
		{
			//Further assumptions
			FoliosManager fm = new FoliosManager();
			// Records time or expense for the current user, who is passed as both user arguments,
			// against the matter at the current time. Every other field the manager accepts is
			// left empty, zero or false.
			fm.UpdateTimeEntryTables(
				StateHelper.UserId, StateHelper.UserId, 
				matterNo,
				string.Empty, 0, DateTime.Now, DateTime.Now,
				0, 0, text, string.Empty,
				false, false, false,
				timeExpenseType, timeNarrative, timeUnits, timeScaleUnits, timeAmount, timeCost, timeValue,
				decimal.Zero, //Telephone minutes
				string.Empty, //Handler
				string.Empty, //Client
				decimal.Zero, decimal.Zero); //Fees Estimate and Disburesements Estimate
		}
		
		/// <summary>
		/// Creates an outward ("O") original folio from the form values. With no attachments it is
		/// saved directly; otherwise each attachment path is uploaded through the DMS client for
		/// the file.
		/// </summary>
		internal static void AddFolio(string recipient, string fileNoString, string fileInd, string folioType, string importance, string discoverable, string folioText, List<string> emailAttachments)
		{
			
			int fileNo = -1;
			// int.Parse throws FormatException on a non-numeric file number before anything is
			// created.
			fileNo = int.Parse(fileNoString);
			string userCode = StateHelper.UserId;
			FoliosManager fm = new FoliosManager();
			FoliosDataSet fds = fm.GetNewFolioRecord();
			fds.Folios[0].Folio_No = 0;
			fds.Folios[0].mfo_act_user = userCode;
			fds.Folios[0].mfo_author = userCode;			
			fds.Folios[0].mfo_discoverable = discoverable;
			fds.Folios[0].mfo_type = folioType;
			fds.Folios[0].mfo_reg_type = "O";
			fds.Folios[0].mfo_file_ind = fileInd;
			fds.Folios[0].mfo_matter = fileNo;
			fds.Folios[0].mfo_orig_fol = "Y";
			fds.Folios[0].mfo_to_from = recipient;
			fds.Folios[0].mfo_importance = importance;
			fds.Folios[0].wt_text = folioText;
			
			// The direct save is skipped when attachments exist, because each upload below carries
			// the folio data itself.
			if(emailAttachments.Count == 0)
				fm.UpdateFolios(fds, userCode);

			// Upload Folio with attachment stored in DMS Storage
			// Continue in loop for each attachment
			foreach (string doc in emailAttachments)
			{
				// Every iteration converts the same unsaved row, so each attachment goes in its
				// own UploadNewFolioWithAttachment call. Uploads that already finished stay in
				// place if a later one throws.
				var row = fds.Folios[0];
				var newFolioModel = FolioModelConverter.FromDataRow(row);

				newFolioModel.HasAttachment = true;
				// The extension is taken without its dot; for example, "C:\mail\report.docx" gives
				// "docx".
				newFolioModel.AttachmentFileExtension = Path.GetExtension(doc).TrimStart('.');
				newFolioModel.AttachmentFileName = string.Empty;

				var client = DmsClientInstancesManager.GetClientForFileAssociation(fileInd, fileNo);

				if (client == null)
				{
					throw new ApplicationException(string.Format("Could not find DMS configuration for uploading folio attachment to file {0}-{1}", fileInd, fileNo));
				}

				// The DMS client needs the user's token from the login cookie before the upload; a
				// failure stops here with a message asking the user to log in again.
				if (!StateHelper.SetDmsClientAuthTokenFromCookie(client))
				{
					throw new ApplicationException("Failed to set authentication for DMS client. Try logging in again.");
				}

				try
				{
					SolriVex.Common.TaskHelper.ExecuteSync(
						() => client.UploadNewFolioWithAttachment(newFolioModel, doc)
					);
				}
				catch (AggregateException ae)
				{
					// Flattening unwraps nested task failures, and the first inner exception
					// becomes both the cause and the text of the file-specific error.
					var ex = ae.Flatten().InnerException;
					throw new ApplicationException(string.Format("Failed to add folio to file {0}-{1}. {2}", fileInd, fileNo, ex.Message), ex);
				}
			}
		}


		internal static string GetInwardsCorrespondence()
		{
			FoliosManager fm = new FoliosManager();
			string regType = "A";
			// PROADM is mapped to a fixed user code for the moment.
			string userCode = StateHelper.UserId == "PROADM" ? "XYZ" : StateHelper.UserId;//PROADM is mapped to a fixed user code for the moment.
			// Fetches unread register "A" folios for the user and renders them with both the
			// sender and file-number columns shown.
			FoliosDataSet.FoliosDataTable fdt = fm.SearchByUnread(userCode, StateHelper.SecurityClass, regType).Folios;

			string inwards = FoliosDataTableToHtml(fdt, true, true);

			fdt.Dispose();
			fdt = null;

			return inwards;
		}

		/// <summary>
		/// Dictionary.Add throws if a key already exists; the dictionaries built by both email
		/// builders use only message* keys, so these four never clash.
		/// </summary>
		private static void AddFolioEmailHeader(ref Dictionary<string, string> emailData, FoliosDataSet.FoliosRow folio)
		{
			emailData.Add("messageType", "EMAIL");
			emailData.Add("folioNo", folio.Folio_No.ToString());
			emailData.Add("fileInd", folio.mfo_file_ind);
			emailData.Add("fileNo", folio.wt_file_no_desc);
		}

		/// <summary>
		/// Builds To, CC and Subject for a reply, reply-all or forward from the stored .msg
		/// message. The body is always returned empty.
		/// </summary>
		private static Dictionary<string, string> GetEmailDataFromMsg(FoliosDataSet.FoliosRow folio, int fs_id, string emailOption)
		{
			// Parse the existing Outlook message file					
			Message message = new Message(DMSService.Download(folio.Folio_No, fs_id));
			
			// All DEs and Address Book Addresses come through with prefix: /O=SOLRIVEX/OU=SOLRIVEX/CN=RECIPIENTS/CN=
			// The bare sender email address is extracted from within the < >			
			string messageTo = ExtractFromEmailAddress(message.TransportMessageHeaders);
			// The sender becomes the first To address, with a trailing semicolon so later
			// addresses can be appended.
			messageTo = string.IsNullOrEmpty(messageTo) ? string.Empty : messageTo + ";";
			string messageCC = string.Empty;
			string messageSubject = string.Empty;

			string prefix = "RE: ";
			
			switch (emailOption)
			{
				case "replyAll":
					#region include original recipients in +CC
					// Search all primary recipients and add to +CC
					foreach (Recipient recipient in message.Recipients)
					{
						switch (recipient.RecipientType)
						{
							case Independentsoft.Msg.RecipientType.To:
								
								string recipientAddress = recipient.SmtpAddress;
								// An address is added only if it is not already a substring of To
								// or CC. For example, sender a@x with To b@x and Cc c@x gives To
								// "a@x;b@x;" and CC "c@x;".
								if (!messageTo.Contains(recipientAddress) && !messageCC.Contains(recipientAddress))
								{
									messageTo = messageTo + recipientAddress + ";";									
								}
								break;

							case Independentsoft.Msg.RecipientType.Cc:
								
								string recipientAddressCC = recipient.SmtpAddress;
								if (!messageTo.Contains(recipientAddressCC) && !messageCC.Contains(recipientAddressCC))
								{
									messageCC = messageCC + recipientAddressCC + ";";
								}
								break;
						}
					}
					#endregion
					break;

				case "forward":
					// A forward drops the sender and keeps CC empty, so the user chooses every
					// recipient.
					messageTo = string.Empty;
					prefix = "FW: ";
					break;
				// Plain "reply" keeps only the sender in To, with the "RE: " prefix.
				default:					
					break;
			}
			
			messageSubject = prefix + message.Subject;
			messageTo = MessageService.StripOutlookAddressPrefix(messageTo);
			messageCC = MessageService.StripOutlookAddressPrefix(messageCC);
			// Download of message body still available if required from the Message object

			return new Dictionary<string, string>
			{
				{ "messageTo", messageTo }, { "messageCC", messageCC }, { "messageSubject", messageSubject}, { "messageBody", string.Empty }
			};
		}

		/// <summary>
		/// Parse the header for any email address stored as "From:mailbox@domain.com"
		/// </summary>
		private static string ExtractFromEmailAddress(string messageHeaders)
		{
			// Returns the text between angle brackets on the first header line that contains
			// "From:" and has such a pair. For example, "From: Name <mailbox@domain>" gives
			// "mailbox@domain".
			if (string.IsNullOrEmpty(messageHeaders)) return string.Empty;
			
			string fromEmail = string.Empty;
			string fromLabel = "From:";
			// The lazy match excludes '<', so it takes the innermost bracketed text.
			var regex = new System.Text.RegularExpressions.Regex(@"(?<=<)[^<]+?(?=>)");

			// Headers are separated by CR+LF
			var delimiter = "\r\n";

			var lines = messageHeaders.Split(new[] { delimiter }, StringSplitOptions.None);
			foreach (var line in lines)
			{
				if (line.Contains(fromLabel))
				{
					fromEmail = regex.Match(line).Value;

					// A "From:" line without brackets does not end the search; later lines are
					// still tried.
					if (!string.IsNullOrEmpty(fromEmail)) break;
				}
			}
			return fromEmail;
		}

		/// <summary>
		/// Builds a draft from folio fields for the "email" and "precis" options. To and CC are
		/// left empty, and the subject is file type, file number and description, as in "desc: no,
		/// text".
		/// </summary>
		private static Dictionary<string, string> GetEmailDataFromFolio(FoliosDataSet.FoliosRow folio, string emailOption)
		{
			string messageTo = string.Empty;
			string messageCC = string.Empty;
			
			// Only an option containing "precis" uses the stored summary as the body; otherwise
			// the body starts empty.
			string messageBody = emailOption.Contains("precis") ? folio.wt_summary : string.Empty;
			string messageSubject = folio.wt_file_ind_desc + ": " + folio.wt_file_no_desc + ", " + folio.wt_f_desc;

			// InsertBefore runs for each summary label in turn, and "Message Text:" also gets
			// InsertAfter, all with a newline.
			messageBody = messageBody.InsertBefore("To:", Environment.NewLine);
			messageBody = messageBody.InsertBefore("CC:", Environment.NewLine);
			messageBody = messageBody.InsertBefore("BCC:", Environment.NewLine);
			messageBody = messageBody.InsertBefore("Subject:", Environment.NewLine);
			messageBody = messageBody.InsertBefore("Attachments:", Environment.NewLine);
			messageBody = messageBody.InsertBefore("Message Text:", Environment.NewLine);
			messageBody = messageBody.InsertAfter("Message Text:", Environment.NewLine);
			folio = null;
			return new Dictionary<string, string> { { "messageTo", messageTo }, { "messageCC", messageCC }, { "messageSubject", messageSubject }, { "messageBody", messageBody } };
		}

		internal static string GetFolioEmailData(string folionNoString, string fs_idString, string emailOption)
		{
			Dictionary<string, string> emailData = null;
			int folioNo = -1;
			int fs_id = -1;

			// Returns an empty string when either id fails to parse. A valid but unknown folio
			// number still throws from GetFolio.
			if (!int.TryParse(folionNoString, out folioNo) || !int.TryParse(fs_idString, out fs_id))
				return string.Empty;

			FoliosDataSet.FoliosRow folio = GetFolio(folioNo);

			//new Outlook .msg file can be loaded from storage
			if (new[] { "reply", "replyAll", "forward" }.Contains(emailOption))
			{
				// Parse the existing Outlook message file					
				emailData = GetEmailDataFromMsg(folio, fs_id, emailOption);
			}
			else
			{
				//legacy folio.xml files can be derived from folio details				
				// emailOption either "email" or "precis" based on text content source
				emailData = GetEmailDataFromFolio(folio, emailOption);
			}
			// Folio number, file indicator and file number are added after either builder, so both
			// paths share the same header keys.
			AddFolioEmailHeader(ref emailData, folio);
			// The prefix is removed from the serialised JSON as a whole, which also covers the
			// folio-based path that never calls StripOutlookAddressPrefix.
			string json = Common.ToJSON(emailData).Replace("/O=SOLRIVEX/OU=SOLRIVEX/CN=RECIPIENTS/CN=", "");
			// Fail-safe for all existing DEs
			folio = null;
						
			return json;
		}
	}
}
