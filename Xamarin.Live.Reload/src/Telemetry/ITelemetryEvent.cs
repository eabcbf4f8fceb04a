namespace Xamarin.Live.Telemetry
{
	/// <summary>
	/// Marks an event or message that is also reported as telemetry.
	/// </summary>
	public interface ITelemetryEvent
	{
	}
}
