// Stands in for an Android phone: `Launcher [--data DIR]` starts the app on the device and plays
// the commands read from standard input (one a line) until the input ends.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Launcher
{
	static class Program
	{
		static int Main(string[] args)
		{
			var dataDir = Path.Combine(Path.GetTempPath(), "AgeCalculatorPro");
			for (int i = 0; i < args.Length; i++) {
				if (args[i] == "--data" && i + 1 < args.Length)
					dataDir = args[++i];
				else {
					Console.Error.WriteLine("usage: Launcher [--data DIR]");
					return 2;
				}
			}
			var echoCommands = Console.IsInputRedirected;
			var device = Device.Start(dataDir, Console.Out);
			var lines = new BlockingCollection<string>();
			new Thread(() => {
				for (string line; (line = Console.In.ReadLine()) != null; )
					lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();
			while (!lines.IsCompleted) {
				if (lines.TryTake(out var command, 20)) {
					if (echoCommands)
						Console.Out.WriteLine("> " + command);
					device.Run(command);
				} else
					device.Pump();
			}
			device.Stop();
			return 0;
		}
	}
}
