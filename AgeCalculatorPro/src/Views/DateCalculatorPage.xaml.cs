/*
 * Code-behind for a Xamarin.Forms page that measures the span between two typed dates, with
 * optional times. Each time the page appears, it reads the date and time formats from
 * Application.Current.Properties, seeding defaults on first run. It then builds an input mask from
 * the date format, resets both pickers to now and hides the results. Picker handlers copy the
 * chosen date into the matching entry in that format, and the calculate button parses both entries
 * with it. Most input changes call VisibleResult(false), so results on screen are cleared as soon
 * as an input no longer matches them.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using System.ComponentModel;
using Xamarin.Forms.Xaml;
using System.Globalization;
using AgeCalculatorPro.Models;

namespace AgeCalculatorPro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateCalculatorPage : ContentPage
    {
        /// <summary>
        /// Cast with as on every access, so it is null when the main page is not a MainPage; the
        /// share, rate and feedback handlers go through it.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        /// <summary>
        /// These fields are empty until LoadControls runs from OnAppearing; parsing and formatting
        /// in the handlers depend on them being filled.
        /// </summary>
        string constDateFormat = string.Empty;
        string constTimeFormat = string.Empty;
        string constDateMaskFormat = string.Empty;
        string constSaveDate = string.Empty;
        string constDateEntryPlaceholderText = string.Empty;

        DateTime currentDate = DateTime.Now;

        public DateCalculatorPage()
        {
            InitializeComponent();

            SetupColor();
        }
        private void SetupColor()
        {
            // Writes a shared application resource, so the navigation colour follows whichever
            // page set it last; OnAppearing calls this again to restore it for this page.
            Application.Current.Resources["NavigationPrimary"] = ColorService.GetDarkColor(MenuItemType.DateCalculator);
        }
        /// <summary>
        /// Returns the stored value as text; a missing key is created holding an empty string, and
        /// that empty string is returned.
        /// </summary>
        string GetAppProperyValue(string key)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                return Application.Current.Properties[key].ToString();
            }
            else
            {
                Application.Current.Properties[key] = "";
                return string.Empty;
            }
        }
        private void LoadControls(bool clear)
        {

            // The ID key marks that defaults were already seeded; when it exists the formats are
            // read back, and any of them that is missing comes back empty.
            if (Application.Current.Properties.ContainsKey("ID"))
            {
                constDateFormat = GetAppProperyValue("DateFormat");
                constTimeFormat = GetAppProperyValue("TimeFormat");
                constSaveDate = GetAppProperyValue("SaveDate");
            }
            else
            {
                Application.Current.Properties["ID"] = "1";
                Application.Current.Properties["DateFormat"] = "dd/MM/yyyy";
                Application.Current.Properties["TimeFormat"] = "hh:mm tt";
                Application.Current.Properties["SaveDate"] = "0";
                Application.Current.Properties["SavedDate"] = "";
                Application.Current.Properties["SavedTime"] = "";
                Application.Current.Properties["SavedDateFormat"] = "";
                Application.Current.Properties["SavedTimeFormat"] = "";
                // The save is not awaited; the fields are assigned directly below, so this page
                // does not wait on the save.
                Application.Current.SavePropertiesAsync();

                constDateFormat = "dd/MM/yyyy";
                constTimeFormat = "hh:mm tt";
            }



            // The mask keeps the first separator found (slash, then dash, else dot) and turns
            // every other character into X, e.g. dd/MM/yyyy becomes XX/XX/XXXX and yyyy-MM-dd
            // becomes XXXX-XX-XX.
            if (constDateFormat.Contains("/")) constDateMaskFormat = new String((from char r in constDateFormat select r == '/' ? '/' : 'X').ToArray());
            else if (constDateFormat.Contains("-")) constDateMaskFormat = new String((from char r in constDateFormat select r == '-' ? '-' : 'X').ToArray());
            else constDateMaskFormat = new String((from char r in constDateFormat select r == '.' ? '.' : 'X').ToArray());

            // Upper-cased so the hint reads DD/MM/YYYY for the default format.
            constDateEntryPlaceholderText = constDateFormat.ToUpper();
            EntryDateOfBirth.Placeholder = constDateEntryPlaceholderText;
            // Cleared first because this runs on every appearance; otherwise masks would pile up
            // on the entry.
            EntryDateOfBirth.Behaviors.Clear();
            EntryDateOfBirth.Behaviors.Add(new Behaviors.MaskedBehavior
            {
                Mask = constDateMaskFormat
            });
            TimePickerDateOfBirth.Format = constTimeFormat;

            EntryEndDate.Placeholder = constDateEntryPlaceholderText;
            EntryEndDate.Behaviors.Clear();
            EntryEndDate.Behaviors.Add(new Behaviors.MaskedBehavior
            {
                Mask = constDateMaskFormat
            });
            TimePickerEndDate.Format = constTimeFormat;

            // Pickers reset to the current moment while the entries are emptied, so nothing can be
            // calculated until a date is entered or picked.
            DatePickerEndDate.Date = System.DateTime.Now;
            TimePickerEndDate.Time = DateTime.Now.TimeOfDay;
            EntryEndDate.Text = "";

            DatePickerDateOfBirth.Date = System.DateTime.Now;
            TimePickerDateOfBirth.Time = DateTime.Now.TimeOfDay;
            EntryDateOfBirth.Text = "";

            VisibleResult(false);
            // Toggled fires only if the switch was on, and its handler hides results again.
            SwitchIgnoreTime.IsToggled = false;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetupColor();
            LoadControls(false);
        }
        /// <summary>
        /// Besides showing or hiding the four result sections, it re-centres the age labels on
        /// every call.
        /// </summary>
        private void VisibleResult(bool visible)
        {
            AgeSectionCaption.IsVisible = visible;
            AgeResult.IsVisible = visible;
            ExtraCaption.IsVisible = visible;
            ExtraResult.IsVisible = visible;

            LabelAgeYears.HorizontalOptions = LayoutOptions.Center;
            LabelAgeYears.VerticalOptions = LayoutOptions.Center;
            LabelAgeMonths.HorizontalOptions = LayoutOptions.Center;
            LabelAgeMonths.VerticalOptions = LayoutOptions.Center;
            LabelAgeDays.HorizontalOptions = LayoutOptions.Center;
            LabelAgeDays.VerticalOptions = LayoutOptions.Center;
            LabelAgeHours.HorizontalOptions = LayoutOptions.Center;
            LabelAgeHours.VerticalOptions = LayoutOptions.Center;
        }
        /// <summary>
        /// Broken-down values come from AgeCalculator, while totals of weeks, days, hours, minutes
        /// and seconds come from the raw TimeSpan between the two moments.
        /// </summary>
        private void Calculate(DateTime dateOfBirthEntered, DateTime endDate)
        {
            VisibleResult(true);

            AgeCalculator ageCalculator = new AgeCalculator();

            Result result = ageCalculator.CalculateDifference(dateOfBirthEntered, endDate, false);

            TimeSpan diff = endDate - dateOfBirthEntered;

            //age result
            LabelAgeYears.Text = result.Years + "";
            LabelAgeMonths.Text = result.Months.ToString("00");
            LabelAgeDays.Text = result.Days.ToString("00");
            LabelAgeHours.Text = result.Hours.ToString("00") + ":" + result.Minutes.ToString("00") + "";

            //total result
            LabelTotalYears.Text = result.Years + "";
            // Total months combine both parts, e.g. 2 years and 3 months gives 27.
            LabelTotalMonths.Text = result.Months + result.Years * 12 + "";
            // Integer division drops partial weeks, e.g. 20 days gives 2.
            LabelTotalWeeks.Text = diff.Days / 7 + "";
            LabelTotalDays.Text = diff.Days + "";
            // The 0 format rounds to whole units, e.g. 36.6 hours shows as 37.
            LabelTotalHours.Text = diff.TotalHours.ToString("0");
            LabelTotalMinutes.Text = diff.TotalMinutes.ToString("0");
            LabelTotalSeconds.Text = diff.TotalSeconds.ToString("0");
        }
        private void CalculateButton_Clicked(object sender, EventArgs e)
        {
            CalculateButtonClick();
        }
        private void CalculateButtonClick()
        {
            try
            {
                string selectedDate = EntryDateOfBirth.Text;
                string selectedDateFormat = constDateFormat;

                string selectedDateEndDate = EntryEndDate.Text;
                string selectedDateEndDateFormat = constDateFormat;

                // With times included, the time text and the time format are appended, so e.g.
                // 05/03/2020 02:30 PM is parsed with dd/MM/yyyy hh:mm tt.
                if (!SwitchIgnoreTime.IsToggled)
                {
                    selectedDate = selectedDate + " " + GetAMPM(TimePickerDateOfBirth.Time.Hours, TimePickerDateOfBirth.Time.Minutes);
                    selectedDateFormat = selectedDateFormat + " " + constTimeFormat;

                    selectedDateEndDate = selectedDateEndDate + " " + GetAMPM(TimePickerEndDate.Time.Hours, TimePickerEndDate.Time.Minutes);
                    selectedDateEndDateFormat = selectedDateEndDateFormat + " " + constTimeFormat;
                }

                DateTime choice = DateTime.ParseExact(selectedDate, selectedDateFormat, CultureInfo.InvariantCulture);
                DateTime choiceEndDate = DateTime.ParseExact(selectedDateEndDate, selectedDateEndDateFormat, CultureInfo.InvariantCulture);

                // With time ignored both moments are midnight, and adding a day counts the end
                // date itself, e.g. the same date for start and end gives 1 day.
                if (SwitchIgnoreTime.IsToggled)
                {
                    choiceEndDate = choiceEndDate.AddDays(1);
                }

                Calculate(choice, choiceEndDate);

            }
            catch (Exception)
            {
                // Any exception from parsing (such as an empty or half-typed entry) or from
                // Calculate lands here, shows this alert and hides the results.
                string msg = " - Dates should be in correct format. (OR)\n - Start Date should be earlier.";
                DisplayAlert("Invalid Date(s)", msg, "OK");
                VisibleResult(false);
            }
        }
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            LoadControls(true);
        }
        private void DatePickerDateOfBirth_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Setting the text raises TextChanged, which refreshes the weekday label beside the
            // entry.
            EntryDateOfBirth.Text = DatePickerDateOfBirth.Date.ToString(constDateFormat, CultureInfo.InvariantCulture);
            VisibleResult(false);
        }
        private void DatePickerEndDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            EntryEndDate.Text = DatePickerEndDate.Date.ToString(constDateFormat, CultureInfo.InvariantCulture);
            VisibleResult(false);
        }
        /// <summary>
        /// Only the exact format hh:mm tt gets 12-hour text, e.g. 14 hours 5 minutes becomes 02:05
        /// PM; any other format gets zero-padded 24-hour text.
        /// </summary>
        private string GetAMPM(int hours, int minutes)
        {
            if (constTimeFormat == "hh:mm tt")
            {
                return hours < 12 ? hours.ToString("00") + ":" + minutes.ToString("00") + " AM" : (hours - 12).ToString("00") + ":" + minutes.ToString("00") + " PM";
            }
            else
            {
                return hours.ToString("00") + ":" + minutes.ToString("00");
            }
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
            // When this page is shown again after settings, OnAppearing reloads the formats, so
            // changes made there take effect.
            await Navigation.PushAsync(new SettingsPage());
        }

        private void ButtonDateOfBirth_Clicked(object sender, EventArgs e)
        {
            // Focusing the date picker opens its selector; the chosen date reaches the entry
            // through DateSelected or Unfocused.
            DatePickerDateOfBirth.Focus();
            VisibleResult(false);
        }

        private void ButtonEndDate_Clicked(object sender, EventArgs e)
        {
            DatePickerEndDate.Focus();
            VisibleResult(false);
        }

        private void DatePickerDateOfBirth_Unfocused(object sender, FocusEventArgs e)
        {
            // Also copies on dismissal, so closing the selector without changing the date still
            // fills the entry with the picker's current date.
            EntryDateOfBirth.Text = DatePickerDateOfBirth.Date.ToString(constDateFormat, CultureInfo.InvariantCulture);
            VisibleResult(false);
        }

        private void DatePickerEndDate_Unfocused(object sender, FocusEventArgs e)
        {
            EntryEndDate.Text = DatePickerEndDate.Date.ToString(constDateFormat, CultureInfo.InvariantCulture);
            VisibleResult(false);
        }

        private void TimePickerDateOfBirth_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property notifications from the picker are ignored; only a change of Time
            // hides results.
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                VisibleResult(false);
            }
        }

        private void TimePickerEndDate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                VisibleResult(false);
            }
        }

        /// <summary>
        /// Always appends the time with the time format, even when time is ignored, so the parse
        /// shape matches; e.g. 25/12/2020 shows Fri, and incomplete text clears the label.
        /// </summary>
        private void EntryDateOfBirth_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string selectedDate = EntryDateOfBirth.Text + " " + GetAMPM(TimePickerDateOfBirth.Time.Hours, TimePickerDateOfBirth.Time.Minutes);
                string selectedDateFormat = constDateFormat + " " + constTimeFormat;

                DateTime choice = DateTime.ParseExact(selectedDate, selectedDateFormat, CultureInfo.InvariantCulture);
                LabelDateOfBirthDay.Text = choice.Date.ToString("ddd");
            }
            catch
            {
                LabelDateOfBirthDay.Text = "";
            }
        }

        private void EntryEndDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string selectedDate = EntryEndDate.Text + " " + GetAMPM(TimePickerEndDate.Time.Hours, TimePickerEndDate.Time.Minutes);
                string selectedDateFormat = constDateFormat + " " + constTimeFormat;

                DateTime choice = DateTime.ParseExact(selectedDate, selectedDateFormat, CultureInfo.InvariantCulture);
                // No culture is passed here, so the day abbreviation follows the device's current
                // culture.
                LabelEndDateDay.Text = choice.Date.ToString("ddd");
            }
            catch
            {
                LabelEndDateDay.Text = "";
            }

        }

        private void SwitchIgnoreTime_Toggled(object sender, ToggledEventArgs e)
        {
            // Both times are forced to midnight while time is ignored; switching back off leaves
            // them at midnight until changed.
            if (SwitchIgnoreTime.IsToggled)
            {
                TimePickerDateOfBirth.Time = new TimeSpan(0, 0, 0);
                TimePickerEndDate.Time = new TimeSpan(0, 0, 0);
            }

            VisibleResult(false);
        }
    }
}
