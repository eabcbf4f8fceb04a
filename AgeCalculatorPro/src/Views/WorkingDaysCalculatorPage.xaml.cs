/*
 * A page that counts the working and non-working days between two dates, which the user types or
 * picks in a date format read from the app's stored properties. Each time the page appears,
 * LoadControls reads that format, builds an input mask and placeholder from it and resets every
 * input. Calculate parses both entries with the same format, gets per-weekday counts from
 * WorkingDaysCalculator and splits them by the weekday switches. It then moves the typed number of
 * extra non-working days from one total to the other. The format fields are shared state: they
 * stay empty until LoadControls runs, and parsing and formatting both depend on them.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AgeCalculatorPro.Services;
using AgeCalculatorPro.Models;

namespace AgeCalculatorPro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkingDaysCalculatorPage : ContentPage
    {
        /// <summary>
        /// Uses `as`, so this is null when the application's main page is of another type.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        /// <summary>
        /// Filled by LoadControls from the stored settings and read by every parse and format call
        /// on this page.
        /// </summary>
        string constDateFormat = string.Empty;
        string constTimeFormat = string.Empty;
        string constDateMaskFormat = string.Empty;
        string constDateEntryPlaceholderText = string.Empty;
        
        DateTime currentDate = DateTime.Now;

        public WorkingDaysCalculatorPage()
        {
            InitializeComponent();
            // Also called from OnAppearing, so the navigation colour is set again whenever this
            // page returns to view.
            SetupColor();
        }

        /// <summary>
        /// Returns the stored value as text; a missing key is added in memory with an empty value,
        /// not saved, and an empty string is returned.
        /// </summary>
        private string GetAppProperyValue(string key)
        {
            if (Application.Current.Properties.ContainsKey(key))
                return Application.Current.Properties[key].ToString();

            Application.Current.Properties[key] = "";
            return string.Empty;
        }

        /// <summary>
        /// Seeds default settings on first run, derives the mask and placeholder from the date
        /// format, then puts every input back to its default state.
        /// </summary>
        void LoadControls(Boolean clear)
        {   
            // The presence of "ID" marks that defaults were already written; SavePropertiesAsync
            // below is not awaited.
            if (!Application.Current.Properties.ContainsKey("ID"))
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
            else
            {
               constDateFormat = GetAppProperyValue("DateFormat");
               constTimeFormat = GetAppProperyValue("TimeFormat");
            }

            // The mask keeps the format's separator and turns every other character into X, e.g.
            // "dd/MM/yyyy" becomes "XX/XX/XXXX" and "dd-MM-yyyy" becomes "XX-XX-XXXX". Formats
            // with neither '/' nor '-' keep only '.' characters.
            if (constDateFormat.Contains("/"))
                constDateMaskFormat = new string(constDateFormat.Select(r => r == '/' ? '/' : 'X').ToArray());
            else if (constDateFormat.Contains("-"))
                constDateMaskFormat = new string(constDateFormat.Select(r => r == '-' ? '-' : 'X').ToArray());
            else
                constDateMaskFormat = new string(constDateFormat.Select(r => r == '.' ? '.' : 'X').ToArray());

            // For example "dd/MM/yyyy" is shown as "DD/MM/YYYY".
            constDateEntryPlaceholderText = constDateFormat.ToUpper();

            EntryDateOfBirth.Placeholder = constDateEntryPlaceholderText;
            // Cleared before adding so that repeated calls from OnAppearing do not stack several
            // masks on the entry.
            EntryDateOfBirth.Behaviors.Clear();
            EntryDateOfBirth.Behaviors.Add(new Behaviors.MaskedBehavior { Mask = constDateMaskFormat });

            EntryEndDate.Placeholder = constDateEntryPlaceholderText;
            EntryEndDate.Behaviors.Clear();
            EntryEndDate.Behaviors.Add(new Behaviors.MaskedBehavior { Mask = constDateMaskFormat });

            DatePickerEndDate.Date = DateTime.Now;
            // The entry is cleared after the picker date is set, so any date the picker's
            // DateSelected handler writes into it is overwritten.
            EntryEndDate.Text = "";

            DatePickerDateOfBirth.Date = DateTime.Now;
            EntryDateOfBirth.Text = "";

            VisibleResult(false);

            // Defaults treat Monday to Friday as working days.
            SwitchSunday.IsToggled = false;
            SwitchMonday.IsToggled = true;
            SwitchTuesday.IsToggled = true;
            SwitchWednesday.IsToggled = true;
            SwitchThursday.IsToggled = true;
            SwitchFriday.IsToggled = true;
            SwitchSaturday.IsToggled = false;

            SwitchIncludeEndDate.IsToggled = true;

            EntryNonWorkingDays.Text = "";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetupColor();
            // Runs on every appearance, so a format changed on SettingsPage applies on return, but
            // the inputs are reset as well.
            LoadControls(false);
        }

        void SetupColor()
        {
            Application.Current.Resources["NavigationPrimary"] = ColorService.GetDarkColor(MenuItemType.WorkingDaysCalculator);
        }

        void VisibleResult(Boolean visible)
        {
            ResultGrid.IsVisible = visible;
            ResultSectionCaption.IsVisible = visible;
        }


        void CalculateButton_Clicked(Object sender, EventArgs e)
        {
            Calculate();
        }

        void Calculate()
        {
             try
            {
                // Shown before parsing; the catch hides it again if any step fails.
                VisibleResult(true);

                // ParseExact with the invariant culture needs text that matches the stored format
                // exactly; empty or partial text throws and reaches the catch.
                DateTime startDate = DateTime.ParseExact(EntryDateOfBirth.Text, constDateFormat, System.Globalization.CultureInfo.InvariantCulture); 
                DateTime endDate = DateTime.ParseExact(EntryEndDate.Text, constDateFormat, System.Globalization.CultureInfo.InvariantCulture); 
                
                // Leaving out the end date moves it back one day, e.g. Monday to Friday then
                // counts only Monday to Thursday.
                if (!SwitchIncludeEndDate.IsToggled)
                {
                    endDate = endDate.AddDays(-1);
                }

                WorkingDaysCalculator calculator = new WorkingDaysCalculator();
                // The call's return value is not used; the per-weekday results are read from the
                // calculator's count properties after it.
                calculator.GetWeekdaysCount(startDate, endDate);

                LabelSundayCount.Text = calculator.SundaysCount.ToString();
                LabelMondayCount.Text = calculator.MondaysCount.ToString();
                LabelTuesdayCount.Text = calculator.TuesdaysCount.ToString();
                LabelWednesdayCount.Text = calculator.WednesdaysCount.ToString();
                LabelThursdayCount.Text = calculator.ThursdaysCount.ToString();
                LabelFridayCount.Text = calculator.FridaysCount.ToString();
                LabelSaturdayCount.Text = calculator.SaturdaysCount.ToString();

                int workingDaysCount = 0, nonworkingDaysCount = 0, extraDays = 0;

                // Each weekday's count goes to exactly one of the two totals, depending on its
                // switch.
                workingDaysCount += SwitchSunday.IsToggled ? calculator.SundaysCount : 0;
                workingDaysCount += SwitchMonday.IsToggled ? calculator.MondaysCount : 0;
                workingDaysCount += SwitchTuesday.IsToggled ? calculator.TuesdaysCount : 0;
                workingDaysCount += SwitchWednesday.IsToggled ? calculator.WednesdaysCount : 0;
                workingDaysCount += SwitchThursday.IsToggled ? calculator.ThursdaysCount : 0;
                workingDaysCount += SwitchFriday.IsToggled ? calculator.FridaysCount : 0;
                workingDaysCount += SwitchSaturday.IsToggled ? calculator.SaturdaysCount : 0;

                // With the defaults, a range of 3 full weeks gives 15 working and 6 non-working
                // days.
                nonworkingDaysCount += !SwitchSunday.IsToggled ? calculator.SundaysCount : 0;
                nonworkingDaysCount += !SwitchMonday.IsToggled ? calculator.MondaysCount : 0;
                nonworkingDaysCount += !SwitchTuesday.IsToggled ? calculator.TuesdaysCount : 0;
                nonworkingDaysCount += !SwitchWednesday.IsToggled ? calculator.WednesdaysCount : 0;
                nonworkingDaysCount += !SwitchThursday.IsToggled ? calculator.ThursdaysCount : 0;
                nonworkingDaysCount += !SwitchFriday.IsToggled ? calculator.FridaysCount : 0;
                nonworkingDaysCount += !SwitchSaturday.IsToggled ? calculator.SaturdaysCount : 0;

                // Blank text means zero. Text that is not a number, or is outside the Int16 range,
                // throws and is handled by the catch below.
                extraDays = (EntryNonWorkingDays.Text.Trim() == "") ? 0 : Convert.ToInt16(EntryNonWorkingDays.Text);

                // Extra days move from one total to the other, e.g. 15 working with 2 extra gives
                // 13 working and 8 non-working.
                workingDaysCount = workingDaysCount - extraDays;
                nonworkingDaysCount = nonworkingDaysCount + extraDays;

                LabelResult1.Text = "Working Days Count: " + workingDaysCount;
                LabelResult2.Text = "Non-Working Days Count: " + nonworkingDaysCount;
            }
            catch (Exception)
            {
                // Any exception in the block leads here, whichever input caused it.
                var msg = " - Dates should be in correct format. (OR)\n - Start Date should be earlier.";
                // The alert is not awaited, so the result is hidden right after the alert is
                // requested.
                DisplayAlert("Invalid Date(s)", msg, "OK");
                VisibleResult(false);
            }
        }

        void CancelButton_Clicked(Object sender, EventArgs e)
        {
            // Resets the page exactly as when it appears.
            LoadControls(true);
        }

        void DatePickerDateOfBirth_DateSelected(Object sender, DateChangedEventArgs e)
        {
            // Copies the picked date into the entry in the stored format; the entry's TextChanged
            // handler then updates the weekday label.
            EntryDateOfBirth.Text = DatePickerDateOfBirth.Date.ToString(constDateFormat, System.Globalization.CultureInfo.InvariantCulture);
            VisibleResult(false);
        }

        void DatePickerEndDate_DateSelected(Object sender, DateChangedEventArgs e)
        {
            EntryEndDate.Text = DatePickerEndDate.Date.ToString(constDateFormat, System.Globalization.CultureInfo.InvariantCulture);
            VisibleResult(false);
        }

        void ShareThis_Clicked(Object sender, EventArgs e)
        {
            // Share, rate and feedback actions are passed on to the root MainPage.
            RootPage.ShareThis();
        }

        void RateThis_Clicked(Object sender, EventArgs e)
        {
            RootPage.RateThis();
        }

        void Feedback_Clicked(Object sender, EventArgs e)
        {
            RootPage.Feedback();
        }

        async void Setting_Clicked(Object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage());
        }

        void ButtonDateOfBirth_Clicked(Object sender, EventArgs e)
        {
            // Focusing the hidden picker is what opens its dialog.
            DatePickerDateOfBirth.Focus();
            VisibleResult(false);
        }

        void ButtonEndDate_Clicked(Object sender, EventArgs e)
        {
            DatePickerEndDate.Focus();
            VisibleResult(false);
        }

        void DatePickerDateOfBirth_Unfocused(Object sender, FocusEventArgs e)
        {
            // Copies the date again when the picker closes, so the entry is filled even when the
            // chosen date matches the previous one.
            EntryDateOfBirth.Text = DatePickerDateOfBirth.Date.ToString(constDateFormat, System.Globalization.CultureInfo.InvariantCulture);
            VisibleResult(false);
        }

        void DatePickerEndDate_Unfocused(Object sender, FocusEventArgs e)
        {
            EntryEndDate.Text = DatePickerEndDate.Date.ToString(constDateFormat, System.Globalization.CultureInfo.InvariantCulture);
            VisibleResult(false);
        }

        void EntryDateOfBirth_TextChanged(Object sender, TextChangedEventArgs e)
        {
            try
            {
                // Shows the abbreviated weekday in the current culture, e.g. "Mon"; text that is
                // still partial clears the label.
                DateTime startDate = DateTime.ParseExact(EntryDateOfBirth.Text, constDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                LabelDateOfBirthDay.Text = startDate.Date.ToString("ddd");
            }
            catch
            {
                LabelDateOfBirthDay.Text = "";
            }
        }

        void EntryEndDate_TextChanged(Object sender, TextChangedEventArgs e)
        {
            try
            {
                DateTime endDate = DateTime.ParseExact(EntryEndDate.Text, constDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                LabelEndDateDay.Text = endDate.Date.ToString("ddd");
            }
            catch
            {
                LabelEndDateDay.Text = "";
            }
        }

        /// <summary>
        /// Any change to an input hides the result, so the numbers shown always match the current
        /// inputs.
        /// </summary>
        void EntryNonWorkingDays_TextChanged(Object sender, TextChangedEventArgs e)
        {
            VisibleResult(false);
        }

        /// <summary>
        /// Switching this option moves the end date by one day, so any result already shown no
        /// longer matches the inputs.
        /// </summary>
        void SwitchIncludeEndDate_Toggled(Object sender, ToggledEventArgs e)
        {
            VisibleResult(false);
        }

        void SwitchMonday_Toggled(Object sender, ToggledEventArgs e)
        {
            VisibleResult(false);
        }

        void SwitchSunday_Toggled(Object sender, ToggledEventArgs e)
        {
            VisibleResult(false);
        }

        void SwitchTuesday_Toggled(Object sender, ToggledEventArgs e)
        {
            VisibleResult(false);
        }

        void SwitchWednesday_Toggled(Object sender, ToggledEventArgs e)
        {
            VisibleResult(false);
        }

        void SwitchThursday_Toggled(Object sender, ToggledEventArgs e)
        {
            VisibleResult(false);
        }

        void SwitchFriday_Toggled(Object sender, ToggledEventArgs e)
        {
            VisibleResult(false);
        }

        void SwitchSaturday_Toggled(Object sender, ToggledEventArgs e)
        {
            VisibleResult(false);
        }
    }
}
