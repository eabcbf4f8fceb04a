/*
 * Plays each calculator page on a new device and checks what it prints, with s[i] holding the
 * output of the i-th command. Most tests replay a case in de-DE through the pickers, and check
 * that bad input raises an alert that leaves no result once dismissed.
 */
using System;
using System.IO;
using System.Linq;
using Launcher;
using Xunit;

namespace AgeCalculatorPro.Tests
{
	public class CalculatorJobsTests
	{
		// Plays the commands on a new device (first run) and returns what each printed.
		internal static string[] Play(params string[] commands) => PlayIn("en-US", commands);

		// The same on a device in that locale; de-DE writes its dates with dots.
		internal static string[] PlayIn(string locale, params string[] commands)
		{
			// OnDevice stops the device before it returns, so ToArray has to run every command
			// inside the callback while the device still lives.
			string[] printed = null;
			TestDevice.OnDevice((device, _) => printed = commands.Select(device.Run).ToArray(), locale: locale);
			return printed;
		}

		[Fact]
		public void AddSubtractGivesTheNewDateTimeAndWeekday()
		{
			// s[14] is the first Calculate. Typing '.5' into field 9 spoils that input, so the
			// second Calculate, s[16], alerts instead.
			var s = Play("menu", "tap Add/Subtract from a date", "type 5 31012024", "tap 6", "time 09:15",
				"type 9 1", "type 11 1", "type 13 2", "toggle 14", "type 15 3", "type 17 5", "toggle 18", "type 19 20", "type 21 45",
				"tap Calculate", "type 9 .5", "tap Calculate", "ok");
			// 31/01/2024 09:15 +1y +1m (clamped to 28 Feb) +2w -3d +5h -20m +45s
			Assert.Contains("New Day\n11/03/2025\n01:55:45 PM\nTuesday\n", s[14]);
			Assert.Contains("ALERT: Invalid Date/Inputs: Enter valid Inputs.", s[16]);
			Assert.DoesNotContain("Result:", s[17]);
			// A picked date on a device that writes dates with dots; an afternoon time.
			s = PlayIn("de-DE", "menu", "tap Add/Subtract from a date", "tap 7", "date 2024-01-31", "tap 6", "time 15:05", "type 15 1", "tap Calculate");
			// The picked date fills the entry as dd/MM/yyyy in any locale, while the result uses
			// de-DE's dotted date and German weekday: 31 January plus one day is Thursday
			// 01.02.2024.
			Assert.Contains("[5] entry: 31/01/2024\n", s[7]);
			Assert.Contains("New Day\n01.02.2024\n03:05:00 PM\nDonnerstag\n", s[7]);
		}

		[Fact]
		public void WorkingDaysCountsWeekdaysByTheSwitches()
		{
			// January 2024 starts on a Monday, so Monday to Wednesday occur five times and the
			// other days four. The 23 weekdays less the 2 in field 9 give 21, and the 8 weekend
			// days plus those 2 give 10.
			var s = Play("menu", "tap Working Days Calculator", "type 5 01012024", "type 7 31012024", "type 9 2", "tap Calculate",
				"toggle 10", "toggle 17", "tap Calculate", "toggle 15");
			Assert.Contains("Sunday\n4\n", s[5]);
			Assert.Contains("Wednesday\n5\n", s[5]);
			Assert.Contains("Saturday\n4\n", s[5]);
			Assert.Contains("Working Days Count: 21\nNon-Working Days Count: 10\n", s[5]);
			// End date left out (Wednesday 31st), Saturday worked.
			Assert.Contains("Wednesday\n4\n", s[8]);
			// Over 1 to 30 January, 22 weekdays plus 4 Saturdays less 2 give 24, and 4 Sundays
			// plus 2 give 6.
			Assert.Contains("Working Days Count: 24\nNon-Working Days Count: 6\n", s[8]);
			// Every switch, Thursday's too, hides a result that no longer fits.
			Assert.DoesNotContain("Result:", s[9]);
			s = PlayIn("de-DE", "menu", "tap Working Days Calculator", "tap 6", "date 2024-01-01", "tap 8", "date 2024-01-31", "tap Calculate");
			// Nothing is typed into field 9 here, so all 23 weekdays count as working.
			Assert.Contains("Working Days Count: 23\nNon-Working Days Count: 8\n", s[6]);
		}

		[Fact]
		public void WeekdayCalculatorGivesTheWeekdayAndDayOfYear()
		{
			var s = Play("menu", "tap Weekday Calculator", "type 5 29022024", "tap Calculate", "clear 5", "type 5 30022024", "tap Calculate", "ok");
			// Day 60 is January's 31 days plus 29 in February.
			Assert.Contains("February 29 2024 is a Thursday\nIt is day number 60 of the year\n", s[3]);
			Assert.Contains("ALERT: Invalid Date: Enter valid Date.", s[6]);
			Assert.DoesNotContain("Result:", s[7]);
			s = PlayIn("de-DE", "menu", "tap Weekday Calculator", "tap 6", "date 2024-02-29", "tap Calculate");
			Assert.Contains("Februar 29 2024 is a Donnerstag\nIt is day number 60 of the year\n", s[4]);
		}

		[Fact]
		public void DaysCountdownCountsTheDaysToGo()
		{
			// The target comes from today, so 100 holds on any run day; '1234' is too short to be
			// a date.
			var s = Play("menu", "tap Days Countdown", "type 5 " + DateTime.Today.AddDays(100).ToString("ddMMyyyy"), "tap Calculate",
				"clear 5", "type 5 1234", "tap Calculate", "ok");
			Assert.Contains("100 days to go!", s[3]);
			Assert.Contains("ALERT: Invalid Date: Enter valid Date.", s[6]);
			Assert.DoesNotContain("Result:", s[7]);
			s = PlayIn("de-DE", "menu", "tap Days Countdown", "type 5 " + DateTime.Today.AddDays(100).ToString("ddMMyyyy"), "tap Calculate",
				"tap 6", "date " + DateTime.Today.AddDays(10).ToString("yyyy-MM-dd"), "tap Calculate");
			Assert.Contains("100 days to go!", s[3]);
			Assert.Contains("10 days to go!", s[6]);
		}

		[Fact]
		public void LeapYearCalculatorTellsLeapYearsAndTheirDays()
		{
			// 2000 divides by 400 and is a leap year, while 1900 divides by 100 but not by 400. An
			// empty field and -4 both alert.
			var s = Play("menu", "tap Leap Year Calculator", "type 5 2000", "tap Calculate", "clear 5", "type 5 1900", "tap Calculate",
				"clear 5", "tap Calculate", "ok", "type 5 -4", "tap Calculate");
			Assert.Contains("The year 2000 is a Leap Year.\nIt has 366 days.\n", s[3]);
			Assert.Contains("The year 1900 is NOT a Leap Year.\nIt has 365 days.\n", s[6]);
			Assert.Contains("ALERT: Invalid Year: Enter valid Year.", s[8]);
			Assert.Contains("ALERT: Invalid Year: Enter valid Year.", s[11]);
		}
	}
}
