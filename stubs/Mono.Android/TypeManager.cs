// Stands in for Mono.Android's Java.Interop.TypeManager: the registry of the Java-to-managed type
// tables that binding assemblies register (Java.Interop.__TypeRegistrations.RegisterPackages),
// through which a Java class name is resolved to its managed type.
using System;
using System.Collections.Generic;

namespace Java.Interop
{
	public static class TypeManager
	{
		static readonly Dictionary<string, List<Converter<string, Type>>> packageLookup = new Dictionary<string, List<Converter<string, Type>>>();

		/// <summary>Keeps each package prefix (e.g. "android/support/customtabs") with the converter at the same index.</summary>
		public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
		{
			if (packages == null || lookups == null || packages.Length != lookups.Length)
				throw new ArgumentException("Each package needs one lookup.");
			lock (packageLookup)
				for (int i = 0; i < packages.Length; i++) {
					if (!packageLookup.TryGetValue(packages[i], out var list))
						packageLookup.Add(packages[i], list = new List<Converter<string, Type>>());
					if (!list.Contains(lookups[i]))
						list.Add(lookups[i]);
				}
		}

		/// <summary>
		/// The managed part of the "java/Name:Managed.Name" entry whose Java part is javaType, with
		/// nested types written "Outer+Inner" as Type.GetType wants (the tables write '/'); null when
		/// no entry has that name.
		/// </summary>
		public static string LookupTypeMapping(string[] mappings, string javaType)
		{
			foreach (var mapping in mappings) {
				int colon = mapping.IndexOf(':');
				if (colon == javaType.Length && string.CompareOrdinal(mapping, 0, javaType, 0, colon) == 0)
					return mapping.Substring(colon + 1).Replace('/', '+');
			}
			return null;
		}

		/// <summary>
		/// The managed type of a Java class name ("package/path/Class$Nested") through the
		/// converters registered for its package, or null.
		/// </summary>
		public static Type GetJavaToManagedType(string className)
		{
			int slash = className.LastIndexOf('/');
			var package = slash >= 0 ? className.Substring(0, slash) : "";
			Converter<string, Type>[] lookups;
			lock (packageLookup) {
				if (!packageLookup.TryGetValue(package, out var registered))
					return null;
				lookups = registered.ToArray();
			}
			foreach (var lookup in lookups) {
				var type = lookup(className);
				if (type != null)
					return type;
			}
			return null;
		}
	}
}
