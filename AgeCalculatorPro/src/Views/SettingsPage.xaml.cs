/*
 * Shows and saves the user's date and time format choices in the application's persisted
 * Properties dictionary. The constructor restores saved values when the "ID" key is present and
 * otherwise shows defaults. The picker and switch handlers write new values, set "ID" and save.
 * Each time the page appears, it reapplies the Settings navigation color.
 */
using AgeCalculatorPro.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgeCalculatorPro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();

            SetupColor();

            // "ID" is written by both change handlers, so its presence means a choice has been
            // saved before.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("ID"))
            {
                PickerDateFormat.SelectedItem = GetAppProperyValue("DateFormat");
				
				if (Xamarin.Forms.Application.Current.Properties["TimeFormat"].ToString() == "HH:mm")
				{
					Switch24HoursFormat.IsToggled = true;
				}
            }
			else
			{
				LabelDateFormat.Text = "dd/MM/yyyy";
				
				Switch24HoursFormat.IsToggled = true;
			}
        }

        private void SetupColor()
        {
            Xamarin.Forms.Application.Current.Resources["NavigationPrimary"] = ColorService.GetDarkColor(MenuItemType.Settings);
        }

        private string GetAppProperyValue(string key)
        {
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey(key))
            {
                return Xamarin.Forms.Application.Current.Properties[key].ToString();
            }
            else
            {
                // Stores an empty entry for the missing key so that later lookups find it.
                Xamarin.Forms.Application.Current.Properties[key] = "";
                return string.Empty;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetupColor();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        private void PickerDateFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            var text = PickerDateFormat.Items[PickerDateFormat.SelectedIndex];

            LabelDateFormat.Text = text;

            // Marks that settings now exist so that the constructor restores them next time.
            Xamarin.Forms.Application.Current.Properties["ID"] = "1";
            Xamarin.Forms.Application.Current.Properties["DateFormat"] = text;

            // Writes the dictionary to storage so the choice survives an app restart.
            Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }

        private void Switch24Hours_Toggled(object sender, ToggledEventArgs e)
        {
            // For example, on gives the 24-hour pattern "HH:mm", and off gives the 12-hour pattern
            // with an AM/PM designator.
            var timeFormat = Switch24HoursFormat.IsToggled == true ? "HH:mm" : "hh:mm tt";

            Xamarin.Forms.Application.Current.Properties["ID"] = "1";
            Xamarin.Forms.Application.Current.Properties["TimeFormat"] = timeFormat;

            Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }

        void TapDateFormat_Tapped(Object sender, EventArgs e)
        {
            // Focusing a picker opens its list of choices, so tapping the row works like tapping
            // the picker.
            PickerDateFormat.Focus();
        }

        void TapTimeFormat_Tapped(Object sender, EventArgs e)
        {
            // Tapping the row flips the switch, so the whole row acts as the control.
            Switch24HoursFormat.IsToggled = !Switch24HoursFormat.IsToggled;
        }
    }
}
