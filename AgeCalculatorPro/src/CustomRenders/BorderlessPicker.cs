/*
 * Picker subclass adding no members, giving the picker its own type.
 */
using Xamarin.Forms;
namespace AgeCalculatorPro.CustomRenders
{
    public class BorderlessPicker : Picker
    {
    }
}
