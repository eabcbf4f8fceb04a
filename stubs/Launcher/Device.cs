// Stands in for the Android system running the app: it installs the app with its data folder,
// registers the Java type tables, starts the MainLauncher activity, runs the main thread's
// queue, creates the renderers of the elements on screen, sends pages Appearing/Disappearing as
// they come and go, prints the screen as text and plays a person's touches and keys.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Text;
using System.Threading;
using Android.App;
using Android.Gms.Ads;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Activity = Android.App.Activity;
using Switch = Xamarin.Forms.Switch;
using AViewGroup = Android.Views.ViewGroup;

namespace Launcher
{
	public sealed class Device
	{
		static readonly TimeSpan SettleLimit = TimeSpan.FromSeconds(5);
		static Device current;
		static TextWriter consoleOut;

		readonly MainQueue queue = new MainQueue();
		readonly Output output;
		readonly LogListener log;
		readonly List<Page> shown = new List<Page>();
		readonly List<(string[] Names, object Target)> touchables = new List<(string[], object)>();
		Activity activity;

		Device(TextWriter echo)
		{
			output = new Output(echo);
			log = new LogListener(output);
		}

		/// <summary>The text of the screen printed last.</summary>
		public string Screen { get; private set; }

		/// <summary>
		/// Starts the app from its MainLauncher activity with its private files in dataDir (a new
		/// folder is a first run) on the calling thread, which becomes the app's main thread. The
		/// device's lines also go to echo when given. A device started earlier is stopped.
		/// </summary>
		public static Device Start(string dataDir, TextWriter echo = null)
		{
			current?.Stop();
			consoleOut ??= Console.Out;
			var device = current = new Device(echo);
			Console.SetOut(device.output);
			Trace.Listeners.Add(device.log);
			Android.App.Application.Start(dataDir);
			var assemblies = AppAssemblies();
			foreach (var assembly in assemblies.Union(AppDomain.CurrentDomain.GetAssemblies()))
				assembly.GetType("Java.Interop.__TypeRegistrations")?.GetMethod("RegisterPackages", BindingFlags.Public | BindingFlags.Static)?.Invoke(null, null);
			var main = assemblies.SelectMany(a => a.GetTypes()).Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			device.Execute(() => {
				device.activity = (Activity)Activator.CreateInstance(main);
				new Instrumentation().CallActivityOnCreate(device.activity, null);
				return true;
			});
			return device;
		}

		/// <summary>Plays one command and returns what was printed meanwhile, the screen last.</summary>
		public string Run(string command)
		{
			output.Take();
			Execute(() => Command(command.Trim()));
			return output.Take();
		}

		/// <summary>
		/// Runs the work posted to the main thread (timers, other threads) while no command comes;
		/// when it changed the screen (a live reload), the new screen is printed and its elements
		/// are the ones the next command names.
		/// </summary>
		public void Pump()
		{
			var ran = false;
			while (queue.RunOne(TimeSpan.Zero))
				ran = true;
			if (ran) {
				Execute(() => true, print: false);
				Print(onlyIfChanged: true);
			}
		}

		/// <summary>Ends the activity and closes its windows.</summary>
		public void Stop()
		{
			if (current != this)
				return;
			Execute(() => {
				while (Dialog.Top != null)
					Dialog.Top.Dismiss();
				if (activity != null)
					new Instrumentation().CallActivityOnDestroy(activity);
				return true;
			}, print: false);
			Trace.Listeners.Remove(log);
			Console.SetOut(consoleOut);
			current = null;
		}

		/// <summary>The app's assemblies: those of the app folder built against Android.</summary>
		static List<Assembly> AppAssemblies()
		{
			var list = new List<Assembly>();
			foreach (var path in Directory.GetFiles(AppContext.BaseDirectory, "*.dll")) {
				try {
					using (var pe = new PEReader(File.OpenRead(path))) {
						if (!pe.HasMetadata)
							continue;
						var md = pe.GetMetadataReader();
						if (!md.AssemblyReferences.Any(r => md.GetString(md.GetAssemblyReference(r).Name) == "Mono.Android"))
							continue;
					}
				} catch (BadImageFormatException) {
					continue;
				}
				list.Add(Assembly.Load(AssemblyName.GetAssemblyName(path)));
			}
			return list;
		}

		// The main thread: one action, then the work it set off, then the screen.
		void Execute(Func<bool> action, bool print = true)
		{
			var looper = new Looper(queue);
			var previous = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(looper);
			try {
				bool known;
				try {
					known = action();
				} catch (Exception e) {
					output.WriteLine($"ERROR: {e}");
					known = true;
				}
				if (!known) {
					output.WriteLine("?");
					return;
				}
				Settle(looper);
				if (print)
					Print();
			} finally {
				SynchronizationContext.SetSynchronizationContext(previous);
			}
		}

		/// <summary>
		/// Runs posted work until the command's async handlers are done (or wait on a dialog), with
		/// the pages on screen and their renderers brought up to date.
		/// </summary>
		void Settle(Looper looper)
		{
			var clock = Stopwatch.StartNew();
			for (int rounds = 0; ; rounds++) {
				while (queue.RunOne(TimeSpan.Zero))
					;
				if (UpdateScreen() && rounds < 50)
					continue;
				var left = SettleLimit - clock.Elapsed;
				if (looper.Pending == 0 || Dialog.Top != null || left <= TimeSpan.Zero)
					return;
				queue.RunOne(left);
			}
		}

		/// <summary>The pages on screen, outermost first: the side menu while it is open, else the detail's current page.</summary>
		List<Page> PagesOnScreen()
		{
			var pages = new List<Page>();
			for (var page = Xamarin.Forms.Application.Current?.MainPage; page != null; ) {
				pages.Add(page);
				page = page is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail) : (page as NavigationPage)?.CurrentPage;
			}
			return pages;
		}

		bool UpdateScreen()
		{
			var pages = PagesOnScreen();
			bool changed = false;
			for (int i = shown.Count - 1; i >= 0; i--) {
				var page = shown[i];
				if (pages.Contains(page))
					continue;
				shown.RemoveAt(i);
				changed = true;
				Guard(page.SendDisappearing);
			}
			foreach (var page in pages) {
				if (shown.Contains(page))
					continue;
				shown.Add(page);
				changed = true;
				page.IsPlatformEnabled = true;
				Guard(page.SendAppearing);
			}
			if (pages.Count > 0)
				foreach (var element in Descendants(pages[pages.Count - 1]))
					if (element is VisualElement visual && !(visual is Page) && Platform.GetRenderer(visual) == null)
						Guard(() => changed |= Platform.CreateRendererWithContext(visual, activity) != null);
			return changed;
		}

		void Guard(Action action)
		{
			try {
				action();
			} catch (Exception e) {
				output.WriteLine($"ERROR: {e}");
			}
		}

		static IEnumerable<Element> Descendants(Element element)
		{
			foreach (var child in ((IElementController)element).LogicalChildren) {
				yield return child;
				foreach (var descendant in Descendants(child))
					yield return descendant;
			}
		}

		// ---- the screen as text ----

		void Print(bool onlyIfChanged = false)
		{
			touchables.Clear();
			var text = new StringBuilder();
			var pages = PagesOnScreen();
			if (pages.Count > 0) {
				var page = pages[pages.Count - 1];
				text.Append("# ").Append(page.Title).Append('\n');
				var tools = page.ToolbarItems.Where(t => !string.IsNullOrEmpty(t.Text)).Select(t => Touchable(t, t.Text, t.Text)).ToList();
				if (tools.Count > 0)
					text.Append("toolbar: ").Append(string.Join("  ", tools)).Append('\n');
				Describe(page, text, null);
			}
			if (Dialog.Top is AlertDialog dialog)
				text.Append(DescribeDialog(dialog)).Append('\n');
			if (onlyIfChanged && Screen == text.ToString())
				return;
			Screen = text.ToString();
			output.Write(Screen);
		}

		string Touchable(object target, string shown, params string[] names)
		{
			touchables.Add((names.Where(n => n != null).Select(n => n.Trim()).ToArray(), target));
			return $"[{touchables.Count}] {shown}";
		}

		// row: the name of the tappable row being described, whose labels are already printed; a
		// switch in it goes by that name.
		void Describe(Element element, StringBuilder text, string row)
		{
			if (element is VisualElement visual && !visual.IsVisible)
				return;
			string line = null;
			switch (element) {
			case Label label:
				if (row == null)
					line = OneLine(label.Text ?? label.FormattedText?.ToString());
				break;
			case Entry entry:
				line = Touchable(entry, string.IsNullOrEmpty(entry.Text) ? $"entry: ({entry.Placeholder?.Trim()})" : $"entry: {entry.Text}",
					string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text);
				break;
			case Button button:
				line = Touchable(button, $"button: {button.Text}", button.Text);
				break;
			case Switch toggle:
				line = Touchable(toggle, $"switch: {(toggle.IsToggled ? "on" : "off")}", row);
				break;
			case DatePicker date:
				var day = date.Date.ToString(date.Format);
				line = Touchable(date, $"date: {day}", day);
				break;
			case TimePicker time:
				var clock = DateTime.Today.Add(time.Time).ToString(time.Format);
				line = Touchable(time, $"time: {clock}", clock);
				break;
			case Picker picker:
				line = Touchable(picker, $"picker: {picker.SelectedItem}", picker.SelectedItem?.ToString());
				break;
			}
			if (element is View view && row == null && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) {
				var labels = Descendants(view).OfType<Label>().Where(l => l.IsVisible && !string.IsNullOrEmpty(l.Text)).Select(l => OneLine(l.Text)).ToList();
				row = labels.FirstOrDefault() ?? "";
				line = Touchable(view, "row: " + string.Join(" | ", labels), row);
			}
			if (!string.IsNullOrEmpty(line))
				text.Append(line).Append('\n');
			if (element is VisualElement v && Platform.GetRenderer(v)?.View is AViewGroup group)
				for (int i = 0; i < group.ChildCount; i++)
					if (group.GetChildAt(i) is AdView ad)
						text.Append($"ad: {ad.AdSize} {ad.AdUnitId}{(ad.IsLoaded ? " loaded" : "")}\n");
			foreach (var child in ((IElementController)element).LogicalChildren)
				Describe(child, text, row);
		}

		static string OneLine(string s) => string.IsNullOrWhiteSpace(s) ? null : string.Join(" ", s.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()));

		static string DescribeDialog(AlertDialog dialog)
		{
			switch (dialog) {
			case DatePickerDialog date:
				return $"DIALOG: date {date.DateTime:yyyy-MM-dd}";
			case TimePickerDialog time:
				return $"DIALOG: time {time.HourOfDay:00}:{time.Minute:00}";
			default:
				if (dialog.Items != null)
					return $"DIALOG: {(string.IsNullOrEmpty(dialog.Title) ? "" : dialog.Title + ": ")}pick {string.Join(" | ", dialog.Items)}";
				var buttons = string.Concat(dialog.ButtonTexts.Select(b => $" [{b}]"));
				return $"ALERT: {dialog.Title}: {OneLine(dialog.Message)}{buttons}";
			}
		}

		// ---- commands ----

		bool Command(string command)
		{
			if (command.Length == 0)
				return true;
			var words = command.Split(' ', 2);
			var verb = words[0].ToLowerInvariant();
			var rest = words.Length > 1 ? words[1].Trim() : "";
			if (Dialog.Top is AlertDialog dialog)
				return DialogCommand(dialog, verb, rest);
			var flyout = PagesOnScreen().OfType<FlyoutPage>().LastOrDefault();
			switch (verb) {
			case "menu":
				if (flyout == null)
					return false;
				flyout.IsPresented = true;
				return true;
			case "back":
				var navigation = PagesOnScreen().OfType<NavigationPage>().LastOrDefault();
				if (flyout?.IsPresented == true)
					flyout.IsPresented = false;
				else if (navigation?.Navigation.NavigationStack.Count > 1)
					_ = navigation.PopAsync();
				else
					return false;
				return true;
			case "tap":
				return Tap(Find<object>(rest));
			case "toggle":
				if (!(Find<Switch>(rest) is Switch toggle))
					return false;
				toggle.IsToggled = !toggle.IsToggled;
				return true;
			case "clear":
				if (!(Find<Entry>(rest) is Entry cleared))
					return false;
				cleared.Text = "";
				return true;
			case "type":
				return Type(rest);
			default:
				return false;
			}
		}

		/// <summary>The touchable T on screen with that number, or else the first one with that name.</summary>
		T Find<T>(string name) where T : class
		{
			if (int.TryParse(name, out var number))
				return number >= 1 && number <= touchables.Count ? touchables[number - 1].Target as T : null;
			return touchables.Select(t => t.Target as T is T target && t.Names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) ? target : null).FirstOrDefault(t => t != null);
		}

		bool Tap(object target)
		{
			switch (target) {
			case Button button:
				button.SendClicked();
				return true;
			case ToolbarItem item:
				((IMenuItemController)item).Activate();
				return true;
			case Switch toggle:
				toggle.IsToggled = !toggle.IsToggled;
				return true;
			case DatePicker _:
			case TimePicker _:
			case Picker _:
				((VisualElement)target).Focus();
				return true;
			case View row when row.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
				foreach (var tap in row.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
					tap.SendTapped(row);
				return true;
			default:
				return false;
			}
		}

		/// <summary>"type X TEXT": the longest leading words that name an entry are X.</summary>
		bool Type(string rest)
		{
			var words = rest.Split(' ');
			for (int n = words.Length - 1; n >= 1; n--) {
				if (!(Find<Entry>(string.Join(" ", words.Take(n))) is Entry entry))
					continue;
				// One key at a time, as a keyboard types: a numeric keyboard has digits, '.' and '-'
				// only, and the field takes no more than MaxLength characters.
				foreach (var c in string.Join(" ", words.Skip(n))) {
					if (entry.Keyboard == Keyboard.Numeric && !char.IsDigit(c) && c != '.' && c != '-')
						continue;
					var now = entry.Text ?? "";
					if (now.Length < entry.MaxLength)
						entry.Text = now + c;
				}
				return true;
			}
			return false;
		}

		static bool DialogCommand(AlertDialog dialog, string verb, string rest)
		{
			switch (verb) {
			case "date" when dialog is DatePickerDialog date && DateTime.TryParseExact(rest, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day):
				date.UpdateDate(day.Year, day.Month - 1, day.Day);
				return date.Click((int)DialogButtonType.Positive);
			case "time" when dialog is TimePickerDialog time && TimeSpan.TryParseExact(rest, @"h\:mm", CultureInfo.InvariantCulture, out var clock) && clock.Days == 0:
				time.UpdateTime(clock.Hours, clock.Minutes);
				return time.Click((int)DialogButtonType.Positive);
			case "pick" when dialog.Items != null:
				int index = Array.FindIndex(dialog.Items, i => string.Equals(i, rest, StringComparison.OrdinalIgnoreCase));
				if (index < 0)
					return false;
				dialog.ClickItem(index);
				return true;
			case "ok":
				return dialog.Click("ok") || dialog.Click((int)DialogButtonType.Positive) || dialog.Click((int)DialogButtonType.Negative);
			case "cancel":
			case "back":
				if (!dialog.Click("cancel") && !dialog.Click((int)DialogButtonType.Negative))
					dialog.Cancel();
				return true;
			default:
				return dialog.Click(rest.Length > 0 ? verb + " " + rest : verb);
			}
		}

		// ---- the main thread's queue ----

		sealed class MainQueue
		{
			readonly System.Collections.Concurrent.BlockingCollection<(Looper Looper, SendOrPostCallback Callback, object State)> items = new System.Collections.Concurrent.BlockingCollection<(Looper, SendOrPostCallback, object)>();

			public void Add(Looper looper, SendOrPostCallback callback, object state) => items.Add((looper, callback, state));

			/// <summary>Runs one posted item under the context that posted it; false when none came within wait.</summary>
			public bool RunOne(TimeSpan wait)
			{
				if (!items.TryTake(out var item, wait))
					return false;
				var previous = SynchronizationContext.Current;
				SynchronizationContext.SetSynchronizationContext(item.Looper);
				try {
					item.Callback?.Invoke(item.State);
				} catch (Exception e) {
					Console.Out.WriteLine($"ERROR: {e}");
				} finally {
					SynchronizationContext.SetSynchronizationContext(previous);
				}
				return true;
			}
		}

		/// <summary>The main thread's SynchronizationContext; it counts the async void handlers still running.</summary>
		sealed class Looper : SynchronizationContext
		{
			readonly MainQueue queue;
			int pending;

			public Looper(MainQueue queue) => this.queue = queue;

			public int Pending => Volatile.Read(ref pending);

			public override void Post(SendOrPostCallback d, object state) => queue.Add(this, d, state);

			public override void Send(SendOrPostCallback d, object state)
			{
				if (Current == this) {
					d(state);
					return;
				}
				using (var done = new ManualResetEventSlim()) {
					Post(s => { try { d(s); } finally { done.Set(); } }, state);
					done.Wait();
				}
			}

			public override void OperationStarted() => Interlocked.Increment(ref pending);

			public override void OperationCompleted()
			{
				Interlocked.Decrement(ref pending);
				queue.Add(this, null, null);
			}

			public override SynchronizationContext CreateCopy() => this;
		}

		// ---- printing ----

		/// <summary>Everything the device prints: kept for Run's answer, and echoed when asked.</summary>
		sealed class Output : TextWriter
		{
			readonly TextWriter echo;
			readonly StringBuilder kept = new StringBuilder();

			public Output(TextWriter echo)
			{
				this.echo = echo;
				NewLine = "\n";
			}

			public override Encoding Encoding => Encoding.UTF8;

			public override void Write(char value) => Write(value.ToString());

			public override void Write(string value)
			{
				lock (kept) {
					kept.Append(value);
					echo?.Write(value);
					echo?.Flush();
				}
			}

			public override void WriteLine(string value) => Write(value + "\n");

			public string Take()
			{
				lock (kept) {
					var text = kept.ToString();
					kept.Clear();
					return text;
				}
			}
		}

		/// <summary>Trace lines (the app's and its libraries') as "LOG: ..." lines.</summary>
		sealed class LogListener : TraceListener
		{
			readonly TextWriter output;
			readonly StringBuilder partial = new StringBuilder();

			public LogListener(TextWriter output) => this.output = output;

			public override void Write(string message)
			{
				lock (partial)
					partial.Append(message);
			}

			public override void WriteLine(string message)
			{
				lock (partial) {
					output.WriteLine("LOG: " + partial + message);
					partial.Clear();
				}
			}

			public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
				=> WriteLine(eventType == TraceEventType.Information ? message : $"{eventType.ToString().ToLowerInvariant()}: {message}");

			public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
				=> TraceEvent(eventCache, source, eventType, id, args == null ? format : string.Format(CultureInfo.InvariantCulture, format, args));
		}
	}
}
