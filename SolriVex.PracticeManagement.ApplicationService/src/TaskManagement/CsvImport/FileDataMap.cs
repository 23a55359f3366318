/*
 * Maps matter number, attribute name and attribute value by position.
 */
using CsvHelper.Configuration;

namespace SolriVex.PracticeManagement.ApplicationService.TaskManagement.CsvImport
{
    public sealed class FileDataMap : CsvClassMap<FileData>
    {
        public FileDataMap()
        {
            Map(m => m.MatterNo).Index(0);
            Map(m => m.AttributeName).Index(1);
            Map(m => m.AttributeValue).Index(2);
            // AttributeFieldId is the attribute-name column up to its first colon, e.g.
            // "Status:Open" gives "Status"; a name without a colon is kept whole.
            Map(m => m.AttributeFieldId).ConvertUsing(row =>
            {
                var field = row.GetField(1);
                return !field.Contains(":") ? field : field.Substring(0, field.IndexOf(':'));
            });
        }
    }
}
