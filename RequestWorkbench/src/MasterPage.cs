/*
 * Shared layout for the workbench pages: a menu with Log Off, a logged-in label, and an info panel
 * with a popup table of messages. Pages report messages through AddInfoMessage and AddError, or
 * other code leaves them in the session keys "InfoMessage" and "ErrorMessage", which are shown
 * once on load. Log Off posts back to this master with the argument "LogOff". RaisePostBackEvent
 * handles it by abandoning the session and redirecting to login.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Web;

public class MasterPage : System.Web.UI.MasterPage, IPostBackEventHandler
{
    protected HtmlForm form1;
    protected ASPxTimer sessionTimer;
    protected ASPxCallback sessionKeepAliveCallback;
    protected ASPxLabel loggedInLabel;
    protected ASPxMenu masterMenu;
    protected Table headerInfoTable;
    protected ASPxRoundPanel infoPanel;
    protected PanelContent PanelContent1;
    protected ASPxImage infoPanelImage;
    protected ASPxLabel infoPanelLabel;
    protected ASPxPopupControl infoPopup;
    protected Table infoTable;
    protected ContentPlaceHolder ContentPlaceHolder1;

    /// <summary>
    /// Both lists live only for one request. Counts drive the panel text and decide when the popup
    /// opens.
    /// </summary>
    private List<string> _infoMessages = new List<string>();

    private List<string> _errorMessages = new List<string>();

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack && !Page.IsCallback)
        {
            // Rewrites the Log Off item into a postback targeting this master, so
            // RaisePostBackEvent receives "LogOff".
            masterMenu.Items.FindByText("Log Off").NavigateUrl = this.Page.ClientScript.GetPostBackClientHyperlink(this, "LogOff");

            // Set label in menu.
            if (this.Session["w_client_name"] is string)
            {
                loggedInLabel.Text = "Logged in as " + this.Session["w_client_name"]?.ToString();
            }
        }
        // Callbacks skip this step, so session messages wait until the next full request renders
        // the panel.
        if (!Page.IsCallback)
        {
            string infoMsg = this.Session["InfoMessage"] as string;
            if (infoMsg != null && infoMsg.Length > 0)
            {
                AddInfoMessage(infoMsg);
                // Clearing the key makes each session message display exactly once.
                this.Session["InfoMessage"] = "";
            }

            string errMsg = this.Session["ErrorMessage"] as string;
            if (errMsg != null && errMsg.Length > 0)
            {
                AddError(errMsg);
                this.Session["ErrorMessage"] = "";
            }
        }
    }

    protected void sessionKeepAliveCallback_Callback(object sender, EventArgs e)
    {

    }

    public bool MenuVisible
    {
        get
        {
            return masterMenu.Visible;
        }
        set
        {
            masterMenu.Visible = value;
        }
    }

    /// <summary>
    /// A lone info or lone error is shown inline with its icon. Otherwise a summary is built; for
    /// example, 2 infos and 1 error give "2 messages, and 1 error. Click here for details." In the
    /// summary case the icon is left as an earlier call set it.
    /// </summary>
    private void ProcessInfoPanelText()
    {

        if (_infoMessages.Count == 1 && _errorMessages.Count == 0)
        {
            infoPanelLabel.Text = _infoMessages[0];
            infoPanelImage.ImageUrl = "Images/Info.png";
            infoPanelImage.Visible = true;
            return;
        }

        if (_infoMessages.Count == 0 && _errorMessages.Count == 1)
        {
            infoPanelLabel.Text = _errorMessages[0];
            infoPanelImage.ImageUrl = "Images/Error.png";
            infoPanelImage.Visible = true;
            return;
        }

        if (_infoMessages.Count > 0 || _errorMessages.Count > 0)
        {
            string message = "";
            if (_infoMessages.Count > 0)
            {
                if (_infoMessages.Count == 1)
                {
                    message = message + "1 message";
                }
                else
                {
                    message = message + _infoMessages.Count.ToString() + " messages";
                }
                if (_errorMessages.Count > 0)
                {
                    message = message + ", and ";

                }
                else
                {
                    message = message + ".";
                }
            }


            if (_errorMessages.Count > 0)
            {
                if (_errorMessages.Count == 1)
                {
                    message = message + "1 error.";
                }
                else
                {
                    message = message + _errorMessages.Count.ToString() + " errors.";
                }
            }

            infoPanelLabel.Text = message + " Click here for details.";
        }
    }

    /// <summary>
    /// Adds the message to the counts and to the popup table as an icon-and-text row, then
    /// refreshes the panel summary.
    /// </summary>
    public void AddInfoMessage(string message)
    {
        _infoMessages.Add(message);
        infoPanel.Visible = true;
        ProcessInfoPanelText();

        ASPxLabel msgLabel = new ASPxLabel();
        msgLabel.Text = message;

        TableCell tc = new TableCell();
        tc.Controls.Add(msgLabel);

        ASPxImage imgInfo = new ASPxImage();
        imgInfo.ImageUrl = "Images/Info.png";

        TableCell infoTc = new TableCell();
        infoTc.Controls.Add(imgInfo);

        TableRow row = new TableRow();
        row.Cells.Add(infoTc);
        row.Cells.Add(tc);

        infoTable.Rows.Add(row);

        // The popup opens automatically only once there are two or more messages in total; a
        // single message is readable inline.
        if (_errorMessages.Count + _infoMessages.Count > 1)
        {
            infoPopup.Enabled = true;
            infoPopup.ShowOnPageLoad = true;
        }
    }

    /// <summary>
    /// Mirrors AddInfoMessage but counts the message as an error and uses the error icon.
    /// </summary>
    public void AddError(string errMessage)
    {

        _errorMessages.Add(errMessage);
        infoPanel.Visible = true;
        ProcessInfoPanelText();

        ASPxLabel errLabel = new ASPxLabel();
        errLabel.Text = errMessage;

        TableCell tc = new TableCell();
        tc.Controls.Add(errLabel);

        ASPxImage imgErr = new ASPxImage();
        imgErr.ImageUrl = "Images/Error.png";

        TableCell errTc = new TableCell();
        errTc.Controls.Add(imgErr);

        TableRow row = new TableRow();
        row.Cells.Add(errTc);
        row.Cells.Add(tc);


        infoTable.Rows.Add(row);

        if (_errorMessages.Count + _infoMessages.Count > 1)
        {
            infoPopup.Enabled = true;
            infoPopup.ShowOnPageLoad = true;
        }
    }

    /// <summary>
    /// Required by IPostBackEventHandler. Only "LogOff" is acted on and other arguments are
    /// ignored.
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
        // Abandoning the session first means the redirected request starts without the login keys.
        // If this is already the login page, RedirectToLogin does nothing.
        Session.Abandon();
        Globals.RedirectToLogin();
    }

}
