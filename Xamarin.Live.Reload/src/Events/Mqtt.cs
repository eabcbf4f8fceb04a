/*
 * Defines the telemetry events for live reload messaging and server connections; each implements
 * ITelemetryEvent and is tagged with a ProvideTelemetry event path. Events that carry data take it
 * once in their constructor and keep it in private readonly fields. Exceptions and message kinds
 * are turned into strings with ToString, so an event holds only strings, ints and bools. Server
 * events also record whether the host is local through IsLocalHost.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Xamarin.Live.Telemetry;

namespace Xamarin.Live.Reload.Events
{
    [ProvideTelemetry ("vs/xamarin/live-reload/message/received")]
    [EditorBrowsable (EditorBrowsableState.Never)]
    public class MessageReceived : ITelemetryEvent
    {
        /// <summary>
        /// Holds the message kind as its ToString text rather than the value itself.
        /// </summary>
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        readonly string message;

        public MessageReceived (MessageKind message)
            => this.message = message.ToString ();
    }

    /// <summary>
    /// Pairs the failing exception with the kind of message that was being received.
    /// </summary>
    [ProvideTelemetry ("vs/xamarin/live-reload/message/receive-failed")]
    [EditorBrowsable (EditorBrowsableState.Never)]
    public class MessageReceiveFailed : ITelemetryEvent
    {
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        readonly string exception;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        readonly string message;

        public MessageReceiveFailed (
            Exception exception,
            MessageKind message)
        {
            // Exception.ToString gives the type, message and stack trace; a null exception throws
            // NullReferenceException here, before any event exists.
            this.exception = exception.ToString ();
            this.message = message.ToString ();
        }
    }

    /// <summary>
    /// The event path is message/failed, without a send prefix, so anything matching this event by
    /// name must use the path exactly as written.
    /// </summary>
    [ProvideTelemetry ("vs/xamarin/live-reload/message/failed")]
    [EditorBrowsable (EditorBrowsableState.Never)]
    public class MessageSendFailed : ITelemetryEvent
    {
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        readonly string exception;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        readonly string message;

        public MessageSendFailed (
            Exception exception,
            MessageKind message)
        {
            this.exception = exception.ToString ();
            this.message = message.ToString ();
        }
    }

    [ProvideTelemetry ("vs/xamarin/live-reload/message/sent")]
    [EditorBrowsable (EditorBrowsableState.Never)]
    public class MessageSent : ITelemetryEvent
    {
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        readonly string message;

        public MessageSent (MessageKind message)
            => this.message = message.ToString ();
    }

    /// <summary>
    /// Server events are marked Advanced, so editors can still list them, while the message events
    /// above are hidden with Never.
    /// </summary>
    [ProvideTelemetry ("vs/xamarin/live-reload/server/changed")]
    [EditorBrowsable (EditorBrowsableState.Advanced)]
    public class ServerChanged : ITelemetryEvent
    {
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        readonly string host;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        readonly int port;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        readonly bool isLocalHost;

        public ServerChanged (
            string hostname,
            int port)
        {
            host = hostname;
            this.port = port;
            // The local-host flag is worked out once from the hostname passed in and stored next
            // to the raw host string.
            this.isLocalHost = hostname.IsLocalHost ();
        }
    }

    [ProvideTelemetry ("vs/xamarin/live-reload/server/connection-failed")]
    [EditorBrowsable (EditorBrowsableState.Advanced)]
    public class ServerConnectionFailed : ITelemetryEvent
    {
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        readonly string host;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        readonly string exception;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        readonly bool isLocalHost;

        /// <summary>
        /// Unlike ServerChanged and ServerConnected, this event records no port, only the host, the
        /// exception text and the local flag.
        /// </summary>
        public ServerConnectionFailed (
            string hostname,
            Exception exception)
        {
            host = hostname;
            this.exception = exception.ToString ();
            this.isLocalHost = hostname.IsLocalHost ();
        }
    }

    [ProvideTelemetry ("vs/xamarin/live-reload/server/connected")]
    [EditorBrowsable (EditorBrowsableState.Advanced)]
    public class ServerConnected : ITelemetryEvent
    {
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        readonly string host;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        readonly int port;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        readonly bool isLocalHost;

        public ServerConnected (
            string hostname,
            int port)
        {
            host = hostname;
            this.port = port;
            this.isLocalHost = hostname.IsLocalHost ();
        }
    }

    /// <summary>
    /// Has no fields, so the event path alone records that the server disconnected.
    /// </summary>
    [ProvideTelemetry ("vs/xamarin/live-reload/server/disconnected")]
    [EditorBrowsable (EditorBrowsableState.Advanced)]
    public class ServerDisconnected : ITelemetryEvent
    {
    }
}
