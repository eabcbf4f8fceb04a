/*
 * Recognizes loopback host names, ignoring case, against localhost and 127.0.0.1.
 */
using System;

namespace Xamarin.Live.Reload
{
  static class Extensions
  {
    public static bool IsLocalHost(this string hostName)
      => hostName.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
         hostName.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase);
  }
}
