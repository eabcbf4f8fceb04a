/*
 * Tracks the pages of the current Application and reloads them when changed XAML, CSS or other
 * resource content arrives on the live channel. A page with a resource path is recorded in the
 * path/page maps when it appears and dropped when it disappears, and each change is reported as
 * XamlAppeared or XamlDisappeared. Each incoming ReloadResource runs on the main thread. A tracked
 * page's own file reloads that page; App.xaml or the app's own file reloads the app and then every
 * tracked page; any other file updates the stored resource and reloads only the pages that use it.
 * New content goes into the DynamicResourceProvider; when a step throws, the previous content is
 * put back and ReloadFailed is sent instead of ResourceReloaded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Live.Reload.Messages;
using Path = System.IO.Path;

namespace Xamarin.Live.Reload
{
	[EditorBrowsable (EditorBrowsableState.Never)]
	internal class ResourceMonitor
	{
		/// <summary>
		/// True while a page is shown. A reload sends Disappearing/Appearing only to pages that
		/// have appeared.
		/// </summary>
		internal static readonly BindableProperty HasAppeared = BindableProperty.Create ("HasAppeared", typeof(bool), typeof(ResourceMonitor), default(bool), BindingMode.OneWay);
		readonly ILiveChannel<ReloadResource> channel;
		readonly XamlReload reloader;
		readonly DynamicResourceProvider resourceProvider;
		readonly MessageSerializer serializer;
		readonly IDisposable subscription;
		/// <summary>
		/// Both maps are updated together in the appearing and disappearing handlers. A second page
		/// of the same type replaces the first in pathToPage, but both stay in pageToPath and
		/// pages.
		/// </summary>
		readonly ConcurrentDictionary<string, Page> pathToPage = new ConcurrentDictionary<string, Page> ();
		readonly ConcurrentDictionary<Page, string> pageToPath = new ConcurrentDictionary<Page, string> ();
		readonly HashSet<Page> pages = new HashSet<Page> ();

		static ResourceMonitor current;
		Application app;
		/// <summary>
		/// True only while TryCreateInstance runs a constructor.
		/// </summary>
		bool building;
		/// <summary>
		/// Number of page reloads in progress. While it is above zero, the app's appearing and
		/// disappearing handlers are detached.
		/// </summary>
		int reloading;

		internal static ResourceMonitor Default { set => current = value; }

		/// <summary>
		/// A new App in the same process (Android recreating the activity, or LiveReload.Init with
		/// options called before the App exists) is watched instead of the one current at Init.
		/// </summary>
		internal static void Watch (Application app) => current?.Attach (app);

		public ResourceMonitor (ILiveChannel channel, XamlReload reloader, DynamicResourceProvider resourceProvider, MessageSerializer serializer)
		{
			this.channel = channel.Of<ReloadResource> (serializer);
			this.reloader = reloader;
			this.resourceProvider = resourceProvider;
			this.serializer = serializer;
			// Every message is marshalled to the main thread, because reloading touches live
			// pages.
			subscription = this.channel.Stream.Subscribe (x => MainThread.Invoke (async () => await OnRenderAsync (x.Path, x.Content)));
			// Application.Current may still be null here; Watch attaches the app later.
			Attach (Application.Current);
		}

		void Attach (Application app)
		{
			// A throwaway App built from new markup (TryCreateInstance) is not watched.
			if (app == this.app || building)
				return;
			// The old app's handlers are removed first, so a replaced app no longer reports pages.
			if (this.app != null) {
				this.app.PageAppearing -= OnPageAppearing;
				this.app.PageDisappearing -= OnPageDisappearing;
			}
			// The pages of the previous app are gone with it.
			pathToPage.Clear ();
			pageToPath.Clear ();
			pages.Clear ();
			if ((this.app = app) != null) {
				app.PageAppearing += OnPageAppearing;
				app.PageDisappearing += OnPageDisappearing;
			}
		}

		void OnPageAppearing (object sender, Page page)
		{
			page.SetValue (HasAppeared, true);
			var resource = page.GetType ().GetResourceId ();
			// Types without a resource path (no markup file) are neither tracked nor reported.
			if (!string.IsNullOrEmpty(resource?.Path)) {
				pathToPage [resource.Path] = page;
				pageToPath [page] = resource.Path;
				pages.Add (page);
				// Sent on the thread pool without awaiting, so page navigation never waits for the
				// channel.
				Task.Run (() => channel.SendAsync (serializer.Serialize (new XamlAppeared { Path = resource.Path })));
			}
		}

		void OnPageDisappearing (object sender, Page page)
		{
			page.SetValue (HasAppeared, false);
			// Only pages that were tracked on appearing send a disappeared message.
			if (pageToPath.TryRemove (page, out var path)) {
				pages.Remove (page);
				pathToPage.TryRemove (path, out var p);
				Task.Run (() => channel.SendAsync (serializer.Serialize (new XamlDisappeared { Path = path })));
			}
		}

		async Task OnRenderAsync (string path, string xaml)
		{
			// A page is reloaded only when both path and content are non-empty and a tracked page
			// matches the path. Otherwise the message falls through to the app and resource checks
			// below.
			if (!string.IsNullOrEmpty (path) && !string.IsNullOrEmpty (xaml) && pathToPage.TryGetValue (path, out var page) && page != null) {
				await ReloadPageAsync (page, path, xaml);
				return;
			}

			// For example, "Views/App.xaml" has the file name "App.xaml" and reloads the app.
			if (Path.GetFileName (path) == "App.xaml" || Application.Current.GetType ().GetResourceId ()?.Path == path) {
				await ReloadAppAsync (Application.Current, path, xaml);
				return;
			}

			// Anything else is treated as a resource of the app's assembly.
			await UpdateResourceAsync (Application.Current.GetType ().Assembly, path, xaml);
		}

		async Task ReloadPageAsync (Page page, string path, string xaml)
		{
			try {
				// The new markup is first tried on a throwaway instance, so a failure is reported
				// without touching the live page. Types without a parameterless constructor or a
				// resource id skip this check.
				TryCreateInstance (page.GetType (), xaml);
			} catch (Exception ex) {
				SendReloadFailed (path, ex);
				return;
			}

			var assembly = page.GetType ().Assembly.GetName ();
			var backup = resourceProvider.GetResource (assembly, path);
			resourceProvider.SetResource (assembly, path, xaml);
			// Read before the page's Disappearing runs and changes the value.
			var appeared = (bool)page.GetValue (HasAppeared);

			// Detached so the page's own Disappearing/Appearing during the reload don't untrack it
			// or send appeared/disappeared messages; reloads that overlap detach and reattach once.
			if (reloading++ == 0) {
				Application.Current.PageAppearing -= OnPageAppearing;
				Application.Current.PageDisappearing -= OnPageDisappearing;
			}
			try {
				await page.FadeTo (0, 150, Easing.CubicInOut);
				if (appeared) page.SendDisappearing ();
				// Apply reruns the page's markup in place, using the content stored just above.
				reloader.Apply (page, xaml);
				SendReloaded (path);
			} catch (Exception ex) {
				// On failure the previous content is stored again and reapplied, so the page is
				// left as it was before.
				resourceProvider.SetResource (assembly, path, backup);
				reloader.Apply (page, backup);
				SendReloadFailed (path, ex);
			} finally {
				// Runs on success and failure, so the page always fades back in and the handlers
				// are reattached when the last overlapping reload ends.
				if (appeared) page.SendAppearing ();
				await page.FadeTo (1, 150, Easing.CubicInOut);
				if (--reloading == 0) {
					Application.Current.PageAppearing += OnPageAppearing;
					Application.Current.PageDisappearing += OnPageDisappearing;
				}
			}
		}

		/// <summary>
		/// If the new markup builds an Application, only its Resources are copied onto the live
		/// app, so the live app's state and MainPage stay in place. Otherwise the markup is applied
		/// to the live app directly. Tracked pages are then reloaded, since they may use app
		/// resources.
		/// </summary>
		async Task ReloadAppAsync (Application app, string path, string xaml, bool reloadPages = true)
		{
			var assembly = app.GetType ().Assembly.GetName ();
			var backup = resourceProvider.GetResource (assembly, path);
			try {
				resourceProvider.SetResource (assembly, path, xaml);
				if (TryCreateInstance (app.GetType (), xaml) is Application clone) {
					app.Resources = clone.Resources;
				} else {
					reloader.Apply (app, xaml);
				}
				if (reloadPages)
					await ReloadPagesAsync (pages);
				SendReloaded (path);
			} catch (Exception ex) {
				resourceProvider.SetResource (assembly, path, backup);
				reloader.Apply (app, backup);
				SendReloadFailed (path, ex);
			}

		}

		async Task ReloadPagesAsync (IEnumerable<Page> pages)
		{
			// Copied first, so the awaits inside the loop don't enumerate a set or filter that
			// changes meanwhile.
			foreach (var page in pages.ToArray ()) {
				var id = page.GetType ().GetResourceId ();
				if (id != null) {
					// Each page is reloaded with its own stored markup, which picks up the changed
					// shared resources.
					var xaml = resourceProvider.GetResource (page.GetType ().Assembly.GetName (), id.Path);
					await ReloadPageAsync (page, id.Path, xaml);
				}
			}
		}

		async Task ReloadAppAsync (ResourceDictionary dictionary, string path)
		{
			var app = Application.Current;
			// Matching is by suffix: a source of "/Styles/Colors.xaml" matches the path
			// "Styles/Colors.xaml".
			if (app.Resources.Source?.OriginalString.EndsWith (path) ?? false) {
				app.Resources = dictionary;
			}
			// Copied before the loop, because the loop changes MergedDictionaries.
			var merged = app.Resources.MergedDictionaries.Where (d => d.Source?.OriginalString.EndsWith (path) ?? false).ToArray ();
			foreach (var obsolete in merged) {
				app.Resources.MergedDictionaries.Remove (obsolete);
				app.Resources.MergedDictionaries.Add (dictionary);
			}
			await ReloadPagesAsync (pages);
		}

		async Task UpdateResourceAsync (Assembly assembly, string path, string content)
		{
			if (Path.GetExtension (path) == ".xaml") {
				try {
					// If a compiled type exists for the file, it is built from the new content
					// through its constructor. Otherwise the content is parsed directly.
					var resourceType = assembly.GetResourceType (path);
					object resourceValue;
					if (resourceType != null) {
						resourceValue = TryCreateInstance (resourceType, content);
					} else {
						resourceValue = Accessor.CreateFromXaml (content);
					}
					if (resourceValue is ResourceDictionary dictionary) {
						var backup = resourceProvider.GetResource (assembly.GetName (), path);
						resourceProvider.SetResource (assembly.GetName (), path, content);
						try {
							// For a compiled dictionary type, the new dictionary goes to
							// Accessor.SetResourceDictionary. The catch below resets that type
							// before rethrowing.
							if (dictionary != null && resourceType != null) Accessor.SetResourceDictionary (dictionary, false);
							// If the app's resources use the file, the app dictionary is swapped
							// and every page reloaded. Otherwise only pages whose own resources
							// reference it are reloaded.
							if (UsesSource (Application.Current.Resources, path)) {
								await ReloadAppAsync (dictionary, path);
							} else {
								await ReloadPagesAsync (pages.Where (x => UsesSource (x.Resources, path)));
							}
						} catch {
							resourceProvider.SetResource (assembly.GetName (), path, backup);
							if (dictionary != null && resourceType != null) Accessor.ResetResourceDictionary (resourceType, false);
							// Rethrown so the outer catch sends ReloadFailed after the rollback.
							throw;
						}
					} else {
						// XAML that isn't a dictionary is only stored.
						resourceProvider.SetResource (assembly.GetName (), path, content);
					}
					SendReloaded (path);
				} catch (Exception ex) {
					SendReloadFailed (path, ex);
				}
			} else if (Path.GetExtension (path) == ".css") {
				var name = assembly.GetName ();
				var backup = resourceProvider.GetResource (name, path);
				try {
					resourceProvider.SetResource (assembly.GetName (), path, content);
					// Any page with a style sheet in its resources, or in a merged dictionary, is
					// reloaded, whichever sheet changed.
					var pagesWithStyles = pages.Where (x => x.Resources.GetStyleSheets ().Any () || x.Resources.MergedDictionaries.SelectMany (m => m.GetStyleSheets ()).Any ());
					await ReloadPagesAsync (pagesWithStyles);
					SendReloaded (path);
				} catch (Exception ex) {
					resourceProvider.SetResource (assembly.GetName (), path, backup);
					SendReloadFailed (path, ex);
				}
			} else {
				// Other file types are stored without a reply message.
				resourceProvider.SetResource (assembly.GetName (), path, content);
			}
		}

		void SendReloaded (string path)
		{
			Task.Run (async () => await channel.SendAsync (serializer.Serialize (new ResourceReloaded { Path = path }.WithDeviceInfo ())));
		}

		void SendReloadFailed (string path, Exception ex)
		{
			// Line and position are filled only for markup parse errors (XAML or malformed XML),
			// otherwise null.
			var pex = ex as XamlParseException;
			var xex = ex as System.Xml.XmlException;
			Task.Run (async () => await channel.SendAsync (serializer.Serialize (new ReloadFailed {
				Error = ex.Message,
				Path = path,
				LineNumber = pex?.XmlInfo?.LineNumber ?? xex?.LineNumber,
				LinePosition = pex?.XmlInfo?.LinePosition ?? xex?.LinePosition
			}.WithDeviceInfo ())));
		}

		/// <summary>
		/// Searches merged dictionaries recursively, at any depth.
		/// </summary>
		bool UsesSource (ResourceDictionary dictionary, string source) => (dictionary.Source?.OriginalString.EndsWith (source) ?? false) || dictionary.MergedDictionaries.Any (d => UsesSource (d, source));

		/// <summary>
		/// Returns null without a parameterless constructor or a resource id. The new markup is
		/// visible only during construction; the stored markup is restored afterwards, even on
		/// failure, and so is Application.Current, which a new Application makes itself.
		/// </summary>
		object TryCreateInstance (Type targetType, string xaml)
		{
			var ctor = targetType.GetConstructor (Type.EmptyTypes);
			if (ctor == null)
				return null;

			var resource = targetType.GetResourceId ();
			if (resource == null)
				return null;

			var assembly = targetType.Assembly.GetName ();
			var backup = resourceProvider.GetResource (assembly, resource.Path);
			var app = Application.Current;
			try {
				resourceProvider.SetResource (assembly, resource.Path, xaml);
				// Makes Attach ignore the Application that a newly constructed App assigns to
				// Application.Current.
				building = true;
				return Activator.CreateInstance (targetType, true);
			} catch (TargetInvocationException ex) {
				// Rethrows the constructor's own exception with its original stack, so callers and
				// ReloadFailed see the real error.
				ExceptionDispatchInfo.Capture (ex.InnerException).Throw ();
				throw;
			} finally {
				building = false;
				resourceProvider.SetResource (assembly, resource.Path, backup);
				// A constructed Application replaces Application.Current, so the live app is
				// restored here.
				Application.Current = app;
			}
		}

		/// <summary>
		/// Reads the Default instances of the channel, reloader, provider and serializer once, so
		/// they must be set before this runs.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public static void Init () => Default = new ResourceMonitor (LiveChannel.Default, XamlReload.Default, DynamicResourceProvider.Default, MessageSerializer.Default);
	}
}
