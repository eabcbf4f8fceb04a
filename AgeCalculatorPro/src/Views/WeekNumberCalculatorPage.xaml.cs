/*
 * Lets the user type or pick a date and shows which week of the year it falls in, using the
 * current culture's week rules. The date format comes from the app's stored properties and sets
 * both the entry's input mask and its placeholder. Every input event hides the result section, and
 * only a successful calculation shows it again. Share, rate and feedback actions are passed on to
 * the application's MainPage.
 */
using System;
using System.Linq;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgeCalculatorPro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeekNumberCalculatorPage : ContentPage
    {
        /// <summary>
        /// Null when the application's main page is not a MainPage; the share, rate and feedback
        /// handlers call it without a check.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// Stays empty until LoadControls reads a stored format; the picker handlers and ParseExact
        /// all use it.
        /// </summary>
        private string constDateFormat = String.Empty;
        private string constDateMaskFormat = String.Empty;
        private string constDateEntryPlaceholderText = String.Empty;

        public WeekNumberCalculatorPage()
        {
            InitializeComponent();
            SetupColor();
            Clear(false);
        }
        
        private void SetupColor()
        {
            Application.Current.Resources["NavigationPrimary"] = AgeCalculatorPro.Models.ColorService.GetDarkColor(Models.MenuItemType.WeekNumberCalculator);
        }

        private void DatePickerDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Writes the picked date in the same format and invariant culture that ParseExact
            // later uses to read it back.
            EntryDate.Text = DatePickerDate.Date.ToString(constDateFormat, CultureInfo.InvariantCulture);

            Clear(false);
        }

        private void ButtonDate_Clicked(object sender, EventArgs e)
        {
            // Focus opens the picker; the entry is filled later by DateSelected or Unfocused.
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
            // NavigationPrimary is an application-wide resource, so it is set again each time the
            // page appears, not only in the constructor.
            SetupColor();
            // Reloaded on each appearance so a changed DateFormat property is picked up when the
            // page is shown again.
            LoadControls(false);
        }

        private string GetAppProperyValue(string key)
        {
            // For a missing key, stores an empty string under it and returns empty, so later
            // lookups find the key.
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
            // The format is read only when an "ID" property exists; otherwise constDateFormat
            // keeps its earlier value, which is empty on first load.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("ID"))
            {
                constDateFormat = GetAppProperyValue("DateFormat");
            }
            
            // Every character except the separator becomes X, so "dd/MM/yyyy" gives "XX/XX/XXXX";
            // separators are tried slash, then dash, then dot.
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
            // Clearing first stops repeated appearances from stacking several mask behaviors on
            // the entry.
            EntryDate.Behaviors.Clear();
            EntryDate.Behaviors.Add(new AgeCalculatorPro.Behaviors.MaskedBehavior { Mask = constDateMaskFormat });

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
            CalculateWeekNumber();
        }

        private void ButtonClear_Clicked(object sender, EventArgs e)
        {
            EntryDate.Text = "";
            Clear(false);
        }

        private void EntryDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit hides the old result so it never sits beside different input.
            Clear(false);
        }

        private void CalculateWeekNumber()
        {
            try
            {
                Clear(false);

                string strDate = EntryDate.Text;
                // Text that does not match the format throws, and the catch below turns that into
                // an alert.
                DateTime dateValue = DateTime.ParseExact(strDate, constDateFormat, CultureInfo.InvariantCulture);

                // Week rule and first day of week come from the current culture, so the same date
                // can give different week numbers on devices with different settings.
                DateTimeFormatInfo formatInfo = DateTimeFormatInfo.CurrentInfo;
                Calendar cal = formatInfo.Calendar;
                // The calendar's type name is cut after its last dot, so
                // "System.Globalization.GregorianCalendar" shows as "GregorianCalendar".
                LabelResult1.Text = strDate + ": Week " + cal.GetWeekOfYear(dateValue, formatInfo.CalendarWeekRule, formatInfo.FirstDayOfWeek) + " (" + cal.ToString().Substring(cal.ToString().LastIndexOf(".") + 1) + ")";

                Clear(true);
            }
            catch
            {
                // Results stay hidden here because Clear(false) ran before parsing.
                DisplayAlert("Invalid Date", "Enter valid Date.", "OK");
            }
        }

        private void Clear(bool visible)
        {
            ResultSectionCaption.IsVisible = visible;
            ResultGrid.IsVisible = visible;
        }
    }
}
