using System.Collections.Generic;
using System.Data;

namespace PDFLibrary
{
    /// <summary>
    /// Object that holds information about the form template being populated, it includes a collection for static mergefields,
    /// a dataset for dynamic mergefields (ie tables) and the filenames of the existing form template and what it should be saved as
    /// </summary>
    public struct MergeInput
    {
        /// <summary>
        /// The name of the form to use as the form template
        /// </summary>
        public string templateFileName;
        /// <summary>
        /// The name to save the output as
        /// </summary>
        public string outputFileName;
        /// <summary>
        /// Collection populated with static values to populate the form template
        /// </summary>
        public Dictionary<string, string> staticMergeFields;
        /// <summary>
        /// A dataset of tables to be merged into form template - used for dynamic mergefields
        /// </summary>
        public DataSet tableMergeFields;

        /// <summary>
        /// Object constructor function that takes two parameters - filenames of the form template and the output file
        /// It initialises the static mergefield collection and the dataset of dynamic mergefields.
        /// </summary>
        /// <param name="templateFileName">The name of the template to use when creating the document</param>
        /// <param name="outputFileName">The name of the file the document should be saved as</param>
        public MergeInput(string templateFileName, string outputFileName)
        {
            // This is a struct, so copies share the same dictionary and DataSet references.
            // Changes made through one copy show up in the others.
            this.templateFileName = templateFileName;
            this.outputFileName = outputFileName;
            // Both collections start empty rather than null. A default(MergeInput) would leave
            // them null.
            this.staticMergeFields = new Dictionary<string, string>();
            this.tableMergeFields = new DataSet();
        }
    }
}
