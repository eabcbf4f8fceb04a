/*
 * Holds connection settings for the MQTT channel, extending MqttConfiguration with credentials,
 * encryption key material, retry behaviour and topic naming. All added settings are read-only
 * properties over private fields with defaults. Equality compares a composite key, so the channel
 * can ignore option updates that change nothing.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net.Mqtt;

namespace Xamarin.Live.Reload
{
    public class MqttOptions : MqttConfiguration
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string localHostAddress, username, password;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		byte[] secretKey, secretIV;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		bool autoConnect = true;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		TimeSpan connectionRetryInterval = TimeSpan.FromSeconds(2);
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string clientId = Session.ClientId,
			sessionId = Session.SessionId,
			topicPrefix = "xlr/",
			incomingSuffix = "/device",
			outgoingSuffix = "/host";

		public MqttOptions(string hostName)
		{
			Hostname = hostName;
			// Keep-alive is 10 seconds with at-most-once delivery; for non-local hosts the
			// inherited wait and connection timeouts are tripled.
			KeepAliveSecs = 10;
			MaximumQualityOfService = MqttQualityOfService.AtMostOnce;

			// Increase timeouts for remote Internet connections
			if (!hostName.IsLocalHost())
			{
				WaitTimeoutSecs *= 3;
				ConnectionTimeoutSecs *= 3;
			}
		}

		public bool AutoConnect => autoConnect;
		public TimeSpan ConnectionRetryInterval => connectionRetryInterval;
		public string ClientId => clientId;
		public string SessionId => sessionId;
		public string Hostname { get; }
		public string LocalHostAddress => localHostAddress;
		public string Username => username;
		public string Password => password;
		public byte[] SecretKey => secretKey;
		public byte[] SecretIV => secretIV;
		public string TopicPrefix => topicPrefix;
		public string IncomingSuffix => incomingSuffix;
		public string OutgoingSuffix => outgoingSuffix;

		/// <summary>
		/// With the defaults and session S, SendTopic is "xlr/S/host" and ReceiveTopic is
		/// "xlr/S/device".
		/// </summary>
		public string SendTopic => TopicPrefix + SessionId + OutgoingSuffix;
		public string ReceiveTopic => TopicPrefix + SessionId + IncomingSuffix;

		public override bool Equals(object obj)
        {
			if (!(obj is MqttOptions other))
				return false;
			
			return CreateKey().Equals(other.CreateKey());
		}

		public override int GetHashCode() => CreateKey().GetHashCode();

		/// <summary>
		/// Key arrays are compared by Base64 content rather than by reference, and a null array
		/// counts as empty. Settings left out of the key, such as the suffixes, keep-alive and
		/// timeouts, don't affect equality.
		/// </summary>
		IStructuralEquatable CreateKey()
			=> Tuple.Create(
				AutoConnect,
				MaximumQualityOfService,
				ConnectionRetryInterval,
				ClientId,
				SessionId,
				Hostname,
				Port,
				Tuple.Create(
					LocalHostAddress,
					Username,
					Password,
					Convert.ToBase64String(SecretKey ?? new byte[0]),
					Convert.ToBase64String(SecretIV ?? new byte[0]),
					TopicPrefix
				)
			);
    }
}
