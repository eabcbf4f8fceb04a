/*
 * Error reported when changed markup can't be applied: the exception message, the file path and,
 * for parse errors only, line and position; only Error is marked for telemetry.
 */
using Xamarin.Live.Telemetry;

namespace Xamarin.Live.Reload.Messages
{
	[Message (MessageKind.Error)]
	[ProvideTelemetry ("vs/xamarin/live-reload/reload/failed")]
	public class ReloadFailed : DeviceMessage, ITelemetryEvent
	{
		string error;
		string path;
		int? lineNumber;
		int? linePosition;

		[ProvideTelemetry (null)]
		public string Error { set => error = value; }
		public string Path { set => path = value; }
		public int? LineNumber { set => lineNumber = value; }
		public int? LinePosition { set => linePosition = value; }
	}
}
