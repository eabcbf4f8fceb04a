using System;
using Xamarin.Live.Telemetry;

namespace Xamarin.Live.Reload.Messages
{
	/// <summary>
	/// The last will the broker sends, retained, on the status topic when a device drops without
	/// disconnecting; also reported as telemetry.
	/// </summary>
	[Message (MessageKind.DeviceDisconnected)]
	[ProvideTelemetry ("vs/xamarin/live-reload/device/disconnected")]
	public class DeviceDisconnected : DeviceMessage, ITelemetryEvent
	{
		DateTimeOffset connectedTime;

		public DateTimeOffset ConnectedTime { set => connectedTime = value; }
	}
}
