/*
 * Keeps an MQTT connection to a host open and exposes each received payload as a byte-array
 * stream, alongside an observable connection state. The isConnected value drives the lifecycle.
 * Reporting false tears down the client and its message subscription and, when AutoConnect is on,
 * schedules RetryConnect. RetryConnect waits, runs ConnectAsync and reports its result back into
 * isConnected. Reporting true announces the server and publishes a retained DeviceConnected
 * message. New options arriving on the event stream replace the current ones, reset encryption and
 * force a disconnect, so the next attempt uses the new settings.
 */
using System;
using System.Net.Mqtt;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Merq;
using Xamarin.Live.Reload.Events;
using Xamarin.Live.Reload.Messages;

namespace Xamarin.Live.Reload
{
	class MqttLiveChannel : ILiveChannel
	{
		static readonly ITracer tracer = Tracer.Get<MqttLiveChannel>();

		readonly MessageSerializer serializer;
		readonly IEventStream events;
		/// <summary>
		/// Subject semantics: subscribers only receive payloads that arrive after they subscribe.
		/// </summary>
		readonly Subject<byte[]> stream = new Subject<byte[]>();
		/// <summary>
		/// Central connection state; through the subscription made in the constructor, every
		/// reported value is handled by OnConnectedChanged.
		/// </summary>
		readonly ObservableValue<bool> isConnected = new ObservableValue<bool>();
		MqttOptions options;
		IMqttClient client;
		IDisposable streamSubscription;
		IDisposable optionsSubscription;
		IDisposable onConnectedSubscription;
		/// <summary>
		/// Set once the first ConnectAsync finishes, whether it succeeded or failed; it picks the
		/// 300 ms first delay over the configured interval and gates ServerDisconnected events.
		/// </summary>
		bool initialized;
		bool disposed;

        public MqttLiveChannel(MqttOptions options, IEventStream events, MessageSerializer serializer)
		{
			this.events = events;
			this.serializer = serializer;
			// On this first call the previous options are null, so no ServerChanged is pushed and
			// SetOptions itself schedules no retry.
			SetOptions(options);

			onConnectedSubscription = isConnected.Subscribe(OnConnectedChanged);
			optionsSubscription = events.Of<MqttOptions>().Subscribe(x => SetOptions(x));
		}

		void SetOptions(MqttOptions options)
        {
			// Equality uses the options' composite key, so republishing identical settings causes
			// no reconnect.
			if (this.options != null && this.options.Equals(options))
				return;

			// True only when earlier options exist and AutoConnect goes from false to true; old
			// true and new false gives false.
			var autoConnectChanged = this.options != null && this.options.AutoConnect != options.AutoConnect && options.AutoConnect;

			if (this.options != null)
				events.Push(new ServerChanged(options.Hostname, options.Port));

			this.options = options;
			// The key and IV change before any reconnect, so messages after it use the new
			// encryption.
			serializer.SetEncryption(options.SecretKey, options.SecretIV);

			// Setting this to false will make it attempt to re-connect.
			isConnected.Report(false);

			if (autoConnectChanged)
				RetryConnect(initialized ? options.ConnectionRetryInterval : TimeSpan.FromMilliseconds(300));
		}

		public IObservableValue<bool> IsConnected => isConnected;
		public IObservable<byte[]> Stream => stream;

		/// <summary>
		/// Stops internal attempts to re-connect channel.
		/// </summary>
		public void Dispose()
		{
			// The flag is set first so RetryConnect refuses new attempts. The connected-change
			// subscription is dropped before the final Report(false), so that report reaches
			// outside subscribers but not OnConnectedChanged. Interlocked.Exchange makes each
			// disposable be disposed at most once, even if Dispose runs twice.
			disposed = true;
			Interlocked.Exchange(ref onConnectedSubscription, null)?.Dispose();
			Interlocked.Exchange(ref optionsSubscription, null)?.Dispose();
			Interlocked.Exchange(ref streamSubscription, null)?.Dispose();
			Interlocked.Exchange(ref client, null)?.Dispose();
			isConnected.Report(false);
		}

		void OnConnectedChanged(bool connected)
        {
			if (!connected)
			{
				if (initialized)
					events.Push<ServerDisconnected>();

				// The local copy lets the continuation dispose this exact client after the field
				// is cleared.
				var client = this.client;
				if (client?.IsConnected == true)
					client.DisconnectAsync().ContinueWith(_ => client.Dispose());
				else
					client?.Dispose();

				this.client = null;

				// Drops the subscription to the old client's MessageStream, so its messages stop
				// reaching OnMessage.
				Interlocked.Exchange(ref streamSubscription, null)?.Dispose();

				if (options.AutoConnect)
					RetryConnect(initialized ? options.ConnectionRetryInterval : TimeSpan.FromMilliseconds(300));
			}
			else
			{
				tracer.Info($"Connected to {options.Hostname}:{options.Port}");
				events.Push(new ServerConnected(options.Hostname, options.Port));

				// Client says hello, causing host to set it as the device to connect to
				// since it will most likely be the first one connecting.
				SendAsync(serializer.Serialize(DeviceMessage.Create<DeviceConnected>()), retained: true);
			}
		}

		/// <summary>
		/// Returns whether the new client ended up connected; RetryConnect reports that value into
		/// isConnected. Its failure paths schedule another retry themselves.
		/// </summary>
		async Task<bool> ConnectAsync()
        {
			try
			{
				// Skips the attempt when the channel already reports being connected.
				if (await isConnected)
					return true;

				tracer.Verbose($"Connecting to {options.Hostname}:{options.Port} ...");

				if (options.Hostname.IsLocalHost() && !String.IsNullOrEmpty(options.LocalHostAddress))
				{
					// LocalHostAddress is a '|'-separated list tried in order, with each failure
					// swallowed; for "a|b", b is tried only if creating a client for a throws.
					foreach (var localHostAddress in options.LocalHostAddress.Split(new char[]{ '|' }, StringSplitOptions.RemoveEmptyEntries))
					{
						try
						{
							client = await MqttClient.CreateAsync(localHostAddress, options);
							break;
						}
						catch { }
					}

					// Reached with a null client when no listed address produced one.
					if (client == null)
					{
						tracer.Error($"Local server connection to {options.LocalHostAddress} on port {options.Port} failed.");
						RetryConnect(options.ConnectionRetryInterval);
						return false;
					}
				}
				else
				{
					client = await MqttClient.CreateAsync(options.Hostname, options);
				}

				var credentials = new MqttClientCredentials(options.ClientId, options.Username, options.Password);
				// The broker publishes this retained DeviceDisconnected notice on the status topic
				// if the device drops unexpectedly; ConnectedTime is captured when the connection
				// is made.
				var lastWill = new MqttLastWill(options.SendTopic + "/status", options.MaximumQualityOfService, true, Encoding.UTF8.GetString(serializer.Serialize(new DeviceDisconnected { ConnectedTime = DateTimeOffset.UtcNow }.WithDeviceInfo())));

				await client.ConnectAsync(credentials, lastWill, false);

				if (client.IsConnected)
				{
					// Both the receive topic and its status subtopic feed the client's
					// MessageStream into OnMessage.
					await client.SubscribeAsync(options.ReceiveTopic, options.MaximumQualityOfService);
					await client.SubscribeAsync(options.ReceiveTopic + "/status", options.MaximumQualityOfService);

					streamSubscription = client.MessageStream.Subscribe(OnMessage);
				}
				else
				{
					RetryConnect(options.ConnectionRetryInterval);
				}

				// The handler is attached whether or not the connection succeeded.
				client.Disconnected += OnDisconnected;
				return client.IsConnected;
			}
			catch (Exception ex)
			{
				events.Push(new ServerConnectionFailed(options.Hostname, ex));
				tracer.Error(ex, $"Remote server connection to {options.Hostname}:{options.Port} failed.");

				// Clearing the client and the subscription leaves no half-built connection for the
				// next attempt.
				Interlocked.Exchange(ref client, null)?.Dispose();
				Interlocked.Exchange(ref streamSubscription, null)?.Dispose();

				RetryConnect(options.ConnectionRetryInterval);
				return false;
			}
			finally
            {
				// Any first attempt, even a failed one, moves later retries to the configured
				// interval.
				if (!initialized)
					initialized = true;
			}
		}

		/// <summary>
		/// Public sends are never retained; only the DeviceConnected greeting uses retained
		/// publishing.
		/// </summary>
		public Task SendAsync(byte[] message) => SendAsync(message, false);

		/// <summary>
		/// Messages are silently dropped unless both the reported state and the client say
		/// connected. The message must be non-empty, since its first byte is read as the
		/// MessageKind.
		/// </summary>
		async Task SendAsync(byte[] message, bool retained = false)
		{
			// A local copy, so a concurrent disconnect that nulls the field cannot change the
			// client between the check and the publish.
			var client = this.client;
			var connected = await IsConnected;

			if (connected && client.IsConnected)
			{
				var kind = (MessageKind)message[0];
				string topic = null;

				try
				{
					topic = options.SendTopic;
					// Device connection status notifications use a different topic.
					if (kind == MessageKind.DeviceConnected || kind == MessageKind.DeviceDisconnected)
						topic += "/status";

					await client.PublishAsync(new MqttApplicationMessage(topic, message), options.MaximumQualityOfService, retained);
					events.Push(new MessageSent(kind));
					tracer.Verbose($"Sent message {kind} through {options.Hostname}:{options.Port} for {topic}.");
				}
				catch (Exception ex)
				{
					events.Push(new MessageSendFailed(ex, kind));
					tracer.Error(ex, $"Failed to send message {kind} through {options.Hostname}:{options.Port}.");
				}
			}
		}

		/// <summary>
		/// Exceptions thrown by Stream subscribers are caught and reported as MessageReceiveFailed,
		/// tagged with the payload's first byte as its kind.
		/// </summary>
		void OnMessage(MqttApplicationMessage message)
        {
			try
			{
				stream.OnNext(message.Payload);
				events.Push(new MessageReceived((MessageKind)message.Payload[0]));
			}
			catch (Exception ex)
			{
				events.Push(new MessageReceiveFailed(ex, (MessageKind)message.Payload[0]));
			}
		}

		/// <summary>
		/// Unhooks itself and reports false, which drives teardown and, if enabled, a reconnect
		/// through OnConnectedChanged.
		/// </summary>
		void OnDisconnected(object sender, MqttEndpointDisconnected args)
		{
			tracer.Info($"Server {options.Hostname}:{options.Port} disconnected. Reason: {args.Message} ({args.Reason}).");

			if (client != null)
				client.Disconnected -= OnDisconnected;

			isConnected.Report(false);
		}

		/// <summary>
		/// Fire-and-forget: after the delay it runs ConnectAsync on the thread pool and reports the
		/// result; nothing is scheduled once the channel is disposed.
		/// </summary>
		void RetryConnect(TimeSpan delay)
        {
			if (initialized)
				tracer.Info($"Retrying connection to {options.Hostname}:{options.Port} in {options.ConnectionRetryInterval.TotalSeconds} seconds.");

			if (disposed)
				tracer.Warn("Attempting to re-connect a disposed channel. Ignoring.");
			else
				Task.Run(async () =>
				{
					await Task.Delay(delay);
					isConnected.Report(await ConnectAsync());
				});
        }
	}
}
