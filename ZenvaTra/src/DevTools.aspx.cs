/*
 * A diagnostic page for checking how the site is wired up. On every load, postbacks included, it
 * first runs Startup, which sets up remoting to the application service unless a SecurityManager
 * is already a remoting proxy. It then fills a grid with the security manager's type and the
 * non-public static properties of Config. The buttons test a login against SecurityManager, write
 * a file under the site and read it back, and download a DMS document and link to it. Each handler
 * reports into the shared ResultLabel. TransmitFile is a static helper that streams a file inline
 * into the current response.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Reflection;
using System.Collections.Generic;
using SolriVex.PracticeManagement.ApplicationService;
using SolriVex.PracticeManagement.ApplicationService.Security;
using ZenvaTra.ApplicationService;
using System.IO;
using SolriVex.Protect;
using System.Runtime.Remoting;

namespace ZenvaTra
{
    public partial class Devtools : System.Web.UI.Page
    {
        private void Startup()
        {
            // If a new SecurityManager already comes back as a transparent proxy, remoting is
            // already in effect, so nothing more is done.
            if (RemotingServices.IsTransparentProxy(new SecurityManager())){
                return;
            }

            try
            {
                // Clears any earlier login error stored in state. The Login page shows that error
                // whenever it is non-null.
                StateHelper.LoginException = null;

                if (!Config.UseRemoting)
                {
                    return;
                }

                // If there is no application service URL there is nothing to connect to, so setup
                // stops without an error.
                if (!Parse.IsValue(Config.ApplicationServiceUrl))
                {
                    return;
                }
                
                // Remoting and security exceptions are rethrown to the outer catch. They then get
                // the same ProcessException handling and message as every other failure.
                try
                {
                    RemotingHelper.ConfigureRemoting(Config.ApplicationServiceUrl);
                }
                catch (System.Runtime.Remoting.RemotingException ex)
                {
                    throw ex;
                }
                catch (System.Security.SecurityException ex)
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.ProcessException(ex, "Unable to start application.  Please consult support.");
            }
        }

        private void DisplaySettings()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Setting");
            dt.Columns.Add("Value");

            SecurityManager sm = new SecurityManager();


            // The first two rows show the runtime type of a fresh SecurityManager and whether it
            // is a remoting proxy, for example "True" once remoting has been configured.
            dt.Rows.Add(new object[] { "SecurityManager Version", sm.GetType().ToString() });
            dt.Rows.Add(new object[] { "IsTransparentProxy:", RemotingServices.IsTransparentProxy(sm).ToString() });
            sm = null;

            Type t = typeof(Config);
            // Only non-public static properties match these flags, so public properties on Config
            // are not listed.
            PropertyInfo[] pis = t.GetProperties(BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);

            foreach (PropertyInfo pi in pis)
            {
                // For a static property the target passed to GetValue is ignored, so passing the
                // Type object here still reads the static value.
                dt.Rows.Add(new object[] { pi.Name, pi.GetValue(t, null) });
            }
            t = null;

            settingsGrid.DataSource = dt;
            settingsGrid.DataBind();
        }

        private void TestLogin()
        {
            // strResults grows one step at a time. When a step throws, the label shows how far the
            // test got, followed by the message and the full exception text.
            String strResults = "Testing login...";
            try
            {
                string userName = userNameText.Text;
                string password = passwordText.Text;

                strResults += Environment.NewLine + "Instantiating security manager...";

                SecurityManager sm = new SecurityManager();

                strResults += Environment.NewLine + "Security manager instantiated, Hashing password...";

                // The user name is upper-cased and joined to the password before hashing, so
                // "user1" and "USER1" with the same password produce the same hash.
                string hashedPassword = ProtectLibrary.HashPasswordForStoringInConfigFile(userName.ToUpper() + password);

                strResults += Environment.NewLine + "Password Hashed, logging in...";

                string applicationVersion = AssemblyName.GetAssemblyName(System.Reflection.Assembly.GetExecutingAssembly().Location).Version.ToString();
                // Host address, user agent and host name are cut to their first 30 characters, so
                // a 45-character user agent keeps 30. If a request has no User-Agent header,
                // UserAgent is null, and the catch reports the resulting exception.
                string userHostAddress = (Request.UserHostAddress.Length > 30 ? Request.UserHostAddress.Substring(0, 30) : Request.UserHostAddress);
                string userAgent = (Request.UserAgent.Length > 30 ? Request.UserAgent.Substring(0, 30) : Request.UserAgent);
                string userHostName = (Request.UserHostName.Length > 30 ? Request.UserHostName.Substring(0, 30) : Request.UserHostName);

                sm.Login(userName, hashedPassword, userHostAddress, userAgent, userHostName, applicationVersion, SecurityManager.LoginSystem.iBench);

                strResults += Environment.NewLine + "Logged in!!!";

                // Login history is written only after Login has returned without throwing.
                sm.UpdateLoginHistory(userName, userHostAddress, userAgent, userHostName, applicationVersion, SecurityManager.LoginSystem.iBench);

                strResults += Environment.NewLine + "Recorded Login History!!!";
            }
            catch (Exception ex)
            {
                ResultLabel.Text = strResults + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.ToString();
                return;
            }

            ResultLabel.Text = strResults;
        }

        protected void btnTestLogin_Click(object sender, EventArgs e)
        {
            TestLogin();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Both steps run on every request, before any button handler runs, so the grid shows
            // the state after remoting setup.
            Startup();

            DisplaySettings();

            // The default path is set only on the first request, so a path the user typed survives
            // postbacks.
            if (!IsPostBack)
                this.txtPath.Text = "Temp\\TestFile.txt";
        }

        protected void btnTestFileWrite_Click(object sender, EventArgs e)
        {
            // MapPath resolves the typed path against the site, so "Temp\TestFile.txt" lands under
            // the application's physical folder. Because append is false, an existing file is
            // overwritten.
            string tmpFileName = Server.MapPath(this.txtPath.Text); ;
            StreamWriter sw = new StreamWriter(tmpFileName, false);
            string content = "Here is some text dated " + DateTime.Now.ToLongDateString();

            sw.Write(content);
            sw.Close();
            sw.Dispose();

            // The file is read back so the label shows what actually reached disk, not just what
            // was meant to be written.
            string fileContents = File.ReadAllText(tmpFileName);

            if (File.Exists(tmpFileName))
                ResultLabel.Text = "The following text was written to " + tmpFileName + " successfully: <br/>" + fileContents;
        }

        protected void btnTestDMS_Click(object sender, EventArgs e)
        {
            try
            {
                // A non-numeric id throws FormatException, and the catch below reports it.
                int folioNo = Int32.Parse(this.txtFolioNo.Text);
                int fsId = Int32.Parse(this.txtFsId.Text);

                string tempFilePath = DMSService.Download(folioNo, fsId);

                // Download signals a missing document with a null or empty path.
                if (String.IsNullOrEmpty(tempFilePath))
                {
                    this.ResultLabel.Text = "Document does not appear to be present in DMS system.";
                    return;
                }

                // The physical temp path is mapped to a virtual one so the anchor can point the
                // browser at it.
                string virtualTempFilePath = Common.PhysicalToVirtualPath(tempFilePath, false);

                this.ResultLabel.Text = "File downloaded to: <br/><b> - " + tempFilePath + "</b> and virtual path is: <br/><b> - " + virtualTempFilePath + "<b/>";


                this.arefLink.HRef = virtualTempFilePath;
                this.arefLink.Visible = true;
                // Removing any inline display style lets the anchor show even if the markup hid it
                // that way.
                this.arefLink.Style.Remove("display");
            }
            catch (Exception ex)
            {
                this.ResultLabel.Text = "Error downloading file " + ex.Message.ToString();
            }

        }

        public static void TransmitFile(string filePath)
        {
            var curContext = System.Web.HttpContext.Current;

            // Build file name and get info
            FileInfo fileInfo = new FileInfo(filePath);
            // The extension loses its dot before the MIME lookup, so "report.pdf" looks up "pdf".
            string contentType = Common.GetMimeType(fileInfo.Extension.Replace(".", ""));

            curContext.Response.ContentType = contentType;
            curContext.Response.AddHeader("Content-Disposition", @"inline; filename=""" + filePath + @"""");
            curContext.Response.Clear();

            // send the file
            curContext.Response.TransmitFile(filePath);
            // Response.End stops further page processing once the file has been handed to the
            // response.
            curContext.Response.End();
        }
    }
}
