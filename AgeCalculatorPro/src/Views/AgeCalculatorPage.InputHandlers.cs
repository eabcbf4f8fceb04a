/*
 * Keeps the page's date and time inputs in step and flags the result as outdated. Leaving the
 * end-date picker writes its date into the end-date entry. A changed entry text then refreshes the
 * weekday label beside that entry. The time pickers, the end-date picker and the ignore-time
 * switch call VisibleResult(false). The two text-change handlers only update weekday labels.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgeCalculatorPro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgeCalculatorPage : ContentPage
    {
        void DatePickerEndDate_Unfocused(object sender, FocusEventArgs e)
        {
            EntryEndDate.Text = DatePickerEndDate.Date.ToString(constDateFormat, CultureInfo.InvariantCulture);
            VisibleResult(false);
        }

        void TimePickerDateOfBirth_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyChanged fires for every bindable property of the picker, so only a change to
            // Time is acted on.
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                VisibleResult(false);
            }
        }

        void TimePickerEndDate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                VisibleResult(false);
            }
        }

        void EntryDateOfBirth_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The parsed text is the entry's date, a space, then GetAMPM's rendering of the
                // picker time, so it must match constDateFormat, a space and constTimeFormat; null
                // or mismatched text throws and lands in the catch.
                string strDateTime = EntryDateOfBirth.Text + " " + GetAMPM(TimePickerDateOfBirth.Time.Hours, TimePickerDateOfBirth.Time.Minutes);
                string strFormat = constDateFormat + " " + constTimeFormat;
                DateTime parsedDatetime = DateTime.ParseExact(strDateTime, strFormat, System.Globalization.CultureInfo.InvariantCulture);
                // The "ddd" weekday is formatted with the current culture, unlike the
                // invariant-culture parse.
                LabelDateOfBirthDay.Text = parsedDatetime.Date.ToString("ddd");
            }
            catch
            {
                // A blank weekday shows that the entry text could not be parsed.
                LabelDateOfBirthDay.Text = "";
            }
        }

        void EntryEndDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // This is the same parse as the birth-date handler, using the end-date controls.
                string strDateTime = EntryEndDate.Text + " " + GetAMPM(TimePickerEndDate.Time.Hours, TimePickerEndDate.Time.Minutes);
                string strFormat = constDateFormat + " " + constTimeFormat;
                DateTime parsedDatetime = DateTime.ParseExact(strDateTime, strFormat, System.Globalization.CultureInfo.InvariantCulture);
                LabelEndDateDay.Text = parsedDatetime.Date.ToString("ddd");
            }
            catch
            {
                LabelEndDateDay.Text = "";
            }
        }

        void SwitchIgnoreTime_Toggled(object sender, ToggledEventArgs e)
        {
            if (SwitchIgnoreTime.IsToggled)
            {
                // Both times are set to midnight here. A time that actually changes also fires its
                // picker's PropertyChanged handler. Turning the switch off leaves the times as
                // they are.
                TimePickerDateOfBirth.Time = new TimeSpan(0, 0, 0);
                TimePickerEndDate.Time = new TimeSpan(0, 0, 0);
            }

            VisibleResult(false);
        }
    }
}
