/*
 * Describes one processed matter-attribute row, pairing the parsed FileData with descriptions and
 * a numeric attribute id supplied by the caller. The constructor sets neither Remarks nor
 * MatterAttributeId, and the parameterless constructor sets nothing.
 */
using System.ComponentModel;

namespace SolriVex.PracticeManagement.ApplicationService.TaskManagement.CsvImport
{
    public class ProcessedResultData
    {
        [Description("Line No")]
        public int LineNo { get; set; }
        [Description("Matter No")]
        public int MatterNo { get; set; }
        [Description("Matter Description")]
        public string? MatterDescription { get; set; }
        [Description("Attribute Name")]
        public string AttributeName { get; set; }
        [Description("Attribute Description")]
        public string AttributeDescription { get; set; }
        [Description("Attribute Value")]
        public string AttributeValue { get; set; }
        public string? Remarks { get; set; }
        [Description("Attribute Variable")]
        public string AttributeVariable { get; set; }
        [Description("Attribute Id")]
        public int AttributeId { get; set; }
        [Description("Matter Attribute Id")]
        public int MatterAttributeId { get; set; }

        public ProcessedResultData()
        {
            
        }

        public ProcessedResultData(FileData csvRecord, string? matterDescription, string attributeDescription, int attributeFieldId)
        {
            LineNo = csvRecord.LineNo;
            MatterNo = csvRecord.MatterNo;
            MatterDescription = matterDescription;
            AttributeName = csvRecord.AttributeName;
            AttributeDescription = attributeDescription;
            AttributeValue = csvRecord.AttributeValue;
            // AttributeVariable keeps the colon-stripped text taken from the file, whereas
            // AttributeId takes the numeric id passed in, even though that parameter is named
            // attributeFieldId.
            AttributeVariable = csvRecord.AttributeFieldId;
            AttributeId = attributeFieldId;
        }
    }
}
