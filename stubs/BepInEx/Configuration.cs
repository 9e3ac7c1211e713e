// Stand-in for BepInEx 5's configuration (BepInEx.Configuration): a .cfg file of sections and
// "Key = Value" lines, read when it exists and written back, defaults and descriptions included,
// when a bound key is missing from it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        internal string Section, Key, Description;
        internal object Default;
        internal abstract object Boxed { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }
        internal override object Boxed { get { return Value; } }
    }

    public class ConfigFile
    {
        public string ConfigFilePath { get; }
        // What the file held, by section and key; kept, so that saving loses no value.
        readonly Dictionary<(string, string), string> read = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(configPath))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && line.Contains("="))
                    {
                        int eq = line.IndexOf('=');
                        read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            if (saveOnInit) Save();
        }

        /// <summary>The entry's value comes from the file; a key that is missing or unreadable gets the default, and a missing one is written.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, Default = defaultValue, Value = defaultValue };
            entries.Add(entry);
            if (read.TryGetValue((section, key), out string text))
            {
                try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            else Save();
            return entry;
        }

        public void Save()
        {
            var blocks = entries.Select(e => (e.Section, e.Key, "## " + e.Description + "\n# Setting type: " + e.Default.GetType().Name
                + "\n# Default value: " + Text(e.Default) + "\n" + e.Key + " = " + Text(e.Boxed))).ToList();
            foreach (var kv in read)
                if (!blocks.Any(b => b.Section == kv.Key.Item1 && b.Key == kv.Key.Item2))
                    blocks.Add((kv.Key.Item1, kv.Key.Item2, kv.Key.Item2 + " = " + kv.Value));
            var sb = new StringBuilder();
            foreach (var section in blocks.GroupBy(b => b.Section))
            {
                sb.Append('[').Append(section.Key).Append("]\n\n");
                foreach (var b in section) sb.Append(b.Item3).Append("\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        static string Text(object v) { return v is bool b ? (b ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture); }
    }
}
