/*
 * Checks whether a typed year is a leap year and shows the verdict and day count in a result
 * section that stays hidden until a calculation succeeds. Editing, clearing or starting a new
 * calculation hides that section again through Clear. Empty, non-numeric and out-of-range input
 * all end in the same alert. The page also sets the shared navigation colour for this menu item
 * and passes share, rate and feedback taps to the main page.
 */
using AgeCalculatorPro.Models;
using AgeCalculatorPro.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgeCalculatorPro.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LeapYearCalculatorPage : ContentPage
	{
        #region Fields

        #endregion

        #region Properties
        MainPage RootPage { get => Application.Current.MainPage as MainPage; }
        #endregion

        #region Constructor
        public LeapYearCalculatorPage()
        {
            InitializeComponent();
            SetupColor();
            Clear(false);
        }
        #endregion

        #region Methods
        private void SetupColor()
        {
            Application.Current.Resources["NavigationPrimary"] = ColorService.GetDarkColor(MenuItemType.LeapYearCalculator);
        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// The colour resource is shared app-wide, so it is reapplied each time this page shows
        /// again, for example after returning from settings.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            SetupColor();
        }
        private void ShareThis_Clicked(object sender, EventArgs e)
        {
            RootPage.ShareThis();
        }

        private void RateThis_Clicked(object sender, EventArgs e)
        {
            RootPage.RateThis();
        }

        private void Feedback_Clicked(object sender, EventArgs e)
        {
            RootPage.Feedback();
        }

        private async void Setting_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage());
        }

        private void ButtonCalculate_Clicked(object sender, EventArgs e)
        {
            CalculateLeap();
        }

        private void ButtonClear_Clicked(object sender, EventArgs e)
        {
            EntryYear.Text = "";
            Clear(false);
        }
        private void CalculateLeap()
        {
            try
            {
                // Results are hidden first so a failed attempt never leaves an earlier verdict on
                // screen.
                Clear(false);

                EntryYear.Text = EntryYear.Text.Trim();
                if (EntryYear.Text == "")
                {
                    DisplayAlert("Invalid Year", "Enter valid Year.", "OK");
                    return;
                }


                // char.IsNumber also accepts non-ASCII numeric characters; any that Convert
                // rejects throw and land in the catch.
                if (!EntryYear.Text.All(char.IsNumber))
                {
                    DisplayAlert("Invalid Year", "Enter valid Year.", "OK");
                    return;
                }

                // Int16 caps the year at 32767, so "40000" overflows into the catch;
                // DateTime.IsLeapYear throws for years outside 1 to 9999, so "0" or "10000" end
                // there too.
                int year = Convert.ToInt16(EntryYear.Text);

                if (DateTime.IsLeapYear(year))
                {
                    LabelResult1.Text = "The year " + year.ToString() + " is a Leap Year.";
                    LabelResult2.Text = "It has 366 days.";
                }
                else
                {
                    LabelResult1.Text = "The year " + year.ToString() + " is NOT a Leap Year.";
                    LabelResult2.Text = "It has 365 days.";
                }

                Clear(true);
            }
            catch
            {
                DisplayAlert("Invalid Year", "Enter valid Year.", "OK");
                return;
            }
        }
        /// <summary>
        /// true shows and false hides both the caption and the grid.
        /// </summary>
        private void Clear(bool visible)
        {
            ResultSectionCaption.IsVisible = visible;
            ResultGrid.IsVisible = visible;
        }
        /// <summary>
        /// Hides a shown result as soon as the text changes, so a verdict never sits beside a
        /// different year.
        /// </summary>
        private void EntryYear_TextChanged(object sender, TextChangedEventArgs e)
        {
            Clear(false);
        }
        #endregion

    }
}
