// Stand-in for Xamarin.Essentials' Preferences (see Essentials.cs): string preferences kept in a
// key=value file (both URL-escaped) in the app's data folder, rewritten on every Set.
using System;
using System.Collections.Generic;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Keeps string preferences in one key=value text file, reloaded on each call and rewritten on
    /// each Set. Xamarin.Essentials instead uses the platform's own store (SharedPreferences on
    /// Android, NSUserDefaults on iOS) and also has bool, int, double and other overloads.
    /// </summary>
    public static class Preferences
    {
        static readonly object gate = new object();

        /// <summary>$APPLICACION_DATA/preferences.txt, else {temp}/Applicacion/preferences.txt.</summary>
        public static string FilePath
        {
            get
            {
                var data = Environment.GetEnvironmentVariable("APPLICACION_DATA");
                if (string.IsNullOrEmpty(data))
                    data = Path.Combine(Path.GetTempPath(), "Applicacion");
                return Path.Combine(data, "preferences.txt");
            }
        }

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>Stores value under key; a null value removes the key.</summary>
        public static void Set(string key, string value)
        {
            lock (gate)
            {
                var all = Load();
                if (value == null)
                    all.Remove(key);
                else
                    all[key] = value;
                Save(all);
            }
        }

        /// <summary>Removes every preference (and the file).</summary>
        public static void Clear()
        {
            lock (gate)
            {
                if (File.Exists(FilePath))
                    File.Delete(FilePath);
            }
        }

        static Dictionary<string, string> Load()
        {
            var all = new Dictionary<string, string>();
            if (!File.Exists(FilePath))
                return all;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    all[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
            }
            return all;
        }

        static void Save(Dictionary<string, string> all)
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var lines = new List<string>();
            foreach (var pair in all)
                lines.Add(Escape(pair.Key) + "=" + Escape(pair.Value));
            File.WriteAllLines(path, lines);
        }

        static string Escape(string text) => Uri.EscapeDataString(text);
    }
}
