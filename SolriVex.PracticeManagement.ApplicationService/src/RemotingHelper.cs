/*
 * Sets up .NET Remoting on the client. A config file is embedded as a manifest resource in the
 * assembly that holds ParametersManager, and each <wellknown> entry in it is registered as a
 * client type at the given URL. Before that, a TCP or HTTP client config file from the web
 * application's bin folder is applied, chosen by whether the URL contains "http". A missing
 * assembly file, a failed load, a missing resource or an unopenable stream ends the setup
 * silently. A separate method gives the credentials sink a factory that creates login tokens for a
 * service name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Security;
using System.Web;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.Sinks.CredentialsSinks;

namespace SolriVex.PracticeManagement.ApplicationService
{
    public class RemotingHelper
    {
        #region Configure Remoting

        /// <summary>
        /// Actual calls into .NET to configure remoting on the client
        /// </summary>
        /// <param name="remotingUrl"></param>
        public static void ConfigureRemoting(string remotingUrl)
        {
            try
            {
                // Location is the file path of the assembly, which the embedded-file routine
                // checks with File.Exists and then loads from.
                var assembly = Assembly.GetAssembly(typeof(SolriVex.PracticeManagement.ApplicationService.Parameters.ParametersManager)).Location;
                ConfigureRemotingUsingEmbeddedFile(assembly, "SolriVex.WindowsService.exe.Config", remotingUrl);
            }
            catch (RemotingException ex)
            {
                throw ex;
            }
            catch (SecurityException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This routine uses the manifest resource to access a config file
        /// </summary>
        /// Link:  https://www.codeproject.com/Articles/1732/Dynamically-set-or-change-client-configuration-fil
        /// <param name="strFullAssemblyName">Full path of the executable, e.g. "Logon.exe" in above example</param>
        /// <param name="strFileNameinManifest">Config file name e.g. "client.hosting.tcp.config.ConfigFileTcp.config" in above example</param>
        /// <param name="strURL">Tcp URI i.e. the service url to use to connect to the exposed service on the server</param>
        private static void ConfigureRemotingUsingEmbeddedFile(string strFullAssemblyName, string strFileNameinManifest, string strURL)
        {
            string strFullFile = ""; Assembly asm;
            try
            {
                // A missing file or a load failure returns without registering anything and
                // without reporting an error.
                if (!File.Exists(strFullAssemblyName)) return;

                asm = Assembly.LoadFrom(strFullAssemblyName);
            }
            catch (System.Exception exc)
            {
                return;
            }
            string[] resnames = asm.GetManifestResourceNames();
            // The names are sorted and each match overwrites the last, so the last match in sorted
            // order is used. The match must start after position 0, so the resource name needs a
            // prefix before the dot, as in "X.SolriVex.WindowsService.exe.Config".
            Array.Sort(resnames);
            foreach (string s in resnames)
            {
                if (s.IndexOf("." + strFileNameinManifest) > 0)
                    strFullFile = s;
            }
            if (strFullFile == "") return;
            StreamReader sr = null;
            Stream stream = null;
            try
            {
                stream = asm.GetManifestResourceStream(strFullFile);
                sr = new StreamReader(stream);
            }
            catch (System.Exception exc)
            {
                if (sr != null) sr.Close();
                if (stream != null) stream.Close();
                return;
            }
            string strConfigFile = "TcpClient.config";
            // Any URL containing "http", including "https", selects HttpClient.config; every other
            // URL uses TcpClient.config.
            if (strURL.IndexOf("http") > -1)
                strConfigFile = "HttpClient.config";
            //
            // configure the client's remoting
            //
            RemotingConfiguration.Configure(HttpRuntime.AppDomainAppPath + @"\bin\" + strConfigFile, false);
            // The embedded config is read line by line. Any exception while parsing a line stops
            // the loop, and types registered up to that point stay registered.
            while (true)
            {
                try
                {
                    string strRemotingLine = sr.ReadLine();
                    if (strRemotingLine == null) break;
                    // Only lines where "<wellknown " starts after position 0, such as indented
                    // lines, are parsed.
                    if (strRemotingLine.IndexOf("<wellknown ") > 0)
                    {
                        int p = strRemotingLine.IndexOf("type=");
                        int p2 = strRemotingLine.IndexOf(",");
                        int p3 = strRemotingLine.IndexOf("\"", p2);
                        // Example line <wellknown type="A.B.Svc, AsmName" ...>: p+6 skips past
                        // type=" and the text runs to the first comma, giving "A.B.Svc". p2+2
                        // skips the comma and one space, and p3 is the next quote, giving
                        // "AsmName". The last dot segment "Svc" makes the object URL strURL +
                        // "/Svc.rem".
                        string strRemoteType = strRemotingLine.Substring(p + 6, p2 - p - 6).Trim();
                        string[] spl = strRemoteType.Split('.');
                        string strRemoteTypeName = spl[spl.Length - 1];
                        string strAssemblyName = strRemotingLine.Substring(p2 + 1 + 1, p3 - p2 - 1 - 1).Trim().Trim('\t');
                        WellKnownClientTypeEntry wellknownclienttypeentry = new WellKnownClientTypeEntry(strRemoteType, strAssemblyName, strURL + "/" + strRemoteTypeName + ".rem");
                        RemotingConfiguration.RegisterWellKnownClientType(wellknownclienttypeentry);
                    }
                }
                catch (System.Exception exc)
                {
                    break;
                }
            }
            sr.Close();
            stream.Close();
            return;
        }
        #endregion

        /// <summary>
        /// The sink calls the factory whenever it needs a token. Every call uses the same captured
        /// LoginTokens instance and service name and gives a five-minute lifetime.
        /// </summary>
        public static void ConfigureLoginTokensForAppService(string serviceName)
        {
            var tokens = new LoginTokens();
            CredentialsClientSink.AppServerLoginTokenFactory = () => tokens.Create(serviceName, TimeSpan.FromMinutes(5));
        }
    }
}
