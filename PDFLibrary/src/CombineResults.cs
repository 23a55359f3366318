using System;
using System.Collections.Generic;

namespace PDFLibrary
{
    /// <summary>
    /// Object for use when storing results of combining files - so we know what worked and what fell over
    /// </summary>
    public class CombineResults
    {
        /// <summary>
        /// List of additional attributes of the combine results (ie - were the files inserted?)
        /// </summary>
        public List<CombineResult> Results { get; set; }
        /// <summary>
        /// Name of the file we'll be combining information into
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Constructor of the object - populates the FileName string, initilaises the results to a blank list then adds in the cover sheet, the files being combined
        /// and the final sheet if it's present
        /// </summary>
        /// <param name="outputFileName">The name of the new file</param>
        /// <param name="files">The list of files to combine</param>
        /// <param name="coversheetFileName">The filename of the file to be used as a cover sheet</param>
        /// <param name="finalSheetFileName">The filename of the file to be used as a final sheet</param>
        public CombineResults(string outputFileName, List<CombineInput> files, string coversheetFileName = "", string finalSheetFileName = "")
        {
            // The list is filled in output order: cover sheet first, then each input file in the
            // order given, then the final sheet. Entry positions follow that order, not the order
            // of the files list alone.
            Results = new List<CombineResult>();
            FileName = outputFileName;
            // Only an exact empty string skips the cover sheet; a null name still adds an entry
            // with a null FileName.
            if (coversheetFileName != "")
            {
                CombineResult result = new CombineResult
                {
                    FileName = coversheetFileName,
                    FileInserted = false,
                    ReferenceId = ""
                };
                Results.Add(result);
            }
            // A null files list throws here. An empty list leaves only the cover and final sheet
            // entries, if any.
            foreach (CombineInput file in files)
            {
                // Every entry starts as not inserted, with PageCount 0 and no Exception, until the
                // combine step updates it.
                CombineResult result = new CombineResult
                {
                    FileName = file.FileName,
                    FileInserted = false,
                    ReferenceId = file.ReferenceId
                };
                Results.Add(result);
            }
            // As with the cover sheet, only an empty string leaves out the final sheet entry.
            if (finalSheetFileName != "")
            {
                CombineResult result = new CombineResult
                {
                    FileName = finalSheetFileName,
                    FileInserted = false,
                    ReferenceId = ""
                };
                Results.Add(result);
            }
        }
    }

    /// <summary>
    /// Object for storing information about different stages of the combine process
    /// </summary>
    public class CombineResult
    {
        /// <summary>
        /// The filename of the file being processed (or not processed)
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Boolean value that is updated in relation to whether the file is inserted properly or not
        /// </summary>
        public bool FileInserted { get; set; }
        /// <summary>
        /// The total number of pages in the file we're combining
        /// </summary>
        public int PageCount { get; set; }
        /// <summary>
        /// The string Id value that associates an index item to a particular form
        /// </summary>
        public string ReferenceId { get; set; }
        /// <summary>
        /// Holds any exceptions raised by the combinePDF process
        /// </summary>
        public Exception Exception { get; set; }
    }
}
