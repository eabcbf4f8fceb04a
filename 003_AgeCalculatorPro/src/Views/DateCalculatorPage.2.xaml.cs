using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgeCalculatorPro.CustomRenders;
using AgeCalculatorPro.MVVM;
using AgeCalculatorPro.Services;
using Plugin.Share;

namespace AgeCalculatorPro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateCalculatorPage : ContentPage
    {
        BoxViewColorTimer timer;

        public DateCalculatorPage()
        {
            this.InitializeComponent();
        }

        private void DatePickerDateOfBirth_Unfocused(object sender, FocusEventArgs e)
        {
            var selectedDate = DatePickerDateOfBirth.Date;
            UpdateDateOfBirth(selectedDate);
        }

        private void DatePickerDateOfBirth_DateSelected(object sender, DateChangedEventArgs e)
        {
            var selectedDate = DatePickerDateOfBirth.Date;
            UpdateDateOfBirth(selectedDate);
        }

        private void EntryDateOfBirth_TextChanged(object sender, TextChangedEventArgs e)
        {
            var etext = (Xamarin.Forms.Entry)sender;
            // A null result means the typed text gave no date to apply. In that case the stored
            // date and the other controls stay as they are.
            var setDate = VisualValidationExtension.OnTextChanged(etext, DatePickerDateOfBirth.Date);

            if (setDate.HasValue)
            {
                UpdateDateOfBirth(setDate.Value);
            }
        }

        private DateTime _startDate;
        /// <summary>
        /// This is the single place that sets _startDate. It also writes the value back to the
        /// caption, picker and entry. Those writes can raise DateSelected or TextChanged again,
        /// which calls back in here. The loop settles because the second pass writes the same
        /// values, and the controls raise no event when nothing changes.
        /// </summary>
        private void UpdateDateOfBirth(DateTime selectedDate)
        {
            _startDate = selectedDate;

            LabelDateOfBirth.Text = _startDate.ToString("MM/dd/yyyy");
            LabelDateOfBirthDay.Text = _startDate.ToString("ddd");
            DatePickerDateOfBirth.Date = _startDate;
            EntryDateOfBirth.Text = _startDate.ToString("MM/dd/yyyy");
        }

        private void ButtonDateOfBirth_Clicked(object sender, System.EventArgs e)
        {
            FrameDateOfBirth.IsVisible = !FrameDateOfBirth.IsVisible;

            // The field holds only the latest timer. Device.StartTimer keeps calling OnTimerTick
            // every 200 ms until it returns false, so a timer started by an earlier click is not
            // stopped by replacing it here.
            timer = new BoxViewColorTimer(FrameDateOfBirth.Content);
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, 200), timer.OnTimerTick);
        }

        private void TimePickerDateOfBirth_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var time = TimePickerDateOfBirth.Time;
            // Drops the stored time of day and keeps midnight of the stored date, so the picker's
            // time replaces the old time instead of adding to it. For example, 03/05/2020 10:00
            // with the picker at 14:30 gives 03/05/2020 14:30.
            var timeOnly = _startDate.Date;
            var newDate = timeOnly.Add(time);

            // Until a start date has been chosen, _startDate is still default(DateTime), which
            // falls in year 1. Any time added to it stays far below 1200, so the picker is put
            // back to the stored time and nothing is saved. The same guard protects the end date.
            if (newDate.Year < 1200)
            {
                TimePickerDateOfBirth.Time = _startDate.TimeOfDay;
                return;
            }

            UpdateDateOfBirth(newDate);
        }

        private void DatePickerEndDate_Unfocused(object sender, FocusEventArgs e)
        {
            var selectedDate = DatePickerEndDate.Date;
            UpdateEndDate(selectedDate);
        }

        private void DatePickerEndDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            var selectedDate = DatePickerEndDate.Date;
            UpdateEndDate(selectedDate);
        }

        private void EntryEndDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            var etext = (Xamarin.Forms.Entry)sender;
            var setDate = VisualValidationExtension.OnTextChanged(etext, DatePickerEndDate.Date);

            if (setDate.HasValue)
            {
                UpdateEndDate(setDate.Value);
            }
        }

        private DateTime _endDate;
        /// <summary>
        /// This is the single place that sets _endDate. It writes back to the controls the same way
        /// UpdateDateOfBirth does.
        /// </summary>
        private void UpdateEndDate(DateTime selectedDate)
        {
            _endDate = selectedDate;

            LabelEndDate.Text = _endDate.ToString("MM/dd/yyyy");
            LabelEndDateDay.Text = _endDate.ToString("ddd");
            DatePickerEndDate.Date = _endDate;
            EntryEndDate.Text = _endDate.ToString("MM/dd/yyyy");
        }

        private void ButtonEndDate_Clicked(object sender, System.EventArgs e)
        {
            FrameEndDate.IsVisible = !FrameEndDate.IsVisible;

            timer = new BoxViewColorTimer(FrameEndDate.Content);
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, 200), timer.OnTimerTick);
        }

        private void TimePickerEndDate_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var time = TimePickerEndDate.Time;
            var timeOnly = _endDate.Date;
            var newDate = timeOnly.Add(time);

            // Same guard as the start time. Until an end date is set, the time change is reverted.
            if (newDate.Year < 1200)
            {
                TimePickerEndDate.Time = _endDate.TimeOfDay;
                return;
            }

            UpdateEndDate(newDate);
        }

        private void SwitchIgnoreTime_Toggled(object sender, ToggledEventArgs e)
        {
            UpdateIgnoreTime(e.Value);
        }

        private void CalculateButton_Clicked(object sender, System.EventArgs e)
        {
            var ignoreTime = SwitchIgnoreTime.IsToggled;
            var beginDate = _startDate;
            var endDate = _endDate;
            // Both stored values still carry their time of day. How much of it counts is left to
            // DateCalculate through ignoreTime.
            var calc = new DateCalculate(beginDate, endDate, ignoreTime);

            #region Age Results
            LabelAgeYears.Text = calc.Age.Years.ToString();
            LabelAgeMonths.Text = calc.Age.Months.ToString();
            LabelAgeDays.Text = calc.Age.Days.ToString();
            LabelAgeHours.Text = calc.Age.Hours.ToString();
            #endregion

            #region Totals Results
            LabelTotalYears.Text = calc.Totals.TotalYears.ToString();
            LabelTotalMonths.Text = calc.Totals.TotalMonths.ToString();
            LabelTotalWeeks.Text = calc.Totals.TotalWeeks.ToString();
            LabelTotalDays.Text = calc.Totals.TotalDays.ToString();
            LabelTotalHours.Text = calc.Totals.TotalHours.ToString();
            LabelTotalMinutes.Text = calc.Totals.TotalMinutes.ToString();
            LabelTotalSeconds.Text = calc.Totals.TotalSeconds.ToString();
            #endregion
        }

        private void CancelButton_Clicked(object sender, System.EventArgs e)
        {
            // Both ends get the same instant, so pressing Calculate right after Clear works on a
            // zero-length span.
            var now = DateTime.Now;
            UpdateDateOfBirth(now);
            UpdateEndDate(now);
            ButtonDateOfBirth.IsVisible = true;
            ButtonEndDate.IsVisible = true;
            FrameDateOfBirth.IsVisible = false;
            FrameEndDate.IsVisible = false;
            // This only resets the button and frame visibility. It does not change
            // SwitchIgnoreTime.IsToggled, which is the value Calculate reads.
            UpdateIgnoreTime(false);

            LabelAgeYears.Text = "0";
            LabelAgeMonths.Text = "0";
            LabelAgeDays.Text = "0";
            LabelAgeHours.Text = "0";

            LabelTotalYears.Text = "0";
            LabelTotalMonths.Text = "0";
            LabelTotalWeeks.Text = "0";
            LabelTotalDays.Text = "0";
            LabelTotalHours.Text = "0";
            LabelTotalMinutes.Text = "0";
            LabelTotalSeconds.Text = "0";
        }

        private void Setting_Clicked(object sender, System.EventArgs e)
        {
            // A new settings page is pushed on every tap. This needs the page to sit inside a
            // NavigationPage.
            var page = new DateCalculatorSettingPage();
            Navigation.PushAsync(page);
        }

        private void UpdateIgnoreTime(bool ignore)
        {
            if (ignore)
            {
                ButtonDateOfBirth.IsVisible = true;
                ButtonEndDate.IsVisible = true;
                FrameDateOfBirth.IsVisible = false;
                FrameEndDate.IsVisible = false;
            }
            else
            {
                ButtonDateOfBirth.IsVisible = true;
                ButtonEndDate.IsVisible = true;
                FrameDateOfBirth.IsVisible = false;
                FrameEndDate.IsVisible = false;
            }
        }

        /// <summary>
        /// The async void handler has no caller to pass an exception to. Failures from the share
        /// sheet are caught here so they do not reach the UI thread.
        /// </summary>
        private async void ShareThis_Clicked(object sender, EventArgs e)
        {
            try
            {
                var message = $@"Garvovia Age Calculator Pro on Android
https://play.google.com/store/apps/details?id=com.garvovia.agecalculatorpro
Garvovia Age Calculator Pro on iPhone/iPad
https://itunes.apple.com/us/app/agecalculator-pro-free/id1319063838?ls=1&mt=8
Garvovia Age Calculator Pro for Windows 10
https://www.microsoft.com/store/apps/9pd38mwphp8m";

                string title = $"Share Garvovia Age Calculator Pro";
                await CrossShare.Current.Share(message, title);
            }
            catch
            { }
        }

        private async void RateThis_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Only Android and iOS open a store page; on any other platform this does nothing.
                if (Device.RuntimePlatform == Device.Android)
                {
                    await CrossShare.Current.OpenBrowser("https://play.google.com/store/apps/details?id=com.garvovia.agecalculatorpro");
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    await CrossShare.Current.OpenBrowser("https://itunes.apple.com/us/app/agecalculator-pro-free/id1319063838?ls=1&mt=8");
                }
            }
            catch { }
        }

        private async void Feedback_Clicked(object sender, EventArgs e)
        {
            try
            {
                await CrossShare.Current.OpenBrowser("https://helpdesk.example/support/tickets/new?forum_id=71000073594");
            }
            catch { }
        }
    }
}
