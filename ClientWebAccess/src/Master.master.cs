/*
 * Master page shared by the site's pages. At Init, for a signed-in user with no EntityID in the
 * session, it looks up the resource by login name and then the client entity, and stores
 * ResourceID, EntityID, ResourceName and EntityName for other pages such as Default. Load shows
 * the logged-in name and a logout link that posts back "LogOff", and moves pending session
 * messages into the info panel. AddInfoMessage and AddError collect messages, add a row per
 * message to the popup table, and refresh the panel summary. RaisePostBackEvent routes the logout
 * postback to LogOff, which ends the session.
 */
using System;
using System.Web.UI;
using SolriVex.PracticeManagement.ApplicationService.ClientAccess;
using SolriVex.PracticeManagement.DataSets;
using DevExpress.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using System.Web;
using SolriVex.PracticeManagement.ApplicationService.Resources;
using SolriVex.PracticeManagement.ApplicationService.Security;
using System.Web.Security;
namespace ClientWebAccess
{
    public partial class CWAMaster : System.Web.UI.MasterPage, System.Web.UI.IPostBackEventHandler
    {
        private bool _hideHeader;
        public bool HideHeader
        {
            get
            {
                return _hideHeader;
            }
            set
            {
                _hideHeader = value;
            }
        }

        /// <summary>
        /// Runs during Init, ahead of the page's Load and postback events, so the session values it
        /// sets are in place for them.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            object sessEntityID = this.Session["EntityID"];
            if (HttpContext.Current.User.Identity.IsAuthenticated)
            {
                // The lookup runs while EntityID is missing or empty. When the resource is not
                // found, EntityID is stored empty, so the lookup repeats on the next request.
                if (sessEntityID == null || sessEntityID.ToString().Length == 0)
                {
                    ResourcesManager resourceManager = new ResourcesManager();
                    ResourcesDataSet resourceDS = resourceManager.GetResourceByResourceNo(HttpContext.Current.User.Identity.Name.Trim());
                    SessionHelper sHelper = new SessionHelper(this.Session);

                    sHelper.ResourceID = HttpContext.Current.User.Identity.Name.Trim();

                    // Exactly one resource row is needed; zero or several rows add an error and
                    // leave the entity empty.
                    if (resourceDS.Resources.Count == 1)
                    {
                        sHelper.EntityID = resourceDS.Resources[0].re_client_no;
                        // A blank description falls back to the trimmed login name as the display
                        // name.
                        if (resourceDS.Resources[0].re_descript.Trim().Length > 0)
                        {
                            sHelper.ResourceName = resourceDS.Resources[0].re_descript.Trim();
                        }
                        else
                        {
                            sHelper.ResourceName = HttpContext.Current.User.Identity.Name.Trim();
                        }
                        ClientAccessManager clientManager = new ClientAccessManager();
                        LoginInfoDataSet neworkClientDS = clientManager.LoadSessionData(sHelper.EntityID);

                        // The entity name is taken only when exactly one login-info row comes back
                        // for the entity.
                        if (neworkClientDS.WebLoginInfo.Count == 1)
                        {
                            sHelper.EntityName = neworkClientDS.WebLoginInfo[0].w_client_name;
                        }
                        else
                        {
                            AddError("Could not find entity record");
                            sHelper.EntityName = "";
                        }
                    }
                    else
                    {
                        AddError("Could not find resource record");
                        sHelper.EntityID = "";
                        sHelper.ResourceName = HttpContext.Current.User.Identity.Name.Trim();
                    }
               }
            }


        }

        /// <summary>
        /// These lists belong to this master instance and last for one request.
        /// ProcessInfoPanelText reads both to choose the panel text.
        /// </summary>
        private List<string> _infoMessages = new List<string>();
        private List<string> _errorMessages = new List<string>();
        
        protected void Page_Load(object sender, EventArgs e)
        {
            if (HttpContext.Current.User.Identity.IsAuthenticated)
            {
                SessionHelper sessionHelper = new SessionHelper(this.Session);
                if (!String.IsNullOrEmpty(sessionHelper.ResourceName))
                {
                    loggedInLabel.Text = "Logged in as " + sessionHelper.ResourceName;
                }
                LogoutLink.Visible = true;
                LogoutLink.NavigateUrl = Page.ClientScript.GetPostBackClientHyperlink(this, "LogOff");
            }
            else
            {
                LogoutLink.Visible = false;
            }
            // Callback requests skip this, so they do not consume the pending messages; the
            // messages stay in the session for the next full page load.
            if (!Page.IsCallback)
            {
                string infoMessage  = Session["InfoMessage"] as string;
                // Show any pending info message stored in the session
                if (infoMessage != null && infoMessage.Length > 0)
                {
                    AddInfoMessage(infoMessage);
                    // The value is reset to an empty string instead of being removed; the Length
                    // check above treats empty as no message.
                    Session["InfoMessage"] = "";
                }
                // Show any pending error message stored in the session
                string errorMessage = Session["ErrorMessage"] as string;
                if (errorMessage != null && errorMessage.Length > 0)
                {
                    AddError(errorMessage);
                    Session["ErrorMessage"] = "";
                }
            }
        }

        protected void sessionKeepAliveCallback_Callback(object source, EventArgs e)
        {

        }

        /// <summary>
        /// With exactly one message of one kind and none of the other, it shows that message with
        /// the matching icon. Otherwise it builds a summary: 2 messages and 1 error give "2
        /// messages, and 1 error. Click here for details.", and 3 messages with no errors give "3
        /// messages. Click here for details."
        /// </summary>
        private void ProcessInfoPanelText()
        {
            if (_infoMessages.Count == 1 && _errorMessages.Count == 0)
            {
                infoPanelLabel.Text = _infoMessages[0];
                infoPanelImage.ImageUrl = "Images/Info.png";
                infoPanelImage.Visible = true;
            }
            else if (_infoMessages.Count == 0 && _errorMessages.Count == 1)
            {
                infoPanelLabel.Text = _errorMessages[0];
                infoPanelImage.ImageUrl = "Images/Error.png";
                infoPanelImage.Visible = true;
            }
            else if (_infoMessages.Count > 0 || _errorMessages.Count > 0)
            {
                string text = "";
                // Check for info messages
                if (_infoMessages.Count > 0)
                {
                    if (_infoMessages.Count == 1)
                    {
                        text = text + "1 message";
                    }
                    else
                    {
                        text = text + _infoMessages.Count.ToString() + " messages";
                    }
                    if (_errorMessages.Count > 0)
                    {
                        text = text + ", and ";
                    }
                    else
                    {
                        text = text + ".";
                    }
                }
                // Check for error messages
                if (_errorMessages.Count > 0)
                {
                    if (_errorMessages.Count == 1)
                    {
                        text = text + "1 error.";
                    }
                    else
                    {
                        text = text + _errorMessages.Count.ToString() + " errors.";
                    }
                }
                text = text + " Click here for details.";
                infoPanelLabel.Text = text;
            }
        }

        /// <summary>
        /// Records the message, refreshes the panel summary and adds an icon-and-text row to
        /// infoTable. Once the total number of messages is more than one, the popup is enabled to
        /// open on page load.
        /// </summary>
        public void AddInfoMessage(string message)
        {
            _infoMessages.Add(message);
            infoPanel.Visible = true;
            ProcessInfoPanelText();

            ASPxLabel label = new ASPxLabel();
            label.Text = message;
            TableCell labelCell = new TableCell();
            labelCell.Controls.Add(label);

            ASPxImage image = new ASPxImage();
            image.ImageUrl = "Images/Info.png";
            TableCell imgCell = new TableCell();
            imgCell.Controls.Add(image);

            TableRow row = new TableRow();
            row.Cells.Add(imgCell);
            row.Cells.Add(labelCell);

            infoTable.Rows.Add(row);

            if (_errorMessages.Count + _infoMessages.Count > 1)
            {
                infoPopup.Enabled = true;
                infoPopup.ShowOnPageLoad = true;
            }
        }

        /// <summary>
        /// With recursive set, each inner exception's message is added too, outermost first.
        /// </summary>
        public void AddError(Exception ex, bool recursive)
        {
            AddError(ex.Message);
            if (recursive)
            {
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    AddError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Mirrors AddInfoMessage but with the error list and icon.
        /// </summary>
        public void AddError(string errMessage)
        {
            _errorMessages.Add(errMessage);
            infoPanel.Visible = true;
            ProcessInfoPanelText();

            ASPxLabel label = new ASPxLabel();
            label.Text = errMessage;
            TableCell labelCell = new TableCell();
            labelCell.Controls.Add(label);

            ASPxImage image = new ASPxImage();
            image.ImageUrl = "Images/Error.png";
            TableCell imgCell = new TableCell();
            imgCell.Controls.Add(image);

            TableRow row = new TableRow();
            row.Cells.Add(imgCell);
            row.Cells.Add(labelCell);

            infoTable.Rows.Add(row);
            if (_errorMessages.Count + _infoMessages.Count > 1)
            {
                infoPopup.Enabled = true;
                infoPopup.ShowOnPageLoad = true;
            }
        }

        /// <summary>
        /// LogoutLink's postback hyperlink targets this control with the argument "LogOff". Any
        /// other argument is ignored.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            if (eventArgument == "LogOff")
            {
                LogOff();
            }
        }

        private void LogOff()
        {
            SecurityManager securityManager = new SecurityManager();
            SessionHelper sessionHelper = new SessionHelper(Session);
            // A connection-reset exception from the service is swallowed so that sign-out and
            // redirect still happen.
            try
            {
                securityManager.LogOut(sessionHelper.ResourceID, 0, SecurityManager.LoginSystem.ClientWebAccess);
            }
            catch (SolriVex.Sinks.CustomSinks.CustomSinkConnectionResetException) { }
            
            FormsAuthentication.SignOut();
            // Abandon ends the session, which in in-process session mode raises Global's
            // Session_End and so empties the session's temporary directory.
            Session.Abandon();
            Response.Redirect(FormsAuthentication.LoginUrl);

        }

    }
}
