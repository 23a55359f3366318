namespace PDFLibrary
{
    /// <summary>
    /// Object to hold information of files being combined
    /// </summary>
    public class CombineInput
    {
        /// <summary>
        /// String filename of the file that will be processed
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// String name of the Index item to be included in the index table
        /// </summary>
        public string IndexName { get; set; }
        /// <summary>
        /// String name of the type of document - ie 'Claim' or 'Plan File Note'
        /// </summary>
        public string IndexParentName { get; set; }
        /// <summary>
        /// ID that identifies the Index item associating it with a form the user sees
        /// </summary>
        public string ReferenceId { get; set; }

        /// <summary>
        /// Object constructor
        /// </summary>
        public CombineInput() { }

        /// <summary>
        /// Constructor that takes input parameters
        /// </summary>
        /// <param name="fileName">The filename of the file that will be processed</param>
        /// <param name="indexName">String name of the Index item to be included in the index table</param>
        /// <param name="indexParentName">String name of the type of document - ie 'Claim' or 'Plan File Note'</param>
        /// <param name="referenceId">ID that identifies the Index item associating it with a form the user sees</param>
        public CombineInput(string fileName, string indexName, string indexParentName = "", string referenceId = "")
        {
            // The optional parent name and reference id default to empty strings rather than null,
            // so callers that only pass a file and index name still get non-null values copied
            // into the results.
            this.FileName = fileName;
            this.IndexName = indexName;
            this.IndexParentName = indexParentName;
            this.ReferenceId = referenceId;
        }
    }
}
