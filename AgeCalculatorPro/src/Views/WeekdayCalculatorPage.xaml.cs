/*
 * Lets the user type or pick a date and shows its weekday and day number within its year. The
 * expected text format comes from the app's stored "DateFormat" property, which LoadControls reads
 * each time the page appears. From it LoadControls derives an input mask and placeholder, and
 * CalculateWeekday parses with the same format. Each input change, pick or clear hides the result
 * section through Clear(false), so results appear only after a successful calculation.
 */
using AgeCalculatorPro.Behaviors;
using AgeCalculatorPro.CustomRenders;
using AgeCalculatorPro.Models;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgeCalculatorPro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeekdayCalculatorPage : ContentPage
    {
        private MainPage RootPage
        {
            get { return Application.Current.MainPage as MainPage; }
        }

        /// <summary>
        /// Stays empty unless LoadControls finds an "ID" app property; parsing and formatting both
        /// use this value.
        /// </summary>
        string constDateFormat = string.Empty;
        string constDateMaskFormat = string.Empty;
        string constDateEntryPlaceholderText = string.Empty;

        public WeekdayCalculatorPage()
        {
            InitializeComponent();
            SetupColor();

            Clear(false);
        }

        private void SetupColor()
        {
            Application.Current.Resources["NavigationPrimary"] = ColorService.GetDarkColor(MenuItemType.WeekdayCalculator);
        }

        private void DatePickerDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Formats with the same pattern and invariant culture that CalculateWeekday parses
            // with, so a picked date always round-trips.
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
            // Reloads the format on every appearance, so a change made in SettingsPage takes
            // effect on return.
            LoadControls(false);
        }

        private string GetAppProperyValue(string key)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                return Application.Current.Properties[key].ToString();
            }

            else
            {
                // Stores an empty value for a missing key, so later lookups find the key.
                Application.Current.Properties[key] = "";
                return string.Empty;
            }
        }

        private void LoadControls(bool clear)
        {
            if (Application.Current.Properties.ContainsKey("ID"))
            {
                constDateFormat = GetAppProperyValue("DateFormat");
            }

            // Keeps the separator and turns every other character into X: "dd/MM/yyyy" gives mask
            // "XX/XX/XXXX" and placeholder "DD/MM/YYYY".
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
                // Used when neither '/' nor '-' appears; a format without '.' becomes all X
                // characters.
                constDateMaskFormat = new string(constDateFormat.Select(r => r == '.' ? '.' : 'X').ToArray());
            }

            constDateEntryPlaceholderText = constDateFormat.ToUpper();

            EntryDate.Placeholder = constDateEntryPlaceholderText;
            // Removes the previous mask first, since this runs on every appearance and masks would
            // otherwise accumulate.
            EntryDate.Behaviors.Clear();
            EntryDate.Behaviors.Add(new MaskedBehavior { Mask = constDateMaskFormat });

            Clear(false);
        }

        void ShareThis_Clicked(object sender, EventArgs e)
        {
            RootPage.ShareThis();
        }

        void RateThis_Clicked(object sender, EventArgs e)
        {
            RootPage.RateThis();
        }

        void Feedback_Clicked(object sender, EventArgs e)
        {
            RootPage.Feedback();
        }

        async void Setting_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage());
        }

        private void ButtonCalculate_Clicked(object sender, EventArgs e)
        {
            CalculateWeekday();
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

        private void CalculateWeekday()
        {
            try
            {
                Clear(false);
                string strDate = EntryDate.Text;
                // Throws when the text does not exactly match the format; the catch below turns
                // that into an alert.
                DateTime dt = DateTime.ParseExact(strDate, constDateFormat, CultureInfo.InvariantCulture);

                LabelResult1.Text = dt.Date.ToString("MMMM dd yyyy") + " is a " + dt.Date.ToString("dddd");
                // DayOfYear counts from 1, so the first of February gives 32.
                LabelResult2.Text = "It is day number " + dt.Date.DayOfYear + " of the year";

                // Reveals results only after both labels are set; on failure they stay hidden
                // because Clear(false) ran first.
                Clear(true);
            }
            catch
            {
                DisplayAlert("Invalid Date", "Enter valid Date.", "OK");
            }
        }

        private void Clear(bool visible)
        {
            // Only toggles visibility; label text from an earlier result stays until overwritten.
            ResultSectionCaption.IsVisible = visible;
            ResultGrid.IsVisible = visible;
        }
    }
}
