/*
 * Lets the user pick two times of day and shows the hours and minutes between them, ignoring which
 * one is later. Each time the page appears it sets the shared navigation color, applies any stored
 * time format, resets both pickers to the current minute and hides the result. Any change to
 * either picker's time hides the result again until Calculate is pressed. Share, rate and feedback
 * actions go to the application's main page.
 */
using AgeCalculatorPro.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgeCalculatorPro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeCalculatorPage : ContentPage
    {
        /// <summary>
        /// Cast with `as`, so this is null when the app's main page is some other type.
        /// </summary>
        private MainPage RootPage { get => Application.Current.MainPage as MainPage; }
        private string constTimeFormat = string.Empty;
        private DateTime currentDate = DateTime.Now;
        public TimeCalculatorPage()
        {
            InitializeComponent();
            SetupColor();
        }
        private void SetupColor()
        {
            // This writes to the app-wide resource dictionary, so it is repeated on each
            // appearance to restore this page's color after other pages change it.
            Application.Current.Resources["NavigationPrimary"] = ColorService.GetDarkColor(MenuItemType.TimeCalculator);
        }
        private string GetAppProperyValue(string key)
        {
            if (Application.Current.Properties.ContainsKey(key))
                return Application.Current.Properties[key].ToString();
            else
            {
                // Storing an empty value means the key exists on later lookups.
                Application.Current.Properties[key] = "";
                return string.Empty;
            }
        }
        private void LoadControls(bool clear)
        {
            // Without an "ID" property the format stays as previously loaded, which starts out
            // empty.
            if (Application.Current.Properties.ContainsKey("ID"))
            {
                constTimeFormat = GetAppProperyValue("TimeFormat");
            }

            TimePickerStartTime.Format = constTimeFormat;
            TimePickerEndTime.Format = constTimeFormat;

            // Both pickers start at the same current time, in whole minutes as they show it, so the
            // difference is zero until one of them changes and never counts hidden seconds.
            var now = DateTime.Now;
            TimePickerStartTime.Time = new TimeSpan(now.Hour, now.Minute, 0);
            TimePickerEndTime.Time = TimePickerStartTime.Time;
            VisibleResult(false);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetupColor();
            LoadControls(false);
        }
        private void VisibleResult(bool visible)
        {
            ResultSectionCaption.IsVisible = visible;
            ResultGrid.IsVisible = visible;
        }
        private void CalculateButton_Clicked(object sender, EventArgs e)
        {
            CalculateButtonClick();
        }
        private void CalculateButtonClick()
        {
            try
            {
                VisibleResult(true);
                var diff = TimePickerStartTime.Time - TimePickerEndTime.Time;
                // Start minus end can be negative, e.g. 09:30 − 11:45 gives −2:15, formatted
                // "-02:-15", and the sign removal turns that into "02:15". Days are ignored, which
                // holds while both times lie within one day.
                LabelResult1.Text = $"Time difference is: {diff.Hours:00}:{diff.Minutes:00}".Replace("-","");
            }
            catch (Exception)
            {
                var message = " - Time should be in correct format.";
                DisplayAlert("Invalid Input", message, "OK");
                VisibleResult(false);
            }
        }
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Cancel just resets both pickers to the current minute and hides the result.
            LoadControls(true);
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
        private void TimePickerStartTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to the Time property hides the result, so other property changes such
            // as Format leave it showing.
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                VisibleResult(false);
            }
        }

        private void TimePickerEndTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                VisibleResult(false);
            }
        }
    }
}
