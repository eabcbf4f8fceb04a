/*
 * Device message of kind UnhandledException carrying error text; Error is write-only, so callers
 * set it but cannot read it back.
 */
using System.Diagnostics;

namespace Xamarin.Live.Reload.Messages
{
    [Message (MessageKind.UnhandledException)]
    public class UnhandledException : DeviceMessage
    {
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        string error;

        public string Error { set => error = value; }
    }
}
