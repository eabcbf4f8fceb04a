/*
 * Tests resource command routing through the static CommandBus and the Accessor helpers that reach
 * Xamarin.Forms internals. The first test registers one DynamicResourceProvider under two handler
 * interfaces and checks that stored XAML comes back through the bus and directly. The second
 * parses XAML into a ResourceDictionary, checks parse error line numbers, and shows that a cached
 * instance of a dictionary type is what MergedWith resolves.
 */
using System;
using System.Reflection;
using Merq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Live;
using Xamarin.Live.Reload;
using Xamarin.Live.Reload.Commands;
using Xunit;

public class ResourceTests
{
	/// <summary>
	/// An empty subclass gives a distinct type to use as the MergedWith key.
	/// </summary>
	class CompiledDictionary : ResourceDictionary { }

	[Fact]
	public async System.Threading.Tasks.Task CommandBus_hands_resource_commands_to_the_registered_provider()
	{
		var provider = new DynamicResourceProvider();
		CommandBus.Register<ICommandHandler<UpdateResource>>(provider);
		CommandBus.Register<ICommandHandler<GetResource, string>>(provider);
		var name = new AssemblyName("App");

		CommandBus.Execute(new UpdateResource(name, "Main.xaml", "<A/>"));
		Assert.Equal("<A/>", CommandBus.Execute(new GetResource(name, "Main.xaml")));
		// A separate AssemblyName instance with the same name still finds the entry.
		Assert.Equal("<A/>", provider.GetResource(new AssemblyName("App"), "Main.xaml"));
		// ApplyXamlAsync with a null target and empty XAML is expected to fault.
		await Assert.ThrowsAsync<InvalidOperationException>(() => CommandBus.ExecuteAsync(new ApplyXamlAsync(null, "")));
	}

	[Fact]
	public void Accessor_reaches_forms_internals()
	{
		var dictionary = (ResourceDictionary)Accessor.CreateFromXaml(
			"<ResourceDictionary xmlns='http://xamarin.com/schemas/2014/forms' xmlns:x='http://schemas.microsoft.com/winfx/2009/xaml'><x:String x:Key='k'>v</x:String></ResourceDictionary>");
		Assert.Equal("v", dictionary["k"]);
		var ex = Assert.Throws<XamlParseException>(() => Accessor.CreateFromXaml("<ResourceDictionary xmlns='http://xamarin.com/schemas/2014/forms'>\n  <Nope/></ResourceDictionary>"));
		Assert.Equal(2, ex.XmlInfo.LineNumber);
		Assert.Empty(dictionary.GetStyleSheets());

		// The cached instance of a compiled dictionary type is what MergedWith takes.
		var cached = new CompiledDictionary { { "k", "cached" } };
		Accessor.SetResourceDictionary(cached, false);
		Assert.True(new ResourceDictionary { MergedWith = typeof(CompiledDictionary) }.TryGetValue("k", out _));
		Accessor.ResetResourceDictionary(typeof(CompiledDictionary), false);
		// After the reset no instance is cached, so the merge finds no "k".
		Assert.False(new ResourceDictionary { MergedWith = typeof(CompiledDictionary) }.TryGetValue("k", out _));
	}
}
