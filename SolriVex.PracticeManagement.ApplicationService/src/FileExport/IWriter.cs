/*
 * Contract for exporters: whether any format is supported, the supported format, a check that
 * returns a reason, and writing a DataSet with a delimiter.
 */
using System.IO;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.PracticeManagement.ApplicationService.FileExport
{
    public interface IWriter
    {
        bool SupportsAnyFormat { get; }
        string SupportedFileFormat { get; }
        bool CanWrite(System.Data.DataSet fileContent, out string errorReason);
        void WriteContent(System.Data.DataSet fileContent, StreamWriter streamWriter, string delimiter);
    }
}
