/*
 * Describes one CSV import failure: the row number, the raw record text and the error message.
 */
using System.ComponentModel;

namespace SolriVex.PracticeManagement.ApplicationService.Helpers.CsvParser
{
    public class CsvImportError
    {
        [Description("Line No")]
        public int LineNo { get; set; }
        [Description("Record Details")]
        public string Record { get; set; }
        public string Error { get; set; }
    }
}
