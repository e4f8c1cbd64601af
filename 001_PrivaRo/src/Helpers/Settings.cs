/*
 * Keeps one string setting, under a single fixed key, in the platform's key-value store through
 * the Settings plugin.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace PrivaRo.Helpers
{
    public static class Settings
    {
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        private const string SettingsKey = "settings_key";
        private static readonly string SettingsDefault = string.Empty;


        public static string GeneralSettings
        {
            get
            {
                // Returns an empty string until a value has been saved.
                return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(SettingsKey, value);
            }
        }

    }
}
