/*
 * Tests value types shared by the live reload code: MqttOptions equality and derived settings,
 * MessageSerializer framing and optional encryption, and ObservableValue delivery. A serialized
 * message is one kind byte followed by UTF-8 JSON, and encryption leaves that byte readable and
 * covers only the JSON. ObservableValue replays its current value to each new subscriber and
 * reports only changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Live;
using Xamarin.Live.Reload;
using Xamarin.Live.Reload.Messages;
using Xunit;

public class ValueTests
{
	[Fact]
	public void Options_compare_by_server_fields_and_name_session_topics()
	{
		Assert.Equal(new MqttOptions("h"), new MqttOptions("h"));
		Assert.Equal(new MqttOptions("h").GetHashCode(), new MqttOptions("h").GetHashCode());
		// KeepAliveSecs is left out of equality, while host and port count.
		Assert.Equal(new MqttOptions("h"), new MqttOptions("h") { KeepAliveSecs = 99 });
		Assert.NotEqual(new MqttOptions("h"), new MqttOptions("g"));
		Assert.NotEqual(new MqttOptions("h"), new MqttOptions("h") { Port = 1 });

		var options = new MqttOptions("localhost");
		// Topics are named after the session id, "host" for sending and "device" for receiving.
		Assert.Equal("xlr/" + Session.SessionId + "/host", options.SendTopic);
		Assert.Equal("xlr/" + Session.SessionId + "/device", options.ReceiveTopic);
		// Localhost gets a 5 second wait; a remote name such as example.org gets 15.
		Assert.Equal(5, options.WaitTimeoutSecs);
		Assert.Equal(15, new MqttOptions("example.org").WaitTimeoutSecs);
	}

	[Fact]
	public void Serializer_writes_kind_then_all_fields_and_reads_them_back()
	{
		var serializer = new MessageSerializer();
		var message = new ReloadFailed { Error = "boom", Path = "A.xaml", LineNumber = 3, DeviceId = "dev", Model = "m", IsDevice = true };

		var bytes = serializer.Serialize(message);
		Assert.Equal((byte)MessageKind.Error, bytes[0]);
		var json = Encoding.UTF8.GetString(bytes, 1, bytes.Length - 1);
		// The property names mix cases: error and deviceId are camelCase, Model keeps its capital.
		Assert.Contains("\"error\":\"boom\"", json);
		Assert.Contains("\"deviceId\":\"dev\"", json);
		Assert.Contains("\"Model\":\"m\"", json);

		// A round trip gives back identical bytes.
		Assert.Equal(bytes, serializer.Serialize(serializer.Deserialize<ReloadFailed>(bytes)));
		// Reading the bytes as a type of another kind throws.
		Assert.Throws<ArgumentException>(() => serializer.Deserialize<XamlAppeared>(bytes));
	}

	[Fact]
	public void Serializer_encrypts_after_the_kind_only_with_key_and_iv()
	{
		var serializer = new MessageSerializer();
		var plain = serializer.Serialize(new XamlAppeared { Path = "A.xaml" });
		// A fresh random key and IV for this run.
		var aes = Aes.Create();
		serializer.SetEncryption(aes.Key, aes.IV);

		var secret = serializer.Serialize(new XamlAppeared { Path = "A.xaml" });
		Assert.Equal(plain[0], secret[0]);
		// The ciphertext equals CBC encryption of the plain JSON with the IV given to
		// SetEncryption.
		Assert.Equal(aes.EncryptCbc(plain.Skip(1).ToArray(), aes.IV), secret.Skip(1));
		// The decrypted message matches the original, compared through an unencrypted serializer.
		Assert.Equal(plain, new MessageSerializer().Serialize(serializer.Deserialize<XamlAppeared>(secret)));

		// Null key and IV turn encryption back off.
		serializer.SetEncryption(null, null);
		Assert.Equal(plain, serializer.Serialize(new XamlAppeared { Path = "A.xaml" }));
	}

	[Fact]
	public async Task ObservableValue_gives_current_value_then_changes_once_each()
	{
		var value = new ObservableValue<int>(1);
		var seen = new List<int>();
		value.Subscribe(seen.Add);
		value.Report(1);
		value.Report(2);
		value.Report(2);
		value.Report(3);

		// Subscribing delivered 1 at once; the repeated Report(1) and second Report(2) are dropped
		// because the value did not change.
		Assert.Equal(new[] { 1, 2, 3 }, seen);
		// Awaiting yields the current value.
		Assert.Equal(3, await value);
		var late = new List<int>();
		value.Subscribe(late.Add);
		// A late subscriber gets only the current value, not the history.
		Assert.Equal(new[] { 3 }, late);
	}
}
