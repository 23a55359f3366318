/*
 * Lists the signed-in user's bring-ups up to a chosen complete-by date in a DevExpress grid, and
 * lets client script view, action and add notes to single bring-ups. Page_Load rebinds the grid on
 * every request, so postbacks, callbacks and the Excel export all work from fresh data. Row events
 * add folio document links that point at Folio.ashx, and they HTML-encode the details text. The
 * static web methods check access with SearchByItemNo and the session security class before they
 * read or write. The update date that GetBupDetails returns as a string is sent back to ActionBup
 * and SaveBupDetails, which parse it again.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using DevExpress.Web;
using SolriVex.PracticeManagement.ApplicationService.BringUps;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using System.Web.Services;
using DataSets = SolriVex.PracticeManagement.DataSets;

namespace BringUpWebBench
{
    public partial class Default : System.Web.UI.Page
    {
        #region Methods

        /// <summary>
        /// The date gets its default only on the first GET, so later postbacks keep the date the
        /// user picked. Data is loaded on every request, including callbacks, so handlers that run
        /// after Page_Load see a bound grid.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // initialise defaults if not post back
            if (!this.Page.IsPostBack && !this.Page.IsCallback)
            {
                CompleteByToDateEdit.Date = DateTime.Today;
            }

            // search bring ups and bind data to grid
            LoadBringUps();
        }
        /// <summary>
        /// Searches using the session security class, a fixed early date and the picked complete-by
        /// date as the date arguments, then binds the BringUps table to the grid.
        /// </summary>
        private void LoadBringUps()
        {
            // get logged on user details
            var info = global::BringUpWebBench.Global.GetLoginInfo();
            string sec_class = info.w_sec_class;

            BringUpsManager bm = new BringUpsManager();
            // The signed-in name is passed in three argument positions, each unchanged.
            DataSets.BringUpsSearchDataSet bupDs = bm.SearchByDelegatedUser(this.User.Identity.Name, 
                new DateTime(1900,1,1),
                CompleteByToDateEdit.Date, 
                false, 
                this.User.Identity.Name,
                0,
                sec_class,
                this.User.Identity.Name);

            BringUpsGridView.DataSource = bupDs.BringUps;
            BringUpsGridView.DataBind();
        }
        protected void SaveButtonXLS_Click(object sender, EventArgs e)
        {
            // Year, month and day are formatted without padding, so month 3 and day 5 give a name
            // ending "_3_5". The user name is upper-cased.
            BringUpsGridViewExporter.WriteXlsToResponse(string.Format("Bring-ups_{0}_{1}_{2}_{3}", this.User.Identity.Name.ToUpper(), DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day));
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs for each rendered row. For data rows it rebuilds the Documents cell as one download
        /// link per document stored against the row's folio.
        /// </summary>
        protected void BringUpsGridView_HtmlRowPrepared(object sender, DevExpress.Web.ASPxGridViewTableRowEventArgs e)
        {
            if (e.RowType == GridViewRowType.Data)
            {
                #region Documents

                // add download links for documents
                int columnIndex = BringUpsGridView.Columns["Documents"].Index;
                // Without this guard, a row with fewer cells than the Documents column index would
                // throw on the cell indexer.
                if (e.Row.Cells.Count > columnIndex)
                {
                    // Clears the cell first so that it holds only the links built below.
                    e.Row.Cells[columnIndex].Controls.Clear();

                    int folio;
                    // Only rows whose reference indicator is "F" (any case) and whose reference
                    // number parses as an integer get links. Other rows are left with an empty
                    // cell.
                    if (e.GetValue("tdl_ref_ind").ToString().ToUpper() == "F" &&
                        int.TryParse(e.GetValue("tdl_ref_no").ToString(), out folio))
                    {
                        // get files attached to folio record
                        var storageManager = new FoliosStorageManager();
                        // Runs one storage query for each rendered folio row.
                        var folioDocs = storageManager.SearchByFolio(folio);
                        // create image and add to document grid cell
                        foreach (DataSets.DmsDataSet.FolioDocumentRow folioDoc in folioDocs.FolioDocument)
                        {
                            Image image = new Image();
                            image.ImageUrl = "Images/solrivex_16.png";
                            image.ImageUrl = GetDocumentIcon(folioDoc.fs_storage);
                            image.AlternateText = "Download";
                            string fileName;
                            // The name built here is used only as the link tooltip.
                            if (folioDoc.fs_file_name.Trim().Length > 0)
                            {
                                // For example, a stored name "Report" with storage "pdf" gives
                                // "Report.pdf".
                                fileName = string.Format("{0}.{1}", folioDoc.fs_file_name, folioDoc.fs_storage);
                            }
                            else
                            {
                                // A blank stored name falls back to indicator, matter and folio
                                // padded to eight digits. For example, "M", 123, folio 45 and
                                // "doc" give "M00000123_F00000045.doc".
                                fileName = string.Format("{0}{1:00000000}_F{2:00000000}.{3}", folioDoc.mfo_file_ind,
                                    folioDoc.mfo_matter, folio, folioDoc.fs_storage);
                            }

                            HyperLink hyperLink = new HyperLink();
                            hyperLink.ToolTip = fileName;
                            // The Folio.ashx handler in this document reads only the FolioID
                            // parameter.
                            hyperLink.NavigateUrl = string.Format("Folio.ashx?FolioID={0}&StorageID={1}", folioDoc.fs_folio_no, folioDoc.fs_id);
                            hyperLink.Controls.Add(image);
                            e.Row.Cells[columnIndex].Controls.Add(hyperLink);
                        }
                    }
                    
                }
                #endregion
            }
        }
        protected void BringUpsGridView_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
        {
            if (e.Column.FieldName == "tdl_details")
            {
                // Encoding comes before the replacement, so the inserted <br /> tags survive while
                // markup in the text does not. Only Environment.NewLine sequences become breaks.
                e.DisplayText = HttpUtility.HtmlEncode(e.Value.ToString()).Replace(Environment.NewLine, "<br />");
            }
        }
        /// <summary>
        /// Chooses an icon from the storage extension. The match ignores case, so "docx" gives the
        /// Word icon, and any extension not listed gets the plain page icon.
        /// </summary>
        private string GetDocumentIcon(string documentExtension)
        {
            documentExtension = documentExtension.ToUpper();
            switch (documentExtension)
            {
                case "AVI":
                case "MPG":
                case "MPEG":
                    return "Images/film.png";
                case "HTM":
                case "HTML":
                    return "Images/page_world.png";
                case "MSG":
                case "EML":
                    return "Images/email.png";
                case "DOC":
                case "DOCX":
                    return "Images/page_white_word.png";
                case "ZIP":
                    return "Images/page_white_compressed.png";
                case "PPT":
                case "PPTX":
                    return "Images/page_white_powerpoint.png";
                case "XLS":
                case "XLSX":
                    return "Images/page_white_excel.png";
                case "JPG":
                case "GIF":
                case "TIF":
                case "ICO":
                case "BMP":
                case "JPEG":
                case "TIFF":
                    return "Images/image.png";
                case "PDF":
                    return "Images/page_white_acrobat.png";
                default:
                    return "Images/page_white.png";
            }
        }
        #endregion

        #region WebMethods

        /// <summary>
        /// Actions a bring-up only after a search with the caller's security class returns exactly
        /// one row. Only ServiceException is turned into an error message; other exceptions
        /// propagate.
        /// </summary>
        [WebMethod]
        public static WebMethodResponseBase ActionBup(int bupID, string updateDateUniversalFormat)
        {
            var wmr = new WebMethodResponseBase();

            BringUpsManager bm = new BringUpsManager();
            try
            {
                var info = global::BringUpWebBench.Global.GetLoginInfo();
                string sec_class = info.w_sec_class;

                DataSets.BringUpsSearchDataSet bupDs = bm.SearchByItemNo(bupID, sec_class, HttpContext.Current.User.Identity.Name.ToUpper());
                if (bupDs.BringUps.Count == 1)
                {
                    // The date string is expected to be the UpdateDateUniversalFormat value
                    // produced by GetBupDetails.
                    bm.ActionBringUp(bupID, HttpContext.Current.User.Identity.Name.ToUpper(), DateTime.Parse(updateDateUniversalFormat));

                    wmr.ShowMessage = true;
                    wmr.MessageHeader = "Action Bring-up";
                    wmr.MessageBody = "Successfully actioned bring-up.";
                    // A reference is added to the message only when it is non-null and non-empty.
                    if (!bupDs.BringUps[0].Iswt_referenceNull() && bupDs.BringUps[0].wt_reference.Length > 0)
                    {
                        wmr.MessageBody += "<br /><br />Reference: " + bupDs.BringUps[0].wt_reference;
                    }
                }
                else
                {
                    wmr.ShowMessage = true;
                    wmr.MessageHeader = "Bring-up Not Found";
                    wmr.MessageBody = "Could not find specified bring-up.";
                }
            }
            catch (ServiceException ex)
            {
                wmr.ShowMessage = true;
                wmr.MessageHeader = "Action Bring-up Error";
                // Reports the innermost exception's message.
                wmr.MessageBody = ex.GetBaseException().Message;
            }
            
            return wmr;
        }
        /// <summary>
        /// Fills a BupDetails record for the client dialog. BupExists stays false and a not-found
        /// message is set unless the access-filtered search returns exactly one row.
        /// </summary>
        [WebMethod]
        public static BupDetails GetBupDetails(int bupID)
        {
            var details = new BupDetails();

            // get logged on user details
            var info = global::BringUpWebBench.Global.GetLoginInfo();
            string sec_class = info.w_sec_class;

            BringUpsManager bm = new BringUpsManager();
            DataSets.BringUpsSearchDataSet bupDs = bm.SearchByItemNo(bupID, sec_class, HttpContext.Current.User.Identity.Name.ToUpper());
            if (bupDs.BringUps.Count == 1)
            {
                details.BupExists = true;
                details.ItemNo = bupID;
                details.ReferenceName = bupDs.BringUps[0].wt_reference;
                details.Reference = bupDs.BringUps[0].wt_details;
                // A null location is returned as an empty string.
                details.Location = (bupDs.BringUps[0].Iswt_locationNull() ? "" : bupDs.BringUps[0].wt_location);
                details.CompleteBy = bupDs.BringUps[0].tdl_limit_date.ToString("dd/MM/yyyy");
                details.ReferenceType = bupDs.BringUps[0].wt_type;
                details.ReferenceNo = bupDs.BringUps[0].tdl_ref_no;
                details.Owner = bupDs.BringUps[0].tdl_owner;
                details.Priority = bupDs.BringUps[0].tdl_priority;
                // The display format puts the day first. The second format puts the year first and
                // is the string the client returns to ActionBup and SaveBupDetails. "tt" uses the
                // current culture's AM/PM designator.
                details.UpdateDate = bupDs.BringUps[0].tdl_act_date.ToString("dd/MM/yyyy h:mm:ss tt");
                details.UpdateDateUniversalFormat = bupDs.BringUps[0].tdl_act_date.ToString("yyyy/MM/dd h:mm:ss tt");
                details.UpdateUser = bupDs.BringUps[0].tdl_act_user;
                details.Details = bupDs.BringUps[0].tdl_details;
            }
            else
            {
                details.ShowMessage = true;
                details.MessageHeader = "Bring-up Not Found";
                details.MessageBody = "Could not find specified bring-up.";
            }
            return details;
        }
        /// <summary>
        /// Appends a note block to the to-do record's details, then saves. The access search and
        /// the raw record load must each return exactly one row.
        /// </summary>
        [WebMethod]
        public static WebMethodResponseBase SaveBupDetails(int bupID, string updateDateUniversalFormat, string details)
        {
            var wmr = new WebMethodResponseBase();

            BringUpsManager bm = new BringUpsManager();

            // get logged on user details
            var info = global::BringUpWebBench.Global.GetLoginInfo();
            string sec_class = info.w_sec_class;

            DataSets.BringUpsSearchDataSet accessDs = bm.SearchByItemNo(bupID, sec_class, HttpContext.Current.User.Identity.Name.ToUpper());
            // The search result serves only as the access check; the record loaded here is the one
            // that is edited and saved.
            DataSets.BringUpsDataSet wip = bm.GetBringUpRecord(bupID);
            if (accessDs.BringUps.Count == 1 && wip.To_Do_List.Count == 1)
            {
                string detailsSeparator = "===================";
                string detailsPrefix = string.Empty;
                // If the current text, trailing spaces ignored, already ends with a separator, no
                // opening separator is added. This keeps separators from doubling between notes.
                if (!wip.To_Do_List[0].tdl_details.Trim().EndsWith("===="))
                {
                    detailsPrefix = Environment.NewLine + detailsSeparator;
                }
                // For example, "Call client" followed by note "Done" becomes "Call client", a
                // newline, the separator, "Done", a "User ABC Date: ... Time: ..." line, and a
                // closing separator, each on its own line.
                wip.To_Do_List[0].tdl_details += string.Format("{5}{0}{1}{0}User {2} Date: {3} Time: {4}{0}{6}", 
                    Environment.NewLine, 
                    details,
                    HttpContext.Current.User.Identity.Name.ToUpper(), 
                    DateTime.Today.ToShortDateString(), 
                    DateTime.Now.ToShortTimeString(),
                    detailsPrefix,
                    detailsSeparator);
                
                wip.To_Do_List[0].tdl_act_user = HttpContext.Current.User.Identity.Name.ToUpper();
                // The action date comes from the client's string, not from the current time.
                wip.To_Do_List[0].tdl_act_date = DateTime.Parse(updateDateUniversalFormat);

                try
                {
                    bm.UpdateBringUps(wip);
                    wmr.ShowMessage = true;
                    wmr.MessageHeader = "Bring-up Saved";
                    wmr.MessageBody = "Bring-up successfully saved.";

                    // Searches again after saving to fetch the reference for the success message.
                    // A failed lookup here leaves the message without it.
                    DataSets.BringUpsSearchDataSet bupDs = bm.SearchByItemNo(bupID, sec_class, HttpContext.Current.User.Identity.Name.ToUpper());
                    if (bupDs.BringUps.Count == 1 && !bupDs.BringUps[0].Iswt_referenceNull() && bupDs.BringUps[0].wt_reference.Length > 0)
                    {
                        wmr.MessageBody += "<br /><br />Reference: " + bupDs.BringUps[0].wt_reference;
                    }
                }
                catch (ServiceException ex)
                {
                    wmr.ShowMessage = true;
                    wmr.MessageHeader = "Bring-up Save Error";
                    wmr.MessageBody = ex.GetBaseException().Message;
                }
            }
            else
            {
                wmr.ShowMessage = true;
                wmr.MessageHeader = "Bring-up Not Found";
                wmr.MessageBody = "Could not find specified bring-up.";
            }

            return wmr;
        }
        #endregion

        #region Classes

        /// <summary>
        /// The fields are serialised back to page-method callers. By default the response shows no
        /// message.
        /// </summary>
        [Serializable]
        public class WebMethodResponseBase
        {
            public bool ShowMessage = false;
            public string MessageHeader = "";
            public string MessageBody = "";
        }
        /// <summary>
        /// Adds the bring-up fields to the message fields. The dates are sent as preformatted
        /// strings.
        /// </summary>
        [Serializable]
        public class BupDetails : WebMethodResponseBase
        {
            public bool BupExists = false;
            public int ItemNo = 0;

            public string ReferenceName;
            public string Reference;
            public string Location;
            public string CompleteBy;
            public string ReferenceType;
            public string ReferenceNo;
            public string Owner;
            public int Priority = 0;

            public string UpdateDate;
            public string UpdateDateUniversalFormat;

            public string UpdateUser;

            public string Details;
        }
        #endregion
    }
}
