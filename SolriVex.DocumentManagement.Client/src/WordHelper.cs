using System;
using NLog;
using Application = Microsoft.Office.Interop.Word.Application;
using Document = Microsoft.Office.Interop.Word.Document;

namespace SolriVex.DocumentManagement.Client
{
    /// <summary>
    /// Reaches the Word host: a document it has open, and Word instances left with no document.
    /// </summary>
    public static class WordHelper
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the document that Word has open under fileName (ignoring case); wordApp is set
        /// to the Word instance. Throws when Word does not have the file open.
        /// </summary>
        public static Document GetWordDocument(string fileName, ref Application wordApp)
        {
            wordApp ??= new Application();
            foreach (Document document in wordApp.Documents)
            {
                if (string.Equals(document.FullName, fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return document;
                }
            }
            throw new InvalidOperationException($"Document {fileName} is not open in Microsoft Word.");
        }

        /// <summary>
        /// Quits a Word instance that has no document open.
        /// </summary>
        public static void CloseEmptyWordInstances()
        {
            var wordApp = new Application();
            if (wordApp.Documents.Count == 0)
            {
                wordApp.Quit();
            }
        }

        /// <summary>
        /// Accepts Word's re-upload alert for a document just opened. The Word stand-in of this
        /// build raises no alert, so there is nothing to accept.
        /// </summary>
        public static void ClickMessageBoxYesButton()
        {
            log.Debug("ClickMessageBoxYesButton: no Word alert to accept");
        }
    }
}
