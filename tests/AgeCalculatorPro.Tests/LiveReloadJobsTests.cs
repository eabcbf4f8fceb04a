using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Launcher;
using Device = Launcher.Device;
using MQTTnet;
using MQTTnet.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Xamarin.Live;
using Xamarin.Live.Reload;
using Xamarin.Live.Reload.Commands;
using Xamarin.Live.Reload.Events;
using Xunit;
using static AgeCalculatorPro.Tests.TestDevice;

namespace AgeCalculatorPro.Tests
{
	/// <summary>
	/// A broker on 127.0.0.1 and live reload switched on once for the process (the test build's app
	/// has no live-reload metadata); each test starts its own device, whose App the library then
	/// watches. Afterwards the channel is closed and the XAML provider taken away: later device
	/// tests load their XAML as without live reload, and what the library still sends goes nowhere.
	/// </summary>
	public sealed class LiveReloadSession : IDisposable
	{
		public readonly int Port = FreePort();
		public readonly MqttServer Broker;
		public readonly ConcurrentQueue<(string Topic, byte[] Payload)> Published = new ConcurrentQueue<(string, byte[])>();

		public LiveReloadSession()
		{
			Broker = StartBroker(Port, Published);
			// An App built earlier in this process has already found live reload off.
			typeof(LiveReload).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			LiveReload.Init(new MqttOptions("127.0.0.1") { Port = Port });
			for (var i = 0; i < 200 && !LiveChannel.Default.IsConnected.Value; i++)
				Thread.Sleep(50);
			Assert.True(LiveChannel.Default.IsConnected.Value);
		}

		public static MqttServer StartBroker(int port, ConcurrentQueue<(string, byte[])> published)
		{
			var server = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder()
				.WithDefaultEndpoint().WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(port).Build());
			server.InterceptingPublishAsync += e => {
				published.Enqueue((e.ApplicationMessage.Topic, e.ApplicationMessage.Payload.ToArray()));
				return Task.CompletedTask;
			};
			server.StartAsync().Wait();
			return server;
		}

		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			LiveChannel.Default.Dispose();
			Accessor.ResourceProvider = null;
			Broker.Dispose();
		}
	}

	public class LiveReloadJobsTests : IClassFixture<LiveReloadSession>
	{
		const string LeapPage = "src/Views/LeapYearCalculatorPage.xaml", YearLabel = "Text=\"Year\"";
		static readonly string Host = "xlr/" + Session.SessionId + "/host";
		static readonly AssemblyName AppName = typeof(App).Assembly.GetName();
		readonly LiveReloadSession session;

		public LiveReloadJobsTests(LiveReloadSession session)
		{
			this.session = session;
			session.Published.Clear();
		}

		/// <summary>Runs the device's main thread until the condition holds (10 s at most).</summary>
		static void Until(Device device, Func<bool> condition)
		{
			for (var i = 0; i < 500 && !condition(); i++) {
				device.Pump();
				Thread.Sleep(20);
			}
			Assert.True(condition());
		}

		/// <summary>The JSON of the messages of that kind the app sent on that topic.</summary>
		static string[] Sent(ConcurrentQueue<(string Topic, byte[] Payload)> published, MessageKind kind, string topic = null)
			=> published.Where(m => m.Topic == (topic ?? Host) && m.Payload[0] == (byte)kind)
				.Select(m => Encoding.UTF8.GetString(m.Payload, 1, m.Payload.Length - 1)).ToArray();

		bool Sent(MessageKind kind, string path) => Sent(session.Published, kind).Any(json => (string)JObject.Parse(json)["path"] == path);

		void Reload(string path, string content)
		{
			byte[] message = [(byte)MessageKind.ReloadResource, .. Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { path, content }))];
			session.Broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(
				new MqttApplicationMessageBuilder().WithTopic("xlr/" + Session.SessionId + "/device").WithPayload(message).Build())).Wait();
		}

		[Fact]
		public void AnnouncesItselfLeavesALastWillReconnectsAndTakesNewOptions()
		{
			var (device, dataDir) = Start();
			var status = Host + "/status";
			MessageKind? Retained(MqttServer broker) => broker.GetRetainedMessageAsync(status).Result?.Payload.FirstSpan[0] is byte b ? (MessageKind)b : null;
			try {
				Until(device, () => Retained(session.Broker) == MessageKind.DeviceConnected);

				// Dropped by the broker: its last will stands in until it is back.
				session.Broker.DisconnectClientAsync(Session.ClientId, new MqttServerClientDisconnectOptions()).Wait();
				Until(device, () => Retained(session.Broker) == MessageKind.DeviceDisconnected);
				Until(device, () => Retained(session.Broker) == MessageKind.DeviceConnected && LiveChannel.Default.IsConnected.Value);

				// New options on the event stream move it to another broker, where the pages it
				// shows are announced.
				var published = new ConcurrentQueue<(string, byte[])>();
				var port = LiveReloadSession.FreePort();
				using var other = LiveReloadSession.StartBroker(port, published);
				ServerChanged changed = null;
				using (EventStream.Default.Of<ServerChanged>().Subscribe(e => changed = e))
					EventStream.Default.Push(new MqttOptions("127.0.0.1") { Port = port });
				Assert.NotNull(changed);
				Until(device, () => Retained(other) == MessageKind.DeviceConnected);
				device.Run("tap Leap Year Calculator");
				Until(device, () => Sent(published, MessageKind.XamlAppeared).Any(json => json.Contains(LeapPage)));
			} finally {
				// Back to the session's broker, announcing itself there again.
				var hellos = Sent(session.Published, MessageKind.DeviceConnected, status).Length;
				EventStream.Default.Push(new MqttOptions("127.0.0.1") { Port = session.Port });
				Until(device, () => Sent(session.Published, MessageKind.DeviceConnected, status).Length > hellos);
				Stop(device, dataDir);
			}
		}

		[Fact]
		public void AnnouncesPagesAndReloadsTheOpenPageAndTheAppResources()
		{
			var (device, dataDir) = Start();
			var original = DynamicResourceProvider.Default.GetResource(AppName, LeapPage);
			var originalApp = DynamicResourceProvider.Default.GetResource(AppName, "src/App.xaml");
			try {
				Until(device, () => Sent(MessageKind.XamlAppeared, "src/Views/MenuPage.xaml"));
				device.Run("tap Leap Year Calculator");
				Until(device, () => Sent(MessageKind.XamlDisappeared, "src/Views/MenuPage.xaml") && Sent(MessageKind.XamlAppeared, LeapPage));

				Reload(LeapPage, original.Replace(YearLabel, "Text=\"Which year?\""));
				Until(device, () => Sent(MessageKind.ResourceReloaded, LeapPage));
				Assert.Contains("\nWhich year?\n[5] entry: (Enter Year)\n", device.Run(""));
				Assert.Contains("\nThe year 2024 is a Leap Year.\n", Play(device, "type 5 2024", "tap Calculate"));

				// Broken XAML: the error with its line and position, and the page as it was.
				var broken = original.Replace(YearLabel, YearLabel + " Bogus=\"1\"");
				var at = broken.IndexOf("Bogus");
				Reload(LeapPage, broken);
				Until(device, () => Sent(MessageKind.Error, LeapPage));
				var failed = JObject.Parse(Sent(session.Published, MessageKind.Error).Single());
				Assert.Equal(broken.Take(at).Count(c => c == '\n') + 1, (int)failed["lineNumber"]);
				Assert.Equal(at - broken.LastIndexOf('\n', at), (int)failed["linePosition"]);
				Assert.Contains("Bogus", (string)failed["error"]);
				Assert.Contains("\nWhich year?\n", device.Run(""));

				// App.xaml: a new colour and a style that hides the input captions.
				const string caption = "<Style x:Key=\"LabelInputCaptionStyle\" TargetType=\"Label\">";
				var app = DynamicResourceProvider.Default.GetResource(AppName, "src/App.xaml")
					.Replace("#B391B9", "#FF0000").Replace(caption, caption + "<Setter Property=\"IsVisible\" Value=\"False\" />");
				Reload("src/App.xaml", app);
				Until(device, () => Sent(MessageKind.ResourceReloaded, "src/App.xaml"));
				Assert.Equal(Color.FromHex("#FF0000"), Application.Current.Resources["LeapYearPageLightColor"]);
				Assert.DoesNotContain("Which year?", Play(device, "", "menu", "tap Leap Year Calculator"));

				// A broken App.xaml after it keeps the last good one, stored and applied.
				Reload("src/App.xaml", "<Application");
				Until(device, () => Sent(MessageKind.Error, "src/App.xaml"));
				Assert.Equal(app, DynamicResourceProvider.Default.GetResource(AppName, "src/App.xaml"));
				Assert.Equal(Color.FromHex("#FF0000"), Application.Current.Resources["LeapYearPageLightColor"]);
			} finally {
				DynamicResourceProvider.Default.SetResource(AppName, LeapPage, original);
				DynamicResourceProvider.Default.SetResource(AppName, "src/App.xaml", originalApp);
				Stop(device, dataDir);
			}
		}

		[Fact]
		public void SendsUnobservedTaskExceptionsAndCrashesAndServesTheCommandBus()
		{
			var (device, dataDir) = Start();
			var original = CommandBus.Execute(new GetResource(AppName, LeapPage));
			try {
				var message = "lost " + Guid.NewGuid();
				LoseFaultedTask(message);
				Until(device, () => {
					GC.Collect();
					GC.WaitForPendingFinalizers();
					return Sent(session.Published, MessageKind.UnhandledException).Any(json => json.Contains(message));
				});

				// A crash on a worker thread: the runtime hands it on as terminating.
				var crash = "crash " + Guid.NewGuid();
				var onCrash = (UnhandledExceptionEventHandler)typeof(AppContext).GetField("UnhandledException", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				Task.Run(() => {
					foreach (UnhandledExceptionEventHandler handler in onCrash.GetInvocationList().Where(h => h.Method.DeclaringType.Assembly == typeof(LiveReload).Assembly))
						handler(AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(new InvalidOperationException(crash), true));
				});
				Until(device, () => Sent(session.Published, MessageKind.UnhandledException).Any(json => json.Contains(crash)));

				// A page built after UpdateResource takes its XAML; ApplyXamlAsync rebuilds it.
				CommandBus.Execute(new UpdateResource(AppName, LeapPage, original.Replace(YearLabel, "Text=\"Year to check\"")));
				Assert.Contains("Year to check", CommandBus.Execute(new GetResource(AppName, LeapPage)));
				Assert.Contains("\nYear to check\n", device.Run("tap Leap Year Calculator"));
				var page = ((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).CurrentPage;
				var applied = CommandBus.ExecuteAsync(new ApplyXamlAsync(page, original));
				Until(device, () => applied.IsCompleted);
				applied.Wait();
				Assert.Contains("\nYear\n[5] entry: (Enter Year)\n", device.Run(""));
				Assert.Equal(original, CommandBus.Execute(new GetResource(AppName, LeapPage)));
			} finally {
				CommandBus.Execute(new UpdateResource(AppName, LeapPage, original));
				Stop(device, dataDir);
			}
		}

		[Fact]
		public void ReloadsGoByPathPageAppXamlDictionarySourceAndCss()
		{
			var (device, dataDir) = Start();
			var original = DynamicResourceProvider.Default.GetResource(AppName, LeapPage);
			const string styles = "src/Styles/Extra.xaml", css = "src/Styles/app.css";
			string Dictionary(string value) => "<ResourceDictionary xmlns='http://xamarin.com/schemas/2014/forms' xmlns:x='http://schemas.microsoft.com/winfx/2009/xaml'><x:String x:Key='Extra'>" + value + "</x:String></ResourceDictionary>";
			string Stored(string path) => DynamicResourceProvider.Default.GetResource(AppName, path);
			object Extra() => Application.Current.Resources.TryGetValue("Extra", out var value) ? value : null;
			try {
				// A page that isn't open: its XAML is kept for the next one built; broken XAML is
				// answered and the kept XAML stays.
				var next = original.Replace(YearLabel, "Text=\"Next year\"");
				Reload(LeapPage, next);
				Until(device, () => Sent(MessageKind.ResourceReloaded, LeapPage));
				Reload(LeapPage, "<ContentPage");
				Until(device, () => Sent(MessageKind.Error, LeapPage));
				Assert.Equal(next, Stored(LeapPage));
				Assert.Contains("\nNext year\n", device.Run("tap Leap Year Calculator"));

				// A dictionary the app's resources merged from a source is swapped for the new one.
				// (Its Source is set as XAML's Source= would; loading it needs Xamarin.Forms.Xaml's
				// resource loader, which the DependencyService misses when an App came first.)
				var merged = new ResourceDictionary { { "Extra", "old" } };
				typeof(ResourceDictionary).GetField("_source", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(merged, new Uri(styles, UriKind.Relative));
				Application.Current.Resources.MergedDictionaries.Add(merged);
				Assert.Equal("old", Extra());
				Reload(styles, Dictionary("new"));
				Until(device, () => Sent(MessageKind.ResourceReloaded, styles));
				Assert.Equal("new", Extra());

				// App.xaml goes by its file name, in any folder.
				Reload("App.xaml", Stored("src/App.xaml").Replace("#B391B9", "#00FF00"));
				Until(device, () => Sent(MessageKind.ResourceReloaded, "App.xaml"));
				Assert.Equal(Color.FromHex("#00FF00"), Application.Current.Resources["LeapYearPageLightColor"]);

				// CSS is kept and answered; other files are only kept.
				Reload(css, "label { color: red; }");
				Until(device, () => Sent(MessageKind.ResourceReloaded, css));
				Reload("notes.txt", "kept");
				Until(device, () => Stored("notes.txt") == "kept");
				Assert.Equal("label { color: red; }", Stored(css));
				Assert.False(Sent(MessageKind.ResourceReloaded, "notes.txt"));
			} finally {
				DynamicResourceProvider.Default.SetResource(AppName, LeapPage, original);
				Stop(device, dataDir);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static void LoseFaultedTask(string message)
		{
			var task = Task.Run(() => throw new InvalidOperationException(message));
			((IAsyncResult)task).AsyncWaitHandle.WaitOne();
		}

	}
}
