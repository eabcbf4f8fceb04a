/*
 * Exposes the partial class's SetResource and GetResource as explicit Merq command handlers, so
 * UpdateResource and GetResource commands reach the same resource table.
 */
using Merq;
using Xamarin.Live.Reload.Commands;

namespace Xamarin.Live.Reload
{
	public partial class DynamicResourceProvider
	{
		/// <summary>
		/// CanExecute only rejects a null command.
		/// </summary>
		bool ICommandHandler<UpdateResource>.CanExecute(UpdateResource command) => command != null;

		void ICommandHandler<UpdateResource>.Execute(UpdateResource command)
			=> SetResource(command.Assembly, command.Path, command.Content);

		bool ICommandHandler<GetResource, string>.CanExecute(GetResource command) => command != null;

		string ICommandHandler<GetResource, string>.Execute(GetResource command)
			=> GetResource(command.Assembly, command.Path);
	}
}
