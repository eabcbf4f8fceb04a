using System;

namespace Xamarin.Live.Reload
{
	/// <summary>
	/// The first byte of every message on the channel. Values stay below 128, so a serialized
	/// message read back as UTF-8 text (as the last will is) keeps its first byte.
	/// </summary>
	public enum MessageKind : byte
	{
		Error = 1,
		DeviceConnected,
		DeviceDisconnected,
		ReloadResource,
		ResourceReloaded,
		UnhandledException,
		XamlAppeared,
		XamlDisappeared,
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class MessageAttribute : Attribute
	{
		public MessageAttribute(MessageKind kind) => Kind = kind;

		public MessageKind Kind { get; }
	}
}
