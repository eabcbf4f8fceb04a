using System;
using System.Threading.Tasks;

namespace Xamarin.Live
{
	/// <summary>
	/// A two-way link to the desktop side: raw messages, each starting with its MessageKind byte.
	/// </summary>
	public interface ILiveChannel : IDisposable
	{
		IObservableValue<bool> IsConnected { get; }
		IObservable<byte[]> Stream { get; }
		Task SendAsync(byte[] message);
	}

	/// <summary>
	/// The messages of one kind coming through a channel, deserialized.
	/// </summary>
	public interface ILiveChannel<T>
	{
		IObservable<T> Stream { get; }
		Task SendAsync(byte[] message);
	}

	public static class LiveChannel
	{
		public static ILiveChannel Default { get; internal set; }

		public static ILiveChannel<T> Of<T>(this ILiveChannel channel, MessageSerializer serializer)
			=> new TypedChannel<T>(channel, serializer);

		class TypedChannel<T> : ILiveChannel<T>, IObservable<T>
		{
			readonly ILiveChannel channel;
			readonly MessageSerializer serializer;
			readonly byte kind;

			public TypedChannel(ILiveChannel channel, MessageSerializer serializer)
			{
				this.channel = channel;
				this.serializer = serializer;
				kind = (byte)MessageSerializer.GetKind(typeof(T));
			}

			public IObservable<T> Stream => this;

			public Task SendAsync(byte[] message) => channel.SendAsync(message);

			/// <summary>
			/// A message that fails to deserialize throws back to the channel that delivered it,
			/// and the subscription stays for the next one.
			/// </summary>
			public IDisposable Subscribe(IObserver<T> observer)
				=> channel.Stream.Subscribe(new Observer(this, observer));

			class Observer : IObserver<byte[]>
			{
				readonly TypedChannel<T> owner;
				readonly IObserver<T> observer;

				public Observer(TypedChannel<T> owner, IObserver<T> observer)
				{
					this.owner = owner;
					this.observer = observer;
				}

				public void OnNext(byte[] value)
				{
					if (value.Length > 0 && value[0] == owner.kind)
						observer.OnNext(owner.serializer.Deserialize<T>(value));
				}

				public void OnError(Exception error) => observer.OnError(error);

				public void OnCompleted() => observer.OnCompleted();
			}
		}
	}
}
