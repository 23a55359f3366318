/*
 * HTTP handler that streams the attachment of the folio named by the foliono query value. A value
 * that does not parse as an integer gets an empty plain-text response.
 */
using System.Web.UI;
using System.Web;
using System.Web.UI.WebControls;
using ClientWebAccess;

namespace ClientWebAccess
{
	public class FolioAttachment : IHttpHandler
	{
		public void ProcessRequest(HttpContext context)
		{
            int folioNo;
			if (int.TryParse(context.Request.QueryString["foliono"], out folioNo))
			{
				ASPFolios.DownloadFolio(folioNo, context.Response);
			}
			else
			{
				context.Response.ContentType = "text/plain";
				context.Response.Write(string.Empty);
			}
		}

		public bool IsReusable
		{
			get { return false; }
		}
	}
}
