using System.Collections.Generic;

namespace PDFLibrary
{
    /// <summary>
    /// A struct to store all the different variables we use while processing a form template
    /// </summary>
    public struct FormProperties
    {
        /// <summary>
        /// Collection of static values to merge into the form template
        /// </summary>
        public Dictionary<string, string> staticMergeFields;
        /// <summary>
        /// Filename of the form template
        /// </summary>
        public string fileName;
        /// <summary>
        /// Metadata title of the form template
        /// </summary>
        public string title;
        /// <summary>
        /// Metadata author of the form template
        /// </summary>
        public string author;
        /// <summary>
        /// Metadata subject of the form template
        /// </summary>
        public string subject;
        /// <summary>
        /// Predefined error text to be used
        /// </summary>
        public string errorText;

        /// <summary>
        /// Object construtor function - populates filename and initialises static merge fields collection and error text string
        /// </summary>
        /// <param name="inputFileName">Filename of the form template</param>
        public FormProperties(string inputFileName)
        {
            // This is a struct, so default(FormProperties) would leave the dictionary null and the
            // strings null. This constructor makes the merge fields an empty dictionary.
            this.staticMergeFields = new Dictionary<string, string>();
            this.fileName = inputFileName;
            // Metadata and error text start as empty strings, so they are never null after
            // construction.
            this.title = "";
            this.author = "";
            this.subject = "";
            this.errorText = "";
        }
    }
}
