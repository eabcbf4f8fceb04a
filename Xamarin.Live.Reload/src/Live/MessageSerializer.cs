using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Xamarin.Live.Reload;

namespace Xamarin.Live
{
	/// <summary>
	/// A message is its [Message] kind as one byte, then its instance fields as JSON, AES-encrypted
	/// when a key and IV are set.
	/// </summary>
	public class MessageSerializer
	{
		public static MessageSerializer Default { get; } = new MessageSerializer();

		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldsResolver(),
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
		};

		// Key and IV are swapped together, so readers never see one without the other.
		Tuple<byte[], byte[]> encryption;

		/// <summary>
		/// Both given turns encryption on; otherwise it is off.
		/// </summary>
		public void SetEncryption(byte[] key, byte[] iv)
			=> encryption = key != null && iv != null ? Tuple.Create(key, iv) : null;

		public byte[] Serialize(object message)
		{
			var kind = GetKind(message.GetType());
			var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, settings));
			var encryption = this.encryption;
			if (encryption != null)
			{
				using (var aes = CreateAes(encryption))
					body = aes.CreateEncryptor().TransformFinalBlock(body, 0, body.Length);
			}

			var result = new byte[body.Length + 1];
			result[0] = (byte)kind;
			body.CopyTo(result, 1);
			return result;
		}

		public T Deserialize<T>(byte[] message) => (T)Deserialize(message, typeof(T));

		public object Deserialize(byte[] message, Type type)
		{
			var kind = GetKind(type);
			if (message.Length == 0 || message[0] != (byte)kind)
				throw new ArgumentException($"Message is not a {kind} message.", nameof(message));

			var body = message.Skip(1).ToArray();
			var encryption = this.encryption;
			if (encryption != null)
			{
				using (var aes = CreateAes(encryption))
					body = aes.CreateDecryptor().TransformFinalBlock(body, 0, body.Length);
			}

			return JsonConvert.DeserializeObject(Encoding.UTF8.GetString(body), type, settings);
		}

		internal static MessageKind GetKind(Type type)
			=> type.GetCustomAttribute<MessageAttribute>(true)?.Kind
				?? throw new ArgumentException($"Type {type} has no [Message] kind.", nameof(type));

		static Aes CreateAes(Tuple<byte[], byte[]> encryption)
		{
			var aes = Aes.Create();
			aes.Key = encryption.Item1;
			aes.IV = encryption.Item2;
			return aes;
		}

		/// <summary>
		/// Messages keep their data in fields behind write-only or read-only properties, so every
		/// instance field of the type and its bases is written, properties are not. Auto-property
		/// backing fields take the property's name.
		/// </summary>
		class FieldsResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var members = new List<MemberInfo>();
				for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
					members.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var property = base.CreateProperty(member, memberSerialization);
				if (member.Name.StartsWith("<") && member.Name.EndsWith(">k__BackingField"))
					property.PropertyName = member.Name.Substring(1, member.Name.IndexOf('>') - 1);
				property.Readable = property.Writable = true;
				return property;
			}
		}
	}
}
