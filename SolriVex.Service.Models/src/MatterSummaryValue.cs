/*
 * Plain carrier of a label and value with its variable, group and sequence; nothing is validated.
 */
namespace SolriVex.Service.Models
{
    public class MatterSummaryValue
    {
        public string Variable { get; set; }

        public string Group { get; set; }

        public int Sequence { get; set; }

        public string Label { get; set; }

        public string Value { get; set; }
    }
}
