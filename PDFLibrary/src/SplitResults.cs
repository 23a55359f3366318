using System.Collections.Generic;

namespace PDFLibrary
{
    /// <summary>
    /// Struct to store the results of the split process
    /// </summary>
    public struct SplitResults
    {
        /// <summary>
        /// A list of information about the process - was files created ok?
        /// </summary>
        public List<SplitResult> results;
        /// <summary>
        /// String containing the filename of the file(s) being produced
        /// </summary>
        public string fileName;

        /// <summary>
        /// Object constructor - populates the variables
        /// </summary>
        /// <param name="inputFileName">String name of the file to be split</param>
        /// <param name="files">List of SplitResult objects storing information about the process</param>
        public SplitResults(string inputFileName, List<SplitInput> files)
        {
            // One result value is set up before the loop and refilled for each input file. The
            // fields are rewritten on every pass before it is added.
            SplitResult result = new SplitResult();
            List<SplitResult> localResults = new List<SplitResult>();
            this.fileName = inputFileName;
            // A null files list throws here. An empty list gives an empty results list, not null.
            foreach (SplitInput file in files)
            {
                result.fileName = file.fileName;
                // Each file is recorded as not created until the split step marks it.
                result.created = false;

                localResults.Add(result);
            }
            this.results = localResults;
        }
    }
}
