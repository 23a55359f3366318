/*
 * Sets the browser title of the error page on load.
 */
using System;

public class Error : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        Page.Title = "SolriVex Request Workbench Error";
    }
    
}
