// Stands in for the System.Net.Mqtt client package (MqttClient.CreateAsync, IMqttClient and the types
// they take); the protocol work is handed to MQTTnet.
using System.Buffers;
using System.Net.Sockets;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;

namespace System.Net.Mqtt
{
	public enum MqttQualityOfService { AtMostOnce = 0, AtLeastOnce = 1, ExactlyOnce = 2 }

	public class MqttConfiguration
	{
		public int Port { get; set; } = 1883;
		public ushort KeepAliveSecs { get; set; }
		public int WaitTimeoutSecs { get; set; } = 5;
		public int ConnectionTimeoutSecs { get; set; } = 5;
		public MqttQualityOfService MaximumQualityOfService { get; set; } = MqttQualityOfService.AtMostOnce;
	}

	public class MqttClientCredentials
	{
		public MqttClientCredentials(string clientId, string userName = null, string password = null)
		{
			ClientId = clientId;
			UserName = userName;
			Password = password;
		}

		public string ClientId { get; }
		public string UserName { get; }
		public string Password { get; }
	}

	public class MqttLastWill
	{
		public MqttLastWill(string topic, MqttQualityOfService qualityOfService, bool retain, string message)
		{
			Topic = topic;
			QualityOfService = qualityOfService;
			Retain = retain;
			Payload = Text.Encoding.UTF8.GetBytes(message);
		}

		public string Topic { get; }
		public MqttQualityOfService QualityOfService { get; }
		public bool Retain { get; }
		public byte[] Payload { get; }
	}

	public class MqttApplicationMessage
	{
		public MqttApplicationMessage(string topic, byte[] payload)
		{
			Topic = topic;
			Payload = payload;
		}

		public string Topic { get; }
		public byte[] Payload { get; }
	}

	public enum DisconnectedReason { SelfDisconnected, RemoteDisconnected, Error }

	public class MqttEndpointDisconnected
	{
		public MqttEndpointDisconnected(DisconnectedReason reason, string message = null)
		{
			Reason = reason;
			Message = message;
		}

		public DisconnectedReason Reason { get; }
		public string Message { get; }
	}

	public interface IMqttClient : IDisposable
	{
		event EventHandler<MqttEndpointDisconnected> Disconnected;
		bool IsConnected { get; }
		IObservable<MqttApplicationMessage> MessageStream { get; }
		/// <summary>
		/// This gives no session state, while the package's ConnectAsync returns
		/// Task&lt;SessionState&gt;.
		/// </summary>
		Task ConnectAsync(MqttClientCredentials credentials, MqttLastWill will = null, bool cleanSession = false);
		Task SubscribeAsync(string topicFilter, MqttQualityOfService qos);
		Task PublishAsync(MqttApplicationMessage message, MqttQualityOfService qos, bool retain = false);
		Task DisconnectAsync();
	}

	public static class MqttClient
	{
		/// <summary>
		/// Like the package, fails when the broker can't be reached over TCP within the configured
		/// connection timeout; the MQTT session starts with ConnectAsync.
		/// </summary>
		public static async Task<IMqttClient> CreateAsync(string hostAddress, MqttConfiguration configuration)
		{
			using (var tcp = new TcpClient())
			using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(configuration.ConnectionTimeoutSecs)))
			{
				try
				{
					await tcp.ConnectAsync(hostAddress, configuration.Port, timeout.Token);
				}
				catch (Exception ex)
				{
					throw new MqttClientException($"Could not connect to {hostAddress}:{configuration.Port}.", ex);
				}
			}

			return new NetClient(hostAddress, configuration);
		}

		class NetClient : IMqttClient
		{
			readonly string host;
			readonly MqttConfiguration configuration;
			readonly MQTTnet.IMqttClient client = new MqttClientFactory().CreateMqttClient();
			readonly Subject<MqttApplicationMessage> messages = new Subject<MqttApplicationMessage>();
			bool selfDisconnected;

			public NetClient(string host, MqttConfiguration configuration)
			{
				this.host = host;
				this.configuration = configuration;
				client.ApplicationMessageReceivedAsync += e =>
				{
					messages.OnNext(new MqttApplicationMessage(e.ApplicationMessage.Topic, e.ApplicationMessage.Payload.ToArray()));
					return Task.CompletedTask;
				};
				client.DisconnectedAsync += e =>
				{
					if (e.ClientWasConnected)
					{
						var reason = selfDisconnected ? DisconnectedReason.SelfDisconnected
							: e.Exception != null ? DisconnectedReason.Error : DisconnectedReason.RemoteDisconnected;
						var args = new MqttEndpointDisconnected(reason, e.Exception?.Message ?? e.ReasonString ?? e.Reason.ToString());
						// Raised off MQTTnet's own thread, so handlers may dispose this client.
						Task.Run(() => Disconnected?.Invoke(this, args));
					}
					return Task.CompletedTask;
				};
			}

			public event EventHandler<MqttEndpointDisconnected> Disconnected;

			public bool IsConnected => client.IsConnected;

			public IObservable<MqttApplicationMessage> MessageStream => messages;

			public async Task ConnectAsync(MqttClientCredentials credentials, MqttLastWill will = null, bool cleanSession = false)
			{
				var options = new MqttClientOptionsBuilder()
					.WithTcpServer(host, configuration.Port)
					.WithClientId(credentials.ClientId)
					.WithCleanSession(cleanSession)
					.WithKeepAlivePeriod(TimeSpan.FromSeconds(configuration.KeepAliveSecs))
					.WithTimeout(TimeSpan.FromSeconds(configuration.WaitTimeoutSecs));
				if (credentials.UserName != null)
					options.WithCredentials(credentials.UserName, credentials.Password);
				if (will != null)
					options.WithWillTopic(will.Topic)
						.WithWillPayload(will.Payload)
						.WithWillQualityOfServiceLevel((MqttQualityOfServiceLevel)will.QualityOfService)
						.WithWillRetain(will.Retain);

				selfDisconnected = false;
				using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(configuration.ConnectionTimeoutSecs)))
					await client.ConnectAsync(options.Build(), timeout.Token);
			}

			public Task SubscribeAsync(string topicFilter, MqttQualityOfService qos)
				=> client.SubscribeAsync(topicFilter, (MqttQualityOfServiceLevel)qos, CancellationToken.None);

			public Task PublishAsync(MqttApplicationMessage message, MqttQualityOfService qos, bool retain = false)
				=> client.PublishAsync(new MqttApplicationMessageBuilder()
					.WithTopic(message.Topic)
					.WithPayload(message.Payload)
					.WithQualityOfServiceLevel((MqttQualityOfServiceLevel)qos)
					.WithRetainFlag(retain)
					.Build(), CancellationToken.None);

			public Task DisconnectAsync()
			{
				selfDisconnected = true;
				return client.DisconnectAsync(new MqttClientDisconnectOptions(), CancellationToken.None);
			}

			public void Dispose()
			{
				client.Dispose();
				messages.OnCompleted();
			}
		}
	}

	public class MqttClientException : Exception
	{
		public MqttClientException(string message, Exception innerException) : base(message, innerException) { }
	}
}
