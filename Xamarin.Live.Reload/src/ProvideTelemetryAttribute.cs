/*
 * Marks classes, interfaces or properties with an optional name, which is kept only in a private
 * field; the attribute is hidden from editor browsing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Xamarin.Live.Reload
{
    [EditorBrowsable (EditorBrowsableState.Never)]
    [AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property)]
    public class ProvideTelemetryAttribute : Attribute
    {
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		readonly string name;

        public ProvideTelemetryAttribute (string name = null) => this.name = name;
    }
}
