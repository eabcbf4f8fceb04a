using System;

namespace Xamarin.Live
{
	/// <summary>
	/// Made once per process; the SessionId names the topics, so the desktop side finds it in the
	/// topic of the retained DeviceConnected.
	/// </summary>
	public static class Session
	{
		public static string ClientId { get; } = Guid.NewGuid().ToString("N");

		public static string SessionId { get; } = Guid.NewGuid().ToString("N");
	}
}
