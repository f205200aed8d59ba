using System.Collections.Generic;
using Windows.Foundation;
using Windows.Storage;

namespace ElviRix.Utility
{
    /// <summary>
    /// This class is use to store setting items
    /// </summary>
    class Settings
    {
        /// <summary>
        /// Save item to via specified key
        /// </summary>
        /// <param name="key">The key</param>
        /// <param name="value">The value</param>
        public static void SaveItem(string key, object value)
        {
            // Remove followed by Add replaces any existing value, because Add on its own throws
            // when the key already exists. Removing a key that is absent has no effect.
            ApplicationData.Current.LocalSettings.Values.Remove(key);
            ApplicationData.Current.LocalSettings.Values.Add(key, value);
        }

        public static object GetValue(string key)
        {
            // A missing key gives an empty string rather than null.
            if (!ApplicationData.Current.LocalSettings.Values.ContainsKey(key))
            {
                return "";
            }

            return ApplicationData.Current.LocalSettings.Values[key];
        }
    }
}
