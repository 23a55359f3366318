/*
 * Client matter page built around a matters grid. The focused matter row feeds the matter-number
 * parameter of the work done, work to be done and summary data sources through their Selecting
 * handlers. Grid callbacks rebind those grids. If a CustomSinkConnectionResetException appears
 * anywhere in a failure's inner chain, they rethrow it on its own so that Global's
 * Application_Error can sign the user out. The contact form turns a memo and an optional file into
 * an inward folio through ASPFolios.CreateFolio. The row-prepared handlers adjust template
 * controls in each row.
 */
using DevExpress.Web;
using SolriVex.PracticeManagement.DataSets.ModelConverters;
using System;
using SolriVex.Common;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ClientWebAccess;
using SolriVex.Sinks.CustomSinks;

namespace ClientWebAccess
{
    public partial class Default : BasePage
    {
        /// <summary>
        /// Hides Page.Master with a typed view. The cast throws InvalidCastException if the page's
        /// master is not a CWAMaster.
        /// </summary>
        public new CWAMaster Master
        {
            get
            {
                return (CWAMaster)base.Master;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Title = Global.ApplicationVariables.ApplicationTitle;
            
            // The welcome panel shows only when a welcome message is configured, and the logo
            // shows only inside that panel when LogoURL is non-empty.
            if (Global.ApplicationVariables.WelcomeMessage.Length > 0)
            {
                WelcomePanelOuter.Visible = true;
                // InnerHtml inserts the parameter text as markup, so any HTML in the configured
                // message is rendered rather than shown as text.
                WelcomePanel.InnerHtml = Global.ApplicationVariables.WelcomeMessage;
                if (Global.ApplicationVariables.LogoURL.Length > 0)
                {
                    WelcomePanelImage.Visible = true;
                    WelcomePanelImage.ImageUrl = Global.ApplicationVariables.LogoURL;
                }
                else
                {
                    WelcomePanelImage.Visible = false;
                }

            }
            else
            {
                WelcomePanelImage.Visible = false;
                WelcomePanelOuter.Visible = false;
            }
            ContactFileUpload.Attributes.Add("size", "30");
        }

		/// <summary>
		/// Handles a client-side callback for the grid. DataBind re-runs the data source's select,
		/// whose Selecting handler reads the matter that is focused at that moment.
		/// </summary>
		protected void WorkDoneGridView_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
			try
			{
				WorkDoneGridView.DataBind();
			}
			catch (Exception ex)
			{
				Exception currentException = ex;
				// Walks the chain from the outermost exception inward and throws the first
				// CustomSinkConnectionResetException on its own. Any other failure falls through
				// to the plain rethrow.
				while (currentException != null)
				{
					if (currentException is CustomSinkConnectionResetException)
						throw currentException;
					currentException = currentException.InnerException;
				}

                throw; // Rethrow exception (preserve stack trace) if no CustomSinkConnectionResetException found
            }
           
        }

		/// <summary>
		/// Same pattern as the work done callback: rebind, and on failure bring a connection-reset
		/// exception to the top.
		/// </summary>
		protected void WorkToBeDoneGridView_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            try
            {
				WorkToBeDoneGridView.DataBind();
            }
			catch (Exception ex)
            {
				Exception currentException = ex;
				while (currentException != null)
                {
                    if (currentException is CustomSinkConnectionResetException)
						throw currentException;
					currentException = currentException.InnerException;
                }

				throw; // Rethrow exception (preserve stack trace) if no CustomSinkConnectionResetException found
            }
        }
        
        /// <summary>
        /// Same pattern for the summary grid.
        /// </summary>
        protected void MatterSummaryGridView_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            try
            {
                MatterSummaryGridView.DataBind();
            }
			catch (Exception ex)
            {
				Exception currentException = ex;
				while (currentException != null)
                {
                    if (currentException is CustomSinkConnectionResetException)
						throw currentException;
					currentException = currentException.InnerException;
                }

				throw; // Rethrow exception (preserve stack trace) if no CustomSinkConnectionResetException found
            }
        }

        /// <summary>
        /// When no value comes back for the focused row, the matter parameter is left as the data
        /// source configured it.
        /// </summary>
        protected void WorkDoneObjectDataSource_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            object result = MattersGridView.GetRowValues(MattersGridView.FocusedRowIndex, new string[] { "Matter_No" });
            if (result != null)
            {
                e.InputParameters["matter"] = result.ToString();
            }
        }

        protected void WorkToBeDoneObjectDataSource_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            object result = MattersGridView.GetRowValues(MattersGridView.FocusedRowIndex, new string[] { "Matter_No" });
            if (result != null)
            {
                e.InputParameters["matter"] = result.ToString();
            }
        }

        protected void MatterSummaryDataSource_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            object result = MattersGridView.GetRowValues(MattersGridView.FocusedRowIndex, new string[] { "Matter_No" });
            if (result != null)
            {
                e.InputParameters["matter"] = result.ToString();
            }
        }

        /// <summary>
        /// Creates a folio from the contact form for the focused matter. On failure it shows the
        /// message in the UploadRestrictedText literal and returns, keeping the memo text. On
        /// success it clears the memo and rebinds the work done grid.
        /// </summary>
        protected void ContactSubmitButton_Click(object sender, EventArgs e)
        {
            int fileNo;
            DataRow selectedRow = MattersGridView.GetDataRow(MattersGridView.FocusedRowIndex);
            if (selectedRow != null)
            {
                // Matter_No is converted to int because CreateFolio takes the file number as int.
                fileNo = Convert.ToInt32(selectedRow["Matter_No"]);
            }
            else
            {
                throw new ApplicationException("Unable to determine selected matter");
            }

            // The literal is looked up inside the round panel. If it is not found, the catch below
            // rethrows instead of showing the message.
            var errorLabel = (Literal)ASPxRoundPanel3.FindControl("UploadRestrictedText");
            if (errorLabel != null)
            {
                errorLabel.Text = "";
            }

            try
            {
                
                // This check runs before CreateFolio, so if it throws, no folio is created and its
                // message goes to the label.
                SolriVex.Common.FileHelper.DetectBlacklistedFiles(
                    SolriVex.Common.BlacklistedFile.CreateList(this.ContactFileUpload.PostedFile.FileName),
                    true);

                SessionHelper sessionHelper = new SessionHelper(Session);

                // The entity name becomes the folio's to/from value and the resource ID the user.
                // The stream is passed only when a file was posted, and null sends a folio with no
                // attachment.
                ASPFolios.CreateFolio(sessionHelper.EntityName, "M", fileNo, "Contact from client - " + ContactMemo.Text, ContactFileUpload.HasFile ? ContactFileUpload.PostedFile.InputStream : null, this.ContactFileUpload.PostedFile.FileName, sessionHelper.ResourceID);

            }
            catch (Exception ex)
            {
                if (errorLabel != null)
                {
                    errorLabel.Text = ex.Message;
                    return;
                }
                else
                {
                    throw;
                }
            }

            ContactMemo.Text = "";
            // Rebinding after the upload lets the new folio appear in the work done grid.
            WorkDoneGridView.DataBind();
        }

        protected void WorkDoneGridView_HtmlRowPrepared(object sender, ASPxGridViewTableRowEventArgs e)
        {
            // A VisibleIndex of -1 or below is skipped, so only data rows are processed.
            if (e.VisibleIndex > -1)
            {
                {
                    // The download button lives in the template of the grid's fourth column (index
                    // 3). It is shown only when work_document_count is above zero, so a count of 0
                    // hides it.
                    Control folioDownloadButton = WorkDoneGridView.FindRowCellTemplateControl(e.VisibleIndex, WorkDoneGridView.Columns[3] as GridViewDataColumn, "FolioDownloadButton");

                    DataRow dr = WorkDoneGridView.GetDataRow(e.VisibleIndex);
                    if (dr != null)
                    {
                        int fileCount = Convert.ToInt32(dr["work_document_count"]);

                        folioDownloadButton.Visible = fileCount > 0;
                    }
                    else
                    {
                        folioDownloadButton.Visible = false;
                    }
                }
            }
        }

        protected void WorkToBeDoneGridView_HtmlRowPrepared(object sender, ASPxGridViewTableRowEventArgs e)
        {
            if (e.VisibleIndex > -1)
            {
                Label theLabel = WorkToBeDoneGridView.FindRowCellTemplateControl(e.VisibleIndex, WorkToBeDoneGridView.Columns[0] as GridViewDataColumn, "WorkToBeDoneDateLabel") as Label;

                DataRow dr = WorkToBeDoneGridView.GetDataRow(e.VisibleIndex);
                if (dr != null)
                {
                    DateTime theDate = (DateTime)dr["work_date"];
                    // A work_date of 9999-01-01 is shown as an empty label. Any other date is
                    // formatted as a two-digit day, a two-digit month and a four-digit year,
                    // separated by slashes.
                    if (theDate == new DateTime(9999, 01, 01))
                    {
                        theLabel.Text = "";
                    }
                    else
                    {
                        theLabel.Text = theDate.ToString("dd/MM/yyyy");
                    }
                }
                else
                {
                    theLabel.Text = "";
                }
            }
        }
    }
}
