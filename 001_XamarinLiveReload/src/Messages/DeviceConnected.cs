namespace Xamarin.Live.Reload.Messages
{
	/// <summary>
	/// Sent when a device connects; also reported as telemetry under this name.
	/// </summary>
	[Message (MessageKind.Methods)]
	[ProvideTelemetryAttribute ("vs/xamarin/live-reload/device/connected")]
	public class DeviceConnected : DeviceMessage, ITelemetryEvent
	{
	}
}
