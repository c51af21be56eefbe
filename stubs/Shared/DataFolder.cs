// Stand-in support shared by the stubs/ projects: the one data folder where they keep their files.
using System;
using System.IO;

namespace MiriRo.Stubs
{
    /// <summary>
    /// The folder named by the setting MIRIRO_DATA_DIR, else MiriRo under the user's local application data.
    /// Read on each use, so a caller may point it elsewhere between runs.
    /// </summary>
    internal static class DataFolder
    {
        public static string Path
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("MIRIRO_DATA_DIR");
                if (string.IsNullOrEmpty(path))
                    path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MiriRo");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
