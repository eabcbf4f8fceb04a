// Stands in for the Merq package's event stream contract (Merq.IEventStream and its Push extension).
using System;

namespace Merq
{
	public interface IEventStream
	{
		/// <summary>Sends the event to every subscriber of its type.</summary>
		void Push<TEvent>(TEvent args);

		/// <summary>The events of the given type (or derived from it).</summary>
		IObservable<TEvent> Of<TEvent>();
	}

	public static class EventStreamExtensions
	{
		/// <summary>Pushes a new instance of an event that carries no data.</summary>
		public static void Push<TEvent>(this IEventStream events) where TEvent : new()
			=> events.Push(new TEvent());
	}
}
