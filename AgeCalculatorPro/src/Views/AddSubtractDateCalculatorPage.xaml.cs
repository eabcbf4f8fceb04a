/*
 * Takes a start date, typed or picked, plus a time, applies signed offsets in years, months,
 * weeks, days, hours, minutes and seconds, and shows the resulting date, time and weekday.
 * OnAppearing reloads the saved date and time formats from the application properties, builds an
 * input mask from the date format and resets every input through Clear. Calculate joins the entry
 * text with a time string from GetAMPM and parses the pair with the combined saved formats, so the
 * mask, GetAMPM and those formats must agree. Most input handlers hide the result section, so a
 * visible result always matches the current inputs.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgeCalculatorPro.Behaviors;
using AgeCalculatorPro.Models;
using AgeCalculatorPro.CustomRenders;

namespace AgeCalculatorPro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddSubtractDateCalculatorPage : ContentPage
    {
        /// <summary>
        /// Looked up on each use from the application's current main page; the share, rate and
        /// feedback handlers call through it.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// The format fields start empty and are filled by LoadControls only when an "ID" property
        /// exists; otherwise they keep their previous values.
        /// </summary>
        String constDateFormat = String.Empty;
        String constDateMaskFormat = String.Empty;
        String constDateEntryPlaceholderText = String.Empty;
        String constTimeFormat = String.Empty;
        public AddSubtractDateCalculatorPage()
        {
            InitializeComponent();
            SetupColor();
            // The result section stays hidden until Calculate succeeds.
            VisibleResult(false);
        }
        void SetupColor()
        {
            // Writes the application-wide resource, so every element that uses NavigationPrimary
            // changes colour; OnAppearing repeats this, so the colour is applied again each time
            // the page appears.
            Application.Current.Resources["NavigationPrimary"] = ColorService.GetDarkColor(MenuItemType.AddSubtractDateCalculator);
        }

        private void DatePickerDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Uses the invariant culture, the same culture that ParseExact uses in Calculate, so
            // the text written here parses back.
            EntryDate.Text = DatePickerDate.Date.ToString(constDateFormat, CultureInfo.InvariantCulture);
            VisibleResult(false);
        }

        private void ButtonDate_Clicked(object sender, EventArgs e)
        {
            // Opens the date picker by focusing it; the chosen date returns through the
            // DateSelected or Unfocused handler.
            DatePickerDate.Focus();
            VisibleResult(false);
        }

        private void DatePickerDate_Unfocused(object sender, FocusEventArgs e)
        {
            // Copies the date again on close, so dismissing the picker without a change still
            // fills the entry with the picker's current date.
            EntryDate.Text = DatePickerDate.Date.ToString(constDateFormat, CultureInfo.InvariantCulture);
            VisibleResult(false);
        }        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetupColor();
            // Reloads the formats and resets the inputs each time the page appears, so format
            // values saved while the page was hidden take effect.
            LoadControls(false);  
        }
        string GetAppProperyValue(string key)
        {
            // A missing key is created with an empty string value, and an empty string is
            // returned.
            if (Application.Current.Properties.ContainsKey(key))
            {return Application.Current.Properties[key].ToString(); }
            else 
            { Application.Current.Properties[key] = "";  return String.Empty; }
        }
        void LoadControls(bool clear)
        {
            // Without an "ID" property the formats are not read, and the fields keep whatever they
            // held before, which is empty on first load.
            if (Application.Current.Properties.ContainsKey("ID"))
            {
                constDateFormat = GetAppProperyValue("DateFormat");
                constTimeFormat = GetAppProperyValue("TimeFormat");
            }

            // The mask replaces every character except the separator with X, so "dd/MM/yyyy"
            // becomes "XX/XX/XXXX"; the separator is '/' if present, otherwise '-', and otherwise
            // '.'.
            if (constDateFormat.Contains("/"))
            {
                constDateMaskFormat = new string(constDateFormat.Select(r => (r == '/') ? '/' : 'X').ToArray());
            }
            else if (constDateFormat.Contains("-"))
            {
                constDateMaskFormat = new string(constDateFormat.Select(r => (r == '-') ? '-' : 'X').ToArray());
            }
            else
            {
                constDateMaskFormat = new string(constDateFormat.Select(r => (r == '.') ? '.' : 'X').ToArray());
            }
            // For example "dd/MM/yyyy" shows as the placeholder "DD/MM/YYYY".
            constDateEntryPlaceholderText = constDateFormat.ToUpper();
            EntryDate.Placeholder = constDateEntryPlaceholderText;
            // Clearing first stops repeated appearances from stacking several masked behaviours on
            // the entry.
            EntryDate.Behaviors.Clear();
            EntryDate.Behaviors.Add(new MaskedBehavior() { Mask = constDateMaskFormat });
            TimePickerDate.Format = constTimeFormat;
            Clear();
        }
        private void Clear()
        {
            // The entry is emptied after the picker is set, so any text that the picker's
            // DateSelected handler writes is discarded and the user must choose or type a date.
            DatePickerDate.Date = DateTime.Now;
            EntryDate.Text = "";
            TimePickerDate.Time = DateTime.Now.TimeOfDay;
            EntryYears.Text = "";
            EntryMonths.Text = "";
            EntryWeeks.Text = "";
            EntryDays.Text = "";
            EntryHours.Text = "";
            EntryMinutes.Text = "";
            EntrySeconds.Text = "";
            // Turning a switch off raises its Toggled handler, which sets its label back to "Add".
            SwitchYears.IsToggled = false;
            SwitchMonths.IsToggled = false;
            SwitchWeeks.IsToggled = false;
            SwitchDays.IsToggled = false;
            SwitchHours.IsToggled = false;
            SwitchMinutes.IsToggled = false;
            SwitchSeconds.IsToggled = false;
            VisibleResult(false);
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
            Calculate();
        }

        private void ButtonClear_Clicked(object sender, EventArgs e)
        {
            Clear();
        }

        private void EntryDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            VisibleResult(false);
        }

        string GetAMPM(int hours, int minutes)
        {
            // Only the exact format "hh:mm tt" gets a 12-hour string: 13:05 gives "01:05 PM" and
            // 9:30 gives "09:30 AM". Any other format gets a 24-hour "hours:minutes" string, which
            // must then match the saved time format for parsing.
            if (constTimeFormat == "hh:mm tt")
            {
                return (hours < 12) ? (hours).ToString("00") + ":" + (minutes).ToString("00") + " AM" : (hours-12).ToString("00") + ":" + (minutes).ToString("00") + " PM";
            }
            else
                return (hours).ToString("00") + ":" + (minutes).ToString("00");
        }

        private void TimePickerDate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the picker's Time property hide the result; other property changes
            // are ignored.
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                VisibleResult(false);
            }
        }

        void Calculate()
        {
            try {
                VisibleResult(false);
                // The entry text and the time string are joined with one space, matching the space
                // placed between the two formats on the next line.
                String strDate = EntryDate.Text + " " + GetAMPM(TimePickerDate.Time.Hours, TimePickerDate.Time.Minutes);
                String strFormat = constDateFormat + " " + constTimeFormat;
                // ParseExact throws when the text does not match the format exactly, which sends
                // control to the catch block.
                DateTime entDate = DateTime.ParseExact(strDate, strFormat, CultureInfo.InvariantCulture);
               
                DateTime calDate = entDate;
                // Offsets are applied in a fixed order: years, months, weeks, days, hours,
                // minutes, seconds. The order matters because AddMonths clamps to the end of a
                // shorter month, for example day 31 plus one month, before any days are added.
                Int32 multiply = 1;
                if (EntryYears.Text.Trim() != "")
                {
                    multiply = (SwitchYears.IsToggled) ? -1 : 1;
                    // Convert.ToInt32 throws on text that is not a number or that overflows, and
                    // the Add methods throw when the result leaves the DateTime range; the catch
                    // block handles all of these.
                    calDate = calDate.AddYears(Convert.ToInt32(EntryYears.Text) * multiply);
                }               

                if (EntryMonths.Text.Trim() != "")
                {
                    multiply = (SwitchMonths.IsToggled) ? -1 : 1;
                    calDate = calDate.AddMonths(Convert.ToInt32(EntryMonths.Text) * multiply);
                }

                if (EntryWeeks.Text.Trim() != "")
                {
                    multiply = (SwitchWeeks.IsToggled) ? -1 : 1;
                    // Weeks become days, so subtracting 3 weeks adds -21 days.
                    calDate = calDate.AddDays(Convert.ToInt32(EntryWeeks.Text) * 7 * multiply);
                }

                if (EntryDays.Text.Trim() != "")
                {
                    multiply = (SwitchDays.IsToggled) ? -1 : 1;
                    calDate = calDate.AddDays(Convert.ToInt32(EntryDays.Text) * multiply);
                }

                if (EntryHours.Text.Trim() != "")
                {
                    multiply = (SwitchHours.IsToggled) ? -1 : 1;
                    calDate = calDate.AddHours(Convert.ToInt32(EntryHours.Text) * multiply);
                }

                if (EntryMinutes.Text.Trim() != "")
                {
                    multiply = (SwitchMinutes.IsToggled) ? -1 : 1;
                    calDate = calDate.AddMinutes(Convert.ToInt32(EntryMinutes.Text) * multiply);
                }

                if (EntrySeconds.Text.Trim() != "")
                {
                    multiply = (SwitchSeconds.IsToggled) ? -1 : 1;
                    calDate = calDate.AddSeconds(Convert.ToInt32(EntrySeconds.Text) * multiply);
                }
                // Formatted with the saved date format but without an explicit culture argument,
                // unlike the parse above.
                LabelResult1.Text = calDate.Date.ToString(constDateFormat);
                // The result time always uses a fixed 12-hour "hh:mm:ss tt" pattern, whatever the
                // saved time format.
                LabelResult2.Text = calDate.ToString("hh:mm:ss tt");
                // Shows the full weekday name of the resulting date.
                LabelResult3.Text = calDate.Date.ToString("dddd");
                VisibleResult(true);
            }
            catch
            { 
                // Any failure ends here with the result still hidden, because VisibleResult(false)
                // ran first.
                DisplayAlert("Invalid Date/Inputs", "Enter valid Inputs.", "OK");                
            }                
        }

        void VisibleResult(Boolean visible)
        {
            // The caption and the grid are always shown and hidden together.
            ResultSectionCaption.IsVisible = visible;
            ResultGrid.IsVisible = visible;
        }

        private void SwitchYears_Toggled(object sender, ToggledEventArgs e)
        {
            // The label follows the switch: on means subtract, which matches the -1 multiplier in
            // Calculate.
            LabelYearsAddSubtract.Text = (SwitchYears.IsToggled) ? "Subtract" : "Add";
            VisibleResult(false);
        }

        private void SwitchMonths_Toggled(object sender, ToggledEventArgs e)
        {
            LabelMonthsAddSubtract.Text = (SwitchMonths.IsToggled) ? "Subtract" : "Add";
            VisibleResult(false);
        }

        private void SwitchWeeks_Toggled(object sender, ToggledEventArgs e)
        {
            LabelWeeksAddSubtract.Text = (SwitchWeeks.IsToggled) ? "Subtract" : "Add";
            VisibleResult(false);
        }

        private void SwitchDays_Toggled(object sender, ToggledEventArgs e)
        {
            LabelDaysAddSubtract.Text = (SwitchDays.IsToggled) ? "Subtract" : "Add";
            VisibleResult(false);
        }

        private void SwitchHours_Toggled(object sender, ToggledEventArgs e)
        {
            LabelHoursAddSubtract.Text = (SwitchHours.IsToggled) ? "Subtract" : "Add";
            VisibleResult(false);
        }

        private void SwitchMinutes_Toggled(object sender, ToggledEventArgs e)
        {
            LabelMinutesAddSubtract.Text = (SwitchMinutes.IsToggled) ? "Subtract" : "Add";
            VisibleResult(false);
        }

        private void SwitchSeconds_Toggled(object sender, ToggledEventArgs e)
        {
            LabelSecondsAddSubtract.Text = (SwitchSeconds.IsToggled) ? "Subtract" : "Add";
            VisibleResult(false);
        }

        /// <summary>
        /// Hides the result whenever the text changes in any entry wired to this handler.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            VisibleResult(false);
        }
    }
}
