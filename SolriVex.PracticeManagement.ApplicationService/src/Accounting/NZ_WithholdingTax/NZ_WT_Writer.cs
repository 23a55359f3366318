/*
 * Base for NZ withholding-tax file writers under the IWriter export contract, each tied to one
 * declared format. CanWrite rejects a dataset whenever _utils reports errors, and WriteContent
 * asserts the same. WriteContent then writes one header followed by the certificates. Subclasses
 * supply the actual layouts through three abstract methods.
 */
using System;
using System.IO;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.FileExport;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.PracticeManagement.ApplicationService.Accounting.NZ_WithholdingTax;

public abstract class NZ_WT_Writer : IWriter
{
    protected readonly NZ_WT_Utils _utils;

    protected NZ_WT_Writer(string supportedFileFormat, NZ_WT_Utils utils)
    {
        _utils = utils;
        SupportedFileFormat = supportedFileFormat;
    }

    public bool SupportsAnyFormat => false;
    public string SupportedFileFormat { get; }

    public bool CanWrite(System.Data.DataSet fileContent, out string errorReason)
    {
        if (_utils.ErrorsExist((NZ_WT_DataSet)fileContent))
        {
            errorReason = "Certificate data errors are present, please correct those before saving to file.";
            return false;
        }

        errorReason = null;
        return true;
    }

    /// <summary>
    /// The delimiter is ignored. The cast throws unless the dataset is an NZ_WT_DataSet.
    /// </summary>
    public void WriteContent(System.Data.DataSet fileContent, StreamWriter streamWriter, string delimiter)
    {
        WriteContent((NZ_WT_DataSet)fileContent, streamWriter);
    }

    public void WriteContent(NZ_WT_DataSet data, StreamWriter streamWriter)
    {
        System.Diagnostics.Trace.Assert(!_utils.ErrorsExist(data), "Export should not be called if there are any errors");

        // Datasets from the report generator keep only one header table, so this null test picks
        // the layout. Single needs exactly one header row.
        if (data.Header_Information_Original != null)
        {
            WriteHeaderOriginal(data.Header_Information_Original.Single(), streamWriter);
        }
        else
        {
            WriteHeaderNew(data.Header_Information_New.Single(), streamWriter);
        }
        WriteCertificates(data, streamWriter);
    }

    protected abstract void WriteHeaderOriginal(NZ_WT_DataSet.Header_Information_OriginalRow headerInformationRow, StreamWriter streamWriter);
    protected abstract void WriteHeaderNew(NZ_WT_DataSet.Header_Information_NewRow headerInformationRow, StreamWriter streamWriter);
    protected abstract void WriteCertificates(NZ_WT_DataSet data, StreamWriter streamWriter);
}
