using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Merq;

namespace Xamarin.Live
{
	/// <summary>
	/// Events are pushed to every subscriber of their type, or of a type they derive from.
	/// </summary>
	public class EventStream : IEventStream
	{
		public static IEventStream Default { get; } = new EventStream();

		readonly ISubject<object> events = new Subject<object>();

		public void Push<TEvent>(TEvent args) => events.OnNext(args);

		public IObservable<TEvent> Of<TEvent>() => events.OfType<TEvent>();
	}
}
