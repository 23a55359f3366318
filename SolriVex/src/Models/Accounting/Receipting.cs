/*
 * These serializable data shapes cover bank balances, receipts and payment vouchers. Most
 * properties carry a DbField attribute naming the column they map to, and each class uses its own
 * column prefix: csr_, cstd_, payd_ and csp_. A Receipt holds its ReceiptAllocation lines, and a
 * PaymentVoucher holds its VoucherAllocation lines, in list properties that have no DbField
 * attribute. BankBalanceDetails works out which of its two balances applies from its Type, and
 * decides from that balance whether the bank is overdrawn.
 */
using System;
using System.Collections.Generic;
using SolriVex.Common;

namespace SolriVex.Models.Accounting
{
    [System.Serializable]
    public class BankBalanceDetails
    {
        public string BankNo { get; set; }
        public string BankTitle { get; set; }
        public Types Type { get; set; }
        public decimal BalanceOnCashBasis { get; set; }
        public decimal BalanceOnAccrualBasis { get; set; }
        /// <summary>
        /// General banks report the accrual balance, and Trust banks (any value other than General)
        /// report the cash balance. For example, a Trust bank with cash -50 and accrual 200 yields
        /// -50.
        /// </summary>
        public decimal BankBalaceForCurrentBankType => Type == Types.General ? BalanceOnAccrualBasis : BalanceOnCashBasis;
        /// <summary>
        /// The check is strictly below zero, so a balance of exactly zero is not overdrawn. The
        /// balance is chosen by Type, so the same figures can be overdrawn for one type and not for
        /// the other.
        /// </summary>
        public bool IsOverdrawn => BankBalaceForCurrentBankType < decimal.Zero;
        public enum Types
        {
            General = 0,
            Trust = 1
        }
    }

    [System.Serializable]
    public class Receipt
    {
        [DbField("csr_id")]
        public int Id { get; set; }
        [DbField("csr_rec_no")]
        public int ReceiptTransNo { get; set; }
        [DbField("csr_prec_no")]
        public int ReceiptNo { get; set; }
        [DbField("csr_amount")]
        public decimal Amount { get; set; }
        [DbField("csr_bank_no")]
        public string BankNo { get; set; }
        [DbField("csr_client")]
        public string EntityId { get; set; }
        [DbField("csr_date")]
        public DateTime ReceviedDate { get; set; }
        [DbField("csr_cl_date")]
        public DateTime ClearanceDate { get; set; }
        [DbField("csr_audit_no")]
        public int AuditNo { get; set; }
        [DbField("csr_act_usr")]
        public string CurrentUser { get; set; }
        /// <summary>
        /// Allocations has no DbField attribute, unlike the column-mapped properties above it, and
        /// it stays null unless something assigns it.
        /// </summary>
        public List<ReceiptAllocation> Allocations { get; set; }
    }

    [System.Serializable]
    public class ReceiptAllocation
    {
        [DbField("cstd_id")]
        public int Id { get; set; }
        [DbField("cstd_bank_no")]
        public string BankNo { get; set; }
        [DbField("cstd_rec_no")]
        public int TransactionNo { get; set; }
        [DbField("cstd_date")]
        public DateTime ReceviedDate { get; set; }
        [DbField("cstd_gl_acct")]
        public string GlAccount { get; set; }
        [DbField("cstd_amount")]
        public decimal Amount { get; set; }
        [DbField("cstd_details")]
        public string Details { get; set; }
        /// <summary>
        /// MatterNo is nullable, so an allocation can exist without a matter number.
        /// </summary>
        [DbField("cstd_matter")]
        public int? MatterNo { get; set; }
        [DbField("cstd_fund_no")]
        public string MatterTrustFundName { get; set; }
        [DbField("cstd_audit_no")]
        public int AuditNo { get; set; }
    }

    [System.Serializable]
    public class VoucherAllocation
    {
        /// <summary>
        /// AmountInclGst already includes GST, and Gst holds the GST part of that amount
        /// separately.
        /// </summary>
        [DbField("payd_amount")]
        public decimal AmountInclGst { get; set; }
        [DbField("payd_gst_paid")]
        public decimal Gst { get; set; }
        [DbField("payd_matter")]
        public int? MatterNo { get; set; }
        [DbField("payd_fund_no")]
        public string MatterTrustFundName { get; set; }
        [DbField("payd_gl_acct")]
        public string GlAccount { get; set; }
        [DbField("payd_details")]
        public string Description { get; set; }
    }

    [System.Serializable]
    public class PaymentVoucher
    {
        /// <summary>
        /// VoucherId is nullable, so a voucher can be built before it has an id.
        /// </summary>
        [DbField("csp_voucher")]
        public int? VoucherId { get; set; }
        [DbField("csp_chq_no")]
        public int ChequeNo { get; set; }
        [DbField("csp_amount")]
        public decimal AmountInclGst { get; set; }
        [DbField("csp_gst_paid")]
        public decimal Gst { get; set; }
        [DbField("csp_bank_no")]
        public string Bank { get; set; }
        [DbField("csp_details")]
        public string Description { get; set; }
        [DbField("csp_abn")]
        public string Abn { get; set; }
        [DbField("csp_tax_file_no")]
        public string Tfn { get; set; }
        [DbField("csp_act_usr")]
        public string CurrentUser { get; set; }
        /// <summary>
        /// A cheque number of 0 means the voucher is unpaid, and any other value, including a
        /// negative one, counts as paid.
        /// </summary>
        public bool IsPaid => ChequeNo != 0;
        public List<VoucherAllocation> Allocations { get; set; }
    }
}
