/*
 * TimePicker subclass adding no members, giving the time picker its own type.
 */
using Xamarin.Forms;

namespace AgeCalculatorPro.CustomRenders
{
    public class BorderlessTimePicker : TimePicker
    {
    }
}
