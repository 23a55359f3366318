using System.Collections.Generic;

namespace PDFLibrary
{
    /// <summary>
    /// An object designed to hold the results of a form being built,
    /// it includes a list of results as well as any errors that have been
    /// detected for each form template we want to merge
    /// </summary>
    public struct MergeResults
    {
        /// <summary>
        /// The name of the file to save the results to
        /// </summary>
        public string outputFileName;
        /// <summary>
        /// The results of merge processes
        /// </summary>
        public List<MergeResult> results;
        /// <summary>
        /// has the merge process been completed successfully?
        /// </summary>
        public bool merged;

        /// <summary>
        /// Constructor function for setting properties of object
        /// </summary>
        /// <param name="outputFileName">The filename of the file to save the results to</param>
        public MergeResults(string outputFileName)
        {
            // merged starts as true, so the outcome counts as successful until a later step sets
            // it to false.
            this.outputFileName = outputFileName;
            // The results list starts empty and is filled with one entry per merge step.
            this.results = new List<MergeResult>();
            this.merged = true;
        }
    }
}
