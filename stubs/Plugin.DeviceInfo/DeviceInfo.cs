// Stands in for Xam.Plugin.DeviceInfo's portable assembly (CrossDeviceInfo, IDeviceInfo, Platform, Idiom):
// like that assembly it has no platform implementation, so it reports not supported.
using System;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo
{
	public static class CrossDeviceInfo
	{
		public static bool IsSupported => false;

		public static IDeviceInfo Current
			=> throw new NotImplementedException("This functionality is not implemented in the portable version of this assembly. You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
	}
}

namespace Plugin.DeviceInfo.Abstractions
{
	public interface IDeviceInfo
	{
		string Id { get; }
		string Model { get; }
		string Manufacturer { get; }
		string Version { get; }
		Platform Platform { get; }
		Idiom Idiom { get; }
		bool IsDevice { get; }
	}

	public enum Platform { Windows }

	public enum Idiom { Desktop }
}
