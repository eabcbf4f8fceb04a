// Stands in for Mono.Android's Android.App: the application context, activities and their
// [Activity] attribute, the Instrumentation that drives an activity's life cycle, and the dialogs
// (alerts, item lists, date and time pickers) that the Xamarin.Forms platform shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.OS;

// The launcher plays the Android system: it installs the app and reads the window stack.
[assembly: InternalsVisibleTo("Launcher")]

namespace Android.App
{
	public class Application : Context
	{
		static Application current;
		readonly Java.IO.File filesDir;

		Application(string dataDir)
		{
			Directory.CreateDirectory(dataDir);
			filesDir = new Java.IO.File(dataDir);
		}

		/// <summary>The running app's global context.</summary>
		public static Context Context => current ?? throw new InvalidOperationException("No application is running.");

		public override Java.IO.File FilesDir => filesDir;

		/// <summary>Starts the app's process with its private files in dataDir.</summary>
		internal static void Start(string dataDir) => current = new Application(dataDir);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
	}

	public class Activity : Context
	{
		public override Java.IO.File FilesDir => Application.Context.FilesDir;

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnDestroy()
		{
		}

		internal void PerformCreate(Bundle icicle) => OnCreate(icicle);
		internal void PerformDestroy() => OnDestroy();
	}

	public class Instrumentation
	{
		public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);
		public void CallActivityOnDestroy(Activity activity) => activity.PerformDestroy();
	}

	public enum DialogButtonType
	{
		Positive = -1,
		Negative = -2,
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) => Which = which;
		public int Which { get; }
	}

	public class Dialog
	{
		// The windows shown over the activity, the last one on top.
		static readonly List<Dialog> shown = new List<Dialog>();

		public Dialog(Context context)
		{
		}

		public bool IsShowing => shown.Contains(this);
		public event EventHandler CancelEvent;

		internal static Dialog Top => shown.Count > 0 ? shown[shown.Count - 1] : null;

		public void Show()
		{
			if (!IsShowing)
				shown.Add(this);
		}

		public void Dismiss() => shown.Remove(this);

		/// <summary>Closes the dialog without a choice, as the back key or a touch outside does.</summary>
		public void Cancel()
		{
			CancelEvent?.Invoke(this, EventArgs.Empty);
			Dismiss();
		}
	}

	public class AlertDialog : Dialog
	{
		readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
		EventHandler<DialogClickEventArgs> itemHandler;

		public AlertDialog(Context context) : base(context)
		{
		}

		internal string Title { get; private set; }
		internal string Message { get; private set; }
		internal string[] Items { get; private set; }
		internal IEnumerable<string> ButtonTexts
		{
			get { foreach (var b in buttons.Values) yield return b.Text; }
		}

		public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => buttons[whichButton] = (text, handler);

		/// <summary>A press on a button: its handler runs, then the dialog closes.</summary>
		internal bool Click(int whichButton)
		{
			if (!buttons.TryGetValue(whichButton, out var button))
				return false;
			button.Handler?.Invoke(this, new DialogClickEventArgs(whichButton));
			Dismiss();
			return true;
		}

		/// <summary>A press on the button showing text (any case).</summary>
		internal bool Click(string text)
		{
			foreach (var b in buttons)
				if (string.Equals(b.Value.Text, text, StringComparison.OrdinalIgnoreCase))
					return Click(b.Key);
			return false;
		}

		/// <summary>A touch on an item of the list: its handler runs, then the dialog closes.</summary>
		internal void ClickItem(int which)
		{
			itemHandler?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		}

		public class Builder
		{
			readonly AlertDialog dialog;

			public Builder(Context context) => dialog = new AlertDialog(context);

			public Builder SetTitle(string title) { dialog.Title = title; return this; }
			public Builder SetMessage(string message) { dialog.Message = message; return this; }
			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { dialog.Items = items; dialog.itemHandler = handler; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton((int)DialogButtonType.Positive, text, handler); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton((int)DialogButtonType.Negative, text, handler); return this; }
			public AlertDialog Create() => dialog;
		}
	}

	public class DatePickerDialog : AlertDialog
	{
		public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
		{
			UpdateDate(year, monthOfYear, dayOfMonth);
			SetButton((int)DialogButtonType.Positive, "OK", (s, e) => callBack(this, new DateSetEventArgs(DateTime)));
			SetButton((int)DialogButtonType.Negative, "Cancel", (s, e) => Cancel());
		}

		/// <summary>The date the dialog's calendar shows.</summary>
		public DateTime DateTime { get; private set; }

		/// <summary>Moves the calendar to a date; the month counts from 0, as in Java.</summary>
		public void UpdateDate(int year, int monthOfYear, int dayOfMonth) => DateTime = new DateTime(year, monthOfYear + 1, dayOfMonth);

		public class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs(DateTime date) => Date = date;
			public DateTime Date { get; }
		}
	}

	public class TimePickerDialog : AlertDialog
	{
		/// <summary>is24HourView only changes how the clock face is drawn; the device reads the time as HH:MM.</summary>
		public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
		{
			UpdateTime(hourOfDay, minute);
			SetButton((int)DialogButtonType.Positive, "OK", (s, e) => callBack(this, new TimeSetEventArgs(HourOfDay, Minute)));
			SetButton((int)DialogButtonType.Negative, "Cancel", (s, e) => Cancel());
		}

		internal int HourOfDay { get; private set; }
		internal int Minute { get; private set; }

		public void UpdateTime(int hourOfDay, int minuteOfHour)
		{
			if (hourOfDay < 0 || hourOfDay > 23 || minuteOfHour < 0 || minuteOfHour > 59)
				throw new ArgumentOutOfRangeException(nameof(hourOfDay), "Not a time of day.");
			HourOfDay = hourOfDay;
			Minute = minuteOfHour;
		}

		public class TimeSetEventArgs : EventArgs
		{
			public TimeSetEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
			public int HourOfDay { get; }
			public int Minute { get; }
		}
	}
}
