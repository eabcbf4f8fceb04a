using System;

namespace AgeCalculatorPro
{
    /// <summary>
    /// The difference between two instants in calendar units, as the calculator pages show it.
    /// </summary>
    public class Result
    {
        public int Years { get; set; }
        public int Months { get; set; }
        public int Days { get; set; }
        public int Hours { get; set; }
        public int Minutes { get; set; }
        /// <summary>
        /// The start plus Years years: the last anniversary on or before the end.
        /// </summary>
        public DateTime PastYearDate { get; set; }
    }

    public class AgeCalculator
    {
        /// <summary>
        /// Splits from..to into the most whole years, then the most whole months, then whole days,
        /// hours and minutes. isNextBirthday only says which figure the caller wants (the
        /// next-birthday countdown); the result is the same either way.
        /// </summary>
        public Result CalculateDifference(DateTime from, DateTime to, bool isNextBirthday)
        {
            if (from > to)
                throw new ArgumentException("The first date should be earlier than the second.", nameof(from));

            // Whole months are counted from 'from' itself rather than from the year anniversary,
            // so a 29 February clamped to the 28th can't yield 12 months: 29 Feb 2000 to noon on
            // 28 Feb 2004 is 3 years 11 months, not 3 years 12 months. AddMonths(12 * n) is the
            // same date as AddYears(n), so the years are still the most whole years.
            int months = (to.Year - from.Year) * 12 + to.Month - from.Month;
            if (from.AddMonths(months) > to)
                months--;

            TimeSpan rest = to - from.AddMonths(months);
            return new Result
            {
                Years = months / 12,
                Months = months % 12,
                Days = rest.Days,
                Hours = rest.Hours,
                Minutes = rest.Minutes,
                PastYearDate = from.AddYears(months / 12)
            };
        }
    }
}
