/*
 * Runs actions on the Xamarin.Forms UI thread and returns a task that carries the action's
 * completion, exception or cancellation; Invoke discards that task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Live.Reload
{
	class MainThread
	{
		public static void Invoke(Action action)
			=> InvokeAsync(action);
		
		public static Task InvokeAsync(Action action)
			=> InvokeAsync(action, CancellationToken.None);

		public static Task InvokeAsync(Action action, CancellationToken cancellationToken)
		{
			var tcs = new TaskCompletionSource<bool>();
			cancellationToken.Register(() => tcs.TrySetCanceled());
			Device.BeginInvokeOnMainThread(() =>
			{
				// If the token is cancelled before the queued action runs, the action is skipped;
				// the registration above has already cancelled the task.
				if (cancellationToken.IsCancellationRequested)
					return;

				try
				{
					action();
					tcs.TrySetResult(true);
				}
				catch(Exception ex)
				{
					tcs.TrySetException(ex);
				}
			});
			return tcs.Task;
		}
	}
}
