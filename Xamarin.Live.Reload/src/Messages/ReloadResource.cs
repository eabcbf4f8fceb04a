/*
 * Message of kind ReloadResource carrying a resource path and its content, both exposed through
 * read-only properties.
 */
using System.Diagnostics;
using System.IO;

namespace Xamarin.Live.Reload.Messages
{
    [Message (MessageKind.ReloadResource)]
    public class ReloadResource
    {
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        string path;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        string content;

        public string Path => path;

        public string Content => content;
    }
}
