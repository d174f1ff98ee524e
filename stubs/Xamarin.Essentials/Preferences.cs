// Stand-in for Xamarin.Essentials.Preferences: string and bool values kept in preferences.json under the app-data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(AppData.Folder, "preferences.json");

        static Dictionary<string, string> Load()
        {
            var path = FilePath;
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        static void Save(Dictionary<string, string> values)
        {
            var path = FilePath;
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(values));
            File.Move(temp, path, true);
        }

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static bool Get(string key, bool defaultValue)
        {
            lock (gate)
                return Load().TryGetValue(key, out var value) && bool.TryParse(value, out var result) ? result : defaultValue;
        }

        // As on the device, setting a null string removes the key.
        public static void Set(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Save(values);
            }
        }

        public static void Set(string key, bool value)
        {
            lock (gate)
            {
                var values = Load();
                values[key] = value.ToString();
                Save(values);
            }
        }

        public static void Clear()
        {
            lock (gate)
                Save(new Dictionary<string, string>());
        }
    }
}
