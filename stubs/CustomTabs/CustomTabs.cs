// Stands in for the managed types of the Xamarin.Android.Support.CustomTabs binding that
// 002's Java-to-managed type table names; they are empty here: only the table resolves them.
namespace Android.Support.CustomTabs
{
	public class BuildConfig { }
	public class CustomTabsCallback { }
	public class CustomTabsClient { }
	public class CustomTabsIntent
	{
		public class Builder { }
	}
	public class CustomTabsService { }
	public class CustomTabsServiceConnection { }
	public class CustomTabsSession { }
	public class CustomTabsSessionToken { }
	public class CustomTabsCallbackStub
	{
		public class Proxy { }
	}
	public class CustomTabsServiceStub
	{
		public class Proxy { }
	}
}
