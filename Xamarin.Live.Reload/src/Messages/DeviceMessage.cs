/*
 * Base type for messages that describe the device running the app, filled in by the extension
 * methods below. Create builds a message and passes it to WithDeviceInfo. That method reads the
 * cross-platform device plugin when it is supported, and otherwise a DefaultDeviceInfo built from
 * the current process and operating system. Platform and idiom come from Xamarin.Forms when its
 * Device.info is set, and from the device info otherwise. If reading them throws, both are set to
 * "Unknown".
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;

namespace Xamarin.Live.Reload.Messages
{
	public abstract class DeviceMessage
	{
		string deviceId;
		bool isDevice;

		protected DeviceMessage ()
		{
		}

		public string DeviceId { set => deviceId = value; }

		[ProvideTelemetry (null)]
		public string Model { get; set; }
		[ProvideTelemetry (null)]
		public string Manufacturer { get; set; }
		[ProvideTelemetry (null)]
		public string Version { get; set; }
		[ProvideTelemetry (null)]
		public string Platform { get; set; }
		[ProvideTelemetry (null)]
		public string Idiom { get; set; }
		[ProvideTelemetry (null)]
		public bool IsDevice { set => isDevice = value; }

		/// <summary>
		/// Needs a parameterless constructor, so every message built this way carries the device
		/// fields from the start.
		/// </summary>
		public static TMessage Create<TMessage>() where TMessage : DeviceMessage, new ()
			=> new TMessage().WithDeviceInfo();

		/// <summary>
		/// With DefaultDeviceInfo this gives "Windows desktop, " followed by the platform enum
		/// name, the full OS version string and the numeric OS version, each separated by a space.
		/// </summary>
		public override string ToString() => Platform + " " + Idiom.ToLowerInvariant () + ", " + Model + " " + Manufacturer + " " + Version;
	}

	[EditorBrowsable (EditorBrowsableState.Never)]
	public static class DeviceMessageExtensions
	{
		/// <summary>
		/// The plugin reports IsSupported as false when it has no implementation for the platform.
		/// In that case the host process and OS stand in for the device.
		/// </summary>
		public static TMessage WithDeviceInfo<TMessage>(this TMessage message) where TMessage : DeviceMessage
			=> message.WithDeviceInfo (CrossDeviceInfo.IsSupported ? CrossDeviceInfo.Current : new DefaultDeviceInfo ());

		public static TMessage WithDeviceInfo<TMessage> (this TMessage message, IDeviceInfo device) where TMessage : DeviceMessage
		{
			message.DeviceId = device.Id;
			message.Model = device.Model;
			message.Manufacturer = device.Manufacturer;
			message.Version = device.Version;

			message.IsDevice = device.IsDevice;
			try {
				// Xamarin.Forms is preferred once it has device info, so the reported platform and
				// idiom match what the app's layouts see.
				if (Xamarin.Forms.Device.info != null) {
					message.Platform = Xamarin.Forms.Device.RuntimePlatform;
					message.Idiom = Xamarin.Forms.Device.Idiom.ToString ();
				} else {
					message.Platform = device.Platform.ToString ();
					message.Idiom = device.Idiom.ToString ();
				}
			} catch (Exception) {
				// Xamarin.Forms.Device checks will fail xUnit tests because it's not initialized
				message.Platform = "Unknown";
				message.Idiom = "Unknown";
			}

			return message;
		}

		/// <summary>
		/// Desktop fallback that always reports Windows, Desktop and IsDevice true, whatever the
		/// actual host is.
		/// </summary>
		class DefaultDeviceInfo : IDeviceInfo
		{
			/// <summary>
			/// Physical address of the first Ethernet or Wi-Fi interface, followed by the process
			/// id; null without such an interface.
			/// </summary>
			public string Id { get; } = NetworkInterface.GetAllNetworkInterfaces ()
				.Where (nic => nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet || nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
				.Select (nic => nic.GetPhysicalAddress ().ToString () + Process.GetCurrentProcess ().Id).FirstOrDefault ();

			readonly string version;
			readonly string build;
			public DefaultDeviceInfo ()
			{
				var proc = Process.GetCurrentProcess ();
				version = proc.MainModule.FileVersionInfo.ProductMajorPart + "." + proc.MainModule.FileVersionInfo.ProductMinorPart;
				build = proc.MainModule.FileVersionInfo.ProductBuildPart.ToString ();
			}
			/// <summary>
			/// Model is the OS platform enum name, Manufacturer is the OS version string, and
			/// Version is the numeric OS version.
			/// </summary>
			public string Model { get; } = Environment.OSVersion.Platform.ToString ();
			public string Manufacturer => Environment.OSVersion.VersionString;
			public string Version { get; } = Environment.OSVersion.Version.ToString ();
			public Platform Platform => Platform.Windows;
			public Idiom Idiom => Idiom.Desktop;
			public bool IsDevice => true;
		}
	}
}
