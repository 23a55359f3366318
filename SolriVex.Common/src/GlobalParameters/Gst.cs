/*
 * Holds GST rates keyed by the date they take effect, and converts amounts between GST-inclusive
 * and GST-exclusive forms. The instance methods find the rate for a date, or for today, and pass
 * it to static overloads that do the arithmetic. Those overloads round to two places with
 * `decimal.Round`'s default banker's rounding. The constructor makes sure some rate covers every
 * date, so a rate lookup always finds an entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolriVex.Common.GlobalParameters
{
    public class Gst
    {
        /// <summary>
        /// Rates are stored as fractions (0.15, not 15) and sorted by ascending effective date.
        /// </summary>
        private readonly SortedDictionary<DateTime, decimal> _gstAmounts;

        public Gst(IDictionary<DateTime, decimal> gstAmounts)
        {
            // An empty dictionary also throws `ArgumentNullException`, not `ArgumentException`.
            if (gstAmounts == null || gstAmounts.Count == 0)
            {
                throw new ArgumentNullException(nameof(gstAmounts), "GST components were not provided");
            }

            // A value of 1 or more is treated as a percentage and rejected, so 0.15 is accepted
            // and 15 is not.
            if (gstAmounts.Any(g => g.Value >= 1))
            {
                throw new ArgumentException("Provided GST components must be in fractions, not in percentage", nameof(gstAmounts));
            }

            if (gstAmounts.Min(g => g.Key) > DateTime.MinValue)
            {
                // Backfills the earliest rate at `DateTime.MinValue` so that `GetGstRate` finds a
                // match for any date. The entry is added to the dictionary the caller passed in,
                // so a read-only dictionary would throw here.
                gstAmounts.Add(DateTime.MinValue, gstAmounts[gstAmounts.Min(g => g.Key)]);
            }

            _gstAmounts = new SortedDictionary<DateTime, decimal>(gstAmounts);
        }

        public decimal GetAmountExcltGst(decimal amount, DateTime date)
        {
            return GetAmountExcltGst(amount, GetGstRate(date));
        }

        public decimal GetAmountExcltGst(decimal amount)
        {
            // `DateTime.Today` is the local date with the time set to midnight.
            return GetAmountExcltGst(amount, DateTime.Today);
        }

        public static decimal GetAmountExcltGst(decimal amount, decimal gstRate)
        {
            // For example, 115 at 0.15 gives 115 / 1.15 = 100.00.
            return decimal.Round(amount / (1 + gstRate), 2);
        }

        public decimal GetAmountInclGst(decimal amount, DateTime date)
        {
            return GetAmountInclGst(amount, GetGstRate(date));
        }

        public decimal GetAmountInclGst(decimal amount)
        {
            return GetAmountInclGst(amount, DateTime.Today);
        }

        public static decimal GetAmountInclGst(decimal amount, decimal gstRate)
        {
            // For example, 100 at 0.15 gives 100 × 1.15 = 115.00.
            return decimal.Round(amount * (1 + gstRate), 2);
        }

        public decimal GetGstFromAmountInclGst(decimal amount, DateTime date)
        {
            return GetGstFromAmountInclGst(amount, GetGstRate(date));
        }

        public decimal GetGstFromAmountInclGst(decimal amount)
        {
            return GetGstFromAmountInclGst(amount, DateTime.Today);
        }

        public static decimal GetGstFromAmountInclGst(decimal amount, decimal gstRate)
        {
            // For example, 115 at 0.15 gives 115 − 100 = 15.00. The result is rounded once, at the
            // end, not after each part.
            return decimal.Round(amount - (amount / (1 + gstRate)), 2);
        }

        public decimal GetGstRate(DateTime date)
        {
            // The keys are sorted in ascending order, so `Last` returns the latest rate whose
            // effective date is on or before `date`. With keys A < B, any date from A up to but
            // not including B gets A's rate.
            return _gstAmounts.Last(g => date >= g.Key).Value;
        }

        public decimal GetGstRate()
        {
            return GetGstRate(DateTime.Today);
        }
    }
}
