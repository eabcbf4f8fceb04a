/*
 * Dispatches commands by reflection: a handler is stored under its closed handler interface type,
 * and each Execute builds that interface type from the command's runtime type to find and call it.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Merq;

namespace Xamarin.Live
{
	/// <summary>
	/// Hands each command to the handler registered for its type.
	/// </summary>
	public static class CommandBus
	{
		/// <summary>
		/// Keyed by handler interface type, so each command type has at most one handler.
		/// </summary>
		static readonly ConcurrentDictionary<Type, object> handlers = new ConcurrentDictionary<Type, object>();

		/// <summary>
		/// THandler is the handler interface, e.g. ICommandHandler&lt;UpdateResource&gt;; a later
		/// registration replaces an earlier one.
		/// </summary>
		public static void Register<THandler>(THandler handler) => handlers[typeof(THandler)] = handler;

		/// <summary>
		/// The key comes from the command's runtime type, so a handler registered for a base
		/// command type is not found for a derived one.
		/// </summary>
		public static void Execute(ICommand command)
			=> Invoke(typeof(ICommandHandler<>).MakeGenericType(command.GetType()), "Execute", command);

		public static TResult Execute<TResult>(ICommand<TResult> command)
			=> (TResult)Invoke(typeof(ICommandHandler<,>).MakeGenericType(command.GetType(), typeof(TResult)), "Execute", command);

		public static Task ExecuteAsync(IAsyncCommand command, CancellationToken cancellation = default(CancellationToken))
			=> (Task)Invoke(typeof(IAsyncCommandHandler<>).MakeGenericType(command.GetType()), "ExecuteAsync", command, cancellation);

		static object Invoke(Type handlerType, string method, params object[] args)
		{
			// args[0] is always the command, so its type name goes in the message.
			if (!handlers.TryGetValue(handlerType, out var handler))
				throw new InvalidOperationException($"No handler is registered for command {args[0].GetType().Name}.");

			try
			{
				return handlerType.GetMethod(method).Invoke(handler, args);
			}
			catch (TargetInvocationException ex)
			{
				// Rethrows the handler's own exception with its original stack trace; the throw
				// after it is never reached.
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
		}
	}
}
