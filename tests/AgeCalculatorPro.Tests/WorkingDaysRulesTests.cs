/*
 * Tests a working-days calculator's per-weekday counts, its rejection of reversed ranges, and the
 * calculator page's alerts and days-off handling in a scripted UI session. Counts runs one
 * calculation and reads the seven weekday counters back Sunday first, so index 0 of each expected
 * array is Sunday and index 1 is Monday. The page test reads the screen captured after chosen
 * steps of the script.
 */
using System;
using AgeCalculatorPro.Services;
using Xunit;

namespace AgeCalculatorPro.Tests
{
	public class WorkingDaysRulesTests
	{
		/// <summary>
		/// Each call uses a fresh calculator, so counters from one range never carry into the next.
		/// </summary>
		static int[] Counts(string from, string to)
		{
			var c = new WorkingDaysCalculator();
			c.GetWeekdaysCount(DateTime.Parse(from), DateTime.Parse(to));
			return new[] { c.SundaysCount, c.MondaysCount, c.TuesdaysCount, c.WednesdaysCount, c.ThursdaysCount, c.FridaysCount, c.SaturdaysCount };
		}

		[Fact]
		public void WeekdayCountsIncludeBothEndsAcrossWholeWeeks()
		{
			// 2024-01-01 is a Monday.
			Assert.Equal(new[] { 0, 1, 0, 0, 0, 0, 0 }, Counts("2024-01-01", "2024-01-01"));
			Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1 }, Counts("2024-01-01", "2024-01-07"));
			// Eight days inclusive: one of each weekday plus a second Monday, which lands at index
			// 1.
			Assert.Equal(new[] { 1, 2, 1, 1, 1, 1, 1 }, Counts("2024-01-01", "2024-01-08"));
			// Sixteen days: two whole weeks give 2 each, and Mon 15th and Tue 16th add one at
			// index 1 and index 2.
			Assert.Equal(new[] { 2, 3, 3, 2, 2, 2, 2 }, Counts("2024-01-01", "2024-01-16"));
		}

		[Fact]
		public void AnEndBeforeTheStartThrows()
		{
			// A single day of reversal is already enough to throw.
			Assert.Throws<ArgumentException>(() => Counts("2024-01-02", "2024-01-01"));
			Assert.Throws<ArgumentException>(() => Counts("2024-01-20", "2024-01-01"));
		}

		[Fact]
		public void ThePageAlertsOnAnEndBeforeTheStartAndTakesDaysOff()
		{
			// Dates are typed day, month, year; s[i] is the screen after step i, so s[4] follows
			// the first Calculate and s[15] the last.
			var s = CalculatorJobsTests.Play("menu", "tap Working Days Calculator", "type 5 10012024", "type 7 05012024", "tap Calculate", "ok",
				"clear 7", "type 7 10012024", "toggle 10", "tap Calculate", "ok",
				"toggle 10", "clear 7", "type 7 19012024", "type 9 8", "tap Calculate");
			const string alert = "ALERT: Invalid Date(s):";
			// End earlier than the start, and the same day with the end left out.
			Assert.Contains(alert, s[4]);
			// After dismissing the alert, no result is shown.
			Assert.DoesNotContain("Result:", s[5]);
			Assert.Contains(alert, s[9]);
			// Wed 10th to Fri 19th holds 8 working days, all taken off.
			Assert.Contains("Working Days Count: 0\nNon-Working Days Count: 10\n", s[15]);
		}
	}
}
