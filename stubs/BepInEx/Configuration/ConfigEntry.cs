// Stand-in for the mod loader's config system, written only for what the add-on and its example host call.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public override bool Equals(object obj)
        {
            return obj is ConfigDefinition other && Section == other.Section && Key == other.Key;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Section, Key);
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType,
            object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription(string.Empty);
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }

        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue()
        {
            return ValueText.ToText(BoxedValue);
        }

        /// <summary>
        /// Text that does not parse leaves the value unchanged with no message, whereas BepInEx
        /// logs a warning for a value it cannot convert.
        /// </summary>
        public void SetSerializedValue(string value)
        {
            if (ValueText.TryParse(value, SettingType, out var parsed))
            {
                BoxedValue = parsed;
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            _value = Clamp(defaultValue);
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get { return _value; }
            set
            {
                var clamped = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(clamped, _value))
                {
                    return;
                }
                _value = clamped;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                if (ConfigFile.SaveOnConfigSet)
                {
                    ConfigFile.Save();
                }
            }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }

        /// Sets the value read from the file while binding, before anyone can have subscribed.
        internal void Load(T value)
        {
            _value = Clamp(value);
        }

        private T Clamp(T value)
        {
            var acceptable = Description.AcceptableValues;
            return acceptable == null ? value : (T)acceptable.Clamp(value);
        }
    }

    /// The text form of a setting in the .cfg file, for the types the add-on binds.
    internal static class ValueText
    {
        internal static string ToText(object value)
        {
            return value is bool b ? (b ? "true" : "false")
                : value is KeyboardShortcut shortcut ? shortcut.Serialize()
                : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// False for text that isn't a value of the type.
        internal static bool TryParse(string text, Type type, out object value)
        {
            value = null;
            if (type == typeof(string))
            {
                value = text;
            }
            else if (type == typeof(bool) && bool.TryParse(text, out var b))
            {
                value = b;
            }
            else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
            {
                value = i;
            }
            else if (type.IsEnum && Enum.TryParse(type, text, true, out var e) && Enum.IsDefined(type, e))
            {
                value = e;
            }
            else if (type == typeof(KeyboardShortcut))
            {
                value = KeyboardShortcut.Deserialize(text);
            }
            return value != null;
        }
    }
}
