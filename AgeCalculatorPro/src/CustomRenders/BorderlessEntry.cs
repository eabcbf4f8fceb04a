/*
 * Entry subclass with no added members; MaskedBehavior attaches to this type.
 */
using Xamarin.Forms;
namespace AgeCalculatorPro.CustomRenders
{
    public class BorderlessEntry : Entry
    {
    }
}
