// Stand-in for the mod loader's config system, written only for what the add-on and its example host call.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        /// The values the file held when it was opened, by section and key.
        private readonly Dictionary<ConfigDefinition, string> _fromFile = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                var section = "";
                foreach (var raw in File.ReadAllLines(configPath))
                {
                    var line = raw.Trim();
                    int eq = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2);
                    }
                    else if (!line.StartsWith("#") && eq > 0)
                    {
                        _fromFile[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// The file's value when it has one, else the default; then the file is written with every
        /// entry bound so far.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            var existing = _entries.Find(e => e.Definition.Equals(definition));
            if (existing != null)
            {
                return (ConfigEntry<T>)existing;
            }
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            if (_fromFile.TryGetValue(definition, out var text) && ValueText.TryParse(text, typeof(T), out var value))
            {
                entry.Load((T)value);
            }
            _entries.Add(entry);
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        /// <summary>
        /// Sections are written in binding order, and only bound entries are written. BepInEx sorts
        /// sections by name and also writes back file values that no entry has bound, which this
        /// stub drops on save.
        /// </summary>
        public void Save()
        {
            var text = new StringBuilder("## Settings file for " + Path.GetFileNameWithoutExtension(ConfigFilePath) + "\n");
            foreach (var section in _entries.Select(e => e.Definition.Section).Distinct())
            {
                text.Append("\n[" + section + "]\n");
                foreach (var entry in _entries.Where(e => e.Definition.Section == section))
                {
                    text.Append("\n");
                    foreach (var line in entry.Description.Description.Split('\n'))
                    {
                        text.Append("## " + line + "\n");
                    }
                    text.Append("# Setting type: " + entry.SettingType.Name + "\n");
                    text.Append("# Default value: " + ValueText.ToText(entry.DefaultValue) + "\n");
                    if (entry.Description.AcceptableValues != null)
                    {
                        text.Append(entry.Description.AcceptableValues.ToDescriptionString() + "\n");
                    }
                    text.Append(entry.Definition.Key + " = " + entry.GetSerializedValue() + "\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator()
        {
            return _entries.Select(e => new KeyValuePair<ConfigDefinition, ConfigEntryBase>(e.Definition, e)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
