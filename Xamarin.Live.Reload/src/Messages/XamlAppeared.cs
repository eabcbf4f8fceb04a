using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.Live.Reload.Messages
{
    /// <summary>
    /// Sent by the App from the <see cref="Page.Appearing">Page.Appearing</see>
    /// event when determining XAML paths. This is received by the VSIX and
    /// mapped to a file.
    /// </summary>
    [Message (MessageKind.XamlAppeared)]
    public class XamlAppeared
    {
        /// <summary>
        /// Unlike ResourceReloaded, this is not a DeviceMessage and carries no telemetry; it holds
        /// only a write-only path.
        /// </summary>
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        string path;

        public string Path { set => path = value; }
    }
}
