/*
 * Holds one task-management CSV row that sets a matter attribute; AttributeFieldId is derived by
 * FileDataMap from the attribute name column rather than read from a column of its own.
 */
using SolriVex.PracticeManagement.ApplicationService.Helpers.CsvParser;

namespace SolriVex.PracticeManagement.ApplicationService.TaskManagement.CsvImport
{
    public class FileData: INumeratedLine
    {
        public int LineNo { get; set; }
        public int MatterNo { get; set; }
        public string AttributeName { get; set; }
        public string AttributeValue { get; set; }
        public string AttributeFieldId { get; set; }

        public override string ToString()
        {
            return $"{MatterNo} {AttributeName} {AttributeValue}";
        }
    }
}
