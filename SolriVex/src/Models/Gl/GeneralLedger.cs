/*
 * These types model general ledger rows. GeneralLedger maps each property to a glf_ column through
 * DbField and works out its GST status from the stored code. INewGlRecordWithGst exposes read-only
 * fields for a new entry that carries a separate GST amount. GlRecordWithGst implements that
 * interface, and its values are set only through its constructor, so a record cannot change after
 * it is built.
 */
using System;
using SolriVex.Common;
using SolriVex.Common.Enums;

namespace SolriVex.Models.Gl
{
    public class GeneralLedger
    {
        [DbField("glf_id")]
        public int Id { get; set; }
        [DbField("glf_parentId")]
        public int ParentId { get; set; }
        [DbField("glf_acct_no")]
        public string Account { get; set; }
        [DbField("glf_date")]
        public DateTime Date { get; set; }
        [DbField("glf_amount")]
        public decimal Amount { get; set; }
        [DbField("glf_audit_no")]
        public int AuditNo { get; set; }
        [DbField("glf_bank_no")]
        public string BankNo { get; set; }
        [DbField("glf_jrnl_no")]
        public string JournalNo { get; set; }
        [DbField("glf_type")]
        public string TransactionType { get; set; }
        [DbField("glf_ref")]
        public string Reference { get; set; }
        [DbField("glf_nar")]
        public string Description { get; set; }
        [DbField("glf_gst_status")]
        public string GstStatusCode { get; set; }
        /// <summary>
        /// GstStatus is not stored. Each read looks it up again from GstStatusCode through
        /// GstStatuses.GetByCode, so changing the code changes the status.
        /// </summary>
        public GstStatus GstStatus => GstStatuses.GetByCode(GstStatusCode);
        [DbField("glf_ybd")]
        public DateTime YearBeginningDate { get; set; }
        [DbField("glf_pno")]
        public int Period { get; set; }
    }

    /// <summary>
    /// The interface has getters only, so callers that accept it can read a new record but cannot
    /// change it.
    /// </summary>
    public interface INewGlRecordWithGst
    {
        string Account { get; }
        DateTime Date { get; }
        string TransactionType { get; }
        string Reference { get; }
        string Description { get; }
        decimal Amount { get; }
        decimal GstAmount { get; }
        GstStatus GstStatus { get; }
        DateTime YearBeginningDate { get; }
        int Period { get; }
    }

    public class GlRecordWithGst : INewGlRecordWithGst
    {
        public string Account { get; private set; }
        public DateTime Date { get; private set; }
        public string TransactionType { get; private set; }
        public string Reference { get; private set; }
        public string Description { get; private set; }
        public decimal Amount { get; private set; }
        public decimal GstAmount { get; private set; }
        public GstStatus GstStatus { get; private set; }
        public DateTime YearBeginningDate { get; private set; }
        public int Period { get; private set; }

        /// <summary>
        /// The arguments are assigned in the order they are given. Gst fills GstAmount, status
        /// fills GstStatus, and ybd fills YearBeginningDate.
        /// </summary>
        public GlRecordWithGst(string account, DateTime date, string trType, string reference, string desc, decimal amount, decimal gst, GstStatus status, DateTime ybd, int period)
        {
            this.Account = account;
            Date = date;
            TransactionType = trType;
            Reference = reference;
            Description = desc;
            Amount = amount;
            GstAmount = gst;
            GstStatus = status;
            YearBeginningDate = ybd;
            Period = period;
        }
    }
}
