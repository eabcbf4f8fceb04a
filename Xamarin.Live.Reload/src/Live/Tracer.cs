/*
 * Defines the library's logging interface and a Trace-backed implementation; Get builds a new
 * tracer on each call, holding only the type's short name.
 */
using System;
using System.Diagnostics;

namespace Xamarin.Live
{
	public interface ITracer
	{
		void Verbose(string message);
		void Info(string message);
		void Warn(string message);
		void Error(string message);
		void Error(Exception exception, string message);
	}

	/// <summary>
	/// Writes to System.Diagnostics.Trace, one line per call, named after the tracing type.
	/// </summary>
	public static class Tracer
	{
		public static ITracer Get<T>() => new TraceTracer(typeof(T).Name);

		class TraceTracer : ITracer
		{
			readonly string name;

			public TraceTracer(string name) => this.name = name;

			/// <summary>
			/// The second argument is Trace's category, for example "XamlReload Info" for a tracer
			/// from Get&lt;XamlReload&gt;().
			/// </summary>
			public void Verbose(string message) => Trace.WriteLine(message, name + " Verbose");
			public void Info(string message) => Trace.WriteLine(message, name + " Info");
			public void Warn(string message) => Trace.WriteLine(message, name + " Warning");
			public void Error(string message) => Trace.WriteLine(message, name + " Error");
			/// <summary>
			/// The exception's ToString is appended after a space and written at Error level.
			/// </summary>
			public void Error(Exception exception, string message) => Error(message + " " + exception);
		}
	}
}
