using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Launcher;
using Xunit;

namespace AgeCalculatorPro.Tests
{
	/// <summary>
	/// The device the tests play on: each starts from MainActivity over a new data folder (a first
	/// run), in an en-US locale (Sunday weeks, M/d/yyyy short dates, English names, AM/PM) unless
	/// another is given.
	/// </summary>
	static class TestDevice
	{
		static CultureInfo culture;

		public static (Device, string) Start(TextWriter echo = null, string locale = "en-US")
		{
			var dataDir = Path.Combine(Path.GetTempPath(), "acp-" + Guid.NewGuid().ToString("N"));
			culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo(locale);
			return (Device.Start(dataDir, echo), dataDir);
		}

		/// <summary>Ends the device; its data folder goes with it.</summary>
		public static void Stop(Device device, string dataDir)
		{
			device.Stop();
			CultureInfo.CurrentCulture = culture;
			Directory.Delete(dataDir, true);
		}

		public static void OnDevice(Action<Device, string> test, TextWriter echo = null, string locale = "en-US")
		{
			var (device, dataDir) = Start(echo, locale);
			try {
				test(device, dataDir);
			} finally {
				Stop(device, dataDir);
			}
		}

		/// <summary>Plays the commands and returns all that they printed.</summary>
		public static string Play(Device device, params string[] commands) => string.Concat(commands.Select(device.Run));

		/// <summary>Plays the commands and returns the last screen; none may print an error.</summary>
		public static string Run(Device device, params string[] commands)
		{
			string printed = "";
			foreach (var command in commands)
				printed = device.Run(command);
			Assert.DoesNotContain("ERROR:", printed);
			return printed;
		}

		/// <summary>Application.Properties as the device keeps them in the data folder.</summary>
		public static Dictionary<string, object> StoredProperties(string dataDir)
		{
			using (var file = File.OpenRead(Path.Combine(dataDir, "PropertyStore.forms")))
				return (Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(file);
		}
	}
}
