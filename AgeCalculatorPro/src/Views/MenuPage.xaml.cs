/*
 * Turns a menu button's caption into a menu item id, asks the application's main page to navigate
 * to that item, and then closes the menu. Any failure along the way is caught and ignored, so the
 * click simply has no effect.
 */
using System;
using AgeCalculatorPro.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgeCalculatorPro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// This is null whenever the application's main page is not a MainPage. In that case the
        /// call below throws, the exception is swallowed, and nothing happens.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        public MenuPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The whole body sits inside a try with an empty catch, so no exception from this async
        /// void handler reaches the UI thread.
        /// </summary>
        async void Menu_Clicked(object sender, EventArgs e)
        {
            try
            {
                // If the sender is not a Button, this cast throws and the click is ignored.
                Button button = (Button)sender;

                // Any unmatched text keeps this id, so an unknown button opens the Age calculator.
                int id = (int)MenuItemType.AgeCalculator; // Default to the Age calculator

                // Uppercasing makes the match ignore case, so a caption of "Week Number" becomes
                // "WEEK NUMBER" and selects WeekNumberCalculator. A null caption throws here.
                switch (button.Text.ToUpper())
                {
                    case "AGE CALCULATOR":
                        id = (int)MenuItemType.AgeCalculator;
                        break;
                    case "DATE TO DATE CALCULATOR":
                        id = (int)MenuItemType.DateCalculator;
                        break;
                    case "ADD/SUBTRACT FROM A DATE":
                        id = (int)MenuItemType.AddSubtractDateCalculator;
                        break;
                    case "WORKING DAYS CALCULATOR":
                        id = (int)MenuItemType.WorkingDaysCalculator;
                        break;
                    case "WEEKDAY CALCULATOR":
                        id = (int)MenuItemType.WeekdayCalculator;
                        break;
                    case "DAYS COUNTDOWN":
                        id = (int)MenuItemType.DaysCountdown;
                        break;
                    case "LEAP YEAR CALCULATOR":
                        id = (int)MenuItemType.LeapYearCalculator;
                        break;
                    case "TIME CALCULATOR":
                        id = (int)MenuItemType.TimeCalculator;
                        break;
                    case "WEEK NUMBER":
                        id = (int)MenuItemType.WeekNumberCalculator;
                        break;
                    case "CONTROL SETTINGS":
                        id = (int)MenuItemType.Settings;
                        break;
                    case "RATE THIS APP":
                        id = (int)MenuItemType.RateThis;
                        break;
                    case "SHARE TO OTHERS":
                        id = (int)MenuItemType.ShareThis;
                        break;
                    case "SEND FEEDBACK":
                        id = (int)MenuItemType.Feedback;
                        break;
                    case "DATES BY WEEK NUMBER":
                        id = (int)MenuItemType.DatesByWeekNumber;
                        break;
                    default:
                        break;
                }

                // The menu only closes once navigation has finished. If navigation throws, the
                // next line is skipped and the menu stays open.
                await RootPage.NavigateFromMenu(id);
                RootPage.IsPresented = false; // Hides the MENU page
            }
            catch { }
        }
    }
}
