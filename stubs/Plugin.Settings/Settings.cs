// Stand-in for Plugin.Settings (CrossSettings, Abstractions.ISettings): string, bool and int values kept in settings.json under the app-data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, int value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly ISettings current = new FileSettings();

        public static ISettings Current => current;
    }

    /// <summary>
    /// Unlike the Android plug-in, which keeps values in SharedPreferences, this stub stores every
    /// value as a string in one JSON file. It loads the whole file again on each read and write, so
    /// another process's change is seen at once.
    /// </summary>
    internal sealed class FileSettings : ISettings
    {
        readonly object gate = new object();

        // NORROTEC_APPDATA if set, else <LocalApplicationData>/NorroTec; read on every call so that a test may switch it.
        static string FilePath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("NORROTEC_APPDATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorroTec");
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, "settings.json");
            }
        }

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

        string Read(string key)
        {
            lock (gate)
                return Load().TryGetValue(key, out var value) ? value : null;
        }

        // A null value removes the key, so that the next read gives the caller's default.
        bool Write(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Save(values);
                return true;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue) => Read(key) ?? defaultValue;

        public bool GetValueOrDefault(string key, bool defaultValue)
            => bool.TryParse(Read(key), out var value) ? value : defaultValue;

        public int GetValueOrDefault(string key, int defaultValue)
            => int.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public bool AddOrUpdateValue(string key, string value) => Write(key, value);

        public bool AddOrUpdateValue(string key, bool value) => Write(key, value.ToString());

        public bool AddOrUpdateValue(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
    }
}
