/*
 * Lists the kinds of allocation, each tagged with a short code, and most also with a display
 * description. It also provides fixed subsets of these kinds for receipts, vouchers and internal
 * trust postings, and a lookup from a stored code back to an enum value. The lookup reads the
 * codes through the `GetCode` extension in Extensions.cs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SolriVex.Common.Enums
{
    public enum AllocationType
    {
        [Code("T")]
        [Description("General")]
        General,

        [Code("L")]
        [Description("Law Society Deposit")]
        LawSocietyDeposit,

        [Code("TP")]
        [Description("Investment Principal")]
        InvestmentPrincipal,

        [Code("TI")]
        [Description("Investment Interest")]
        InvestmentInterest,

        [Code("M")]
        [Description("Matter: General")]
        MatterGeneral,

        [Code("C")]
        [Description("Matter: Costing")]
        MatterCosting,

        [Code("G")]
        [Description("Non-Matter G/L Account")]
        GlAccount,

        /// <summary>
        /// The internal members reuse the codes "TP" and "TI" and have no `Description`, so
        /// `GetDescription` returns their member names, for example
        /// "InvestmentPrincipalWithdrawalInternal".
        /// </summary>
        [Code("TP")]
        InvestmentPrincipalWithdrawalInternal,

        [Code("TI")]
        InvestmentInterestWithdrawalInternal,

        [Code("TT")]
        InvestmentTaxWithholdInternal,

        [Code("TC")]
        InvestmentCommissionWithholdInternal
    }

    public static class AllocationTypes
    {
        /// <summary>
        /// Each of these properties builds a new array on every access, so a caller that casts and
        /// changes the result does not affect later callers.
        /// </summary>
        public static IEnumerable<AllocationType> ReceiptTrustBankAllocations => new[]
            {
                AllocationType.General,
                AllocationType.LawSocietyDeposit,
                AllocationType.InvestmentPrincipal,
                AllocationType.InvestmentInterest
            };

        public static IEnumerable<AllocationType> ReceiptAllocations => new[]
            {
                AllocationType.MatterGeneral,
                AllocationType.MatterCosting,
                AllocationType.GlAccount
            };

        public static IEnumerable<AllocationType> VoucherTrustBankAllocations => new[]
            {
                AllocationType.General,
                AllocationType.LawSocietyDeposit,
                AllocationType.InvestmentPrincipal
            };

        public static IEnumerable<AllocationType> VoucherAllocations => new[]
            {
                AllocationType.MatterGeneral,
                AllocationType.GlAccount
            };

        public static IEnumerable<AllocationType> InternalTrustAllocations => new[]
            {
                AllocationType.InvestmentPrincipalWithdrawalInternal,
                AllocationType.InvestmentInterestWithdrawalInternal,
                AllocationType.InvestmentTaxWithholdInternal,
                AllocationType.InvestmentCommissionWithholdInternal
            };

        /// <summary>
        /// Scans the values in declaration order and returns the first whose code matches exactly
        /// (case-sensitive). "TP" therefore gives `InvestmentPrincipal`, never
        /// `InvestmentPrincipalWithdrawalInternal`. An unknown or null code gives
        /// `default(AllocationType)`, which is `General`.
        /// </summary>
        public static AllocationType GetByCode(string code)
        {
            return Enum.GetValues(typeof(AllocationType)).Cast<AllocationType>().FirstOrDefault(e => e.GetCode() == code);
        }
    }
}
