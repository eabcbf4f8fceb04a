/*
 * Runs an age calculator page that reads date and time text formats from the application's
 * persisted properties, writes defaults on first run, and builds entry masks and placeholders from
 * them. The date and time pickers copy their picks into the text entries, and any input change
 * hides the results. The Calculate button joins each entry's text with its picker time, parses the
 * result exactly, and passes both dates to Calculate. Calculate fills the age, totals, the next
 * ten birthdays and the countdown to the next birthday.
 */
using System;
using System.Linq;
using System.Globalization;
using Xamarin.Forms;

namespace AgeCalculatorPro.Views
{
    public partial class AgeCalculatorPage : ContentPage
    {
        /// <summary>
        /// Resolves to null when the application's main page is not a MainPage, so the share, rate
        /// and feedback handlers depend on that root page.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// These fields cache the stored settings that LoadControls derives; the parse and format
        /// calls read them later, so LoadControls must run before any of those handlers.
        /// </summary>
        private string constDateFormat = string.Empty;
        private string constTimeFormat = string.Empty;
        private string constDateMaskFormat = string.Empty;
        private string constSaveDate = string.Empty;
        private string constDateEntryPlaceholderText = string.Empty;
        DateTime currentDate = DateTime.Now;

        public AgeCalculatorPage()
        {
            InitializeComponent();
            SetupColor();
        }

        /// <summary>
        /// Returns the stored value as text. A missing key is first created with an empty string,
        /// so later ContainsKey checks find it and return it as empty text.
        /// </summary>
        private string GetAppProperyValue(string key)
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

        /// <summary>
        /// The "ID" key marks that defaults were written; without it, every format setting is
        /// seeded once. The defaults are saved asynchronously without awaiting, so the in-memory
        /// values are set directly rather than read back. The rest of the method rebuilds the entry
        /// masks and resets both dates to now, discarding earlier input.
        /// </summary>
        void LoadControls(bool clear)
        {
            if(Application.Current.Properties.ContainsKey("ID"))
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
                Application.Current.SavePropertiesAsync();
                constDateFormat = "dd/MM/yyyy";
                constTimeFormat = "hh:mm tt";
            }

            // The mask keeps the format's separator and turns every other character into X, for
            // example "dd/MM/yyyy" becomes "XX/XX/XXXX" and "yyyy-MM-dd" becomes "XXXX-XX-XX". Any
            // format without '/' or '-' falls into the dot branch.
            if (constDateFormat.Contains("/"))
            {
                constDateMaskFormat = new string(constDateFormat.Select(r => r == '/' ? '/' : 'X').ToArray());
            }
            else if(constDateFormat.Contains("-"))
            {
                constDateMaskFormat = new string(constDateFormat.Select(r => r == '-' ? '-' : 'X').ToArray());
            }
            else
            {
                constDateMaskFormat = new string(constDateFormat.Select(r => r == '.' ? '.' : 'X').ToArray());
            }

            // The placeholder shows the format in capitals, so "dd/MM/yyyy" is shown as
            // "DD/MM/YYYY".
            constDateEntryPlaceholderText = constDateFormat.ToUpper();
            EntryDateOfBirth.Placeholder = constDateEntryPlaceholderText;
            // Behaviours are cleared before adding, because this method runs on every appearance
            // and masks would otherwise pile up.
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

            DatePickerEndDate.Date = DateTime.Now;
            TimePickerEndDate.Time = DateTime.Now.TimeOfDay;
            // InvariantCulture keeps '/' literal. Under a culture with another date separator, the
            // text would not match the mask or the later ParseExact.
            EntryEndDate.Text = DateTime.Now.ToString(constDateFormat, CultureInfo.InvariantCulture);

            DatePickerDateOfBirth.Date = DateTime.Now;
            TimePickerDateOfBirth.Time = DateTime.Now.TimeOfDay;
            EntryDateOfBirth.Text = "";

            VisibleResult(false);
            SwitchIgnoreTime.IsToggled = false;
        }

        /// <summary>
        /// Runs each time the page is shown, including on return from the settings page, so changed
        /// formats take effect there; it also clears the user's entries and hides results.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetupColor();
            LoadControls(false);
        }

        /// <summary>
        /// Called from both the constructor and OnAppearing so the shared "NavigationPrimary"
        /// resource gets this page's colour back after another page replaces it.
        /// </summary>
        void SetupColor()
        {
            Application.Current.Resources["NavigationPrimary"] = Models.ColorService.GetDarkColor(Models.MenuItemType.AgeCalculator);
        }

        /// <summary>
        /// Besides toggling the four result sections, this resets the alignment of each result
        /// label on every call.
        /// </summary>
        void VisibleResult(bool visible)
        {            
            AgeSectionCaption.IsVisible = visible;
            AgeResult.IsVisible = visible;

            NextBirthdayCaption.IsVisible = visible;
            NextBirthdayResult.IsVisible = visible;

            ExtraCaption.IsVisible = visible;
            ExtraResult.IsVisible = visible;

            UpcomingCaption.IsVisible = visible;
            UpcomingResult.IsVisible = visible;

            LabelAgeYears.HorizontalOptions = LayoutOptions.Center;
            LabelAgeYears.VerticalOptions = LayoutOptions.Center;
            LabelAgeMonths.HorizontalOptions = LayoutOptions.Center;
            LabelAgeMonths.VerticalOptions = LayoutOptions.Center;
            LabelAgeDays.HorizontalOptions = LayoutOptions.Center;
            LabelAgeDays.VerticalOptions = LayoutOptions.Center;
            LabelAgeHours.HorizontalOptions = LayoutOptions.Center;
            LabelAgeHours.VerticalOptions = LayoutOptions.Center;

            LabelNextBirthdayMonths.HorizontalOptions = LayoutOptions.Center;
            LabelNextBirthdayMonths.VerticalOptions = LayoutOptions.Center;
            LabelNextBirthdayDays.HorizontalOptions = LayoutOptions.Center;
            LabelNextBirthdayDays.VerticalOptions = LayoutOptions.Center;
            LabelNextBirthdayHours.HorizontalOptions = LayoutOptions.Center;
            LabelNextBirthdayHours.VerticalOptions = LayoutOptions.Center;

            LabelUpcomingDate1.HorizontalOptions = LayoutOptions.End;
            LabelUpcomingDate1.VerticalOptions = LayoutOptions.Center;
            LabelUpcomingDate2.HorizontalOptions = LayoutOptions.End;
            LabelUpcomingDate2.VerticalOptions = LayoutOptions.Center;
            LabelUpcomingDate3.HorizontalOptions = LayoutOptions.End;
            LabelUpcomingDate3.VerticalOptions = LayoutOptions.Center;
            LabelUpcomingDate4.HorizontalOptions = LayoutOptions.End;
            LabelUpcomingDate4.VerticalOptions = LayoutOptions.Center;
            LabelUpcomingDate5.HorizontalOptions = LayoutOptions.End;
            LabelUpcomingDate5.VerticalOptions = LayoutOptions.Center;
            LabelUpcomingDate6.HorizontalOptions = LayoutOptions.End;
            LabelUpcomingDate6.VerticalOptions = LayoutOptions.Center;
            LabelUpcomingDate7.HorizontalOptions = LayoutOptions.End;
            LabelUpcomingDate7.VerticalOptions = LayoutOptions.Center;
            LabelUpcomingDate8.HorizontalOptions = LayoutOptions.End;
            LabelUpcomingDate8.VerticalOptions = LayoutOptions.Center;
            LabelUpcomingDate9.HorizontalOptions = LayoutOptions.End;
            LabelUpcomingDate9.VerticalOptions = LayoutOptions.Center;
            LabelUpcomingDate10.HorizontalOptions = LayoutOptions.End;
            LabelUpcomingDate10.VerticalOptions = LayoutOptions.Center;
        }

        /// <summary>
        /// Callers must pass dates already parsed in the current formats. Both result blocks come
        /// from CalculateDifference: one from birth to end, the other from end to the next
        /// birthday. The weekly and raw totals come from the plain TimeSpan instead.
        /// </summary>
        void Calculate(DateTime dateOfBirthEntered, DateTime endDate)
        {
           VisibleResult(true);
           AgeCalculator ageCalculator = new AgeCalculator();
           Result result = ageCalculator.CalculateDifference(dateOfBirthEntered, endDate,false);

           TimeSpan difference = (endDate - dateOfBirthEntered);
           TimeSpan nextYearDifference = (result.PastYearDate.AddYears(1) - endDate);

            LabelAgeYears.Text = result.Years.ToString();
            LabelAgeMonths.Text = result.Months.ToString("00");
            LabelAgeDays.Text = result.Days.ToString("00");
            LabelAgeHours.Text = result.Hours.ToString("00") + ":" + result.Minutes.ToString("00");

            LabelTotalYears.Text = result.Years.ToString();
            // Total months joins whole years and leftover months: 3 years and 4 months gives 40.
            LabelTotalMonths.Text = (result.Months + (result.Years * 12)).ToString("0");
            // Integer division drops part-weeks: 100 days gives 14 weeks.
            LabelTotalWeeks.Text = ((difference.Days) / 7).ToString("0");
            LabelTotalDays.Text = (difference.Days).ToString("0");
            // Format "0" rounds the fractional totals to the nearest whole number, unlike the
            // truncated days and weeks.
            LabelTotalHours.Text = (difference.TotalHours).ToString("0");
            LabelTotalMinutes.Text = (difference.TotalMinutes).ToString("0");
            LabelTotalSeconds.Text = (difference.TotalSeconds).ToString("0");

            // The upcoming dates add whole years to the birth date itself, not to PastYearDate, so
            // 29 February moves to 28 February only in non-leap years.
            LabelUpcomingDate1.Text = (dateOfBirthEntered.AddYears(result.Years + 1)).ToString("dd MMM yyyy");
            LabelUpcomingDate2.Text = (dateOfBirthEntered.AddYears(result.Years + 2)).ToString("dd MMM yyyy");
            LabelUpcomingDate3.Text = (dateOfBirthEntered.AddYears(result.Years + 3)).ToString("dd MMM yyyy");
            LabelUpcomingDate4.Text = (dateOfBirthEntered.AddYears(result.Years + 4)).ToString("dd MMM yyyy");
            LabelUpcomingDate5.Text = (dateOfBirthEntered.AddYears(result.Years + 5)).ToString("dd MMM yyyy");
            LabelUpcomingDate6.Text = (dateOfBirthEntered.AddYears(result.Years + 6)).ToString("dd MMM yyyy");
            LabelUpcomingDate7.Text = (dateOfBirthEntered.AddYears(result.Years + 7)).ToString("dd MMM yyyy");
            LabelUpcomingDate8.Text = (dateOfBirthEntered.AddYears(result.Years + 8)).ToString("dd MMM yyyy");
            LabelUpcomingDate9.Text = (dateOfBirthEntered.AddYears(result.Years + 9)).ToString("dd MMM yyyy");
            LabelUpcomingDate10.Text = (dateOfBirthEntered.AddYears(result.Years + 10)).ToString("dd MMM yyyy");

            LabelUpcomingDay1.Text = (dateOfBirthEntered.AddYears(result.Years + 1)).ToString("dddd");
            LabelUpcomingDay2.Text = (dateOfBirthEntered.AddYears(result.Years + 2)).ToString("dddd");
            LabelUpcomingDay3.Text = (dateOfBirthEntered.AddYears(result.Years + 3)).ToString("dddd");
            LabelUpcomingDay4.Text = (dateOfBirthEntered.AddYears(result.Years + 4)).ToString("dddd");
            LabelUpcomingDay5.Text = (dateOfBirthEntered.AddYears(result.Years + 5)).ToString("dddd");
            LabelUpcomingDay6.Text = (dateOfBirthEntered.AddYears(result.Years + 6)).ToString("dddd");
            LabelUpcomingDay7.Text = (dateOfBirthEntered.AddYears(result.Years + 7)).ToString("dddd");
            LabelUpcomingDay8.Text = (dateOfBirthEntered.AddYears(result.Years + 8)).ToString("dddd");
            LabelUpcomingDay9.Text = (dateOfBirthEntered.AddYears(result.Years + 9)).ToString("dddd");
            LabelUpcomingDay10.Text = (dateOfBirthEntered.AddYears(result.Years + 10)).ToString("dddd");

            // The next birthday is the birth date moved to age plus one years, the same date as
            // the first upcoming date. Its months, days, hours and minutes form the countdown.
            Result nextBirthResult = ageCalculator.CalculateDifference(endDate, dateOfBirthEntered.AddYears(result.Years + 1), true);
            LabelNextBirthdayMonths.Text = nextBirthResult.Months.ToString("00");
            LabelNextBirthdayDays.Text = nextBirthResult.Days.ToString("00");
            LabelNextBirthdayHours.Text = nextBirthResult.Hours.ToString("00") + ":" + nextBirthResult.Minutes.ToString("00");
        }

        void CalculateButton_Clicked(object sender, EventArgs e)
        {
            CalculateButtonClick();
        }

        /// <summary>
        /// Wraps all parsing and calculation so that any exception, from bad text or thrown inside
        /// Calculate, ends in the alert and hidden results.
        /// </summary>
        void CalculateButtonClick()
        {         
            try
            {
                string entryDateDOB = EntryDateOfBirth.Text;
                string formatDOB = constDateFormat;

                string entryEndDate = EntryEndDate.Text;
                string formatEndDate = constDateFormat;

                // With time included, the text and format grow together, for example "05/03/1990
                // 02:30 PM" parsed with "dd/MM/yyyy hh:mm tt". GetAMPM must produce text that
                // matches constTimeFormat.
                if (!SwitchIgnoreTime.IsToggled)
                {
                    entryDateDOB += " " + GetAMPM(TimePickerDateOfBirth.Time.Hours, TimePickerDateOfBirth.Time.Minutes);
                    formatDOB += " " + constTimeFormat;

                    entryEndDate += " " + GetAMPM(TimePickerEndDate.Time.Hours, TimePickerEndDate.Time.Minutes);
                    formatEndDate += " " + constTimeFormat;
                }

                var dateOfBirthEntered = DateTime.ParseExact(entryDateDOB, formatDOB, CultureInfo.InvariantCulture);
                var dateEndDate = DateTime.ParseExact(entryEndDate, formatEndDate, CultureInfo.InvariantCulture);

                // With time ignored both dates parse as midnight. Adding a day to the end date
                // counts the end day itself: an end date of 10/01/2020 becomes 11/01/2020 00:00.
                if (SwitchIgnoreTime.IsToggled)
                {
                    dateEndDate = dateEndDate.AddDays(1);
                }

                Calculate(dateOfBirthEntered, dateEndDate);
            }
            catch (Exception)
            {
                string message = " - Dates should be in correct format. (OR)\n - Date of Birth should be earlier.";
                DisplayAlert("Invalid Date(s)", message, "OK");
                VisibleResult(false);
            }
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            LoadControls(true);
        }

        /// <summary>
        /// Writes the picked date into the text entry in the current format, because calculation
        /// reads only the entry text. Results are hidden so they never describe older input.
        /// </summary>
        void DatePickerDateOfBirth_DateSelected(object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
            EntryDateOfBirth.Text = DatePickerDateOfBirth.Date.ToString(constDateFormat, CultureInfo.InvariantCulture);
            VisibleResult(false);
        }

        void DatePickerEndDate_DateSelected(object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
            EntryEndDate.Text = DatePickerEndDate.Date.ToString(constDateFormat, CultureInfo.InvariantCulture);           
            VisibleResult(false);
        }

        /// <summary>
        /// For the exact format "hh:mm tt" this gives twelve-hour text: hours 9 and minutes 5 give
        /// "09:05 AM", and hours 15 give "03:00 PM". Any other stored format gets two-digit 24-hour
        /// text such as "15:05".
        /// </summary>
        string GetAMPM(int hours, int minutes)
        {
            if (constTimeFormat == "hh:mm tt")
            {
                return hours < 12 ? (hours).ToString("00") + ":" + minutes.ToString("00") + " AM" : (hours - 12).ToString("00") + ":" + minutes.ToString("00") + " PM";
            }
            else
            {
                return hours.ToString("00") + ":" + minutes.ToString("00");
            }
        }

        void ShareThis_Clicked(object sender, System.EventArgs e)
        {
            RootPage.ShareThis();
        }

        void RateThis_Clicked(object sender, System.EventArgs e)
        {
            RootPage.RateThis();
        }

        void Feedback_Clicked(object sender, System.EventArgs e)
        {
            RootPage.Feedback();
        }

        /// <summary>
        /// Pushes the settings page; when it is popped, OnAppearing reloads the formats.
        /// </summary>
        async void Setting_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage());
        }

        /// <summary>
        /// Focusing the hidden date picker opens its dialog. Its DateSelected or Unfocused handler
        /// then fills the entry.
        /// </summary>
        void ButtonDateOfBirth_Clicked(object sender, System.EventArgs e)
        {
            DatePickerDateOfBirth.Focus();
            VisibleResult(false);
        }

        void ButtonEndDate_Clicked(object sender, System.EventArgs e)
        {
            DatePickerEndDate.Focus();
            VisibleResult(false);
        }

        /// <summary>
        /// Copies the picker's date even when the dialog closes without a change, so the entry
        /// always shows the picker's current date.
        /// </summary>
        void DatePickerDateOfBirth_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            EntryDateOfBirth.Text = DatePickerDateOfBirth.Date.ToString(constDateFormat, CultureInfo.InvariantCulture);
            VisibleResult(false);
        }
    }
}
