/*
 * Maps single-letter voucher payment codes to payment methods, each with a display description,
 * and resolves a code back to its enum value through `GetCode`.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace SolriVex.Common.Enums
{
    public enum PaymentMethodVoucherType
    {
        [Code("B")]
        [Description("Pay By Due Date")]
        PayByDueDate,

        [Code("D")]
        [Description("Direct bank deposit (bulk)")]
        DirectBankDepositBulk,

        [Code("E")]
        [Description("Direct bank deposit (single item)")]
        DirectBankDepositSingleItem,

        [Code("P")]
        [Description("Already Paid")]
        AlreadyPaid,

        [Code("S")]
        [Description("Pay singly by due date")]
        PaySinglyByDueDate,

        [Code("X")]
        [Description("Pre-paid direct deposit")]
        PrePaidDirectDeposit,

        [Code("Y")]
        [Description("Pay now (print cheque)")]
        PayNowPrintCheque
    }

    public static class PaymentMethodVoucherTypes
    {
        public static PaymentMethodVoucherType GetByCode(string code)
        {
            // Matching is exact and case-sensitive. An unmatched or null code falls back to the
            // zero value, which is `PayByDueDate`.
            return Enum
                .GetValues(typeof(PaymentMethodVoucherType))
                .Cast<PaymentMethodVoucherType>()
                .FirstOrDefault(e => e.GetCode() == code);
        }
    }
}
