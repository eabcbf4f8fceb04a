/*
 * DatePicker subclass that registers a two-way bindable string property, named "Placeholder",
 * defaulting to null.
 */
using Xamarin.Forms;
namespace AgeCalculatorPro.CustomRenders
{
    public class DatePickerCtrl : DatePicker
    {
        public static readonly BindableProperty EnterTextProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(DatePickerCtrl), default(string), BindingMode.TwoWay);
    }
}
