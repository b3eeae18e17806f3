// Stand-in for the mod loader's config system, written only for what the add-on and its example host call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);

        private readonly KeyCode[] _modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = modifiers;
        }

        public KeyCode MainKey { get; }

        /// Keys the shortcut doesn't name don't stop it: a plain arrow still fires while Shift is held.
        public bool IsDown()
        {
            return MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && _modifiers.All(Input.GetKey);
        }

        public bool IsPressed()
        {
            return MainKey != KeyCode.None && Input.GetKey(MainKey) && _modifiers.All(Input.GetKey);
        }

        public string Serialize()
        {
            return MainKey == KeyCode.None ? "" : string.Join(" + ", new[] { MainKey }.Concat(_modifiers));
        }

        /// Text that doesn't name keys gives Empty.
        public static KeyboardShortcut Deserialize(string text)
        {
            var keys = new List<KeyCode>();
            foreach (var part in text.Split('+', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Enum.TryParse(part.Trim(), true, out KeyCode key) || !Enum.IsDefined(key))
                {
                    return Empty;
                }
                keys.Add(key);
            }
            return keys.Count == 0 ? Empty : new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }

        public override string ToString()
        {
            return MainKey == KeyCode.None ? "Not set" : Serialize();
        }

        public override bool Equals(object obj)
        {
            return obj is KeyboardShortcut other && MainKey == other.MainKey && _modifiers.SequenceEqual(other._modifiers);
        }

        public override int GetHashCode()
        {
            return MainKey.GetHashCode();
        }
    }
}
