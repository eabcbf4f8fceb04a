/*
 * Looks up the XamlResourceIdAttribute entries an assembly declares, mapping a type to its
 * attribute or a resource path to its type. Each assembly's attributes are read once and cached
 * under its full name in concurrent dictionaries; lookups that miss return null.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Xaml;

namespace Xamarin.Live.Reload
{
	static class ResourceExtensions
	{
		static readonly ConcurrentDictionary<string, System.Collections.Generic.Dictionary<Type, XamlResourceIdAttribute>> assemblyResourceIds
			= new ConcurrentDictionary<string, System.Collections.Generic.Dictionary<Type, XamlResourceIdAttribute>>();

		static readonly ConcurrentDictionary<string, System.Collections.Generic.Dictionary<string, Type>> assemblyResourceTypes
			= new ConcurrentDictionary<string, System.Collections.Generic.Dictionary<string, Type>>();

		/// <summary>
		/// Attributes with a null Type are skipped; ToDictionary throws if two attributes name the
		/// same type.
		/// </summary>
		public static XamlResourceIdAttribute GetResourceId(this Type type)
		{
			return assemblyResourceIds
				.GetOrAdd(type.Assembly.GetName().FullName,
						_ => type.Assembly
							.GetCustomAttributes<XamlResourceIdAttribute>()
							.Where(attr => attr.Type != null)
							.ToDictionary(attr => attr.Type))
				.TryGetValue(type, out var attrs) ? attrs : null;
		}

		/// <summary>
		/// Grouping by Path allows duplicate paths; the first non-null type wins. For two "A.xaml"
		/// entries, the first with a null type and the second with T, the result is T.
		/// </summary>
		public static Type GetResourceType(this Assembly assembly, string path)
		{
			return assemblyResourceTypes
				.GetOrAdd(assembly.FullName, _ => assembly
						.GetCustomAttributes<XamlResourceIdAttribute>()
						.GroupBy(x => x.Path)
						.ToDictionary(
							attr => attr.Key,
							attr => attr.Select(t => t.Type).Where(t => t != null).FirstOrDefault()))
				.TryGetValue(path, out var type) ? type : null;
		}
	}
}
