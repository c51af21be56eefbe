// Stand-in for Xamarin.Essentials' Launcher (a device stand-in): records and prints each URI it is asked to open.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>
        /// The URIs opened so far, oldest first.
        /// </summary>
        public static List<string> OpenedUris { get; } = new List<string>();

        /// <summary>
        /// Throws UriFormatException for a text that is not an absolute URI, as a device would fail to open it.
        /// </summary>
        public static Task OpenAsync(string uri)
        {
            var parsed = new Uri(uri, UriKind.Absolute);
            lock (OpenedUris)
                OpenedUris.Add(parsed.OriginalString);
            Console.WriteLine($"[launcher] open {parsed.OriginalString}");
            return Task.CompletedTask;
        }
    }
}
