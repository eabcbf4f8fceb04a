/*
 * Renders every Xamarin.Forms TimePicker on Android with the native background removed, text
 * centered, and margins and padding zeroed on both the native control and the renderer view.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using AgeCalculatorPro.Droid.CustomRenders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TimePicker), typeof(BorderlessTimePickerRenderer))]
namespace AgeCalculatorPro.Droid.CustomRenders
{
    public class BorderlessTimePickerRenderer : TimePickerRenderer
    {
        public static void Init() { }
        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);
            // OldElement is null only when the renderer first receives an element, so this styling
            // runs once per renderer rather than on every element swap.
            if (e.OldElement == null)
            {
                Control.Background = null;
                Control.Gravity = GravityFlags.Center;
                GradientDrawable drawable = new GradientDrawable();
                drawable.SetCornerRadius(5);
                // Copies the control's current layout parameters, then zeroes their margins so
                // that neither view keeps inherited spacing.
                ViewGroup.MarginLayoutParams layoutParams = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                layoutParams.SetMargins(0, 0, 0, 0);
                LayoutParameters = layoutParams;
                Control.LayoutParameters = layoutParams;
                Control.SetPadding(0, 0, 0, 0);
                SetPadding(0, 0, 0, 0);
            }
        }
    }
}
