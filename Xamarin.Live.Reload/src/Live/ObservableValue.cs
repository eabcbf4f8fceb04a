using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Xamarin.Live
{
	/// <summary>
	/// A value whose subscribers get it at once and then each change; awaiting it gives it now.
	/// </summary>
	public interface IObservableValue<T> : IObservable<T>
	{
		T Value { get; }

		TaskAwaiter<T> GetAwaiter();
	}

	public class ObservableValue<T> : IObservableValue<T>
	{
		readonly BehaviorSubject<T> subject;
		readonly object gate = new object();

		public ObservableValue(T value = default(T)) => subject = new BehaviorSubject<T>(value);

		public T Value => subject.Value;

		/// <summary>
		/// A value equal to the current one is not sent again.
		/// </summary>
		public void Report(T value)
		{
			lock (gate)
			{
				if (EqualityComparer<T>.Default.Equals(subject.Value, value))
					return;

				subject.OnNext(value);
			}
		}

		public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);

		public TaskAwaiter<T> GetAwaiter() => Task.FromResult(Value).GetAwaiter();
	}
}
