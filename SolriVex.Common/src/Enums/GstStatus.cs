/*
 * Lists the GST treatments with codes, descriptions and NZ wording for the zero-rated cases. It
 * also groups them into income, expense, taxable and GST-free sets, and the `Is…` extension
 * methods test membership in those sets. `NoGst` counts as GST-free but belongs to neither the
 * income set nor the expense set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SolriVex.Common.Enums
{
    public enum GstStatus
    {
        [Code("TI")]
        [Description("Taxable Income")]
        IncomeTaxable,

        [Code("FI")]
        [Description("GST Free Income")]
        [NzDescription("Zero-rated Income")]
        IncomeGstFree,

        [Code("TE")]
        [Description("Taxable Expense")]
        ExpenseTaxable,

        [Code("FE")]
        [Description("GST Free Expense")]
        [NzDescription("Zero-rated Expense")]
        ExpenseGstFree,

        [Code("N")]
        [Description("No GST")]
        NoGst
    }

    public static class GstStatuses
    {
        public static IEnumerable<GstStatus> IncomeStatuses => new[]
            {
                GstStatus.IncomeTaxable,
                GstStatus.IncomeGstFree
            };

        public static IEnumerable<GstStatus> ExpenseStatuses => new[]
            {
                GstStatus.ExpenseTaxable,
                GstStatus.ExpenseGstFree
            };

        public static IEnumerable<GstStatus> TaxableStatuses => new[]
            {
                GstStatus.IncomeTaxable,
                GstStatus.ExpenseTaxable
            };

        /// <summary>
        /// `IsGstFree` depends on `NoGst` being listed here, so `NoGst.IsGstFree()` is true while
        /// `NoGst.IsTaxable()` and `NoGst.IsExpense()` are both false.
        /// </summary>
        public static IEnumerable<GstStatus> GstFreeStatuses => new[]
            {
                GstStatus.IncomeGstFree,
                GstStatus.ExpenseGstFree,
                GstStatus.NoGst
            };

        /// <summary>
        /// Does an exact, case-sensitive match in declaration order; an unknown or null code
        /// returns `IncomeTaxable`, the zero value.
        /// </summary>
        public static GstStatus GetByCode(string code)
        {
            return Enum.GetValues(typeof(GstStatus)).Cast<GstStatus>().FirstOrDefault(e => e.GetCode() == code);
        }

        public static bool IsGstFree(this GstStatus status)
        {
            // Each call builds the set afresh and does a linear search through at most three
            // items.
            return GstFreeStatuses.Contains(status);
        }

        public static bool IsTaxable(this GstStatus status)
        {
            return TaxableStatuses.Contains(status);
        }

        public static bool IsExpense(this GstStatus status)
        {
            return ExpenseStatuses.Contains(status);
        }
    }
}
