namespace SolriVex.Web
{
    /// <summary>
    /// The MIME type of a file name, as the sites send downloads (handed on to System.Web.MimeMapping).
    /// </summary>
    public static class MimeMapping
    {
        public static string GetMimeMapping(string fileName)
        {
            return System.Web.MimeMapping.GetMimeMapping(fileName);
        }
    }
}
