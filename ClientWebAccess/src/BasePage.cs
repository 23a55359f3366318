/*
 * Base page that applies the configured theme in PreInit, the stage at which ASP.NET allows Theme
 * to be set. It skips the Error page, an empty theme name, and names with no folder under
 * App_Themes.
 */
using System;
using System.Web.UI;

public class BasePage : Page
{
    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (
            (this is ClientWebAccess.Error == false)
            && (ClientWebAccess.Global.ApplicationVariables.ThemeName.Length > 0)
            && (System.IO.Directory.Exists(Server.MapPath("~/App_Themes/" + ClientWebAccess.Global.ApplicationVariables.ThemeName)) == true)
        )
        {
            try
            {
                Theme = ClientWebAccess.Global.ApplicationVariables.ThemeName;
            }
            catch (Exception)
            {
                // Invalid theme name.
            }
        }
    }   
}
