using System;
using System.Linq;
using AgeCalculatorPro.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgeCalculatorPro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatesByWeekNumberPage : ContentPage
    {
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        /// <summary>
        /// The Constructor of Dates By Week Number ContentPage
        /// </summary>
        public DatesByWeekNumberPage()
        {
            InitializeComponent();
            SetupColor();
            Clear(false);
        }

        /// <summary>
        /// This Method will setup the page color on page appearing.
        /// </summary>
        private void SetupColor()
        {
            // The colour is set here and again in OnAppearing, because another page may have
            // changed the shared NavigationPrimary resource while this page was hidden.
            Application.Current.Resources["NavigationPrimary"] = ColorService.GetDarkColor(MenuItemType.DatesByWeekNumber);
        }


        /// <summary>
        /// Override OnAppearing Method for do custom task on page appearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetupColor();
        }

        /// <summary>
        /// The Event Handler for ShareThis_Clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShareThis_Clicked(object sender, EventArgs e)
        {
            RootPage.ShareThis();
        }

        /// <summary>
        /// The Event Handler for RateThis_Clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RateThis_Clicked(object sender, EventArgs e)
        {
            RootPage.RateThis();
        }

        /// <summary>
        /// The Event Handler for Feedback_Clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Feedback_Clicked(object sender, EventArgs e)
        {
            RootPage.Feedback();
        }

        /// <summary>
        /// The Event Handler for Setting_Clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Setting_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage());
        }


        /// <summary>
        /// The Event Handler for ButtonCalculate_Clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCalculate_Clicked(object sender, EventArgs e)
        {
            CalculateWeekDates();
        }


        /// <summary>
        /// The Event Handler for ButtonClear_Clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClear_Clicked(object sender, EventArgs e)
        {
            // Only the year is emptied here; the week Entry keeps its text.
            EntryYear.Text = "";
            Clear(false);
        }


        /// <summary>
        /// This method will calculate the start and end dates of the given week
        /// </summary>
        private void CalculateWeekDates()
        {
            try
            {
                // Hide the previous result first, so any early return or exception leaves no stale
                // dates on screen.
                Clear(false);

                // The trimmed text is written back to the Entry, which raises its TextChanged
                // event and hides the result again. That is harmless here because the result is
                // only shown at the end.
                this.EntryYear.Text = this.EntryYear.Text.Trim();

                if (this.EntryYear.Text == "")
                {
                    DisplayAlert("Invalid Year", "Enter valid Year.", "OK");
                    return;
                }

                // char.IsNumber also accepts non-ASCII digits and other numeric characters, so
                // text that passes here can still fail to convert and reach the catch below.
                if (!this.EntryYear.Text.All(char.IsNumber))
                {
                    DisplayAlert("Invalid Year", "Enter valid Year.", "OK");
                    return;
                }

                this.EntryWeek.Text = this.EntryWeek.Text.Trim();

                if (this.EntryWeek.Text == "")
                {
                    DisplayAlert("Invalid Week", "Enter valid Week.", "OK");
                    return;
                }

                if (!this.EntryWeek.Text.All(char.IsNumber))
                {
                    DisplayAlert("Invalid Week", "Enter valid Week.", "OK");
                    return;
                }

                // Convert.ToInt16 throws for values above 32767. Year 0, or a year or offset
                // outside DateTime's range, makes the DateTime calls throw. All of these end in
                // the catch below.
                int askedYear = Convert.ToInt16(this.EntryYear.Text);
                int askedWeek = Convert.ToInt16(this.EntryWeek.Text);

                var firstDayOfYear = new DateTime(askedYear, 1, 1);

                // Week 1 is the week that contains January 1, and each later week is seven days
                // further on. Week 0 gives -7 days, so it lands in the last week of the previous
                // year.
                var daysToWeek = (askedWeek - 1) * 7;

                var firstDateByWeek = firstDayOfYear.AddDays(daysToWeek);

                var startDayOfWeekDay = firstDateByWeek.DayOfWeek;

                // Step back to the Sunday on or before that day: DayOfWeek counts Sunday as 0, so
                // a Sunday stays put and a Saturday moves back six days. Example: 1 Jan 2021 is a
                // Friday, so week 1 of 2021 starts on 27 Dec 2020.
                var firstDateByGivenWeek = firstDateByWeek.AddDays(-((int)startDayOfWeekDay));

                var weekStartDate = firstDateByGivenWeek.ToShortDateString();
                // The end date is the Saturday six days after the start date.
                var weekEndDate = firstDateByGivenWeek.AddDays(6).ToShortDateString();

                LabelResult1.Text = "Week Start date: " + weekStartDate;
                LabelResult2.Text = "Week End date: " + weekEndDate;
                // Show the result section only after both labels hold the new dates.
                Clear(true);
            }
            catch
            {
                DisplayAlert("Invalid Week/Year", "Enter valid Week/Year.", "OK");
            }
        }

        /// <summary>
        /// Method for clear controls by given Visibility
        /// </summary>
        private void Clear(bool visible)
        {
            ResultSectionCaption.IsVisible = visible;
            ResultGrid.IsVisible = visible;
        }

        /// <summary>
        /// The Text Changed Event Handler for EntryYear
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EntryYear_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit makes the result section stale, so it is hidden until the next calculation.
            Clear(false);
        }

        /// <summary>
        /// The Text Changed Event Handler for EntryWeek
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EntryWeek_TextChanged(object sender, TextChangedEventArgs e)
        {
            Clear(false);
        }
    }
}
