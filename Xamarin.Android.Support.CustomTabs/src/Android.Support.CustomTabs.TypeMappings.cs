/*
 * Lets the runtime resolve Java class names in the android/support/customtabs package to managed
 * types. RegisterPackages gives TypeManager that package prefix together with a lookup callback.
 * On its first call the callback builds a table of "javaName:managedName" entries and keeps it in
 * a static field. Each lookup matches an entry through TypeManager.LookupTypeMapping and loads the
 * managed type by name.
 */
namespace Java.Interop {
	internal class __TypeRegistrations {
		/// <summary>
		/// Each entry is a JNI class name and a managed type name joined by a colon. Nested classes
		/// use "$" on the Java side and "/" on the managed side, as in CustomTabsIntent$Builder.
		/// </summary>
		static string[] package_android_support_customtabs_mappings;

		static System.Converter<string, System.Type> packageLookup;

		public __TypeRegistrations ()
		{
		}

		public static void RegisterPackages ()
		{
			TypeManager.RegisterPackages (
					new[]{"android/support/customtabs"}, new System.Converter<string, System.Type> [] { (System.Converter<string, System.Type>)lookup_android_support_customtabs_package }
			);
		}

		static System.Type Lookup (string[] mappings, string javaType)
		{
			string t = TypeManager.LookupTypeMapping (mappings, javaType);
			// An unmapped class yields null here instead of passing null on to Type.GetType.
			if (t == null)
				return null;
			// Type.GetType with only a name returns null when the type cannot be loaded.
			return System.Type.GetType (t);
		}

		static System.Type lookup_android_support_customtabs_package (string klass)
		{
			// The table is filled on the first lookup and reused by later ones.
			if (package_android_support_customtabs_mappings == null) {
				package_android_support_customtabs_mappings = new string[] {
					"android/support/customtabs/BuildConfig:Android.Support.CustomTabs.BuildConfig",
					"android/support/customtabs/CustomTabsCallback:Android.Support.CustomTabs.CustomTabsCallback",
					"android/support/customtabs/CustomTabsClient:Android.Support.CustomTabs.CustomTabsClient",
					"android/support/customtabs/CustomTabsIntent:Android.Support.CustomTabs.CustomTabsIntent",
					"android/support/customtabs/CustomTabsIntent$Builder:Android.Support.CustomTabs.CustomTabsIntent/Builder",
					"android/support/customtabs/CustomTabsService:Android.Support.CustomTabs.CustomTabsService",
					"android/support/customtabs/CustomTabsServiceConnection:Android.Support.CustomTabs.CustomTabsServiceConnection",
					"android/support/customtabs/CustomTabsSession:Android.Support.CustomTabs.CustomTabsSession",
					"android/support/customtabs/CustomTabsSessionToken:Android.Support.CustomTabs.CustomTabsSessionToken",
					"android/support/customtabs/ICustomTabsCallback$Stub:Android.Support.CustomTabs.CustomTabsCallbackStub",
					"android/support/customtabs/ICustomTabsCallback$Stub$Proxy:Android.Support.CustomTabs.CustomTabsCallbackStub/Proxy",
					"android/support/customtabs/ICustomTabsService$Stub:Android.Support.CustomTabs.CustomTabsServiceStub",
					"android/support/customtabs/ICustomTabsService$Stub$Proxy:Android.Support.CustomTabs.CustomTabsServiceStub/Proxy",
				};
			}
			return Lookup (package_android_support_customtabs_mappings, klass);
		}
	}
}
