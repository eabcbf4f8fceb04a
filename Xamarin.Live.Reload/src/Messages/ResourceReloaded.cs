using System.Diagnostics;
using System.Linq;

namespace Xamarin.Live.Reload.Messages
{
    /// <summary>
    /// Sent from the application to the server upon successfully reloading a resource.
    /// </summary>
    [Message (MessageKind.ResourceReloaded)]
	[ProvideTelemetry ("vs/xamarin/live-reload/reload/succeeded")]
	public class ResourceReloaded : DeviceMessage, Xamarin.Live.Telemetry.ITelemetryEvent
    {
        /// <summary>
        /// Derives from DeviceMessage and implements ITelemetryEvent, so one instance serves as
        /// both the message and the success event.
        /// </summary>
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        string path;

        /// <summary>
        /// Write-only; the path can be set but is never read back through this class.
        /// </summary>
        public string Path { set => path = value; }
    }
}
