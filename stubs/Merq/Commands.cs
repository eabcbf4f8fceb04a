// Stands in for the Merq package's command contracts (Merq.ICommand, ICommandHandler, IAsyncCommandHandler).
using System.Threading;
using System.Threading.Tasks;

namespace Merq
{
	/// <summary>A command that returns nothing.</summary>
	public interface ICommand { }

	/// <summary>A command that returns a <typeparamref name="TResult"/>.</summary>
	public interface ICommand<out TResult> { }

	/// <summary>A command that is executed asynchronously.</summary>
	public interface IAsyncCommand { }

	public interface ICommandHandler<in TCommand> where TCommand : ICommand
	{
		bool CanExecute(TCommand command);
		void Execute(TCommand command);
	}

	public interface ICommandHandler<in TCommand, out TResult> where TCommand : ICommand<TResult>
	{
		bool CanExecute(TCommand command);
		TResult Execute(TCommand command);
	}

	public interface IAsyncCommandHandler<in TCommand> where TCommand : IAsyncCommand
	{
		bool CanExecute(TCommand command);
		Task ExecuteAsync(TCommand command, CancellationToken cancellation);
	}
}
