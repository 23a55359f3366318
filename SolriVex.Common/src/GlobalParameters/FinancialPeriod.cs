/*
 * Represents an accounting period as a year beginning date plus a one-based month index. It can
 * move between periods, classify another period as current or previous, and order periods.
 * FirstDayOfPeriod, the year lookup and the comparison all treat each period as one calendar
 * month, whatever MaxPeriods says. Equality includes MaxPeriods, while GetRelativePeriod and
 * CompareTo ignore it.
 */
using System;
using SolriVex.Common.Enums;

namespace SolriVex.Common.GlobalParameters
{
    [Serializable]
    public class FinancialPeriod : IEquatable<FinancialPeriod>, IComparable<FinancialPeriod>
    {
        public DateTime YearBeginningDate { get; private set; }
        public int Period { get; private set; }
        public int MaxPeriods { get; private set; }
        public bool IsPostingToGlAgainstPriorYearEnabled { get; private set; }
        /// <summary>
        /// Example: a year beginning on 1 Jul 2023 with period 3 gives 1 Sep 2023.
        /// </summary>
        public DateTime FirstDayOfPeriod => YearBeginningDate.AddMonths(Period - 1);

        public FinancialPeriod(DateTime ybd, int period, int maxPeriods = 12, bool isPostingToGlAgainstPriorYearEnabled = true)
        {
            YearBeginningDate = ybd;
            Period = period;
            MaxPeriods = maxPeriods;
            IsPostingToGlAgainstPriorYearEnabled = isPostingToGlAgainstPriorYearEnabled;
        }

        /// <summary>
        /// Finds the period holding date in a year that starts in the same month as this one.
        /// Example: for a start of 1 Jul 2023 and a date of 15 Feb 2026, February is before July,
        /// so the year begins on 1 Jul 2025. The period is 2 + 13 - 7 = 8.
        /// </summary>
        public FinancialPeriod GetFinancialPeriodForCurrentYbd(DateTime date)
        {
            DateTime beginningDate;
            // A date inside the current year keeps the exact beginning date, including its day.
            // Other years are rebuilt on the 1st of the start month.
            if (YearBeginningDate <= date && date < YearBeginningDate.AddYears(1))
            {
                beginningDate = YearBeginningDate;
            }
            else if (YearBeginningDate.Month > date.Month)
            {
                beginningDate = new DateTime(date.Year - 1, YearBeginningDate.Month, 1);
            }
            else
            {
                beginningDate = new DateTime(date.Year, YearBeginningDate.Month, 1);
            }
            var period = YearBeginningDate.Month <= date.Month
                ? date.Month + 1 - YearBeginningDate.Month
                : date.Month + 13 - YearBeginningDate.Month;
            return new FinancialPeriod(beginningDate, period, MaxPeriods);
        }

        public FinancialPeriod GetPriorPeriod()
        {
            // Period 1 steps back to period 12 of the previous year. The new period takes the
            // constructor defaults for MaxPeriods and the posting flag.
            return Period != 1 ? new FinancialPeriod(YearBeginningDate, Period - 1) : new FinancialPeriod(YearBeginningDate.AddYears(-1), 12);
        }

        public SimplifiedPeriod GetRelativePeriod(FinancialPeriod period)
        {
            if (period.YearBeginningDate == YearBeginningDate && period.Period == Period)
            {
                return SimplifiedPeriod.Current;
            }
            // "Previous" is either the period just before this one in the same year, or period 12
            // of the prior year when this is period 1. Anything else throws.
            if ((period.YearBeginningDate == YearBeginningDate && period.Period + 1 == Period)
                || (period.YearBeginningDate == YearBeginningDate.AddYears(-1) && period.Period == 12 && Period == 1))
            {
                return SimplifiedPeriod.Previous;
            }

            throw new Exception("The provided period is NOT either 'previos' or 'current'.");
        }

        public SimplifiedPeriod GetRelativePeriod(DateTime ybd, int period)
        {
            return GetRelativePeriod(new FinancialPeriod(ybd, period));
        }

        public bool Equals(FinancialPeriod other)
        {
            return other != null && YearBeginningDate == other.YearBeginningDate && Period == other.Period && MaxPeriods == other.MaxPeriods;
        }

        public int CompareTo(FinancialPeriod other)
        {
            if (other == null)
            {
                return int.MinValue;
            }

            if (YearBeginningDate == other.YearBeginningDate && Period == other.Period)
            {
                return 0;
            }
            // Orders by the calendar year of the beginning date times 12, plus the period.
            // Example: (2024, 1) against (2023, 12) gives 24289 - 24288 = 1.
            return (YearBeginningDate.Year * 12) + Period - ((other.YearBeginningDate.Year * 12) + other.Period);
        }
    }
}
