// Stand-in for the DevExpress.Web grid exporter (not served): writes the grid named by GridViewID to the response
// as tab-separated text that spreadsheet programs open as XLS.
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
    public class ASPxGridViewExporter : Control
    {
        public string GridViewID { get; set; }

        /// <summary>Writes the grid as GridViewID.xls.</summary>
        public void WriteXlsToResponse() { WriteXlsToResponse(GridViewID); }

        public void WriteXlsToResponse(string fileName)
        {
            var grid = (ASPxGridView)NamingContainer.FindControl(GridViewID);
            var text = new StringBuilder();
            foreach (TableRow row in grid.Table.Rows)
            {
                text.AppendLine(string.Join("\t", row.Cells.Cast<TableCell>().Select(c =>
                    HttpUtility.HtmlDecode(c.Text.Replace("<br />", " ")).Replace("\t", " ").Replace("\r", "").Replace("\n", " "))));
            }

            var response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = "application/vnd.ms-excel";
            response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName + ".xls\"");
            response.Write(text.ToString());
            response.End();
        }

        protected override void Render(HtmlTextWriter writer) { }
    }
}
