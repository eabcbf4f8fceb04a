/*
 * Applies markup text to a live object, such as a page, view or Application. It first clears the
 * children, toolbar items, name scope and resources left by the previous load, then reruns the
 * type's private InitializeComponent with the markup stored in the DynamicResourceProvider. When
 * the type has no such method or no resource id, it loads the markup directly instead. Init
 * creates the shared instance and registers it on the command bus as the ApplyXamlAsync handler.
 */
using System.ComponentModel;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Merq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Live.Reload.Commands;

namespace Xamarin.Live.Reload
{
	[EditorBrowsable (EditorBrowsableState.Never)]
	public partial class XamlReload : IAsyncCommandHandler<ApplyXamlAsync>
	{
		public static XamlReload Default { get; internal set; }

		[EditorBrowsable (EditorBrowsableState.Never)]
		public static void Init ()
		{
			Default = new XamlReload ();
			CommandBus.Register<IAsyncCommandHandler<ApplyXamlAsync>> (Default);
		}

		internal void Apply (object target, string xaml)
		{
			// Items, children, toolbar items and x:Name registrations from the previous load are
			// removed so the new markup doesn't add to them (or clash with their names).
			if (target is MultiPage<ContentPage> m2 && m2.ItemsSource != null) {
				m2.ItemsSource = null;
			} else if (target is MultiPage<Page> m && m.ItemsSource != null) {
				m.ItemsSource = null;
			}

			// Only the first matching container type is cleared, because the checks are else-if.
			if (target is IViewContainer<ContentPage> vc1) {
				vc1.Children.Clear ();
			} else if (target is IViewContainer<Page> vc2) {
				vc2.Children.Clear ();
			} else if (target is IViewContainer<View> vc3) {
				vc3.Children.Clear ();
			}

			if (target is Page page) {
				page.ToolbarItems.Clear ();
			}
			if (target is BindableObject bindable)
				bindable.ClearValue (Xamarin.Forms.Internals.NameScope.NameScopeProperty);
			if (target is VisualElement ve) {
				ve.Resources = ResetResources (ve.Resources);
			}
			if (target is Application app) {
				app.Resources = ResetResources (app.Resources);
			}

			// Looks for a private instance method, which is how the generated InitializeComponent
			// is declared.
			var init = target.GetType ().GetMethod ("InitializeComponent", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
			if (init != null) {
				var targetType = target.GetType ();
				var assembly = targetType.Assembly.GetName ();
				var resource = targetType.GetResourceId ();
				if (resource != null) {
					var backup = DynamicResourceProvider.Default.GetResource (assembly, resource.Path);
					try {
						// On success the new markup stays stored. It is put back to the previous
						// content only when InitializeComponent throws.
						DynamicResourceProvider.Default.SetResource (assembly, resource.Path, xaml);
						init.Invoke (target, null);
						return;
					} catch (TargetInvocationException ex) {
						DynamicResourceProvider.Default.SetResource (assembly, resource.Path, backup);
						ExceptionDispatchInfo.Capture (ex.InnerException).Throw ();
					}
				}
			}

			// Reached only without InitializeComponent or a resource id. Empty markup leaves the
			// target cleared.
			if (!string.IsNullOrEmpty (xaml))
				target.LoadFromXaml<object> (xaml);
		}

		/// <summary>
		/// A plain ResourceDictionary is replaced by a new empty one. A compiled subclass keeps its
		/// instance but is emptied, recursively, after its compiled types are reset.
		/// </summary>
		ResourceDictionary ResetResources (ResourceDictionary resources)
		{
			ResetDictionaryType (resources);

			if (resources.GetType () == typeof (ResourceDictionary))
				return new ResourceDictionary ();

			ClearDictionary (resources);
			return resources;
		}

		void ClearDictionary (ResourceDictionary resources)
		{
			resources.Clear ();
			// Style sheets are stored apart from the keyed entries, so they are cleared as well.
			resources.GetStyleSheets ().Clear ();
			foreach (var dictionary in resources.MergedDictionaries) {
				ClearDictionary (dictionary);
			}
		}

		void ResetDictionaryType (ResourceDictionary dictionary)
		{
			// Compiled dictionary types, including merged ones at any depth, are passed to
			// Accessor.ResetResourceDictionary.
			if (dictionary.GetType () != typeof (ResourceDictionary))
				Accessor.ResetResourceDictionary (dictionary.GetType (), false);

			foreach (var resource in dictionary.MergedDictionaries) {
				ResetDictionaryType (resource);
			}
		}
	}
}
