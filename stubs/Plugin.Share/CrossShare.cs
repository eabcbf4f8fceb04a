// Stands in for the Plugin.Share NuGet package: the share sheet, which here
// is printed as one line "SHARE: <title> | <text> | <url>" on standard output.
using System;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static IShare Current { get; } = new ShareImplementation();
    }

    class ShareImplementation : IShare
    {
        public Task<bool> Share(ShareMessage message)
        {
            Console.Out.WriteLine($"SHARE: {message.Title} | {message.Text} | {message.Url}");
            return Task.FromResult(true);
        }
    }
}
