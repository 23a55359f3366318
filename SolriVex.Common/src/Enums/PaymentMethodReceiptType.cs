/*
 * Maps single-letter receipt payment codes to payment methods, each with a display description. A
 * code is turned back into an enum value by comparing it with each member's `GetCode` result.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace SolriVex.Common.Enums
{
    public enum PaymentMethodReceiptType
    {
        [Code("C")]
        [Description("Cash")]
        Cash,

        [Code("Q")]
        [Description("Cheque")]
        Cheque,

        [Code("B")]
        [Description("Bank Cheque")]
        BankCheque,

        [Code("M")]
        [Description("Money Order")]
        MoneyOrder,

        [Code("R")]
        [Description("Credit Card")]
        CreditCard,

        [Code("T")]
        [Description("Direct Deposit")]
        DirectDeposit,

        [Code("D")]
        [Description("Direct Deposit Authority")]
        DirectDepositAuthority,

        [Code("E")]
        [Description("EFTPOS")]
        Eftpos,

        [Code("G")]
        [Description("Telegraphic Transfer")]
        TelegraphicTransfer
    }

    public static class PaymentMethodReceiptTypes
    {
        public static PaymentMethodReceiptType GetByCode(string code)
        {
            // Matching is exact and case-sensitive, so "c" does not match `Cash`. An unknown or
            // null code returns the zero value, which is `Cash`.
            return Enum
                .GetValues(typeof(PaymentMethodReceiptType))
                .Cast<PaymentMethodReceiptType>()
                .FirstOrDefault(e => e.GetCode() == code);
        }
    }
}
