/*
 * Caches XAML resource text per assembly and path. The first lookup reads the embedded manifest
 * resource. SetResource replaces the cached text, so later lookups return the pushed content. Init
 * creates the shared instance, registers it on the command bus for the update and get commands,
 * and passes its GetResource to Accessor.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Merq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Live.Reload.Commands;

namespace Xamarin.Live.Reload
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public partial class DynamicResourceProvider :
    ICommandHandler<UpdateResource>,
    ICommandHandler<GetResource, string>
  {
    public static DynamicResourceProvider Default
    {
      get; internal set;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void Init()
    {
      Default = new DynamicResourceProvider();

      CommandBus.Register<ICommandHandler<UpdateResource>>(Default);
      CommandBus.Register<ICommandHandler<GetResource, string>>(Default);

      Accessor.ResourceProvider = Default.GetResource;
    }

    ConcurrentDictionary<string, string> pathToResource = new ConcurrentDictionary<string, string>();

    internal string GetResource(AssemblyName name, string path)
    {
      // GetOrAdd also caches a null result, so a path with no resource stays null until
      // SetResource stores content; the factory may run more than once when first calls overlap.
      return pathToResource.GetOrAdd(Key(name, path), (key) =>
      {
        var assembly = Assembly.Load(name);

        // The resource id comes from the first XamlResourceIdAttribute whose Path matches exactly.
        var resourceId
          = assembly
            .GetCustomAttributes<XamlResourceIdAttribute>()
            .Where(x => x.Path == path)
            .Select(x => x.ResourceId)
            .FirstOrDefault();

        if (!string.IsNullOrEmpty(resourceId))
        {
          using (var stream = assembly.GetManifestResourceStream(resourceId))
          {
            if (stream != null)
            {
              using (var reader = new StreamReader(stream))
              {
                return reader.ReadToEnd();
              }
            }
          }
        }

        return null;
      });
    }

    internal void SetResource(AssemblyName name, string path, string content)
    => pathToResource.AddOrUpdate(Key(name, path), content, (_, __) => content);

    /// <summary>
    /// Joins the full assembly name and the path with a bar, so the same path in two assemblies
    /// gets two entries.
    /// </summary>
    string Key(AssemblyName name, string path) => name.ToString() + "|" + path;
  }
}
