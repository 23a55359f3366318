/*
 * Streams one folio document to the browser as a download. The user must be authenticated and must
 * have the SolriVexAuth cookie that the login page sets. The folio must also be visible under the
 * session security class, which needs session state because GetLoginInfo reads Session.
 * FolioHelper writes the document straight into the response stream using the cookie value, and
 * the returned file name sets the content type and attachment header.
 */
using System;
using System.Web;
using System.Web.SessionState;
using SolriVex.Web;

namespace BringUpWebBench
{
    public class Folio : IHttpHandler, IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            if (context.User.Identity.IsAuthenticated)
            {
                // make sure authorization cookie is set
                var cookie = context.Request.Cookies["SolriVexAuth"];
                if (cookie == null)
                {
                    // An authenticated request without the cookie gets a 401 page, not a redirect.
                    context.Response.StatusCode = 401;
                    context.Response.ContentType = "text/html";
                    context.Response.Write("<html><body><h1>401 - Unauthorized</h1></body></html>");
                    return;
                }
                
                // get folio and document ids
                int folio;
                // A missing or non-integer FolioID produces an empty response.
                if (int.TryParse(context.Request.QueryString["FolioID"], out folio))
                {
                    // check folio exists
                    var info = global::BringUpWebBench.Global.GetLoginInfo();
                    string sec_class = info.w_sec_class;

                    var foliosManager = new SolriVex.PracticeManagement.ApplicationService.Folios.FoliosManager();
                    var folios = foliosManager.SearchByFolioNo(folio, sec_class, context.User.Identity.Name);
                    // Downloads only when the search returns exactly one folio. Otherwise the
                    // response says "No such folio".
                    if (folios.Folios.Count == 1)
                    {
                        string filename = string.Empty;

                        // Clears buffered output so that only the document, or the error text, is
                        // sent.
                        context.Response.Clear();
                        try
                        {
                            // download document
                            filename = FolioHelper.DownloadFolio(folio, context.Response.OutputStream, cookie.Value);
                            context.Response.ContentType = SolriVex.Web.MimeMapping.GetMimeMapping(filename);
                            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);    // for ie8
                            context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + filename + "\"");
                        }
                        catch (ApplicationException ex)
                        {
                            // On ApplicationException the error text is written to the response in
                            // place of a file.
                            context.Response.Write("Could not download document: " + ex.Message);
                        }

                        // Response.End ends the request here by raising ThreadAbortException.
                        context.Response.End();
                    }
                    else
                    {
                        context.Response.Write("No such folio");
                    }
                }
            }
            else
            {
                // Unauthenticated requests are redirected to the forms-authentication login URL.
                context.Response.Redirect(System.Web.Security.FormsAuthentication.LoginUrl);
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
