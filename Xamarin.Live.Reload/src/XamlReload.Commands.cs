/*
 * Handles ApplyXamlAsync from the bus by running Apply on the main thread, passing the
 * cancellation token to MainThread.InvokeAsync.
 */
using System.Threading;
using System.Threading.Tasks;
using Merq;
using Xamarin.Live.Reload.Commands;

namespace Xamarin.Live.Reload
{
	public partial class XamlReload
	{
		/// <summary>
		/// A command without a target is refused.
		/// </summary>
		bool IAsyncCommandHandler<ApplyXamlAsync>.CanExecute(ApplyXamlAsync command) => command?.Target != null;

		Task IAsyncCommandHandler<ApplyXamlAsync>.ExecuteAsync(ApplyXamlAsync command, CancellationToken cancellation)
			=> MainThread.InvokeAsync(() => Apply(command.Target, command.Xaml), cancellation);
	}
}
