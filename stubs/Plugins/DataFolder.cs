// Part of the stand-ins for the Xamarin plugins: the device's app data folder (setting PRIVARO_DATA, default ./privaro-data).
using System;
using System.IO;

namespace Plugin
{
    internal static class DataFolder
    {
        /// <summary>
        /// The full path of the data folder, created if missing.
        /// </summary>
        public static string Get()
        {
            string path = Environment.GetEnvironmentVariable("PRIVARO_DATA");
            if (string.IsNullOrEmpty(path))
                path = "privaro-data";
            path = Path.GetFullPath(path);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
