// Stand-in for Xamarin.Essentials' VersionTracking: the running app's (entry assembly's) version, history in Preferences.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        private const string VERSIONS_KEY = "VersionTracking.Versions";

        private static Version AppVersion
            => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);

        /// <summary>
        /// Major.Minor.Build of the entry assembly.
        /// </summary>
        public static string CurrentVersion => AppVersion.ToString(3);

        /// <summary>
        /// Revision of the entry assembly.
        /// </summary>
        public static string CurrentBuild => Math.Max(AppVersion.Revision, 0).ToString();

        /// <summary>
        /// Adds this launch's version.build to the launched versions kept in Preferences (comma separated).
        /// </summary>
        public static void Track()
        {
            var current = $"{CurrentVersion}.{CurrentBuild}";
            var versions = Preferences.Get(VERSIONS_KEY, string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (!versions.Contains(current))
                Preferences.Set(VERSIONS_KEY, string.Join(",", versions.Concat(new[] { current })));
        }
    }
}
