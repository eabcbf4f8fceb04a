/*
 * Checks AgeCalculator.CalculateDifference directly, and MaskedBehavior on a bare BorderlessEntry.
 * On the test device it checks the leap-day countdown, and that settings are kept when a second
 * device starts on the first one's data folder. Diff packs each result into one string, so each
 * case is a single assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using AgeCalculatorPro.Behaviors;
using AgeCalculatorPro.CustomRenders;
using Launcher;
using Xunit;
using static AgeCalculatorPro.Tests.AgeAndSettingsJobsTests;
using static AgeCalculatorPro.Tests.TestDevice;

namespace AgeCalculatorPro.Tests
{
	public class AgeCalculatorRulesTests
	{
		static string Diff(DateTime from, DateTime to)
		{
			var r = new AgeCalculator().CalculateDifference(from, to, false);
			return $"{r.Years}y {r.Months}m {r.Days}d {r.Hours}:{r.Minutes:00} last {r.PastYearDate:yyyy-MM-dd HH:mm}";
		}

		[Fact]
		public void MonthsAndDaysAreBorrowedAndThePastYearDateIsTheLastAnniversary()
		{
			// An end time before the start time borrows a day: 15 Mar 2025 08:30 plus 4 months is
			// 15 Jul, 25 days reach 9 Aug 08:30, and 21:45 more reaches 10 Aug 06:15.
			Assert.Equal("35y 4m 25d 21:45 last 2025-03-15 08:30", Diff(new DateTime(1990, 3, 15, 8, 30, 0), new DateTime(2025, 8, 10, 6, 15, 0)));
			// 31 January plus 13 months is clamped to 28 February.
			Assert.Equal("1y 1m 0d 0:55 last 2021-01-31 23:10", Diff(new DateTime(2020, 1, 31, 23, 10, 0), new DateTime(2021, 3, 1, 0, 5, 0)));
			Assert.Equal("0y 0m 0d 0:00 last 2020-05-05 00:00", Diff(new DateTime(2020, 5, 5), new DateTime(2020, 5, 5)));
		}

		[Fact]
		public void The29thOfFebruaryHasItsAnniversaryOnThe28thInOtherYears()
		{
			Assert.Equal("1y 0m 0d 0:00 last 2001-02-28 00:00", Diff(new DateTime(2000, 2, 29), new DateTime(2001, 2, 28)));
			// Months step from the birth day, the 29th: 3 years 11 months is 29 Jan 2004, 30 days
			// reach 28 Feb, then 12 hours more.
			Assert.Equal("3y 11m 30d 12:00 last 2003-02-28 00:00", Diff(new DateTime(2000, 2, 29), new DateTime(2004, 2, 28, 12, 0, 0)));
			Assert.Equal("4y 0m 0d 0:00 last 2004-02-29 00:00", Diff(new DateTime(2000, 2, 29), new DateTime(2004, 2, 29)));
		}

		[Fact]
		public void ALaterStartThrows()
		{
			// A start later than the end by just one minute already throws.
			Assert.Throws<ArgumentException>(() => new AgeCalculator().CalculateDifference(new DateTime(2020, 1, 2), new DateTime(2020, 1, 1, 23, 59, 0), true));
		}

		// The page's countdown and upcoming dates step from the birth date, so a 29 February
		// birthday in a leap year is the 29th (stepping from the 28 February anniversary threw).
		[Fact]
		public void ALeapDayBirthdayCountsDownToThe29thOfALeapYear()
		{
			OnDevice((device, _) => {
				// From 29 Feb 2000 10:00 to 28 Feb 2024 12:00, the next birthday, 29 Feb 2024
				// 10:00, is 22 hours away.
				var screen = Run(device, "back", "type 5 29022000", "tap 7", "time 10:00", "clear 8", "type 8 28022024", "tap 10", "time 12:00", "tap Calculate");
				Assert.Contains("Years\n23\nMonths\n11\nDays\n30\nHours\n02:00\nNext Birthday\nMonths\n00\nDays\n00\nHours\n22:00\n", screen);
				Assert.Contains("Upcoming Birthdays\n29 Feb 2024\nThursday\n28 Feb 2025\nFriday\n", screen);
				Assert.Contains("29 Feb 2028\nTuesday\n", screen);
			});
		}
	}

	public class MaskedBehaviorRulesTests
	{
		[Fact]
		public void SeparatorsAreAddedBackspaceStepsOverThemAndExtraInputIsDropped()
		{
			var entry = new BorderlessEntry();
			entry.Behaviors.Add(new MaskedBehavior { Mask = "XX/XX/XXXX" });
			// Typed one character at a time, the slash is added as soon as each group fills.
			foreach (var c in "1203")
				entry.Text += c;
			Assert.Equal("12/03/", entry.Text);
			// Deleting the trailing slash also drops the digit before it.
			entry.Text = "12/03";
			Assert.Equal("12/0", entry.Text);
			// Input past the mask's ten characters is cut.
			entry.Text = "12/03/20245";
			Assert.Equal("12/03/2024", entry.Text);
			entry.Text = "";
			Assert.Equal("", entry.Text);

			var plain = new BorderlessEntry();
			// An empty mask leaves the text as it was set.
			plain.Behaviors.Add(new MaskedBehavior { Mask = "" });
			plain.Text = "12345678901";
			Assert.Equal("12345678901", plain.Text);
		}
	}

	public class SettingsRulesTests
	{
		[Fact]
		public void ChosenSettingsStayAcrossARestartOnTheSameDataFolder()
		{
			OnDevice((device, dataDir) => {
				Run(device, "tap Control Settings", "tap Date Format", "pick yyyy/MM/dd", "toggle 24-Hours Time Format?");
				device.Stop();
				var again = Device.Start(dataDir);
				// The second device reads the same data folder, and finally stops it even when an
				// assertion fails.
				try {
					var stored = StoredProperties(dataDir);
					Assert.Equal("yyyy/MM/dd", stored["DateFormat"]);
					Assert.Equal("HH:mm", stored["TimeFormat"]);
					Assert.Contains("[5] entry: (YYYY/MM/DD)\n", Run(again, "back"));
					var screen = Run(again, "tap Settings");
					Assert.Contains("[1] row: Date Format | yyyy/MM/dd\n", screen);
					Assert.Contains("[3] switch: on\n", screen);
				} finally {
					again.Stop();
				}
			});
		}
	}
}
