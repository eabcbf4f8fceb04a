// Stands in for Mono.Android's Android.Content.Context (with Android.OS.Bundle and Java.IO.File):
// what an app's activities and views are created with, and where the app's private files live.
namespace Android.Content
{
	public abstract class Context
	{
		/// <summary>The folder of the app's private files.</summary>
		public abstract Java.IO.File FilesDir { get; }
	}
}

namespace Android.OS
{
	/// <summary>The saved state of an activity; null on a first start.</summary>
	public sealed class Bundle
	{
	}
}

namespace Java.IO
{
	public class File
	{
		readonly string path;

		public File(string path) => this.path = path;

		public string AbsolutePath => System.IO.Path.GetFullPath(path);
	}
}
