/*
 * Turns on live reload for a Xamarin.Forms app once per process and skips design mode. Init()
 * reads its settings from the calling assembly. Init(Assembly) checks the EnableLiveReload flag
 * and builds MQTT options from the assembly's metadata attributes. Init(MqttOptions) sets up the
 * resource provider, XAML reload, the MQTT live channel and the resource monitor. It then reports
 * unhandled and unobserved exceptions, with device info, over that channel. After the initialized
 * flag is set, later calls do nothing, except that the parameterless Init watches the current
 * Application again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Live;
using Xamarin.Live.Reload.Messages;

public static class LiveReload
{
  static bool initialized;

  public static void Init()
  {
    if (DesignMode.IsDesignModeEnabled || initialized)
    {
      // Each new App calls this: once live reload is on, the new App's pages are the ones watched.
      Xamarin.Live.Reload.ResourceMonitor.Watch(Application.Current);
      return;
    }

    // GetCallingAssembly here is the app assembly that called Init(), whose attributes carry the
    // settings.
    Init(Assembly.GetCallingAssembly());
  }

  public static void Init(Assembly metadataAssembly)
  {
    if (DesignMode.IsDesignModeEnabled || initialized)
      return;

    var enabled = metadataAssembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute))
                                .Cast<AssemblyMetadataAttribute>()
                                .Where(x => x.Key == "EnableLiveReload")
                                .Select(x => x.Value)
                                .FirstOrDefault();

    // With no flag the process is marked initialized without connecting, so live reload stays off.
    if (string.IsNullOrEmpty(enabled))
    {
      initialized = true;
      return;
    }

    // Only a value that parses as false disables; an unparseable value such as "yes" goes on to
    // connect.
    if (bool.TryParse(enabled, out var isEnabled) && !isEnabled)
    {
      initialized = true;
      return;
    }

    Init(FromAssembly(metadataAssembly));
  }

  [EditorBrowsable(EditorBrowsableState.Advanced)]
  public static void Init(Xamarin.Live.Reload.MqttOptions options)
  {
    if (DesignMode.IsDesignModeEnabled || initialized)
      return;

    if (options == null)
      throw new ArgumentNullException(nameof(options));

    Xamarin.Live.Reload.DynamicResourceProvider.Init();

    Xamarin.Live.Reload.XamlReload.Init();

    LiveChannel.Default = new Xamarin.Live.Reload.MqttLiveChannel(
        options,
        EventStream.Default,
        MessageSerializer.Default);

    Xamarin.Live.Reload.ResourceMonitor.Init();

    TaskScheduler.UnobservedTaskException += (sender, args) =>
    {
      // Waits synchronously for the send so the report goes out before the handler returns.
      if (!args.Observed)
      {
        LiveChannel.Default
                   .SendAsync(MessageSerializer.Default
                                               .Serialize(
                                                  new Xamarin.Live.Reload.Messages.UnhandledException()
                                                  {
                                                    Error = args.Exception.Flatten().InnerException?.ToString()
                                                  }
                                                    .WithDeviceInfo())).Wait();
      }
    };

    AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
    {
      LiveChannel.Default
                 .SendAsync(MessageSerializer.Default
                                             .Serialize(
                                                new Xamarin.Live.Reload.Messages.UnhandledException()
                                                {
                                                  Error = args.ExceptionObject.ToString()
                                                }
                                                  .WithDeviceInfo())).Wait();
    };

    // Set only after setup succeeds, so a throw above, such as for null options, leaves a later
    // call free to retry.
    initialized = true;
  }

  static Xamarin.Live.Reload.MqttOptions FromAssembly(Assembly assembly)
  {
    // GroupBy keeps the first value per key, so duplicate metadata keys don't make ToDictionary
    // throw.
    var metadata = assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute))
                           .Cast<AssemblyMetadataAttribute>()
                           .GroupBy(attr => attr.Key)
                           .ToDictionary(attr => attr.Key, attr => attr.First().Value);

    if (!metadata.TryGetValue("MqttHostName", out var hostName))
        throw new InvalidOperationException("[LR002] Failed to find the required [AssemblyMetadata(\"MqttHostName\", \"[HOSTNAME]\")] in given assembly " + assembly.GetName().FullName + ". Live Reload cannot be initialized.");

    var options = new Xamarin.Live.Reload.MqttOptions(hostName);

    foreach (var prop in TypeDescriptor.GetProperties(options)
                                       .Cast<PropertyDescriptor>()
                                       .Where(prop => !prop.IsReadOnly))
    {
      // Each writable option property reads the key "Mqtt" plus its name, so a property Foo reads
      // "MqttFoo"; empty values are skipped.
      if (metadata.TryGetValue("Mqtt" + prop.Name, out var value) &&
          !string.IsNullOrEmpty(value))
      {
        // Conversion is tried as a plain string, then through the property's TypeConverter, then
        // as Base64 for byte arrays; other types are left unchanged.
        if (prop.PropertyType.IsAssignableFrom(typeof(string)))
          prop.SetValue(options, value);
        else if (prop.Converter.CanConvertFrom(typeof(string)))
          prop.SetValue(options, prop.Converter.ConvertFrom(value));
        else if (prop.PropertyType == typeof(byte[]))
          prop.SetValue(options, Convert.FromBase64String(value));
      }
    }

    return options;
  }
}
