using Xamarin.Live.Telemetry;

namespace Xamarin.Live.Reload.Messages
{
	/// <summary>
	/// Sent, retained, on the status topic when a device connects; also reported as telemetry
	/// under this name.
	/// </summary>
	[Message (MessageKind.DeviceConnected)]
	[ProvideTelemetry ("vs/xamarin/live-reload/device/connected")]
	public class DeviceConnected : DeviceMessage, ITelemetryEvent
	{
	}
}
