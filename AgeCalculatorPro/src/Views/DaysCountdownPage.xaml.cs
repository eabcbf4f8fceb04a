/*
 * Xamarin.Forms page that counts the days from today to a date the user enters. Each time the page
 * appears, it reads a date format from the application properties and builds an input mask and a
 * placeholder from that format. The date picker, the clear button and any text edit update or
 * reset the entry and hide the result. Calculate parses the entry with the same format, compares
 * it with today and shows the result only if parsing succeeds.
 */
using System;
using System.Globalization;
using System.Linq;
using AgeCalculatorPro.Behaviors;
using AgeCalculatorPro.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgeCalculatorPro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DaysCountdownPage : ContentPage
    {
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// Stays empty until LoadControls finds an "ID" property. The same value drives the
        /// picker's output text, the mask and the parsing.
        /// </summary>
        private string constDateFormat = string.Empty;
        private string constDateMaskFormat = string.Empty;
        private string constDateEntryPlaceholderText = string.Empty;

        public DaysCountdownPage()
        {
            InitializeComponent();
            SetupColor();
            // Starts with the result section hidden.
            Clear(false);
        }

        private void SetupColor()
        {
            // Writes a resource shared by the whole app. OnAppearing writes it again so the page's
            // color comes back when the user returns to it.
            Application.Current.Resources["NavigationPrimary"] = ColorService.GetDarkColor(MenuItemType.DaysCountdown);
        }

        private void DatePickerDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Formats the picked date with the configured format so the text matches what
            // CalculateDaysCountdown parses. The invariant culture keeps separators fixed.
            EntryDate.Text = DatePickerDate.Date.ToString(constDateFormat, CultureInfo.InvariantCulture);
            Clear(false);
        }

        private void ButtonDate_Clicked(object sender, EventArgs e)
        {
            DatePickerDate.Focus();
            Clear(false);
        }

        private void DatePickerDate_Unfocused(object sender, FocusEventArgs e)
        {
            EntryDate.Text = DatePickerDate.Date.ToString(constDateFormat, CultureInfo.InvariantCulture);
            Clear(false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetupColor();
            LoadControls(false);
        }

        /// <summary>
        /// Returns the stored value as a string. If the key is missing, it stores an empty string
        /// under it, so later lookups find the key.
        /// </summary>
        private string GetAppProperyValue(string key)
        {
            if (Application.Current.Properties.ContainsKey(key))
                return Application.Current.Properties[key].ToString();
            Application.Current.Properties[key] = "";
            return string.Empty;
        }

        private void LoadControls(bool clear)
        {
            //Date
            if (Application.Current.Properties.ContainsKey("ID"))
            {
                constDateFormat = GetAppProperyValue("DateFormat");
            }

            // Keeps the separator and turns every other character into X, so "dd/MM/yyyy" becomes
            // "XX/XX/XXXX". It checks "/" first, then "-", and otherwise keeps "."; a format with
            // none of these becomes all X.
            if (constDateFormat.Contains("/"))
            {
                constDateMaskFormat = new string(constDateFormat.Select(r => r == '/' ? '/' : 'X').ToArray());
            }
            else if (constDateFormat.Contains("-"))
            {
                constDateMaskFormat = new string(constDateFormat.Select(r => r == '-' ? '-' : 'X').ToArray());
            }
            else
            {
                constDateMaskFormat = new string(constDateFormat.Select(r => r == '.' ? '.' : 'X').ToArray());
            }

            constDateEntryPlaceholderText = constDateFormat.ToUpper();
            EntryDate.Placeholder = constDateEntryPlaceholderText;
            // Clearing first stops a new behavior from piling up each time the page appears.
            EntryDate.Behaviors.Clear();
            EntryDate.Behaviors.Add(new MaskedBehavior { Mask = constDateMaskFormat });

            Clear(false);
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
            CalculateDaysCountdown();
        }

        private void ButtonClear_Clicked(object sender, EventArgs e)
        {
            EntryDate.Text = "";
            Clear(false);
        }

        private void EntryDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            Clear(false);
        }

        private void CalculateDaysCountdown()
        {
            try
            {
                Clear(false);

                var vStrDate = EntryDate.Text;
                var vFormatDate = constDateFormat;

                var vDate = DateTime.ParseExact(vStrDate, vFormatDate, CultureInfo.InvariantCulture);
                // Formatting now and parsing it back drops any time part the format lacks. With a
                // date-only format, vToday is midnight today, so 12 March minus 10 March gives 2
                // days.
                var vToday = DateTime.ParseExact(DateTime.Now.ToString(vFormatDate, CultureInfo.InvariantCulture), vFormatDate, CultureInfo.InvariantCulture);

                var vSpan = vDate.Subtract(vToday);

                // Days counts whole days and is truncated toward zero, so a past date is negative;
                // yesterday gives -1.
                var vDays = vSpan.Days;

                LabelResult1.Text = vDays.ToString() + " days to go!";

                // Reached only after a successful parse, so an invalid date leaves the result
                // hidden.
                Clear(true);
            }
            catch
            {
                // Any exception ends up here, including one from null or mismatched text.
                DisplayAlert("Invalid Date", "Enter valid Date.", "OK");
            }
        }

        /// <summary>
        /// Every input handler calls this, so an old result disappears whenever the date changes.
        /// </summary>
        private void Clear(bool visible)
        {
            ResultSectionCaption.IsVisible = visible;
            ResultGrid.IsVisible = visible;
        }
    }
}
