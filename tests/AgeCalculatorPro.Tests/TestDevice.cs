using System;
using System.IO;
using System.Linq;
using Launcher;

namespace AgeCalculatorPro.Tests
{
	/// <summary>The device the tests play on: each starts from MainActivity over a new data folder (a first run).</summary>
	static class TestDevice
	{
		public static (Device, string) Start(TextWriter echo = null)
		{
			var dataDir = Path.Combine(Path.GetTempPath(), "acp-" + Guid.NewGuid().ToString("N"));
			return (Device.Start(dataDir, echo), dataDir);
		}

		/// <summary>Ends the device; its data folder goes with it.</summary>
		public static void Stop(Device device, string dataDir)
		{
			device.Stop();
			Directory.Delete(dataDir, true);
		}

		public static void OnDevice(Action<Device, string> test, TextWriter echo = null)
		{
			var (device, dataDir) = Start(echo);
			try {
				test(device, dataDir);
			} finally {
				Stop(device, dataDir);
			}
		}

		/// <summary>Plays the commands and returns all that they printed.</summary>
		public static string Play(Device device, params string[] commands) => string.Concat(commands.Select(device.Run));
	}
}
