/*
 * Describes one general-ledger row ready to post, built from a parsed FileData plus values the
 * caller supplies: transaction type, account description, a gst value, year start and period. The
 * GST portion is worked out once in the constructor, while the GST status caption is recomputed on
 * every read from the stored _isNzl flag. Properties carry Description attributes holding caption
 * text; Date and Period have none.
 */
using System.ComponentModel;
using SolriVex.Common;
using SolriVex.Common.Enums;
using SolriVex.Models.Gl;

namespace SolriVex.PracticeManagement.ApplicationService.GeneralLedger.CsvImport
{
    public class ProcessedResultData: INewGlRecordWithGst
    {
        /// <summary>
        /// Set only by the full constructor; the parameterless one leaves it false, so
        /// GstStatusType then calls GetDescription with false.
        /// </summary>
        private readonly bool _isNzl;

        [Description("Line No")]
        public int LineNo { get; set; }
        [Description("Type")]
        public string TransactionType { get; set; }
        [Description("Journal No")]
        public string JournalNo { get; set; }
        [Description("Account No")]
        public string Account { get; set; }
        [Description("Account Description")]
        public string AccountDescription { get; set; }
        public DateTime Date { get; set; }
        [Description("Amount")]
        public decimal Amount { get; set; }
        [Description("GST")]
        public decimal GstAmount { get; set; }
        [Description("GST Status")]
        public string GstStatusType => GstStatus.GetDescription(_isNzl);
        [ReadOnly(false)]
        public GstStatus GstStatus { get; set; }
        [Description("Ref No")]
        public string? Reference { get; set; }
        [Description("Narrative")]
        public string? Description { get; set; }
        [Description("Year Start")]
        public DateTime YearBeginningDate { get; set; }
        public int Period { get; set; }

        public ProcessedResultData()
        {
            
        }

        public ProcessedResultData(FileData csvRecord, string jrnl, string accDesc, decimal gst, 
            DateTime yearBeginningDate, int period, bool isNzl)
        {
            LineNo = csvRecord.LineNo;
            TransactionType = jrnl;
            Account = csvRecord.Account;
            AccountDescription = accDesc;

            Date = csvRecord.Date;
            Amount = csvRecord.Amount;
            // Amount must already be assigned because this reads it; GST-free statuses get zero,
            // and any other status passes Amount and gst to GetGstFromAmountInclGst.
            GstAmount = csvRecord.GstStatus.IsGstFree()
                ? decimal.Zero
                : SolriVex.Common.GlobalParameters.Gst.GetGstFromAmountInclGst(Amount, gst);

            _isNzl = isNzl;
            GstStatus = csvRecord.GstStatus;
            Reference = csvRecord.Reference;
            Description = csvRecord.Description;

            YearBeginningDate = yearBeginningDate;
            Period = period;
        }
    }
}
