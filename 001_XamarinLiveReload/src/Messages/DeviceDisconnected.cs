using System;

namespace Xamarin.Live.Reload.Messages
{
	/// <summary>
	/// Sent on disconnect for requests, responses and errors; also reported as telemetry.
	/// </summary>
	[Message (MessageKind.Request | MessageKind.Response | MessageKind.Error)]
	[ProvideTelemetryAttribute ("vs/xamarin/live-reload/device/disconnected")]
	public class DeviceDisconnected : DeviceMessage, ITelemetryEvent
	{
		DateTimeOffset connectedTime;

		public DateTimeOffset ConnectedTime { set => connectedTime = value; }
	}
}
