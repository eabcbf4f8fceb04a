/*
 * Plays the app's jobs on a test device: each test runs inside OnDevice, sends Run batches of
 * steps such as tap, type, time, date, toggle, pick, menu, back and ok, and checks the screen text
 * Run returns. In that text, numbered fields such as "[5] entry:" are what the numeric steps name,
 * and shares, opened links, alerts and dialogs print as SHARE:, OPEN:, ALERT: and DIALOG: lines.
 * Batches within one OnDevice call build on the page and the inputs that the earlier ones left.
 */
using System;
using System.IO;
using Launcher;
using Xunit;
using static AgeCalculatorPro.Tests.TestDevice;
using FlyoutPage = Xamarin.Forms.FlyoutPage;

namespace AgeCalculatorPro.Tests
{
	// The menu, age, date-to-date, settings and date-mask jobs, played on the device as a person would.
	public class AgeAndSettingsJobsTests
	{
		/// <summary>
		/// Detail is the page the menu last opened; the menu test compares it by reference.
		/// </summary>
		static FlyoutPage Main => (FlyoutPage)Xamarin.Forms.Application.Current.MainPage;

		/// <summary>
		/// Some menu labels differ from the titles they open, such as "Control Settings" opening "#
		/// Settings". Reopening each entry must give the same page object, so pages are kept rather
		/// than rebuilt. Rate, Share and Feedback only print a line and leave Settings, the loop's
		/// last page, showing.
		/// </summary>
		[Fact]
		public void MenuEntriesOpenTheirPagesOrShareRateAndFeedback()
		{
			OnDevice((device, _) => {
				var entries = new[] { "Age Calculator", "Date to Date Calculator", "Add/Subtract from a date", "Working Days Calculator",
					"Weekday Calculator", "Days Countdown", "Week Number", "Dates by Week Number", "Leap Year Calculator",
					"Time Calculator", "Control Settings" };
				var titles = new[] { "Age Calculator", "Date Calculator", "Add/Subtract from a date", "Working Days Calculator",
					"Weekday Calculator", "Days Countdown", "Week Number Calculator", "Dates by Week Number", "Leap Year Calculator",
					"Time Calculator", "Settings" };
				var pages = new object[entries.Length];
				for (int i = 0; i < entries.Length; i++) {
					Run(device, "menu", "tap " + entries[i]);
					Assert.StartsWith("# " + titles[i] + "\n", device.Screen);
					pages[i] = Main.Detail;
				}
				for (int i = 0; i < entries.Length; i++) {
					Run(device, "menu", "tap " + entries[i]);
					Assert.Same(pages[i], Main.Detail);
				}
				Assert.Contains("OPEN: https://play.google.com/store/apps/details?id=com.lorretec.agecalculatorpro\n# Settings\n", Run(device, "menu", "tap Rate this App"));
				Assert.Contains("SHARE: Share the app | Age Calculator Plus | https://play.google.com/store/apps/details?id=com.lorretec.agecalculatorpro\n# Settings\n", Run(device, "menu", "tap Share to others"));
				Assert.Contains("OPEN: mailto:feedback@agecalculator.example?subject=AgeCalculatorPlus-Feedback\n# Settings\n", Run(device, "menu", "tap Send Feedback"));
			});
		}

		[Fact]
		public void AgeCalculatorGivesAgeCountdownTotalsAndUpcomingBirthdays()
		{
			OnDevice((device, _) => {
				// [5]/[8] birth and end date entries, [6] birth date "...", [7]/[10] their times, [11] ignore time.
				var screen = Run(device, "back", "type 5 15031990", "tap 7", "time 08:30", "clear 8", "type 8 10082025", "tap 10", "time 14:45", "tap Calculate");
				// 15 Mar 1990 08:30 to 10 Aug 2025 14:45 is 35 years to 15 Mar 2025, 4 months to
				// 15 Jul, 26 days to 10 Aug 08:30, then 06:15. The next birthday, 15 Mar 2026
				// 08:30, is 7 months, 4 days and 17:45 away.
				Assert.Contains("Years\n35\nMonths\n04\nDays\n26\nHours\n06:15\nNext Birthday\nMonths\n07\nDays\n04\nHours\n17:45\n", screen);
				Assert.Contains("Total Years\n35\nTotal Months\n424\nTotal Weeks\n1847\nTotal Days\n12932\nTotal Hours\n310374\nTotal Minutes\n18622455\nTotal Seconds\n1117347300\n", screen);
				Assert.Contains("Upcoming Birthdays\n15 Mar 2026\nSunday\n15 Mar 2027\nMonday\n", screen);
				Assert.Contains("15 Mar 2035\nThursday\n", screen);

				// Picked birth date, times ignored: the end date counts as a whole day.
				screen = Run(device, "tap 6", "date 1985-07-04", "toggle 11", "clear 8", "type 8 04072025", "tap Calculate");
				Assert.Contains("[5] entry: 04/07/1985\n", screen);
				// The end counts as 5 Jul 2025, which gives 40 years and 1 day, then 11 months and
				// 29 days to 4 Jul 2026, and 40 × 365 + 10 leap days + 1 = 14611 days.
				Assert.Contains("Years\n40\nMonths\n00\nDays\n01\nHours\n00:00\nNext Birthday\nMonths\n11\nDays\n29\n", screen);
				Assert.Contains("Total Days\n14611\n", screen);

				// Clear restores the placeholder and removes the results. Calculate then raises
				// the alert on the cleared fields, and again on a typed birth date of 01012030;
				// after ok, no results are shown.
				screen = Run(device, "tap Clear");
				Assert.Contains("[5] entry: (DD/MM/YYYY)\n", screen);
				Assert.DoesNotContain("Years", screen);
				screen = Run(device, "tap Calculate");
				Assert.Contains("ALERT: Invalid Date(s): - Dates should be in correct format. (OR) - Date of Birth should be earlier. [OK]", screen);
				screen = Run(device, "ok", "type 5 01012030", "tap Calculate");
				Assert.Contains("ALERT: Invalid Date(s)", screen);
				Assert.DoesNotContain("Years", Run(device, "ok"));
			});
			// Picked dates and today's end date on a device that writes dates with dots.
			OnDevice((device, _) => {
				var screen = Run(device, "back", "tap 6", "date 1985-07-04", "tap Calculate");
				// The expected value is today written with quoted slashes, so the field stays
				// dd/MM/yyyy under de-DE, whose own separator is a dot.
				Assert.Contains("[8] entry: " + DateTime.Now.ToString("dd'/'MM'/'yyyy") + "\n", screen);
				Assert.Contains("Next Birthday", screen);
				screen = Run(device, "tap 9", "date 2025-07-04", "toggle 11", "tap Calculate");
				Assert.Contains("Years\n40\nMonths\n00\nDays\n01\n", screen);
			}, locale: "de-DE");
		}

		[Fact]
		public void DateToDateCalculatorGivesTheDifferenceAndTotals()
		{
			OnDevice((device, _) => {
				var screen = Run(device, "tap Date to Date Calculator", "type 5 31012020", "tap 7", "time 23:10", "type 8 01032021", "tap 10", "time 00:05", "tap Calculate");
				// 31 Jan 2020 23:10 plus 1 year and 1 month is 28 Feb 2021 23:10, and 00:55 more
				// reaches 1 Mar 00:05, so the days are 0. The totals run from years to seconds,
				// and 394 days 0:55 is 567415 minutes.
				Assert.Contains("Date Difference\nYears\n1\nMonths\n01\nDays\n00\nHours\n00:55\n", screen);
				Assert.Contains("Total Seconds\n1\n13\n56\n394\n9457\n567415\n34044900\n", screen);
				screen = Run(device, "toggle 11", "tap Calculate");
				// With time ignored, the end counts as 2 Mar 2021, which is 2 days past 28 Feb and
				// 396 days in all.
				Assert.Contains("Years\n1\nMonths\n01\nDays\n02\nHours\n00:00\n", screen);
				Assert.Contains("Total Seconds\n1\n13\n56\n396\n9504\n570240\n34214400\n", screen);
				screen = Run(device, "clear 8", "type 8 01012020", "tap Calculate");
				Assert.Contains("ALERT: Invalid Date(s): - Dates should be in correct format. (OR) - Start Date should be earlier. [OK]", screen);
				Assert.DoesNotContain("Years", Run(device, "ok"));
			});
			OnDevice((device, _) => {
				var screen = Run(device, "tap Date to Date Calculator", "tap 6", "date 2020-01-31", "tap 9", "date 2021-03-01", "toggle 11", "tap Calculate");
				Assert.Contains("Years\n1\nMonths\n01\nDays\n02\nHours\n00:00\n", screen);
			}, locale: "de-DE");
		}

		[Fact]
		public void SettingsFromAPageToolbarChangeThatPagesFormat()
		{
			OnDevice((device, _) => {
				var screen = Run(device, "tap Date to Date Calculator", "tap Settings", "tap Date Format");
				Assert.Contains("DIALOG: pick dd/MM/yyyy | MM/dd/yyyy | yyyy/MM/dd | dd-MM-yyyy | MM-dd-yyyy | yyyy-MM-dd | dd.MM.yyyy | MM.dd.yyyy | yyyy.MM.dd\n", screen);
				screen = Run(device, "pick MM.dd.yyyy", "toggle 24-Hours Time Format?");
				Assert.Contains("[1] row: Date Format | MM.dd.yyyy\n", screen);
				Assert.Contains("[3] switch: on\n", screen);
				screen = Run(device, "back", "type 5 12252019", "tap 7", "time 18:20", "type 8 03312020", "tap 10", "time 06:20", "tap Calculate");
				// With MM.dd.yyyy the digits fill month first, and times show in 24-hour form. 25
				// Dec 2019 18:20 to 31 Mar 2020 06:20 is 3 months, then 5 days to 30 Mar 18:20,
				// then 12:00 more.
				Assert.Contains("[5] entry: 12.25.2019\n[6] button: ...\n[7] time: 18:20\n", screen);
				Assert.Contains("Years\n0\nMonths\n03\nDays\n05\nHours\n12:00\n", screen);
				Assert.Contains("[5] entry: (MM.DD.YYYY)\n", Run(device, "menu", "tap Age Calculator"));
			});
		}

		[Fact]
		public void DateMaskTakesDigitsAddsSeparatorsAndStopsAtItsLength()
		{
			OnDevice((device, _) => {
				// Letters are dropped, slashes are added and digits past the ten-character mask
				// are cut; 25 Dec 1999 shows as Sat. Under yyyy-MM-dd, 199912 already gets the
				// dash after the month.
				Assert.Contains("Date of Birth\nSat\n[5] entry: 25/12/1999\n", Run(device, "back", "type 5 2a5/12x1999123"));
				Assert.Contains("[5] entry: 1999-12-", Run(device, "tap Settings", "tap Date Format", "pick yyyy-MM-dd", "back", "type 5 199912"));
			});
		}
	}
}
