/*
 * Counts how many of each weekday fall within a date range, with both ends included. Each call to
 * GetWeekdaysCount overwrites all seven count properties.
 */
using System;

namespace AgeCalculatorPro.Services
{
    internal class WorkingDaysCalculator
    {
        public int MondaysCount { get; set; }
        public int TuesdaysCount { get; set; }
        public int WednesdaysCount { get; set; }
        public int ThursdaysCount { get; set; }
        public int FridaysCount { get; set; }
        public int SaturdaysCount { get; set; }
        public int SundaysCount { get; set; }
        /// <summary>
        /// Counts each weekday from fromTime to toTime, both ends included. An earlier toTime
        /// throws, which the page shows as its "Start Date should be earlier" alert.
        /// </summary>
        public  void GetWeekdaysCount(DateTime fromTime, DateTime toTime)
        {
            if (toTime < fromTime)
                throw new ArgumentException("The end is earlier than the start.", nameof(toTime));
            TimeSpan span = toTime - fromTime;
            // Every full week adds exactly one of each weekday, so those days need no loop.
            int weekCount = span.Days / 7;
            MondaysCount = TuesdaysCount = WednesdaysCount = ThursdaysCount = FridaysCount = SaturdaysCount = SundaysCount = weekCount;
            // Only the leftover days from weekCount*7 up to span.Days are walked; from a Monday to
            // the Wednesday nine days later, weekCount is 1, i runs 7 to 9, and Monday, Tuesday
            // and Wednesday end at 2, the rest at 1.
            for (int i = (weekCount * 7); i <= span.Days; i++)
            {
                switch (fromTime.AddDays(i).DayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        SundaysCount++;
                        break;
                    case DayOfWeek.Monday:
                        MondaysCount++;
                        break;
                    case DayOfWeek.Tuesday:
                        TuesdaysCount++;
                        break;
                    case DayOfWeek.Wednesday:
                        WednesdaysCount++;
                        break;
                    case DayOfWeek.Thursday:
                        ThursdaysCount++;
                        break;
                    case DayOfWeek.Friday:
                        FridaysCount++;
                        break;
                    case DayOfWeek.Saturday:
                        SaturdaysCount++;
                        break;
                }
            }
        }
        
    }
}
