/*
 * Drives the time, week and date tool pages on fresh devices, reading device.Screen after each
 * Play, and reaches into the live Xamarin.Forms tree for renderers and the ad interstitial. Pages
 * lists the menu entries that the toolbar and ad tests walk in order. CurrentPage finds the shown
 * page through the MasterDetailPage's NavigationPage detail. Devices run en-US unless de-DE is
 * passed; one test swaps CurrentCulture mid-run, and Stop sets it back to the culture saved at
 * Start.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AgeCalculatorPro.Droid.CustomRenders;
using AgeCalculatorPro.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static AgeCalculatorPro.Tests.TestDevice;
using AView = Android.Views.View;
using Device = Launcher.Device;
using MarginLayoutParams = Android.Views.ViewGroup.MarginLayoutParams;

namespace AgeCalculatorPro.Tests
{
	public class ToolsAndPlatformJobsTests
	{
		static readonly string[] Pages = { "Age Calculator", "Date to Date Calculator", "Add/Subtract from a date", "Working Days Calculator",
			"Weekday Calculator", "Days Countdown", "Week Number", "Dates by Week Number", "Leap Year Calculator", "Time Calculator" };

		/// <summary>
		/// The casts throw if the main page or its detail has another type.
		/// </summary>
		static Page CurrentPage() => ((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).CurrentPage;

		[Fact]
		public void TimeCalculatorGivesTheDifferenceOfTwoPickedTimes()
		{
			OnDevice((device, _) => {
				// 9:30 to 17:45 is 8 hours 15 minutes, and the pickers show the 12-hour form.
				Play(device, "tap Time Calculator", "tap 5", "time 9:30", "tap 6", "time 17:45", "tap Calculate");
				Assert.Contains("[5] time: 09:30 AM\nEnd Time\n[6] time: 05:45 PM\n", device.Screen);
				Assert.Contains("Result:\nTime difference is: 08:15\n", device.Screen);
			});
		}

		[Fact]
		public void WeekNumberGivesTheWeekOfAPickedDateAndAlertsOnABadOne()
		{
			OnDevice((device, _) => {
				// 15 March 2026 is a Sunday. en-US weeks run Sunday to Saturday from the one
				// holding 1 January, which starts on 28 December 2025, so this date falls 77 days,
				// eleven full weeks, later: week 12.
				Play(device, "tap Week Number", "tap ...", "date 2026-03-15", "tap Calculate");
				Assert.Contains("Result:\n15/03/2026: Week 12 (GregorianCalendar)\n", device.Screen);
				// Typed digits gain slashes as they go, so '3102' shows the incomplete '31/02/'.
				Play(device, "clear 5", "type 5 3102", "tap Calculate");
				Assert.Contains("[5] entry: 31/02/\n", device.Screen);
				Assert.Contains("ALERT: Invalid Date: Enter valid Date. [OK]", device.Screen);
				Assert.DoesNotContain("Result:", device.Run("ok"));
			});
			OnDevice((device, _) => {
				Play(device, "tap Week Number", "tap ...", "date 2026-03-15", "tap Calculate");
				// de-DE counts Monday weeks with at least four days in the new year, so week 1
				// starts on 29 December 2025 and this Sunday ends week 11. The date still shows as
				// dd/MM/yyyy.
				Assert.Contains("Result:\n15/03/2026: Week 11 (GregorianCalendar)\n", device.Screen);
			}, locale: "de-DE");
		}

		[Fact]
		public void DatesByWeekNumberGivesTheSundayToSaturdayOfTheWeekAndAlertsOnBadInput()
		{
			OnDevice((device, _) => {
				// Week 1 of 2026 starts on Sunday 28 December 2025; nine weeks (63 days) later is
				// Sunday 1 March, shown in en-US's M/d/yyyy.
				Play(device, "tap Dates by Week Number", "type 5 10", "type 6 2026", "tap Calculate");
				Assert.Contains("Result:\nWeek Start date: 3/1/2026\nWeek End date: 3/7/2026\n", device.Screen);
				Play(device, "clear 6", "tap Calculate");
				Assert.Contains("ALERT: Invalid Year: Enter valid Year. [OK]", device.Screen);
				Assert.DoesNotContain("Result:", device.Run("ok"));
			});
		}

		[Fact]
		public void ShareRateAndFeedbackWorkFromTheMenuAndEachPagesToolbar()
		{
			const string store = "https://play.google.com/store/apps/details?id=com.lorretec.agecalculatorpro";
			const string share = "SHARE: Share the app | Age Calculator Plus | " + store + "\n", rate = "OPEN: " + store + "\n";
			const string mail = "OPEN: mailto:feedback@agecalculator.example?subject=AgeCalculatorPlus-Feedback\n";
			OnDevice((device, _) => {
				Assert.StartsWith(share, device.Run("tap Share to others"));
				device.Run("menu");
				Assert.StartsWith(rate, device.Run("tap Rate this App"));
				device.Run("menu");
				Assert.StartsWith(mail, device.Run("tap Send Feedback"));
				// The absence of '# Menu' confirms that each tap left the menu before the toolbar
				// actions run.
				foreach (var page in Pages) {
					Play(device, "menu", "tap " + page);
					Assert.DoesNotContain("# Menu", device.Screen);
					Assert.StartsWith(share, device.Run("tap Share This"));
					Assert.StartsWith(rate, device.Run("tap Rate This"));
					Assert.StartsWith(mail, device.Run("tap Feedback"));
				}
			});
		}

		[Fact]
		public void EachPagesBannerLoadsItsAdAndTheInterstitialShowsALoadedAdAndLoadsTheNext()
		{
			const string zeros = "ca-app-pub-0000000000000000/0000000000", placeholder = "YOUR_AD_UNIT_ID";
			var units = new[] { zeros, zeros, zeros, zeros, zeros, placeholder, placeholder, placeholder, "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX", placeholder, zeros };
			var log = new StringWriter();
			OnDevice((device, _) => {
				// Zip pairs each of the ten pages plus Control Settings with the unit at the same
				// position; both sequences have eleven entries.
				foreach (var (page, unit) in Pages.Append("Control Settings").Zip(units)) {
					Play(device, "menu", "tap " + page);
					Assert.Contains($"\nad: LARGE_BANNER 320x100 {unit} loaded\n", device.Screen);
				}
				var interstitial = DependencyService.Get<IAdInterstitial>();
				// Each ShowAd shows the loaded ad and then loads the next, so two calls end the
				// echoed log with that pair twice.
				interstitial.ShowAd();
				interstitial.ShowAd();
				const string unitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
				Assert.EndsWith(string.Concat(Enumerable.Repeat($"LOG: ad: interstitial {unitId} shown\nLOG: ad: interstitial {unitId} loaded\n", 2)), log.ToString());
			}, log);
		}

		[Fact]
		public void PickerRenderersGiveBorderlessNativeControlsAndCentreTheTime()
		{
			OnDevice((device, _) => {
				device.Run("tap Time Calculator");
				var time = Assert.IsType<BorderlessTimePickerRenderer>(Platform.GetRenderer(CurrentPage().FindByName<TimePicker>("TimePickerStartTime")));
				AssertBorderless(time, time.Control);
				Assert.Equal(Android.Views.GravityFlags.Center, time.Control.Gravity);
				Play(device, "menu", "tap Week Number");
				var date = Assert.IsType<DatePickerCtrlRenderer>(Platform.GetRenderer(CurrentPage().FindByName<DatePicker>("DatePickerDate")));
				AssertBorderless(date, date.Control);
			});
		}

		static void AssertBorderless(AView renderer, AView control)
		{
			Assert.Null(control.Background);
			foreach (var view in new[] { renderer, control }) {
				Assert.Equal((0, 0, 0, 0), (view.PaddingLeft, view.PaddingTop, view.PaddingRight, view.PaddingBottom));
				var layout = Assert.IsType<MarginLayoutParams>(view.LayoutParameters);
				// -1 is Android's match-parent size, so each view fills its parent with no margins
				// and no padding.
				Assert.Equal((-1, -1, 0, 0, 0, 0), (layout.Width, layout.Height, layout.LeftMargin, layout.TopMargin, layout.RightMargin, layout.BottomMargin));
			}
		}

		// The pickers start at the time shown (whole minutes), and the gap is the same in 12- and 24-hour formats.
		[Fact]
		public void TimeDifferenceCountsOnlyTheMinutesShownIn12And24HourFormats()
		{
			OnDevice((device, _) => {
				device.Run("tap Time Calculator");
				// Parsing the screen in the 12-hour pattern gives the start the picker holds, so
				// the gap to 23:59 needs no clock of its own.
				var start = DateTime.ParseExact(Regex.Match(device.Screen, @"\[5\] time: (.+)\n").Groups[1].Value, "hh:mm tt", CultureInfo.CurrentCulture).TimeOfDay;
				var gap = new TimeSpan(23, 59, 0) - start;
				Play(device, "tap 6", "time 23:59", "tap Calculate");
				Assert.Contains($"Time difference is: {gap.Hours:00}:{gap.Minutes:00}\n", device.Screen);

				Play(device, "tap 5", "time 0:05", "tap 6", "time 12:00", "tap Calculate");
				Assert.Contains("[5] time: 12:05 AM\nEnd Time\n[6] time: 12:00 PM\n", device.Screen);
				Assert.Contains("Time difference is: 11:55\n", device.Screen);
				// Toggle 3 in Settings switches the pickers to the 24-hour form; 0:05 to 12:00
				// stays 11 hours 55 minutes.
				Play(device, "tap Settings", "toggle 3", "back", "tap 5", "time 0:05", "tap 6", "time 12:00", "tap Calculate");
				Assert.Contains("[5] time: 00:05\nEnd Time\n[6] time: 12:00\n", device.Screen);
				Assert.Contains("Time difference is: 11:55\n", device.Screen);
			});
		}

		// Week Number follows the locale's week rule; Dates by Week Number counts Sunday weeks from
		// the one holding 1 January, across year ends, and alerts past the calendar's range.
		[Fact]
		public void WeekRulesFollowTheLocaleAndWeeksCrossTheYearEnd()
		{
			OnDevice((device, _) => {
				Play(device, "tap Week Number", "type 5 01012021", "tap Calculate");
				Assert.Contains("01/01/2021: Week 1 (GregorianCalendar)\n", device.Screen);
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				// 1 January 2021 is a Friday. en-US puts it in week 1, while de-DE's week of
				// Monday 28 December holds only three 2021 days, so it is 2020's week 53;
				// recalculating after the switch is enough.
				device.Run("tap Calculate");
				Assert.Contains("01/01/2021: Week 53 (GregorianCalendar)\n", device.Screen);

				CultureInfo.CurrentCulture = new CultureInfo("en-US");
				// Week 1 of 2021 starts on the Sunday before 1 January. Week 53 starts 364 days
				// later, on 26 December 2021, and runs into 2022.
				Play(device, "menu", "tap Dates by Week Number", "type 5 1", "type 6 2021", "tap Calculate");
				Assert.Contains("Week Start date: 12/27/2020\nWeek End date: 1/2/2021\n", device.Screen);
				Play(device, "clear 5", "type 5 53", "tap Calculate");
				Assert.Contains("Week Start date: 12/26/2021\nWeek End date: 1/1/2022\n", device.Screen);
				// 1 January 9999 is a Friday, so week 53 of 9999 would end on 1 January 10000,
				// past the last date DateTime holds.
				Play(device, "clear 6", "type 6 9999", "tap Calculate");
				Assert.Contains("ALERT: Invalid Week/Year: Enter valid Week/Year. [OK]", device.Screen);
				// DateTime has no year 0, so this alerts too.
				Play(device, "ok", "clear 6", "type 6 0", "tap Calculate");
				Assert.Contains("ALERT: Invalid Week/Year: Enter valid Week/Year. [OK]", device.Screen);
			});
		}
	}
}
