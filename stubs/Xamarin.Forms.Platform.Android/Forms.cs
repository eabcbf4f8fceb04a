// Stands in for Xamarin.Forms.Platform.Android's Forms.Init: gives Xamarin.Forms its Android
// platform: the main-thread queue and timers, Device.RuntimePlatform "Android" on a phone,
// named font sizes, opening links, Application.Properties kept in a file in the app's files
// folder, the system styles, renderers and dependencies registered from the assemblies'
// attributes, and a ticker with animations switched off (they jump to their end).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using AContext = Android.Content.Context;
using ABundle = Android.OS.Bundle;

namespace Xamarin.Forms
{
	public static class Forms
	{
		/// <summary>The activity given to Init; renderers made without a context use it.</summary>
		[Obsolete("Renderers get their context when they are created.")]
		public static AContext Context { get; private set; }

		/// <summary>Must run on the main thread, whose SynchronizationContext becomes the main-thread queue.</summary>
		public static void Init(AContext activity, ABundle bundle)
		{
			var mainThread = SynchronizationContext.Current ?? throw new InvalidOperationException("Forms.Init must be called on the main thread.");
			Context = activity;
			Device.PlatformServices = new AndroidPlatformServices(mainThread);
			Device.Info = new AndroidDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			Device.SetFlags(Array.Empty<string>());
			DependencyService.RegisterSingleton<ISystemResourcesProvider>(new ResourcesProvider());
			DependencyService.RegisterSingleton<IDeserializer>(new Deserializer(Path.Combine(activity.FilesDir.AbsolutePath, "PropertyStore.forms")));
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
		}

		sealed class AndroidPlatformServices : IPlatformServices
		{
			readonly SynchronizationContext mainContext;
			readonly Thread mainThread = Thread.CurrentThread;

			public AndroidPlatformServices(SynchronizationContext mainContext) => this.mainContext = mainContext;

			public bool IsInvokeRequired => Thread.CurrentThread != mainThread;
			public string RuntimePlatform => Device.Android;
			public OSAppTheme RequestedTheme => OSAppTheme.Light;

			public void BeginInvokeOnMainThread(Action action) => mainContext.Post(_ => action(), null);

			public Ticker CreateTicker() => new AndroidTicker();

			public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

			public string GetHash(string input) => GetMD5Hash(input);

			public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

			/// <summary>Android's text sizes in scaled pixels.</summary>
			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
			{
				switch (size) {
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: return 16;
				case NamedSize.Caption: return 12;
				case NamedSize.Header: return 96;
				case NamedSize.Title: return 24;
				case NamedSize.Subtitle: return 16;
				default: return 14;
				}
			}

			/// <summary>The platform has no named colours.</summary>
			public Color GetNamedColor(string name) => Color.Default;

			public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("The device has no network.");

			public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

			/// <summary>The system opens the link in its browser or mail app; here it is printed.</summary>
			public void OpenUriAction(Uri uri) => Console.Out.WriteLine($"OPEN: {uri}");

			/// <summary>Calls back on the main thread every interval while the callback returns true.</summary>
			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				Timer timer = null;
				timer = new Timer(_ => mainContext.Post(__ => {
					if (callback())
						timer.Change(interval, Timeout.InfiniteTimeSpan);
					else
						timer.Dispose();
				}, null), null, interval, Timeout.InfiniteTimeSpan);
			}

			public void QuitApplication() => throw new NotSupportedException();

			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
		}

		/// <summary>With the system's animations off, Xamarin.Forms ends each animation at once.</summary>
		sealed class AndroidTicker : Ticker
		{
			public override bool SystemEnabled => false;

			protected override void EnableTimer()
			{
			}

			protected override void DisableTimer()
			{
			}
		}

		sealed class AndroidDeviceInfo : DeviceInfo
		{
			public AndroidDeviceInfo() => CurrentOrientation = DeviceOrientation.Portrait;

			public override Size PixelScreenSize => new Size(1080, 1920);
			public override Size ScaledScreenSize => new Size(360, 640);
			public override double ScalingFactor => 3;
		}

		sealed class ResourcesProvider : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() => new ResourceDictionary {
				{ Device.Styles.TitleStyleKey, LabelStyle(24) },
				{ Device.Styles.SubtitleStyleKey, LabelStyle(16) },
				{ Device.Styles.BodyStyleKey, LabelStyle(16) },
				{ Device.Styles.CaptionStyleKey, LabelStyle(12) },
				{ Device.Styles.ListItemTextStyleKey, LabelStyle(16) },
				{ Device.Styles.ListItemDetailTextStyleKey, LabelStyle(14) },
			};

			static Style LabelStyle(double fontSize) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
		}

		/// <summary>Application.Properties, kept as a serialized dictionary in one file.</summary>
		sealed class Deserializer : IDeserializer
		{
			readonly string path;

			public Deserializer(string path) => this.path = path;

			public Task<IDictionary<string, object>> DeserializePropertiesAsync()
			{
				if (!File.Exists(path))
					return Task.FromResult<IDictionary<string, object>>(null);
				try {
					using (var stream = File.OpenRead(path))
						return Task.FromResult((IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream));
				} catch (Exception e) when (e is SerializationException || e is InvalidCastException) {
					// A damaged store starts over, as on a first run.
					Log.Warning("Application Properties", $"Could not read {path}: {e.Message}");
					return Task.FromResult<IDictionary<string, object>>(null);
				}
			}

			public Task SerializePropertiesAsync(IDictionary<string, object> properties)
			{
				// Written beside the store and moved over it, so a crash never leaves half a file.
				var temp = path + ".tmp";
				using (var stream = File.Create(temp))
					new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
				File.Move(temp, path, true);
				return Task.CompletedTask;
			}
		}
	}
}
