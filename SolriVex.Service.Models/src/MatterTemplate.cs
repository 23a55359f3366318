/*
 * Flat set of matter defaults, mostly codes held as strings, with no validation attributes, so any
 * value, null included, is accepted.
 */
namespace SolriVex.Service.Models
{
    public class MatterTemplate
    {
        public string Client { get; set; }

        public string WorkType { get; set; }

        public string AccountTo { get; set; }

        public string GstExempt { get; set; }

        public string WorkUnit { get; set; }

        public string ContactID { get; set; }

        public string ChgType { get; set; }

        public string Lawyer { get; set; }

        public string MOPCode { get; set; }

        public string Security { get; set; }

        public string TrustBank { get; set; }

        public string Scale { get; set; }

        public string Partner { get; set; }

        public string Paralegal { get; set; }

        public string BillEntity { get; set; }

        public string DefaultBillType { get; set; }

        /// <summary>
        /// Fee and Disbursement are non-nullable, so an unset amount reads as 0 rather than as
        /// missing.
        /// </summary>
        public decimal Fee { get; set; }

        public decimal Disbursement { get; set; }

        public string ClientRef { get; set; }
    }
}
