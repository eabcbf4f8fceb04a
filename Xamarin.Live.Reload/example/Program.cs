// The example that plays the desktop side of live reload: an MQTT broker on 127.0.0.1 that prints
// each message the app sends and, on a typed `reload PATH FILE`, sends that file's content as a
// ReloadResource for PATH to the app that announced itself on its status topic.
// Usage: dotnet run --project Xamarin.Live.Reload/example -- PORT
using System;
using System.Buffers;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Server;
using Newtonsoft.Json;
using Xamarin.Live.Reload;

if (args.Length != 1 || !int.TryParse(args[0], out var port))
{
	Console.Error.WriteLine("usage: LiveReload.Example PORT");
	return 1;
}

const string StatusSuffix = "/host/status";
// The topic the announced app listens on: xlr/<SessionId>/device.
string deviceTopic = null;

var options = new MqttServerOptionsBuilder()
	.WithDefaultEndpoint()
	.WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
	.WithDefaultEndpointBoundIPV6Address(IPAddress.None)
	.WithDefaultEndpointPort(port)
	.Build();
using var server = new MqttServerFactory().CreateMqttServer(options);

// Each message is one MessageKind byte, then the message's fields as JSON (MessageSerializer's form).
server.InterceptingPublishAsync += e =>
{
	var topic = e.ApplicationMessage.Topic;
	var payload = e.ApplicationMessage.Payload.ToArray();
	// Only what the app sends (xlr/<SessionId>/host...), not what this side sends.
	if (!topic.Contains("/host") || payload.Length == 0)
		return Task.CompletedTask;

	var kind = (MessageKind)payload[0];
	Console.WriteLine($"{topic} {kind} {Encoding.UTF8.GetString(payload, 1, payload.Length - 1)}");

	if (kind == MessageKind.DeviceConnected && topic.EndsWith(StatusSuffix))
	{
		deviceTopic = topic.Substring(0, topic.Length - StatusSuffix.Length) + "/device";
		Console.WriteLine($"App announced itself: reloads go to {deviceTopic}");
	}
	return Task.CompletedTask;
};

await server.StartAsync();
Console.WriteLine($"Live reload broker listening on 127.0.0.1:{port}. Type: reload PATH FILE");

while (Console.ReadLine() is string line)
{
	var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
	if (parts.Length == 0)
		continue;
	if (parts[0] != "reload" || parts.Length != 3)
	{
		Console.WriteLine("usage: reload PATH FILE");
		continue;
	}
	if (deviceTopic == null)
	{
		Console.WriteLine("No app has announced itself yet: start the app with live reload on, then reload again.");
		continue;
	}

	string content;
	try
	{
		content = File.ReadAllText(parts[2]);
	}
	catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
	{
		Console.WriteLine($"Cannot read {parts[2]}: {ex.Message}");
		continue;
	}

	// ReloadResource's fields are path and content.
	var json = JsonConvert.SerializeObject(new { path = parts[1], content });
	byte[] message = [(byte)MessageKind.ReloadResource, .. Encoding.UTF8.GetBytes(json)];
	await server.InjectApplicationMessage(new InjectedMqttApplicationMessage(
		new MqttApplicationMessageBuilder().WithTopic(deviceTopic).WithPayload(message).Build()));
	Console.WriteLine($"Sent ReloadResource {parts[1]} ({content.Length} chars) to {deviceTopic}");
}

await server.StopAsync();
return 0;
