/*
 * Signs users in through LoginHelper for the BringUpWebBench login system. On success it issues
 * the SolriVexAuth cookie that holds the user row's forms-auth ticket, and Folio.ashx needs that
 * cookie to download documents.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Web;

namespace BringUpWebBench
{
    public partial class Login : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            MainLogin.FindControl("UserName").Focus();
            LabelCopyright.Text = LoginHelper.GetLoginCopyrightText(2011);
        }

        protected void MainLogin_Authenticate(object sender, AuthenticateEventArgs e)
        {
            SecurityDataSet.LoginRow usrRow = null;
            string failureText = string.Empty;
            // Success needs all three: a true return, a non-null user row and empty failure text.
            if (LoginHelper.Login(MainLogin.UserName, MainLogin.Password, 
                                    SolriVex.PracticeManagement.ApplicationService.Security.SecurityManager.LoginSystem.BringUpWebBench,
                                    out failureText, 
                                    out usrRow) && usrRow != null && string.IsNullOrEmpty(failureText))
            {
                // create auth cookie for legacy auth
                HttpCookie cookie = new HttpCookie("SolriVexAuth", usrRow.w_forms_auth_ticket);
                // Today plus one day is the next midnight, so the cookie lasts until the end of
                // the current day, not 24 hours.
                cookie.Expires = DateTime.Today.AddDays(1);
                // Keeps the ticket out of reach of client script.
                cookie.HttpOnly = true;
                this.Context.Response.SetCookie(cookie);

                e.Authenticated = true;
            }
            else 
            {
                // When LoginHelper gives no text, the Login control keeps its default failure
                // message.
                if (!string.IsNullOrEmpty(failureText))
                {
                    MainLogin.FailureText = failureText;
                }
            }
        }
    }
}
