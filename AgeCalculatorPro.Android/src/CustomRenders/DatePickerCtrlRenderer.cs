/*
 * Renders every Xamarin.Forms DatePicker on Android with the native background removed and margins
 * and padding zeroed. It matches the time picker styling, except that text gravity is left
 * unchanged.
 */
using Android.Graphics.Drawables;
using Android.Views;
using AgeCalculatorPro.Droid.CustomRenders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(DatePicker), typeof(DatePickerCtrlRenderer))]
namespace AgeCalculatorPro.Droid.CustomRenders
{
    public class DatePickerCtrlRenderer : DatePickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement == null)
            {
                // Setting the background to null removes the default native drawable, along with
                // any spacing that drawable supplies.
                Control.Background = null;             
                GradientDrawable drawable = new GradientDrawable();
                drawable.SetCornerRadius(5);
                ViewGroup.MarginLayoutParams layoutParams = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                layoutParams.SetMargins(0, 0, 0, 0);
                LayoutParameters = layoutParams;
                // One margin object is assigned to both the renderer wrapper and the inner
                // control, so the two stay flush with no gap between them.
                Control.LayoutParameters = layoutParams;
                Control.SetPadding(0, 0, 0, 0);
                SetPadding(0, 0, 0, 0);
            }
        }
    }
}
