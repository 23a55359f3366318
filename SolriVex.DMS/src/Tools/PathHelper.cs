using SolriVex.DocumentManagement;
using SolriVex.DocumentManagement.Helpers;

namespace SolriVex.DMS.Tools
{
    /// <summary>
    /// Checks stored folio paths against the configured database.
    /// </summary>
    public class PathHelper
    {
        /// <summary>
        /// Docs folder test.
        /// </summary>
        /// <param name="folioFilePath">Folio path.</param>
        /// <param name="folioStatus">Folio Status.</param>
        /// <returns>Whether or not if folio is for this database.</returns>
        public static bool IsFolioPathForThisDatabase(string folioFilePath, string folioStatus)
        {
            // The comparisons are case-insensitive by upper-casing both sides; the docs directory
            // gets a trailing separator so a sibling folder with a longer name does not match as a
            // prefix.
            var separator = System.IO.Path.DirectorySeparatorChar.ToString();
            var docsDir = DmsConfig.DocsDirectory.ToUpper();
            var dbNameBacklashes = string.Format("{1}{0}{1}", DmsConfig.DatabaseName.ToUpper(), separator);

            if (!docsDir.EndsWith(separator)) {
                docsDir = docsDir + separator;
            }

            folioFilePath = folioFilePath.ToUpper();

            // ReSharper disable RedundantIfElseBlock
            if (folioFilePath.StartsWith(docsDir)) {
                // Good - if it's in the docsDir it will also be this database.
                return true;
            } else if (folioStatus.ToUpper() == "A" && folioFilePath.Contains(dbNameBacklashes)) {
                // Good - since the [dbname] folder is still in the path.
                return true;
            } else {
                // No good!
                return false;
            }
            // ReSharper restore RedundantIfElseBlock
        }

        /// <summary>
        /// Error message for invalid database attachment.
        /// </summary>
        /// <param name="folioId">The folio identifier.</param>
        /// <returns>The error message.</returns>
        public static string FormatInvalidDatabaseErrorMessage(int folioId) {
            return string.Format(
                "Folio attachment {0} was not created with this database. The storage record may have been restored from another database, e.g. Training or Development.",
                folioId
            );
        }
 
    }
}
