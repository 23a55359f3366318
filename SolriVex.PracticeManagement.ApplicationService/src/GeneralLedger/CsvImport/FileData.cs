/*
 * Holds one general-ledger CSV row as read by FileDataMap, with LineNo filled by the parser's
 * sequential numbering; ToString renders account, date as dd/MM/yy, currency amount, then the
 * quoted GST description, narrative and reference.
 */
using SolriVex.Common.Enums;
using SolriVex.PracticeManagement.ApplicationService.Helpers.CsvParser;

namespace SolriVex.PracticeManagement.ApplicationService.GeneralLedger.CsvImport
{
    public class FileData : INumeratedLine
    {
        public int LineNo { get; set; }
        public string Account { get; set; }
        public DateTime Date { get; set; }
        public string? Reference { get; set; }
        public string? Description { get; set; }
        public decimal Amount { get; set; }
        public GstStatus GstStatus { get; set; }

        public override string ToString()
        {
            return $"{Account} {Date:dd/MM/yy} {Amount:C} \"{GstStatus.GetDescription()}\" \"{Description}\" \"{Reference}\"";
        }
    }
}
