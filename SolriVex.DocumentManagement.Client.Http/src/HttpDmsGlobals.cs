#define REDESIGN_V1

using SolriVex.PracticeManagement.DataSets.Classes;
using System.Security.Cryptography.X509Certificates;

namespace SolriVex.DocumentManagement.Client.Http
{
    /// <summary>
    /// Because the DMS client is part of a .NET dll* we want it to work under different applications.
    /// e.g. LM_PM and LM_PM over web.
    /// So we use this class to setup different configuration values.
    /// </summary>
    public class HttpDmsGlobals
    {
        public string ReadOnlyPath { get; set; }
        public string CheckoutPath { get; set; }
        public string DefaultServer { get; set; }
        public string DocumentTemplatesServer { get; set; }

#if REDESIGN_V1
        public string FormsEditPath { get; set; }
        public string DocumentTemplatesEditPath { get; set; }

        public string FormsReadOnlyPath { get; set; }
        public string DocumentTemplatesReadOnlyPath { get; set; }
#endif

        public string DownloadProgressDir => System.IO.Path.Combine(this.ReadOnlyPath, "DownloadProgress");

        public string GetFolioCheckOutDir(int folioId)
        {
            return System.IO.Path.Combine(CheckoutPath, FolioHelper.GetFolioSubDir(folioId));
        }

        public string GetFolioReadOnlyDownloadDir(int folioId)
        {
            return System.IO.Path.Combine(ReadOnlyPath, FolioHelper.GetFolioSubDir(folioId));
        }
    }
}
