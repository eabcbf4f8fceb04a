/*
 * Tests how LiveReload.Init reads assembly metadata. WithMetadata builds an in-memory dynamic
 * assembly whose AssemblyMetadata attributes come from key/value pairs. Reset clears the private
 * static initialized flag by reflection, because Init keeps that flag across calls and each case
 * must start uninitialized. The cases show that a disabled or missing switch still marks the class
 * initialized, that enabling without a host name throws LR002 and leaves it uninitialized, and how
 * the private FromAssembly builds MqttOptions.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using Xamarin.Live.Reload;
using Xunit;

public class LiveReloadInitTests
{
	static Assembly WithMetadata(params string[] pairs)
	{
		// Pairs are read two at a time; integer division drops an odd trailing key.
		var attributes = new CustomAttributeBuilder[pairs.Length / 2];
		var ctor = typeof(AssemblyMetadataAttribute).GetConstructor(new[] { typeof(string), typeof(string) });
		for (var i = 0; i < attributes.Length; i++)
			attributes[i] = new CustomAttributeBuilder(ctor, new object[] { pairs[2 * i], pairs[2 * i + 1] });
		// A Guid in the name gives every call its own distinct assembly.
		return AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Meta" + Guid.NewGuid().ToString("N")), AssemblyBuilderAccess.Run, attributes);
	}

	static void Reset() => typeof(LiveReload).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

	/// <summary>
	/// No metadata, an empty value, and "false" in either case all count as off.
	/// </summary>
	[Theory]
	[InlineData]
	[InlineData("EnableLiveReload", "")]
	[InlineData("EnableLiveReload", "false")]
	[InlineData("EnableLiveReload", "False", "MqttHostName", "localhost")]
	public void Off_marks_initialized_so_later_calls_return(params string[] metadata)
	{
		Reset();
		LiveReload.Init(WithMetadata(metadata));
		// Would throw LR002 if it were still uninitialized.
		LiveReload.Init(WithMetadata("EnableLiveReload", "true"));
	}

	[Theory]
	[InlineData("true")]
	[InlineData("yes")]
	public void On_without_host_name_is_LR002(string enabled)
	{
		Reset();
		var ex = Assert.Throws<InvalidOperationException>(() => LiveReload.Init(WithMetadata("EnableLiveReload", enabled)));
		Assert.Contains("[LR002]", ex.Message);
		// Still not initialized, so a later call tries again.
		Assert.Throws<InvalidOperationException>(() => LiveReload.Init(WithMetadata("EnableLiveReload", enabled)));
	}

	[Fact]
	public void Options_come_from_Mqtt_metadata()
	{
		var fromAssembly = typeof(LiveReload).GetMethod("FromAssembly", BindingFlags.NonPublic | BindingFlags.Static);
		// MqttPort appears twice: the asserted 1999 shows the first value is taken. The empty
		// MqttKeepAliveSecs leaves KeepAliveSecs at 10.
		var options = (MqttOptions)fromAssembly.Invoke(null, new object[] {
			WithMetadata("MqttHostName", "example.org", "MqttPort", "1999", "MqttPort", "7", "MqttKeepAliveSecs", "", "MqttMaximumQualityOfService", "AtLeastOnce") });

		Assert.Equal("example.org", options.Hostname);
		Assert.Equal(1999, options.Port);
		Assert.Equal(10, options.KeepAliveSecs);
		Assert.Equal(System.Net.Mqtt.MqttQualityOfService.AtLeastOnce, options.MaximumQualityOfService);
	}
}
