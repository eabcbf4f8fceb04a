// Stands in for Xamarin.Forms.Platform.Android's date, time and list picker renderers: a text
// field that opens the platform's dialog when the element is focused; a choice sets the element's
// value and then drops the focus, as does closing the dialog without a choice.
using Android.App;
using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(DatePicker), typeof(DatePickerRenderer))]
[assembly: ExportRenderer(typeof(TimePicker), typeof(TimePickerRenderer))]
[assembly: ExportRenderer(typeof(Picker), typeof(PickerRenderer))]

namespace Xamarin.Forms.Platform.Android
{
	public abstract class PickerRendererBase<TElement> : ViewRenderer<TElement, EditText> where TElement : View
	{
		AlertDialog dialog;

		protected PickerRendererBase(Context context) : base(context)
		{
		}

		[System.Obsolete("Use the constructor that takes a Context.")]
		protected PickerRendererBase()
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<TElement> e)
		{
			base.OnElementChanged(e);
			// The text field is left empty here, unlike Xamarin.Forms, whose renderers write the
			// element's formatted date, time or selected item into it.
			if (e.OldElement == null)
				SetNativeControl(new EditText(Context));
		}

		protected override void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
		{
			base.OnFocusChangeRequested(sender, e);
			if (e.Focus) {
				dialog = CreateDialog();
				dialog.CancelEvent += (s, a) => SetFocused(false);
				dialog.Show();
			} else if (dialog != null) {
				dialog.Dismiss();
				dialog = null;
			}
		}

		protected abstract AlertDialog CreateDialog();

		/// <summary>After a choice: the dialog is gone and the element loses the focus.</summary>
		protected void Chosen()
		{
			dialog = null;
			SetFocused(false);
		}
	}

	public class DatePickerRenderer : PickerRendererBase<DatePicker>
	{
		public DatePickerRenderer(Context context) : base(context)
		{
		}

		[System.Obsolete("Use the constructor that takes a Context.")]
		public DatePickerRenderer()
		{
		}

		protected override AlertDialog CreateDialog()
		{
			var date = Element.Date;
			// MinimumDate and MaximumDate are not passed on here, unlike Xamarin.Forms, which
			// limits the dialog's calendar to them.
			return new DatePickerDialog(Context, (s, e) => {
				Element.Date = e.Date;
				Chosen();
			}, date.Year, date.Month - 1, date.Day);
		}
	}

	public class TimePickerRenderer : PickerRendererBase<TimePicker>
	{
		public TimePickerRenderer(Context context) : base(context)
		{
		}

		[System.Obsolete("Use the constructor that takes a Context.")]
		public TimePickerRenderer()
		{
		}

		protected override AlertDialog CreateDialog()
		{
			var time = Element.Time;
			var is24HourView = Element.Format?.Contains("H") == true;
			return new TimePickerDialog(Context, (s, e) => {
				Element.Time = new System.TimeSpan(e.HourOfDay, e.Minute, 0);
				Chosen();
			}, time.Hours, time.Minutes, is24HourView);
		}
	}

	public class PickerRenderer : PickerRendererBase<Picker>
	{
		public PickerRenderer(Context context) : base(context)
		{
		}

		protected override AlertDialog CreateDialog()
		{
			var items = new string[Element.Items.Count];
			Element.Items.CopyTo(items, 0);
			return new AlertDialog.Builder(Context).SetTitle(Element.Title).SetItems(items, (s, e) => {
				Element.SelectedIndex = e.Which;
				Chosen();
			}).Create();
		}
	}
}
