/*
 * Starts a first-run device to check the stored defaults and the opening screen. It also checks
 * that Java class names with $ resolve to nested managed types, while names outside the type table
 * give null. Each test stops its device in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Java.Interop;
using Launcher;
using Xunit;
using static AgeCalculatorPro.Tests.TestDevice;

// The app's Xamarin.Forms state is process-wide: one device at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AgeCalculatorPro.Tests
{
	public class DeviceTests
	{
		[Fact]
		public void FirstRunStoresTheDefaultsAndOpensTheMenuOverTheAgeCalculator()
		{
			var (device, dataDir) = Start();
			try {
				var stored = StoredProperties(dataDir);
				// StoredProperties reads these back from the property file in the data folder.
				Assert.Equal("1", stored["ID"]);
				Assert.Equal("dd/MM/yyyy", stored["DateFormat"]);
				Assert.Equal("hh:mm tt", stored["TimeFormat"]);

				Assert.StartsWith("# Menu\n", device.Screen);
				// Built from the clock with the same pattern, so the expectation follows the run
				// day.
				Assert.Contains("\n" + DateTime.Now.ToString("dddd, dd MMMM yyyy") + "\n", device.Screen);
				Assert.Contains("[14] button: Send Feedback\n", device.Screen);
				// Closing the menu shows the page beneath it.
				device.Run("back");
				Assert.StartsWith("# Age Calculator\n", device.Screen);
			} finally {
				Stop(device, dataDir);
			}
		}

		[Fact]
		public void JavaClassNamesResolveThroughTheRegisteredTypeTable()
		{
			var (device, dataDir) = Start();
			try {
				Assert.Equal("Android.Support.CustomTabs.CustomTabsIntent+Builder", TypeManager.GetJavaToManagedType("android/support/customtabs/CustomTabsIntent$Builder")?.FullName);
				Assert.Equal("Android.Support.CustomTabs.CustomTabsServiceStub+Proxy", TypeManager.GetJavaToManagedType("android/support/customtabs/ICustomTabsService$Stub$Proxy")?.FullName);
				Assert.Null(TypeManager.GetJavaToManagedType("android/support/customtabs/CustomTabsIntent$Missing"));
				Assert.Null(TypeManager.GetJavaToManagedType("java/lang/Object"));
			} finally {
				Stop(device, dataDir);
			}
		}
	}
}
