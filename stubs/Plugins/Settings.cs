// Stand-in for Plugin.Settings: CrossSettings, the device's key/value store of the app, kept as
// settings.json in the data folder (setting PRIVARO_DATA, default ./privaro-data).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static readonly ISettings current = new FileSettings();

        public static ISettings Current
        {
            get { return current; }
        }
    }

    internal class FileSettings : ISettings
    {
        private readonly object gate = new object();

        public string GetValueOrDefault(string key, string defaultValue)
        {
            lock (gate)
            {
                return Read().TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            lock (gate)
            {
                Dictionary<string, string> values = Read();
                values[key] = value;
                // Rewrites the whole file on each call; the plugin keeps values in the platform's
                // preferences store.
                File.WriteAllText(FilePath(), JsonSerializer.Serialize(values));
                return true;
            }
        }

        private static Dictionary<string, string> Read()
        {
            string path = FilePath();
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                ?? new Dictionary<string, string>();
        }

        private static string FilePath()
        {
            return Path.Combine(DataFolder.Get(), "settings.json");
        }
    }
}

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        /// <summary>
        /// Only the string overloads exist here; the plugin's ISettings also has them for numbers,
        /// bools and dates.
        /// </summary>
        string GetValueOrDefault(string key, string defaultValue);

        bool AddOrUpdateValue(string key, string value);
    }
}
