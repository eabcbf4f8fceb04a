/*
 * Hosts the app's master-detail shell, with a menu and today's date in the master pane and one
 * calculator or settings page at a time in the detail pane. NavigateFromMenu maps a menu id to a
 * page. It builds each NavigationPage the first time its id is chosen and caches it in MenuPages,
 * so later picks reuse the same instance and its navigation stack. Three ids instead start outside
 * actions (sharing, opening the store listing, writing an email) and leave the detail pane alone.
 * The constructor seeds the cache with the detail page declared in XAML.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Share;
using Plugin.Share.Abstractions;

using AgeCalculatorPro.Models;

namespace AgeCalculatorPro.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : MasterDetailPage
	{
		/// <summary>
		/// Cache of detail pages keyed by the integer value of MenuItemType; entries are never
		/// removed, so each page keeps its state across menu switches.
		/// </summary>
		Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();

		public MainPage()
		{
			InitializeComponent();

			// Opens the menu pane at startup.
			IsPresented = true;

			// With SplitOnLandscape, menu and detail sit side by side in landscape, while in
			// portrait the menu is a flyout.
			MasterBehavior = MasterBehavior.SplitOnLandscape;

            // If the master page has no Label by this name, the `as` cast gives null and setting
            // Text on the next line throws.
            Label todaysDateLabel = Master.FindByName("TodaysDateLabel") as Label;
            // Current-culture format with full weekday name, two-digit day, full month name and
            // four-digit year.
            todaysDateLabel.Text = DateTime.Now.ToString("dddd, dd MMMM yyyy");

            // The XAML-declared detail must be a NavigationPage or this cast throws; registering
            // it means picking the age calculator first reuses it instead of building a second
            // one.
            MenuPages.Add((int)MenuItemType.AgeCalculator, (NavigationPage)Detail);
		}

        public void ShareThis()
        {
            CrossShare.Current.Share(new ShareMessage
            {
                Text = "Age Calculator Plus",
                Title = "Share the app",
                Url = "https://play.google.com/store/apps/details?id=com.lorretec.agecalculatorpro"
            });
        }

        public void RateThis()
        {
            Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.lorretec.agecalculatorpro"));
        }

        public void Feedback()
        {
            var uri = "mailto:feedback@agecalculator.example?subject=AgeCalculatorPlus-Feedback";

            Device.OpenUri(new Uri(uri));
        }

        public async Task NavigateFromMenu(int id)
        {
            // Each MenuItemType has a case; an id outside the enum adds nothing and falls through to
            // a null lookup.
            if (!MenuPages.ContainsKey(id))
            {
                switch ((MenuItemType)id)
                {
                    case MenuItemType.AgeCalculator:
                        MenuPages.Add(id, new NavigationPage(new AgeCalculatorPage()));
                        break;
                    case MenuItemType.DateCalculator:
                        MenuPages.Add(id, new NavigationPage(new DateCalculatorPage()));
                        break;
                    case MenuItemType.AddSubtractDateCalculator:
                        MenuPages.Add(id, new NavigationPage(new AddSubtractDateCalculatorPage()));
                        break;
                    case MenuItemType.WorkingDaysCalculator:
                        MenuPages.Add(id, new NavigationPage(new WorkingDaysCalculatorPage()));
                        break;
                    case MenuItemType.WeekdayCalculator:
                        MenuPages.Add(id, new NavigationPage(new WeekdayCalculatorPage()));
                        break;
                    case MenuItemType.WeekNumberCalculator:
                        MenuPages.Add(id, new NavigationPage(new WeekNumberCalculatorPage()));
                        break;
                    case MenuItemType.DatesByWeekNumber:
                        MenuPages.Add(id, new NavigationPage(new DatesByWeekNumberPage()));
                        break;
                    case MenuItemType.LeapYearCalculator:
                        MenuPages.Add(id, new NavigationPage(new LeapYearCalculatorPage()));
                        break;
                    case MenuItemType.DaysCountdown:
                        MenuPages.Add(id, new NavigationPage(new DaysCountdownPage()));
                        break;
                    case MenuItemType.TimeCalculator:
                        MenuPages.Add(id, new NavigationPage(new TimeCalculatorPage()));
                        break;
                    case MenuItemType.Settings:
                        MenuPages.Add(id, new NavigationPage(new SettingsPage()));
                        break;
                    case MenuItemType.RateThis:
                        RateThis();
                        break;
                    case MenuItemType.ShareThis:
                        ShareThis();
                        break;
                    case MenuItemType.Feedback:
                        Feedback();
                        break;
                }
            }

            // RateThis, ShareThis and Feedback never add an entry, so newPage stays null for them and
            // the detail page and menu are left unchanged.
            MenuPages.TryGetValue(id, out NavigationPage newPage);

            // Comparing with Detail skips the swap when the chosen page is already shown.
            if (newPage != null && Detail != newPage)
            {
                Detail = newPage;

                // On Android the menu closes only after a 100 ms pause following the detail swap.
                if (Device.RuntimePlatform == Device.Android)
                    await Task.Delay(100);
                
                // Hides the menu only after an actual page change.
                IsPresented = false;
            }
        }
	}
}
