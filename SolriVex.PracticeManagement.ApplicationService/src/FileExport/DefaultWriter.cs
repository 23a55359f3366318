/*
 * Writes every row of every table in a DataSet as one delimited text line, with no header and no
 * break between tables, and accepts any format and any content.
 */
using System;
using System.Data;
using System.IO;
using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.PracticeManagement.ApplicationService.FileExport
{
    /// <summary>
    /// Default file export writer
    /// </summary>
    public class DefaultWriter : IWriter
    {
        #region IWriter Members

        public bool SupportsAnyFormat { get {return true; } }

        public string SupportedFileFormat { get { return null; } }

        /// <summary>
        /// No check is made on the content; errorReason is left null and the result is true every
        /// time.
        /// </summary>
        public bool CanWrite(DataSet fileContent, out string errorReason)
        {
            errorReason = null;
            return true;
        }

        public void WriteContent(DataSet fileContent, StreamWriter sw, string delimiter)
        {
            foreach (DataTable dt in fileContent.Tables)
            {
                foreach (DataRow row in dt.Rows)
                {
                    String dataLine = "";
                    bool firstColumn = true;

                    foreach (Object col in row.ItemArray)
                    {
                        // Every column but the first is preceded by the delimiter, so empty leading
                        // fields keep the columns aligned.
                        if (firstColumn)
                            dataLine += (col != null ? col.ToString() : null);
                        else
                            dataLine += delimiter + (col != null ? col.ToString() : null);
                        firstColumn = false;
                    }

                    // For a row {7, "abc", DBNull} and delimiter "," the line is "7,abc,", since
                    // DBNull prints as an empty string. Values are not quoted, so a value
                    // containing the delimiter adds a field.
                    sw.WriteLine(dataLine);
                }
            }
        }

        #endregion
    }
}
