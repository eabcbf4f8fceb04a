using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.Live.Reload.Messages
{
    /// <summary>
    /// Sent by the App from the <see cref="Page.Disappearing">Page.Disappearing</see>
    /// event when determining XAML paths. This is received by the VSIX and
    /// mapped to a file.
    /// </summary>
    [Message (MessageKind.XamlDisappeared)]
    public class XamlDisappeared
    {
        /// <summary>
        /// Mirrors XamlAppeared for the Disappearing event; the path is write-only and no member of
        /// this class reads it.
        /// </summary>
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        string path;

        public string Path { set => path = value; }
    }
}
