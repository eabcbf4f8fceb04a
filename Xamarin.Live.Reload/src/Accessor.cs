using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace Xamarin.Live.Reload
{
	/// <summary>
	/// Reaches Xamarin.Forms internals by reflection.
	/// </summary>
	static class Accessor
	{
		const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		static readonly Assembly core = typeof(ResourceDictionary).Assembly;
		static readonly Assembly xaml = typeof(Xamarin.Forms.Xaml.Extensions).Assembly;

		/// <summary>
		/// Xamarin.Forms.Internals.ResourceLoader.ResourceProvider: compiled pages load their
		/// markup from it when it returns text for their path.
		/// </summary>
		public static Func<AssemblyName, string, string> ResourceProvider
		{
			set => core.GetType("Xamarin.Forms.Internals.ResourceLoader", true)
				.GetProperty("ResourceProvider", AnyStatic)
				.SetValue(null, value);
		}

		/// <summary>
		/// Builds the object the markup describes with the internal Xamarin.Forms.Xaml.XamlLoader;
		/// parse errors are thrown as they are. XamlLoader.Create in Xamarin.Forms 5 needs a
		/// BindableObject root (it throws a NullReferenceException otherwise), so a
		/// ResourceDictionary root is loaded into a new dictionary instead.
		/// </summary>
		public static object CreateFromXaml(string xaml)
		{
			using (var reader = XmlReader.Create(new StringReader(xaml)))
			{
				if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == nameof(ResourceDictionary) && reader.NamespaceURI == "http://xamarin.com/schemas/2014/forms")
					return new ResourceDictionary().LoadFromXaml(xaml);
			}

			var create = Accessor.xaml.GetType("Xamarin.Forms.Xaml.XamlLoader", true)
				.GetMethod("Create", AnyStatic, null, new[] { typeof(string), typeof(bool) }, null);
			try
			{
				return create.Invoke(null, new object[] { xaml, false });
			}
			catch (TargetInvocationException ex)
			{
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
		}

		/// <summary>
		/// Drops the cached instance of a compiled dictionary type, so the next use builds it anew.
		/// </summary>
		public static void ResetResourceDictionary(Type dictionaryType, bool throwIfMissing)
			=> Instances(throwIfMissing)?.Remove(dictionaryType);

		/// <summary>
		/// Makes the dictionary the cached instance of its compiled type.
		/// </summary>
		public static void SetResourceDictionary(ResourceDictionary dictionary, bool throwIfMissing)
			=> Instances(throwIfMissing)?.AddOrUpdate(dictionary.GetType(), dictionary);

		/// <summary>
		/// The internal ResourceDictionary.StyleSheets; empty when the dictionary has none.
		/// </summary>
		public static IList<StyleSheet> GetStyleSheets(this ResourceDictionary dictionary)
			=> (IList<StyleSheet>)typeof(ResourceDictionary)
				.GetProperty("StyleSheets", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
				?.GetValue(dictionary) ?? new List<StyleSheet>();

		/// <summary>
		/// ResourceDictionary's private s_instances cache of compiled dictionaries by type.
		/// </summary>
		static ConditionalWeakTable<Type, ResourceDictionary> Instances(bool throwIfMissing)
		{
			var instances = typeof(ResourceDictionary).GetField("s_instances", AnyStatic)?.GetValue(null) as ConditionalWeakTable<Type, ResourceDictionary>;
			if (instances == null && throwIfMissing)
				throw new MissingFieldException(typeof(ResourceDictionary).FullName, "s_instances");

			return instances;
		}
	}
}
