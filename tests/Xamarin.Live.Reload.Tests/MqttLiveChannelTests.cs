/*
 * Runs MqttLiveChannel against a real MQTTnet broker on loopback and walks it through its
 * connection lifecycle. StartBrokerAsync records every publish in the published queue, which
 * belongs to the test instance and so spans broker restarts. Until polls conditions, since
 * connection, retained status and delivery all settle asynchronously. The single test checks the
 * retained hello on the status topic and its last will, sending and receiving, reconnecting after
 * the broker stops and restarts on the same port, and moving to a second broker when new options
 * are pushed on the event stream.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Server;
using Xamarin.Live;
using Xamarin.Live.Reload;
using Xamarin.Live.Reload.Messages;
using Xunit;

public class MqttLiveChannelTests
{
	/// <summary>
	/// Shared by all brokers the test starts, so publishes reach one queue whichever broker carries
	/// them.
	/// </summary>
	readonly ConcurrentQueue<MqttApplicationMessage> published = new ConcurrentQueue<MqttApplicationMessage>();

	async Task<MqttServer> StartBrokerAsync(int port)
	{
		var server = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder()
			.WithDefaultEndpoint().WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(port).Build());
		server.InterceptingPublishAsync += e => { published.Enqueue(e.ApplicationMessage); return Task.CompletedTask; };
		await server.StartAsync();
		return server;
	}

	/// <summary>
	/// Checks every 50 ms up to 200 times, about ten seconds, then asserts once more so a timeout
	/// fails the test.
	/// </summary>
	static async Task Until(Func<bool> condition)
	{
		for (var i = 0; i < 200 && !condition(); i++)
			await Task.Delay(50);
		Assert.True(condition());
	}

	[Fact]
	public async Task Connects_announces_itself_exchanges_messages_and_reconnects()
	{
		var port = FreePort();
		var server = await StartBrokerAsync(port);
		var options = new MqttOptions("127.0.0.1") { Port = port };
		var serializer = new MessageSerializer();
		var events = new EventStream();
		using (var channel = new MqttLiveChannel(options, events, serializer))
		{
			var received = new ConcurrentQueue<byte[]>();
			channel.Stream.Subscribe(received.Enqueue);
			await Until(() => channel.IsConnected.Value);

			// The retained hello on the status topic; dropped by the broker, its last will takes
			// its place until it is back.
			var status = options.SendTopic + "/status";
			// The first payload byte is the message kind the serializer writes; null when nothing
			// is retained.
			Func<Task<MessageKind?>> statusKind = async () => (MessageKind?)(await server.GetRetainedMessageAsync(status))?.Payload.FirstSpan[0];
			await Until(() => statusKind().Result == MessageKind.DeviceConnected);
			Assert.NotNull(serializer.Deserialize<DeviceConnected>((await server.GetRetainedMessageAsync(status)).Payload.ToArray()));
			// Dropping the client without a clean disconnect makes the broker publish its will.
			await server.DisconnectClientAsync(options.ClientId, new MqttServerClientDisconnectOptions());
			await Until(() => statusKind().Result == MessageKind.DeviceDisconnected);
			Assert.NotNull(serializer.Deserialize<DeviceDisconnected>((await server.GetRetainedMessageAsync(status)).Payload.ToArray()));
			// The channel reconnects by itself and restores the hello.
			await Until(() => channel.IsConnected.Value && statusKind().Result == MessageKind.DeviceConnected);

			var appeared = serializer.Serialize(new XamlAppeared { Path = "A.xaml" });
			await channel.SendAsync(appeared);
			// The payload is copied to an array for a byte-wise comparison.
			await Until(() => published.Any(m => m.Topic == options.SendTopic && m.Payload.ToArray().SequenceEqual(appeared)));

			var reload = serializer.Serialize(new ReloadResource());
			await server.InjectApplicationMessage(new InjectedMqttApplicationMessage(
				new MqttApplicationMessageBuilder().WithTopic(options.ReceiveTopic).WithPayload(reload).Build()));
			await Until(() => received.Any(x => x.SequenceEqual(reload)));

			await server.StopAsync(new MqttServerStopOptions());
			server.Dispose();
			await Until(() => !channel.IsConnected.Value);

			// Restarting on the same port lets the channel reach it with its unchanged options.
			server = await StartBrokerAsync(port);
			await Until(() => channel.IsConnected.Value && statusKind().Result == MessageKind.DeviceConnected);

			// New options pushed on the event stream move it to another broker.
			var first = server;
			// The assignment also updates port, which the pushed options use.
			server = await StartBrokerAsync(port = FreePort());
			events.Push(new MqttOptions("127.0.0.1") { Port = port });
			await Until(() => channel.IsConnected.Value && statusKind().Result == MessageKind.DeviceConnected);
			// No clients left on the first broker shows the channel disconnected from it, not just
			// connected to the new one.
			Assert.Empty(await first.GetClientsAsync());
			first.Dispose();
		}
		// By now server refers to the second broker; the first was disposed inside the block.
		server.Dispose();
	}

	static int FreePort()
	{
		// Port 0 makes the OS pick a free port, read back and released for the broker.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}
}
