using System.Reflection;
using Merq;

namespace Xamarin.Live.Reload.Commands
{
	/// <summary>
	/// Replaces the markup or other content served for a resource path of an assembly.
	/// </summary>
	public class UpdateResource : ICommand
	{
		public UpdateResource(AssemblyName assembly, string path, string content)
		{
			Assembly = assembly;
			Path = path;
			Content = content;
		}

		public AssemblyName Assembly { get; }
		public string Path { get; }
		public string Content { get; }
	}

	/// <summary>
	/// Gets the content served for a resource path of an assembly, or null.
	/// </summary>
	public class GetResource : ICommand<string>
	{
		public GetResource(AssemblyName assembly, string path)
		{
			Assembly = assembly;
			Path = path;
		}

		public AssemblyName Assembly { get; }
		public string Path { get; }
	}

	/// <summary>
	/// Rebuilds a live object (page, view or application) from the given markup, on the main
	/// thread.
	/// </summary>
	public class ApplyXamlAsync : IAsyncCommand
	{
		public ApplyXamlAsync(object target, string xaml)
		{
			Target = target;
			Xaml = xaml;
		}

		public object Target { get; }
		public string Xaml { get; }
	}
}
